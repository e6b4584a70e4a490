/*
 * Builds the cleaning tasks for supported browsers from the SupportedPrograms.xml manifest
 * resource. ToTaskList deserializes that XML through GetAllXmlPrograms. For each program it calls
 * GetProgramInstallationFolder once per executable name to find the install folder, installed
 * major version and whether that version is listed: legacy Edge is detected from its app manifest,
 * Internet Explorer by executable lookup, and the rest through the uninstall registry. Those
 * results give a display name and install folder shared by that program's tasks. Each XmlTask then
 * becomes a BaseTask with texts from GetPropertytByUiCulture and SQLite paths expanded by
 * ReplaceKnownXMLTags, and kept tasks are stored in the shared BaseTask.AllTasks dictionary and
 * returned.
 */
using Microsoft.Win32;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.Linq;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Threading;
using System;
using System.Reflection;

namespace FunctionCore
{
    public partial class XmlPrograms
    {
        /// <summary>
        /// Placeholder in task paths that ReplaceProgramInstallationPath swaps for the parent of
        /// the detected install folder, so C:\Apps\Vendor\Browser gives C:\Apps\Vendor; with no
        /// folder found, expansion of that path stops and returns what it already has.
        /// </summary>
        private const string ProgramInstallPathXmlTag = "%PROGRAMINSTALLPATH%";

