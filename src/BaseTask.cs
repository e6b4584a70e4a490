/*
 * Models one cleanup task and the file-system targets it works on. Predefined and user-selected
 * objects are joined into one list. ReplaceKnownXMLTags then expands the tags in each path, using
 * the program installation folder and the additional config file, and records sizes.
 * ResolveTargetObjects keeps only objects that exist and turns folders into their files. Enabled,
 * the version fields and ReasonForNotAvailible decide whether the task can run and which message
 * explains why not. ConflictedBaseTask gathers the objects that one task shares with other tasks.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using FunctionCore.StringResources;
using System.ComponentModel;

namespace FunctionCore
{

    [Serializable()]
    public class BaseTask : ISerializable
    {
        /// <summary>
        /// Static dictionary keyed by task Guid, shared by every instance in the process; nothing
        /// in this class adds to it or reads from it.
        /// </summary>
        public static IDictionary<Guid, BaseTask> AllTasks = new Dictionary<Guid, BaseTask>();

        /// <summary>
        /// Immutable event payload that carries one progress text, fixed when it is constructed.
        /// </summary>
        public class TaskSendingProgressMessageEventArgs : EventArgs
        {
            private readonly string _message;

            public TaskSendingProgressMessageEventArgs(string message)
            {
                _message = message;
            }

            public string Message
            {
                get { return _message; }
            }
        }

        public List<BaseTask> ChildTasks { get; set; }

        public string Description { get; set; }

        public bool Enabled { get; set; }

        /// <summary>
        /// The base version always enables the task; derived tasks override it to work out
        /// availability themselves.
        /// </summary>
        public virtual void UpdateEnabledState()
        {
            Enabled = true;
        }

        public Guid Id { get; set; }

        public enum IgnoreID : int { Default, PasswordAndFormularFiles, Favorites, SiteSpecificData }
        /// <summary>
        /// contains Registry Key which should be ignored in some circumestances
        /// e.g. MRU files for Chrome and Firefox when erasing only favorites
        /// </summary>
        public IgnoreID IgnoreId { get; set; }

        public bool IsNotAvailibleInTrialPhase { get; set; }

        public bool IsNotAvailibleInBlueCon { get; set; }

        public string AdditionalConfigFile { get; set; }

        /// <summary>
        /// When true, ResolveTargetObjects keeps each existing folder as one entry instead of
        /// expanding it into its files.
        /// </summary>
        protected bool DoNotResolveTargetObjects;

        public List<string> ProcessNames { get; set; }

        public string Name { get; set; }

        public string NameForAnalyser { get; set; }

        public List<string> ExecutableNames;

        public BaseTask Parent { get; set; }

        public bool OverwriteWithZerosIfLocked { get; set; }

        /// <summary>
        /// Builds a new collection on every read, with predefined objects first and then
        /// user-selected ones, so adding to the result changes neither source. The constructor sets
        /// both lists non-null; if a setter assigns null, this getter throws.
        /// </summary>
        public Collection<XmlFileSystemObject> PredefinedAndUserTargetObjects
        {
            get
            {
                Collection<XmlFileSystemObject> targetObjects = new Collection<XmlFileSystemObject>();
                foreach (XmlFileSystemObject predefinedObject in PredefinedFileSystemObjects)
                    targetObjects.Add(predefinedObject);
                foreach (XmlFileSystemObject userObject in UserSelectedFileSystemObjects)
                    targetObjects.Add(userObject);

                return targetObjects;
            }
        }
        public List<XmlFileSystemObject> PredefinedFileSystemObjects { get; set; }

        public List<XmlSqLiteToModifyObject> SqLiteModifikationObjects { get; set; }

        public string ProgramName { get; set; }

        public string UninstallRegistryName { get; set; }

        public string UninstallRegistryPublisher { get; set; }

        public XmlInternetFileType InternetFileType;

        public string ProgramInstallationFolder;

        [DefaultValue(false)]
        public bool AllDeletableObjectsContainedOnSameDisk { get; set; }

        /// <summary>
        /// true if installation folder is set
        /// </summary>
        public bool ProgramIsInstalled { get { return !String.IsNullOrEmpty(ProgramInstallationFolder); } }

        public int? InstalledVersion;

        public bool OnlyShowIfInstalled;

        /// <summary>
        /// Nullable int ToString gives an empty string when no version is set, so the message then
        /// shows only the program name and a trailing space.
        /// </summary>
        public string DisplayProgramVersion
        {
            get
            {
                return InstalledVersion.ToString();
            }
        }

        /// <summary>
        /// The checks run in a fixed order: trial restriction, then BlueCon, then unsupported
        /// version, and finally the admins-only text. For example, a trial-restricted task whose
        /// version is also unsupported reports only the trial message while the product is in
        /// trial.
        /// </summary>
        public string ReasonForNotAvailible
        {
            get
            {
                if (IsNotAvailibleInTrialPhase && Constants.RegistrationData.pbIsTrial)
                    return Strings.FunctionNotAvailibleInTrialVersion;
                else if (IsNotAvailibleInBlueCon)
                    return Strings.TaskOnlyEnabledForLive;
                else if (!InstalledProgramMajorVersionIsSupported)
                    return string.Format(Strings.ProgramIsNotSupported, this.ProgramName + " " + this.DisplayProgramVersion);

                return Strings.TaskOnlyEnabledForAdmins;
            }
        }

        /// <summary>
        /// Recomputed on every read: a List copy of the user selection is passed to
        /// XmlFileSystemObject.RetrieveExistingObjects.
        /// </summary>
        public Collection<XmlFileSystemObject> ResolvedUserSelectObjects
        {
            get
            {
                return XmlFileSystemObject.RetrieveExistingObjects(new List<XmlFileSystemObject>(UserSelectedFileSystemObjects));
            }
        }

        /// <summary>
        /// Checks predefined objects first, then user objects, and returns the first result whose
        /// CheckResult is false. A success result is built only when every object passes or there
        /// are no objects.
        /// </summary>
        public virtual XmlFileSystemObject.SecureDeletionCheckResult CanBeSecurelyDeleted
        {
            get
            {
                foreach (XmlFileSystemObject targetObject in PredefinedAndUserTargetObjects)
                {
                    XmlFileSystemObject.SecureDeletionCheckResult checkResult = targetObject.CanBeSafelyDeleted();
                    if (!checkResult.CheckResult)
                        return checkResult;
                }
                return new XmlFileSystemObject.SecureDeletionCheckResult() { CheckResult = true };
            }
        }

        /// <summary>
        /// An object matches only when both its object type and its disk type are equal to the ones
        /// requested; a null selection counts as no match.
        /// </summary>
        public bool ContainsUserSelectedObjectOfType(XmlFileSystemObjectType typeToSearch, XmlDiskType diskTypeToSearch)
        {
            if (UserSelectedFileSystemObjects == null)
                return false;
            foreach (XmlFileSystemObject selectedObject in UserSelectedFileSystemObjects)
            {
                if (selectedObject.ObjectType == typeToSearch && selectedObject.DiskType == diskTypeToSearch)
                    return true;
            }
            return false;
        }

        public bool ShowWhatToDelete { get; set; }

        public List<int> SupportedMajorProgramVersions { get; set; }

        public string TargetForFileMove { get; set; }

        public bool SaveTotalEraseReport { get; set; }

        public Collection<XmlFileSystemObject> UserSelectedFileSystemObjects { get; set; }

        /// <summary>
        /// Defaults to true, so ReasonForNotAvailible skips the unsupported-version message unless
        /// something sets this to false.
        /// </summary>
        public bool InstalledProgramMajorVersionIsSupported = true;

        /// <summary>
        /// Only the two target lists and ChildTasks are created here; SqLiteModifikationObjects,
        /// ProcessNames, ExecutableNames and SupportedMajorProgramVersions stay null until
        /// assigned.
        /// </summary>
        public BaseTask()
        {
            UserSelectedFileSystemObjects = new Collection<XmlFileSystemObject>();
            PredefinedFileSystemObjects = new List<XmlFileSystemObject>();
            ChildTasks = new List<BaseTask>();
            Enabled = true;
        }
        //Implement this method to serialize data. The method is called on serialization.
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Name is the only value written into the serialization info.
            info.AddValue("Name", Name);
        }

        /// <summary>
        /// Gets the tag-expanded objects, skips those that do not exist, and drops any type other
        /// than registry key, folder or file. Registry keys and files are added without a duplicate
        /// check. Folders either stay as one entry or expand to their files, which are added only
        /// if not already in the list, judged by XmlFileSystemObject equality.
        /// </summary>
        public List<XmlFileSystemObject> ResolveTargetObjects()
        {
            List<XmlFileSystemObject> objects = new List<XmlFileSystemObject>();
            var xmlSystemObjects = ReplaceKnownXMLTags(PredefinedAndUserTargetObjects);
            foreach (var xmlSystemObject in xmlSystemObjects)
            {
                if (!xmlSystemObject.ObjectExists)
                    continue;
                switch (xmlSystemObject.ObjectType)
                {
                    case XmlFileSystemObjectType.RegistryKey:
                        objects.Add(xmlSystemObject);
                        break;
                    case XmlFileSystemObjectType.Folder:
                        {
                            if (this.DoNotResolveTargetObjects)
                            {
                                if (!objects.Contains(xmlSystemObject))
                                    objects.Add(xmlSystemObject);
                                break;
                            }
                            // The second argument passes the negation of the folder's
                            // DoNotDeleteRoot flag.
                            var filesOfFolder = Helper.GetFilesOfFoldersRecursive(
                                xmlSystemObject.ObjectPath, !xmlSystemObject.DoNotDeleteRoot, false);
                            objects.AddRange(from fileOfFolder in filesOfFolder
                                             where (!objects.Contains(fileOfFolder))
                                             select fileOfFolder);
                            break;
                        }
                    case XmlFileSystemObjectType.File:
                        objects.Add(xmlSystemObject);
                        break;
                    default:
                        break;
                }
            }
            return objects;
        }

        /// <summary>
        /// Default does nothing; derived tasks can override it to add names to their selection.
        /// </summary>
        public virtual void AddObjectNamesToSelectedObjects(string[] objectsToAdd)
        {
        }

        /// <summary>
        /// One input object can expand to several paths or to none. Each new object copies the type
        /// and the DoNotDeleteRoot flag of its source, and the results keep the input order. Sizes
        /// are read for files with FileInfo.Length and for folders with Helper.GetDirectorySize.
        /// Any exception while reading a size is swallowed, so that object keeps its unset Size.
        /// </summary>
        internal XmlFileSystemObject[] ReplaceKnownXMLTags(IEnumerable<XmlFileSystemObject> objectsToProcess)
        {
            List<XmlFileSystemObject> systemObjects = new List<XmlFileSystemObject>();
            foreach (var systemObjectToProcess in objectsToProcess)
            {
                List<XmlFileSystemObject> newSystemObjects = new List<XmlFileSystemObject>();
                foreach (var newObjectName in
                    XmlPrograms.ReplaceKnownXMLTags(systemObjectToProcess.ObjectPath,
                        systemObjectToProcess.ObjectType, this.ProgramInstallationFolder,
                        this.AdditionalConfigFile))
                {
                    newSystemObjects.Add(new XmlFileSystemObject(newObjectName,
                        systemObjectToProcess.ObjectType, systemObjectToProcess.DoNotDeleteRoot));
                }
                foreach (var newSystemObject in newSystemObjects)
                {
                    if (newSystemObject.ObjectType == XmlFileSystemObjectType.File)
                        try
                        {
                            newSystemObject.Size = new System.IO.FileInfo(newSystemObject.ObjectPath).Length;
                        }
                        catch (System.IO.DirectoryNotFoundException)
                        {
                        }
                        catch (System.IO.FileNotFoundException)
                        {
                        }
                        catch
                        {
                        }
                    else if (newSystemObject.ObjectType == XmlFileSystemObjectType.Folder)
                        try
                        {
                            newSystemObject.Size = Helper.GetDirectorySize(newSystemObject.ObjectPath, false);
                        }
                        catch (System.IO.DirectoryNotFoundException)
                        {
                        }
                        catch (System.IO.FileNotFoundException)
                        {
                        }
                        catch
                        {
                        }
                }
                systemObjects.AddRange(newSystemObjects);
            }
            return systemObjects.ToArray();
        }

        /// <summary>
        /// PRE searching after objects which are conflicted
        /// POST finding a ConflictedXMLObject
        /// </summary>
        public virtual ConflictedBaseTask CheckForConflictsOfTask(Collection<BaseTask> whereToSearch)
        {
            // The base task reports no conflicts: the returned object has null collections, so
            // HasConflicts is false.
            return new ConflictedBaseTask();
        }

    }

    /// <summary>
    /// Both collections are created on first add, so SourceConflictedSystemObjects and
    /// TargetsOfConflict return null until something is recorded.
    /// </summary>
    public class ConflictedBaseTask
    {
        Collection<XmlFileSystemObject> _sourceConflictedSystemObjects;
        Dictionary<BaseTask, Collection<XmlFileSystemObject>> _targetsOfConflict;

        public BaseTask SourceConflictBaseTask;

        public Collection<XmlFileSystemObject> SourceConflictedSystemObjects
        {
            get { return _sourceConflictedSystemObjects; }
        }

        /// <summary>
        /// Treats a dictionary that was never created the same as an empty one.
        /// </summary>
        public bool HasConflicts
        {
            get
            {
                if (TargetsOfConflict == null)
                    return false;
                return TargetsOfConflict.Count > 0;
            }
        }

        public Dictionary<BaseTask, Collection<XmlFileSystemObject>> TargetsOfConflict
        {
            get { return _targetsOfConflict; }
        }

        public void AddSourceConflictedSystemObject(XmlFileSystemObject objectToAdd)
        {
            if (_sourceConflictedSystemObjects == null)
                _sourceConflictedSystemObjects = new Collection<XmlFileSystemObject>();
            // Duplicates are skipped, judged by XmlFileSystemObject equality.
            if (!_sourceConflictedSystemObjects.Contains(objectToAdd))
                _sourceConflictedSystemObjects.Add(objectToAdd);
        }

        /// <summary>
        /// A task not seen before always gets a new collection holding the object, even if another
        /// task already lists that object. For a known task, the object is added only if no task's
        /// collection contains it yet. For example: X added for A, then X for B gives A:[X], B:[X];
        /// after that, X for A or B again changes nothing.
        /// </summary>
        public void AddTargetofConflict(BaseTask taskConflicted,
             XmlFileSystemObject fileSystemObjectConflicted)
        {
            if (_targetsOfConflict == null)
                _targetsOfConflict = new Dictionary<BaseTask, Collection<XmlFileSystemObject>>();
            if (!_targetsOfConflict.ContainsKey(taskConflicted))
                _targetsOfConflict.Add(taskConflicted,
                    new Collection<XmlFileSystemObject>() { fileSystemObjectConflicted });
            else
            {
                bool bFileSystemObjectAlreadyAdded = false;
                foreach (Collection<XmlFileSystemObject> collisionObjects in _targetsOfConflict.Values)
                {
                    if (collisionObjects.Contains(fileSystemObjectConflicted))
                        bFileSystemObjectAlreadyAdded = true;
                }
                if (!bFileSystemObjectAlreadyAdded)
                    _targetsOfConflict[taskConflicted].Add(fileSystemObjectConflicted);
            }
        }
    }
}
