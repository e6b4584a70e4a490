using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

namespace FunctionCore
{
    /// <remarks/>
    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/XmlPrograms.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://tempuri.org/XmlPrograms.xsd", IsNullable = false)]
    public partial class XmlPrograms
    {
        private XmlProgram[] xmlProgramField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("XmlProgram")]
        public XmlProgram[] XmlProgram
        {
            get
            {
                return this.xmlProgramField;
            }
            set
            {
                this.xmlProgramField = value;
            }
        }

        public static Dictionary<string, string> BasicKnownXmlTags
        {
            get
            {
                return new Dictionary<string, string> {
            { "%COOKIES%", Environment.GetFolderPath(Environment.SpecialFolder.Cookies)},//=      CookiesPath
            { "%FAVORITES%", Environment.GetFolderPath(Environment.SpecialFolder.Favorites)},//=      FavoritesPath
            { "%INTERNETCACHE%", Environment.GetFolderPath(Environment.SpecialFolder.InternetCache)},//=      InternetCachePath
            { "%HISTORY%", Environment.GetFolderPath(Environment.SpecialFolder.History)},//=      HistoryPath
            { "%APPDATA%", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)},//=      ApplicationDataPath
            { "%LOCALAPPDATA%", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)},//=      LocalApplicationDataPath
            { "%LOCALAPPDATALOW%", GetLocalLow()},//=      LocalApplicationDataPath
            { "%USERPROFILE%", Environment.GetEnvironmentVariable("USERPROFILE")}
        };
            }
        }

        private static string GetLocalLow()
        {
            try
            {
                return Path.Combine(Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)).FullName, "LocalLow");
            }
            catch (System.Exception)
            {

            }

            return string.Empty;
        }

        public static List<string> ReplaceKnownXMLTags(string toParse, XmlFileSystemObjectType targetType, string programInstallationPath, string additionalConfigFilePath)
        {
            List<string> toReturn = new List<string>();
            string resultForQuery;
            foreach (var query in GetAllBaseFolder(toParse))
            {
                resultForQuery = query;

                // Replace known xml tags.
                foreach (var item in BasicKnownXmlTags.Keys)
                {
                    if (resultForQuery.Contains(item))
                    {
                        resultForQuery = resultForQuery.Replace(item, BasicKnownXmlTags[item]);
                    }
                }

                try
                {
                    resultForQuery = ReplaceProgramInstallationPath(resultForQuery, programInstallationPath);
                }
                catch (DirectoryNotFoundException)
                {
                    return toReturn;
                }

                try
                {
                    string[] paths = ProgramSpecific.ReplaceFirefoxProfilePath(additionalConfigFilePath, resultForQuery);
                    toReturn.AddRange(paths);
                }
                catch (System.Exception)
                {
                    return toReturn;
                }

                while (toReturn.FindIndex(FindByAsteriskOrQuestionMark) > -1)
                {
                    var index = toReturn.FindIndex(FindByAsteriskOrQuestionMark);
                    var resultExpanded = toReturn[index];
                    toReturn.RemoveAt(index);

                    try
                    {
                        switch (targetType)
                        {
                            case XmlFileSystemObjectType.File:
                                toReturn.AddRange(GetFilePaths(resultExpanded));
                                break;
                            case XmlFileSystemObjectType.Folder:
                                toReturn.AddRange(GetDirectoies(resultExpanded));
                                break;
                        }
                    }
                    catch (DirectoryNotFoundException)
                    {
                    }
                    catch (FileNotFoundException)
                    {
                    }
                    catch (System.Exception e)
                    {
                        Helper.LogException(e);
                    }
                }
            }

            return toReturn;
        }

        static IEnumerable<string> GetAllBaseFolder(string path)
        {
            var toReturn = new List<string>();

            if (path.StartsWith("%EDGECHROMIUMFOLDERS%"))
            {
                toReturn.AddRange(GetAllBaseFolder(path.Replace("%EDGECHROMIUMFOLDERS%", "%LOCALAPPDATA%\\Microsoft\\Edge Beta")));
                toReturn.AddRange(GetAllBaseFolder(path.Replace("%EDGECHROMIUMFOLDERS%", "%LOCALAPPDATA%\\Microsoft\\Edge")));
                return toReturn;
            }

            if (path.StartsWith("%EDGEUSERFOLDERS%"))
            {
                return GetAllBaseFolder(path.Replace("%EDGEUSERFOLDERS%", "%EDGEFOLDERS%\\User\\Default"));
            }

            if (path.StartsWith("%EDGEFOLDERS%"))
            {
                toReturn.AddRange(GetAllBaseFolder(path.Replace("%EDGEFOLDERS%", "%LOCALAPPDATA%\\Packages\\Microsoft.MicrosoftEdge_?????????????\\AC")));
                toReturn.AddRange(GetAllBaseFolder(path.Replace("%EDGEFOLDERS%", "%LOCALAPPDATA%\\Packages\\Microsoft.MicrosoftEdge_?????????????\\AC\\MicrosoftEdge")));
                toReturn.AddRange(GetAllBaseFolder(path.Replace("%EDGEFOLDERS%", "%LOCALAPPDATA%\\Packages\\Microsoft.MicrosoftEdge_?????????????\\AC\\#!???")));
                toReturn.AddRange(GetAllBaseFolder(path.Replace("%EDGEFOLDERS%", "%LOCALAPPDATA%\\Packages\\Microsoft.MicrosoftEdge_?????????????\\AC\\#!???\\MicrosoftEdge")));
                return toReturn;
            }

            if (path.StartsWith("%IEFOLDERS%"))
            {
                toReturn.AddRange(GetAllBaseFolder(path.Replace("%IEFOLDERS%", "%ALLAPPDATA%\\Microsoft\\Windows")));
                toReturn.AddRange(GetAllBaseFolder(path.Replace("%IEFOLDERS%", "%ALLAPPDATA%\\Microsoft\\Internet Explorer")));
                toReturn.AddRange(GetAllBaseFolder(path.Replace("%IEFOLDERS%", "%ALLAPPDATA%\\Packages\\windows_ie_ac_001\\AC")));
                toReturn.AddRange(GetAllBaseFolder(path.Replace("%IEFOLDERS%", "%ALLAPPDATA%\\Packages\\windows_ie_ac_001\\AC\\Microsoft\\Internet Explorer")));
                return toReturn;
            }

            if (path.StartsWith("%GOOGLECHROMEFOLDERS%"))
            {
                toReturn.AddRange(GetAllBaseFolder(path.Replace("%GOOGLECHROMEFOLDERS%", "%LOCALAPPDATA%\\Google\\Chrome")));
                toReturn.AddRange(GetAllBaseFolder(path.Replace("%GOOGLECHROMEFOLDERS%", "%LOCALAPPDATA%\\Google\\Chrome Beta")));
                return toReturn;
            }

            if (path.StartsWith("%ALLAPPDATA%"))
            {
                toReturn.AddRange(GetAllBaseFolder(path.Replace("%ALLAPPDATA%", "%APPDATA%")));
                toReturn.AddRange(GetAllBaseFolder(path.Replace("%ALLAPPDATA%", "%LOCALAPPDATA%")));
                toReturn.AddRange(GetAllBaseFolder(path.Replace("%ALLAPPDATA%", "%LOCALAPPDATALOW%")));
                return toReturn;
            }

            toReturn.Add(path);
            return toReturn;
        }

        static IEnumerable<string> GetDirectoies_Internal(string basePath, IList<string> pathSplit, int index)
        {
            var toReturn = new List<string>();
            var pathPart = pathSplit[index];
            var newIndex = index + 1;

            if (pathSplit.Count - 1 == index)
            {
                if (pathPart.Contains("*") || pathPart.Contains("?"))
                {
                    var directories = new List<string>();
                    foreach (var directory in Directory.GetDirectories(basePath, pathPart))
                    {
                        directories.Add(directory);
                    }

                    return directories;
                }
                else
                {
                    if (!Directory.Exists(Path.Combine(basePath, pathPart)))
                    {
                        return new List<string>();
                    }

                    return new List<string> { Path.Combine(basePath, pathPart) };
                }
            }
            else
            {
                if (pathPart.Contains("*") || pathPart.Contains("?"))
                {
                    foreach (var directory in Directory.GetDirectories(basePath, pathPart))
                    {
                        toReturn.AddRange(GetDirectoies_Internal(directory, pathSplit, newIndex));
                    }

                    return toReturn;
                }
                else
                {
                    return GetDirectoies_Internal(Path.Combine(basePath, pathPart + Path.DirectorySeparatorChar), pathSplit, newIndex);
                }
            }
        }

        public static IEnumerable<string> GetDirectoies(string path)
        {
            if (!path.Contains("*") && !path.Contains("?"))
            {
                if (!Directory.Exists(path))
                {
                    return new List<string>();
                }

                return new List<string> { path };
            }

            return GetDirectoies_Internal(string.Empty, path.Split(Path.DirectorySeparatorChar), 0);
        }

        public static IEnumerable<string> GetFilePaths(string path)
        {
            var toReturn = new List<string>();

            if (!path.Contains("*") && !path.Contains("?"))
            {
                if (File.Exists(path))
                {
                    toReturn.Add(path);
                }

                return toReturn;
            }


            var lastSeparatorIndex = path.LastIndexOf(Path.DirectorySeparatorChar);
            var localPath = path.Substring(0, lastSeparatorIndex);
            var fileName = path.Substring(lastSeparatorIndex + 1, path.Length - (lastSeparatorIndex + 1));


            if (!localPath.Contains("*") && !localPath.Contains("?"))
            {
                foreach (var filePath in Directory.GetFiles(localPath, fileName))
                {
                    if (!File.Exists(filePath))
                    {
                        continue;
                    }
                    toReturn.Add(filePath);
                }
                return toReturn;
            }

            var fileNameContainsWildcard = fileName.Contains("*") || fileName.Contains("?");

            foreach (var directory in GetDirectoies(localPath))
            {
                if (fileNameContainsWildcard)
                {
                    try
                    {
                        foreach (var filePath in Directory.GetFiles(directory, fileName))
                        {
                            if (!File.Exists(filePath))
                            {
                                continue;
                            }
                            toReturn.Add(filePath);
                        }
                        continue;
                    }
                    catch (FileNotFoundException)
                    {
                    }
                    catch (DirectoryNotFoundException)
                    {
                    }
                    catch (System.Exception e)
                    {
                        Helper.LogException(e);
                    }
                    continue;
                }
                else
                {
                    path = Path.Combine(directory, fileName);
                    if (!File.Exists(path))
                    {
                        continue;
                    }

                    toReturn.Add(path);
                    continue;
                }


            }

            return toReturn;
        }

        private static string ReplaceProgramInstallationPath(string whereToReplace, string programInstallationPath)
        {
            if (!whereToReplace.Contains(ProgramInstallPathXmlTag))
            {
                return whereToReplace;
            }

            if (!string.IsNullOrEmpty(programInstallationPath))
            {
                return whereToReplace.Replace(ProgramInstallPathXmlTag, Path.GetDirectoryName(programInstallationPath));
            }
            else
            {
                throw new DirectoryNotFoundException("ProgramNotFound");
            }
        }

        /// <remarks/>
        private static string LoadSupportedProgramsFromResources()
        {
            var resourceName = "FunctionCore.SupportedPrograms.SupportedPrograms.xml";

            using (Stream stream = Assembly.GetCallingAssembly().GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        
    }


    /// <remarks/>
    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/XmlPrograms.xsd")]
    public partial class XmlProgram
    {

        private string nameField;

        private int[] majorVersionNumberField;

        private XmlTask[] xmlTaskField;

        private XmlProgramType programTypeField;

        private string processNameField;

        private string executableNameField;

        private bool onlyShowIfInstalledField;

        private string uninstallRegistryNameField;

        private string uninstallRegistryPublisherField;

        private string additionalConfigFileField;

        /// <remarks/>
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MajorVersionNumber")]
        public int[] MajorVersionNumber
        {
            get
            {
                return this.majorVersionNumberField;
            }
            set
            {
                this.majorVersionNumberField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("XmlTask")]
        public XmlTask[] XmlTask
        {
            get
            {
                return this.xmlTaskField;
            }
            set
            {
                this.xmlTaskField = value;
            }
        }

        /// <remarks/>
        public XmlProgramType ProgramType
        {
            get
            {
                return this.programTypeField;
            }
            set
            {
                this.programTypeField = value;
            }
        }

        /// <remarks/>
        public string ProcessName
        {
            get
            {
                return this.processNameField;
            }
            set
            {
                this.processNameField = value;
            }
        }

        /// <remarks/>
        public string ExecutableName
        {
            get
            {
                return this.executableNameField;
            }
            set
            {
                this.executableNameField = value;
            }
        }

        /// <remarks/>
        public bool OnlyShowIfInstalled
        {
            get
            {
                return this.onlyShowIfInstalledField;
            }
            set
            {
                this.onlyShowIfInstalledField = value;
            }
        }

        /// <remarks/>
        public string UninstallRegistryName
        {
            get
            {
                return this.uninstallRegistryNameField;
            }
            set
            {
                this.uninstallRegistryNameField = value;
            }
        }

        /// <remarks/>
        public string UninstallRegistryPublisher
        {
            get
            {
                return this.uninstallRegistryPublisherField;
            }
            set
            {
                this.uninstallRegistryPublisherField = value;
            }
        }

        /// <remarks/>
        public string AdditionalConfigFile
        {
            get
            {
                return this.additionalConfigFileField;
            }
            set
            {
                this.additionalConfigFileField = value;
            }
        }

        public List<string> ExecutableNames
        {
            get
            {
                if (ExecutableName != null)
                {
                    return new List<string>(ExecutableName.Split(';'));
                }
                return new List<string>();
            }
        }
    }

    /// <remarks/>
    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/XmlPrograms.xsd")]
    public partial class XmlTask
    {

        private XmlInternationalizedObject nameField;

        private XmlFileSystemObject[] objectsToDeleteField;

        private XmlSqLiteToModifyObject[] sqLiteToModifyField;

        private XmlInternationalizedObject descriptionField;

        private XmlInternationalizedObject nameForAnalyserField;

        private XmlInternetFileType internetFileTypeField;

        private string idField;

        private int ignoreIdField;

        /// <remarks/>
        public XmlInternationalizedObject Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ObjectsToDelete")]
        public XmlFileSystemObject[] ObjectsToDelete
        {
            get
            {
                return this.objectsToDeleteField;
            }
            set
            {
                this.objectsToDeleteField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SqLiteToModify")]
        public XmlSqLiteToModifyObject[] SqLiteToModify
        {
            get
            {
                return this.sqLiteToModifyField;
            }
            set
            {
                this.sqLiteToModifyField = value;
            }
        }

        /// <remarks/>
        public XmlInternationalizedObject Description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }

        /// <remarks/>
        public XmlInternationalizedObject NameForAnalyser
        {
            get
            {
                return this.nameForAnalyserField;
            }
            set
            {
                this.nameForAnalyserField = value;
            }
        }

        /// <remarks/>
        public XmlInternetFileType InternetFileType
        {
            get
            {
                return this.internetFileTypeField;
            }
            set
            {
                this.internetFileTypeField = value;
            }
        }

        public string id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        /// <remarks/>
        public int IgnoreId
        {
            get
            {
                return this.ignoreIdField;
            }
            set
            {
                this.ignoreIdField = value;
            }
        }
    }

    /// <remarks/>
    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/XmlPrograms.xsd")]
    public partial class XmlInternationalizedObject
    {

        private string enField;

        private string deField;

        private string frField;

        private string jaField;

        /// <remarks/>
        public string en
        {
            get
            {
                return this.enField;
            }
            set
            {
                this.enField = value;
            }
        }

        /// <remarks/>
        public string de
        {
            get
            {
                return this.deField;
            }
            set
            {
                this.deField = value;
            }
        }

        /// <remarks/>
        public string fr
        {
            get
            {
                return this.frField;
            }
            set
            {
                this.frField = value;
            }
        }

        /// <remarks/>
        public string ja
        {
            get
            {
                return this.jaField;
            }
            set
            {
                this.jaField = value;
            }
        }
    }

    /// <remarks/>
    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/XmlPrograms.xsd")]
    public partial class XmlSqLiteToModifyObject
    {

        private string pathField;

        private string scriptField;

        /// <remarks/>
        public string Path
        {
            get
            {
                return this.pathField;
            }
            set
            {
                this.pathField = value;
            }
        }

        /// <remarks/>
        public string Script
        {
            get
            {
                return this.scriptField;
            }
            set
            {
                this.scriptField = value;
            }
        }
    }
}