        public static List<BaseTask> ToTaskList(XmlProgramType programType)
        {
            // The resource is read and deserialized again on each call, so the Name written back
            // into an XmlProgram below lives only in this call's objects.
            XmlPrograms supportedPrograms = GetAllXmlPrograms(LoadSupportedProgramsFromResources());

            var toReturn = new List<BaseTask>();

            foreach (var xmlProgram in supportedPrograms.XmlProgram)
            {
                // Per-program results, reset here and then overwritten by every
                // GetProgramInstallationFolder call in the loop below, so without a composed
                // product name the values of the last executable name win; with no executable
                // names they stay null and false.
                string programInstallationFolder = null;
                bool versionIsSupported = false;
                int? installedVersion = null;
                string productName = null;
                string productLocation = null;

                bool isProgramBeta = false;
                bool isProgramBetaX86 = false;
                if (xmlProgram.ExecutableName.Contains("chrome"))
                {
                    var vendorFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Google";
                    isProgramBeta = (vendorFolder + @"\Chrome Beta").ToLower().Contains(vendorFolder.ToLower());
                    var vendorFolderX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\Google";
                    isProgramBetaX86 = (vendorFolderX86 + @"\Chrome Beta").ToLower().Contains(vendorFolderX86.ToLower());
                }
                else
                {
                    var vendorFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Microsoft";
                    isProgramBeta = (vendorFolder + @"\Edge Beta").ToLower().Contains(vendorFolder.ToLower());
                    var vendorFolderX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\Microsoft";
                    isProgramBetaX86 = (vendorFolderX86 + @"\Edge Beta").ToLower().Contains(vendorFolderX86.ToLower());
                }

                // Set by the first MSEDGE entry, so that entry is looked up under the plain
                // uninstall name and any later one under the name plus " Beta"; the order of names
                // in ExecutableName decides which is which.
                bool foundEdgeChromiumMSEDGE = false;
                foreach (string executableName in xmlProgram.ExecutableNames)
                {
                    // An entry containing lowercase beta is looked up under the uninstall name
                    // plus " Beta"; these matches are case-sensitive, unlike the upper-cased
                    // checks in GetProgramInstallationFolder.
                    if (executableName.Contains("beta") && (isProgramBeta || isProgramBetaX86))
                    {
                        GetProgramInstallationFolder(xmlProgram.UninstallRegistryName + " Beta", executableName, xmlProgram.MajorVersionNumber, xmlProgram.UninstallRegistryPublisher, out programInstallationFolder, out installedVersion, out versionIsSupported);
                    }
                    else if (executableName.Contains("MSEDGE") && (isProgramBeta || isProgramBetaX86))
                    {
                        if (foundEdgeChromiumMSEDGE == false)
                        {
                            GetProgramInstallationFolder(xmlProgram.UninstallRegistryName, executableName, xmlProgram.MajorVersionNumber, xmlProgram.UninstallRegistryPublisher, out programInstallationFolder, out installedVersion, out versionIsSupported);
                            foundEdgeChromiumMSEDGE = true;
                        }
                        else
                        {
                            GetProgramInstallationFolder(xmlProgram.UninstallRegistryName + " Beta", executableName, xmlProgram.MajorVersionNumber, xmlProgram.UninstallRegistryPublisher, out programInstallationFolder, out installedVersion, out versionIsSupported);
                        }
                    }
                    else
                    {
                        GetProgramInstallationFolder(xmlProgram.UninstallRegistryName, executableName, xmlProgram.MajorVersionNumber, xmlProgram.UninstallRegistryPublisher, out programInstallationFolder, out installedVersion, out versionIsSupported);
                    }

                    // If version is supported set new name.
                    if (versionIsSupported && executableName.Contains("MicrosoftEdge.EXE"))
                    {
                        // Legacy Edge and Chrome replace the name outright while the other
                        // branches append with " / "; for example a supported MSEDGE.EXE 90
                        // followed by IEXPLORE.EXE 11 gives "Microsoft Edge 90 / Internet Explorer
                        // 11".
                        productName = "Microsoft Edge " + installedVersion;
                        productLocation = programInstallationFolder;
                    }
                    else if (versionIsSupported && executableName.Contains("IEXPLORE.EXE"))
                    {
                        if (String.IsNullOrEmpty(productName))
                            productName = "Internet Explorer " + installedVersion;
                        else
                            productName += " / Internet Explorer " + installedVersion;

                        productLocation = programInstallationFolder;
                    }
                    else if (versionIsSupported && executableName.Contains("MSEDGE.EXE") && programInstallationFolder.Contains("Beta"))
                    {
                        // Tested before the plain MSEDGE.EXE branch because that one would also
                        // match a folder containing Beta and label it as stable Edge.
                        if (String.IsNullOrEmpty(productName))
                            productName = "Microsoft Edge Beta " + installedVersion;
                        else
                            productName += " / Microsoft Edge Beta " + installedVersion;

                        productLocation = programInstallationFolder;
                    }
                    else if (versionIsSupported && executableName.Contains("MSEDGE.EXE"))
                    {
                        if (String.IsNullOrEmpty(productName))
                            productName = "Microsoft Edge " + installedVersion;
                        else
                            productName += " / Microsoft Edge " + installedVersion;

                        productLocation = programInstallationFolder;
                    }

                    // A separate if chain, so Chrome names are tested even after an Edge or IE
                    // branch ran for the same entry.
                    if (versionIsSupported && executableName.Contains("chrome.exe"))
                    {
                        productName = "Google Chrome " + installedVersion;
                        productLocation = programInstallationFolder;
                    }
                    else if (versionIsSupported && executableName.Contains("chromebeta.exe"))
                    {
                        if (String.IsNullOrEmpty(productName))
                            productName = "Google Chrome Beta " + installedVersion;
                        else
                            productName += " / Google Chrome Beta " + installedVersion;

                        productLocation = programInstallationFolder;
                    }

                }

                // Once any supported entry named the product, the program counts as supported with
                // that name and folder; the single installed version is set to null since the name
                // can carry more than one version.
                if (!string.IsNullOrEmpty(productName))
                {
                    xmlProgram.Name = productName;
                    installedVersion = null;
                    versionIsSupported = true;
                    programInstallationFolder = productLocation;
                }

                foreach (XmlTask task in xmlProgram.XmlTask)
                {
                    // new Guid throws on a null or malformed id, which ends the whole call, so
                    // each task in the XML needs a GUID id. Both the support flag and Enabled come
                    // from the probe, so tasks of unsupported versions start disabled.
                    BaseTask myTask = new BaseTask
                    {
                        ProgramName = xmlProgram.Name,
                        SupportedMajorProgramVersions = xmlProgram.MajorVersionNumber == null ? new List<int>() : new List<int>(xmlProgram.MajorVersionNumber),
                        Id = new Guid(task.id),
                        Name = GetPropertytByUiCulture(task.Name),
                        NameForAnalyser = GetPropertytByUiCulture(task.NameForAnalyser),
                        Description = GetPropertytByUiCulture(task.Description),
                        InstalledProgramMajorVersionIsSupported = versionIsSupported,
                        Enabled = versionIsSupported,
                        InstalledVersion = installedVersion
                    };

                    try
                    {
                        myTask.IgnoreId = (BaseTask.IgnoreID)task.IgnoreId;
                    }
                    catch (Exception)
                    {
                        myTask.IgnoreId = BaseTask.IgnoreID.Default;
                    }

                    // Set before the SQLite paths are expanded, which read both values from the
                    // task.
                    myTask.AdditionalConfigFile = xmlProgram.AdditionalConfigFile;
                    myTask.ProgramInstallationFolder = programInstallationFolder;

                    if (task.ObjectsToDelete != null)
                    {
                        // The instance overload on BaseTask handles file-system objects; SQLite
                        // paths below go through the static overload with the File target type.
                        XmlFileSystemObject[] results = myTask.ReplaceKnownXMLTags(task.ObjectsToDelete);
                        myTask.PredefinedFileSystemObjects.AddRange(results);
                    }

                    List<XmlSqLiteToModifyObject> predefinedSqLiteQueries = new List<XmlSqLiteToModifyObject>();
                    if (task.SqLiteToModify != null)
                    {
                        foreach (XmlSqLiteToModifyObject sqLiteObject in task.SqLiteToModify)
                        {
                            // One source path can expand to several: folder macros such as
                            // %GOOGLECHROMEFOLDERS% yield the Chrome and Chrome Beta roots, and
                            // paths with * or ? are replaced by matching existing files; each
                            // result gets its own copy of the script.
                            var paths = ReplaceKnownXMLTags(sqLiteObject.Path, XmlFileSystemObjectType.File, myTask.ProgramInstallationFolder, myTask.AdditionalConfigFile);
                            foreach (string path in paths)
                            {
                                predefinedSqLiteQueries.Add(new XmlSqLiteToModifyObject
                                {
                                    Path = path,
                                    Script = sqLiteObject.Script

                                });
                            }
                        }
                        // Assigned only when the XML lists SQLite entries; otherwise the property
                        // keeps whatever BaseTask gives it.
                        myTask.SqLiteModifikationObjects = predefinedSqLiteQueries;
                    }

                    // ProcessName must be present, since Split on null throws; an empty string
                    // yields one empty name.
                    myTask.ProcessNames = new List<string>(xmlProgram.ProcessName.Split(';'));


                    myTask.UninstallRegistryName = xmlProgram.UninstallRegistryName;
                    myTask.UninstallRegistryPublisher = xmlProgram.UninstallRegistryPublisher;
                    myTask.OnlyShowIfInstalled = xmlProgram.OnlyShowIfInstalled;
                    myTask.InternetFileType = task.InternetFileType;
                    myTask.AllDeletableObjectsContainedOnSameDisk = myTask.AllDeletableObjectsContainedOnSameDisk;



                    // Checked only after the task is fully built, so a skipped task is neither
                    // registered in AllTasks nor returned.
                    if (!myTask.ProgramIsInstalled && myTask.OnlyShowIfInstalled)
                    {
                        // Skip task if program is not installed and onlyShowIfInstalled is checked.
                        continue;
                    }

                    // Registration happens once per call; a later call replaces the entries of the
                    // same task ids with the tasks it builds.
                    BaseTask.AllTasks[myTask.Id] = myTask;
                    toReturn.Add(myTask);
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Checks run in a fixed order: legacy Edge by its system app folder, Internet Explorer by
        /// executable lookup, then the uninstall registry by name and publisher. Outputs start as
        /// an empty folder, version 0 and unsupported, and the Edge and empty-publisher paths can
        /// return with those values.
        /// </summary>
        internal static void GetProgramInstallationFolder(string name, string executableName, int[] majorVersionNumbers, string uninstallRegistryPublisher, out string installLocation, out int? installedVersion, out bool versionIsSupported)
        {
            installLocation = string.Empty;
            versionIsSupported = false;
            installedVersion = 0;
            // A program without a major version list, as ToTaskList allows, supports no version.
            majorVersionNumbers = majorVersionNumbers ?? new int[0];
            ServiceInterface.WriteToLog("GetProgramInstallationFolder");

            // The product major part of ntdll.dll serves as the Windows major version; the legacy
            // Edge branch accepts only 10.
            FileVersionInfo windowsVersion = FileVersionInfo.GetVersionInfo(Path.Combine(Environment.SystemDirectory, "ntdll.dll"));

            // Upper-casing makes this match case-insensitive, so MicrosoftEdge.EXE from the XML
            // hits it, while MSEDGE.EXE does not because it lacks the MICROSOFT prefix.
            if (executableName.ToUpper().Contains("MICROSOFTEDGE.EXE"))
            {
                // These lines log each condition of the check below on its own, so a log shows
                // which one failed.
                if (windowsVersion.ProductMajorPart == 10) { ServiceInterface.WriteToLog("windowsVersion.ProductMajorPart == 10"); }
                if (File.Exists(@"C:\Windows\SystemApps\Microsoft.MicrosoftEdge_8wekyb3d8bbwe\MICROSOFTEDGE.EXE")) { ServiceInterface.WriteToLog("File.Exists(MICROSOFTEDGE.EXE)"); }
                if (File.Exists(@"C:\Windows\SystemApps\Microsoft.MicrosoftEdge_8wekyb3d8bbwe\AppxManifest.xml")) { ServiceInterface.WriteToLog("File.Exists(AppxManifest.xml)"); }


                if (windowsVersion.ProductMajorPart == 10 && File.Exists(@"C:\Windows\SystemApps\Microsoft.MicrosoftEdge_8wekyb3d8bbwe\MICROSOFTEDGE.EXE") && File.Exists(@"C:\Windows\SystemApps\Microsoft.MicrosoftEdge_8wekyb3d8bbwe\AppxManifest.xml"))
                {
                    // The manifest is parsed, its first child node is parsed again as an element,
                    // and the major part of its Version attribute is kept;
                    // Version="44.18362.449.0" gives 44. First throws if that element has no
                    // Version attribute.
                    installedVersion = new Version(XElement.Parse(XElement.Parse(File.ReadAllText(@"C:\Windows\SystemApps\Microsoft.MicrosoftEdge_8wekyb3d8bbwe\AppxManifest.xml")).FirstNode.ToString()).Attributes().First(q => q.Name == "Version").Value).Major;
                    ServiceInterface.WriteToLog("installedVersion = " + installedVersion);
                    installLocation = @"C:\Windows\SystemApps\Microsoft.MicrosoftEdge_8wekyb3d8bbwe";
                    // Supported means the major version appears in the program's
                    // MajorVersionNumber list.
                    if (majorVersionNumbers.Contains(installedVersion.Value))
                    {
                        versionIsSupported = true;
                        ServiceInterface.WriteToLog("versionIsSupported");
                    }
                }
                return;
            }

            if (executableName.ToUpper().Contains("IEXPLORE.EXE"))
            {
                // This lookup ignores the registry name and publisher passed in.
                RegistryHelper.RetrieveAppInfosViaExecutableName("IEXPLORE.EXE", new List<int>(majorVersionNumbers), out installLocation, out installedVersion, out versionIsSupported);
                return;
            }


            // Without a publisher the registry lookup is skipped and the defaults stand.
            if (string.IsNullOrEmpty(uninstallRegistryPublisher))
            {
                return;
            }

            // Here name already carries the " Beta" suffix when ToTaskList chose a beta lookup.
            RegistryHelper.RetrieveProductInstallPathFromRegistry(name, new List<int>(majorVersionNumbers), uninstallRegistryPublisher, out installLocation, out installedVersion, out versionIsSupported);
            return;
        }

        /// <remarks/>
        internal static XmlPrograms GetAllXmlPrograms()
        {
            // Deserializes the embedded manifest, the same source ToTaskList reads.
            return GetAllXmlPrograms(LoadSupportedProgramsFromResources());
        }

            /// <remarks/>
            private static XmlPrograms GetAllXmlPrograms(string xmlData)
        {
            // Declared outside the try so the finally block can close whichever reader was
            // created, including when deserialization throws; the exception is logged and then
            // rethrown unchanged.
            StringReader stringReader = null;
            XmlTextReader xmlTextReader = null;
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(XmlPrograms));

                stringReader = new StringReader(xmlData);
                xmlTextReader = new XmlTextReader(stringReader);
                return (XmlPrograms)xmlSerializer.Deserialize(xmlTextReader);
            }
            catch (Exception e)
            {
                Helper.LogException(e);

                throw;
            }
            finally
            {
                if (stringReader != null)
                {
                    stringReader.Close();
                }

                if (xmlTextReader != null)
                {
                    xmlTextReader.Close();
                }
            }
        }

        /// <remarks/>
        private static bool FindByAsteriskOrQuestionMark(string path)
        {
            // Used as a FindIndex predicate by ReplaceKnownXMLTags to find the next path still
            // holding a wildcard.
            return path.Contains("*") || path.Contains("?");
        }

        /// <summary>
        /// Reads the localized text for the current UI culture by reflection; de-DE reads de and
        /// ja-JP reads ja. A null object or a null text gives an empty string.
        /// </summary>
        private static string GetPropertytByUiCulture(object ofObject)
        {
            if (ofObject == null)
            {
                return string.Empty;
            }

            var currentCultureInfo = Thread.CurrentThread.CurrentUICulture;
            // The two-letter UI language name is used as a property name on the object. A culture
            // whose code has no matching property (only en, de, fr and ja exist on
            // XmlInternationalizedObject) falls back to en, the language of the neutral resources.
            string language = ofObject.GetType().GetProperty(currentCultureInfo.TwoLetterISOLanguageName) != null ? currentCultureInfo.TwoLetterISOLanguageName : "en";
            // InvokeMember with GetProperty reads the property named by language; the property
            // lookup is case-sensitive, which matches the lowercase two-letter codes.
            var value = ofObject.GetType().InvokeMember(language, BindingFlags.GetProperty, null, ofObject, new object[] { });
            if (value == null)
            {
                return string.Empty;
            }
            return value.ToString();
        }
    }
}
