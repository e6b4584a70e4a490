using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FunctionCore;

[Serializable()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/XmlPrograms.xsd")]
                public class XmlFileSystemObject
{
    
    private string objectPathField;
    
    private XmlFileSystemObjectType objectTypeField;
    
    private bool doNotDeleteRootField;
    
    private long sizeField;
    
    private string readableSizeStringField;
    
    private string objectNameField;
    
    private long startClusterField;
    
    private int driveNumberField;
    
    private int regionNumberField;
    
    private bool objectIsDisabledField;
    
    private string fileSystemField;
    
    private bool isSystemDriveField;
    
    private bool isActivField;
    
    private bool isPageFileDriveField;
    
    private string serialNumberField;
    
    private string vendorNameField;
    
    private string revisionField;
    
    private string objectMnemonicNameField;
    
    private string commentTextField;
    
    private int diskIdField;
    
    private XmlDiskType diskTypeField;
    
    private XmlBusType busTypeField;
    
    private bool isUneraseableField;
    
    private bool isReparsePointField;
    
    private bool isOnlyDestructableOfflineField;
    
    private int regionIdField;
    
    public string ObjectPath {
        get {
            return this.objectPathField;
        }
        set {
            this.objectPathField = value;
        }
    }
    
    public XmlFileSystemObjectType ObjectType {
        get {
            return this.objectTypeField;
        }
        set {
            this.objectTypeField = value;
        }
    }
    
    public bool DoNotDeleteRoot {
        get {
            return this.doNotDeleteRootField;
        }
        set {
            this.doNotDeleteRootField = value;
        }
    }
    
    public long Size {
        get {
            return this.sizeField;
        }
        set {
            this.sizeField = value;
        }
    }
    
    public string ReadableSizeString {
        get {
            return this.readableSizeStringField;
        }
        set {
            this.readableSizeStringField = value;
        }
    }
    
    public string ObjectName {
        get {
            return this.objectNameField;
        }
        set {
            this.objectNameField = value;
        }
    }
    
    public long StartCluster {
        get {
            return this.startClusterField;
        }
        set {
            this.startClusterField = value;
        }
    }
    
    public int DriveNumber {
        get {
            return this.driveNumberField;
        }
        set {
            this.driveNumberField = value;
        }
    }
    
    public int RegionNumber {
        get {
            return this.regionNumberField;
        }
        set {
            this.regionNumberField = value;
        }
    }
    
    public bool ObjectIsDisabled {
        get {
            return this.objectIsDisabledField;
        }
        set {
            this.objectIsDisabledField = value;
        }
    }
    
    public string FileSystem {
        get {
            return this.fileSystemField;
        }
        set {
            this.fileSystemField = value;
        }
    }
    
    public bool IsSystemDrive {
        get {
            return this.isSystemDriveField;
        }
        set {
            this.isSystemDriveField = value;
        }
    }
    
    public bool IsActiv {
        get {
            return this.isActivField;
        }
        set {
            this.isActivField = value;
        }
    }
    
    public bool IsPageFileDrive {
        get {
            return this.isPageFileDriveField;
        }
        set {
            this.isPageFileDriveField = value;
        }
    }
    
    public string SerialNumber {
        get {
            return this.serialNumberField;
        }
        set {
            this.serialNumberField = value;
        }
    }
    
    public string VendorName {
        get {
            return this.vendorNameField;
        }
        set {
            this.vendorNameField = value;
        }
    }
    
    public string Revision {
        get {
            return this.revisionField;
        }
        set {
            this.revisionField = value;
        }
    }
    
    public string ObjectMnemonicName {
        get {
            return this.objectMnemonicNameField;
        }
        set {
            this.objectMnemonicNameField = value;
        }
    }
    
    public string CommentText {
        get {
            return this.commentTextField;
        }
        set {
            this.commentTextField = value;
        }
    }
    
    public int DiskId {
        get {
            return this.diskIdField;
        }
        set {
            this.diskIdField = value;
        }
    }
    
    public XmlDiskType DiskType {
        get {
            return this.diskTypeField;
        }
        set {
            this.diskTypeField = value;
        }
    }
    
    public XmlBusType BusType {
        get {
            return this.busTypeField;
        }
        set {
            this.busTypeField = value;
        }
    }
    
    public bool IsUneraseable {
        get {
            return this.isUneraseableField;
        }
        set {
            this.isUneraseableField = value;
        }
    }
    
    public bool IsReparsePoint {
        get {
            return this.isReparsePointField;
        }
        set {
            this.isReparsePointField = value;
        }
    }
    
    public bool IsOnlyDestructableOffline {
        get {
            return this.isOnlyDestructableOfflineField;
        }
        set {
            this.isOnlyDestructableOfflineField = value;
        }
    }

    public int RegionId
    {
        get
        {
            return this.regionIdField;
        }
        set
        {
            regionIdField = value;
        }
    }

    public override int GetHashCode() {
        // Built from what Equals compares, so equal objects share a hash code.
        return ObjectType == XmlFileSystemObjectType.Disk || ObjectType == XmlFileSystemObjectType.Region ? DiskId : (ObjectPath ?? string.Empty).GetHashCode();
    }
    
    private void StoreObjectNameFromPath(string path) {
        try {
            switch (ObjectType) {
                case XmlFileSystemObjectType.File:
                    if (System.IO.File.Exists(path) == false) {
                        return;
                    }
                    
                    System.IO.FileInfo info = new System.IO.FileInfo(path);
                    ObjectName = info.Name;
                    break;
                case XmlFileSystemObjectType.Folder:
                    if (System.IO.Directory.Exists(path) == false) {
                        return;
                    }
                
                    System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(path);
                    ObjectName = dirInfo.Name;
                    break;
            }
        }
        catch (System.Exception) {
            
        }
    }

    public static XmlFileSystemObject GetRegionByDriveLetter(char driveLetter) {
        var allregions = ManagedMethods.GetDrivesAndRegions(true, true, false, false);
            
        foreach (XmlFileSystemObject region in allregions)
        {
            if (region.ObjectType == XmlFileSystemObjectType.Region && region.ObjectMnemonicName.Length > 0) {
                if(region.ObjectMnemonicName[0].ToString().ToUpper().Equals(driveLetter.ToString().ToUpper())) {
                    return region;
                }
            }
        }
        return null;
    }
    
    public XmlFileSystemObject(string objectPath, XmlFileSystemObjectType objectType) {
        this.ObjectPath = objectPath;
        this.ObjectType = objectType;
        this.StoreObjectNameFromPath(objectPath);
    }
    
    public XmlFileSystemObject(string objectPath, XmlFileSystemObjectType objectType, long size) {
        this.Size = size;
        this.ObjectPath = objectPath;
        this.ObjectType = objectType;
        this.StoreObjectNameFromPath(objectPath);
    }
    
    public XmlFileSystemObject(string objectPath, XmlFileSystemObjectType objectType, bool doNotDeleteRoot, long size) {
        this.Size = size;
        this.ObjectPath = objectPath;
        this.ObjectType = objectType;
        this.doNotDeleteRootField = doNotDeleteRoot;
        this.StoreObjectNameFromPath(objectPath);
    }
    
    public XmlFileSystemObject(string objectPath, XmlFileSystemObjectType objectType, bool doNotDeleteRoot) {
        this.ObjectPath = objectPath;
        this.ObjectType = objectType;
        this.doNotDeleteRootField = doNotDeleteRoot;
        this.StoreObjectNameFromPath(objectPath);
    }

    public XmlFileSystemObject() {
    }
    
    public struct SecureDeletionCheckResult {
        public string Message;
        public bool CheckResult;
    }

    public SecureDeletionCheckResult CanBeSafelyDeleted() {
        return new SecureDeletionCheckResult() {
            CheckResult = true,
            Message = ""
        };
    }

    public SecureDeletionCheckResult CanBeSafelyDeleted(List<XmlFileSystemObject> allDrives) {
        return new SecureDeletionCheckResult() {
            CheckResult = true
        };
    }

    /// <summary>
    /// this function looks up the region (partition) that holds this file or folder
    /// </summary>
    /// <returns>the region of the object; null if none was found</returns>
    public XmlFileSystemObject GetRegionOfObject() {
        try {
            if (string.IsNullOrEmpty(ObjectPath)) {
                return null;
            }
            string root = System.IO.Path.GetPathRoot(ObjectPath);
            if (ObjectType != XmlFileSystemObjectType.File && ObjectType != XmlFileSystemObjectType.Folder) {
                return null;
            }
            foreach (XmlFileSystemObject region in ManagedMethods.GetDrivesAndRegions(true, true, false, false)) {
                if (region.ObjectType == XmlFileSystemObjectType.Region && region.ObjectMnemonicName.Length > 0) {
                    if (region.ObjectMnemonicName[0].ToString().ToUpper().Equals(root[0].ToString().ToUpper())) {
                        return region;
                    }
                }
            }
        }
        catch (System.Exception) {
            return null;
        }
        return null;
    }

    /// <summary>
    /// this function filters out objects that do not exist in onse listing
    /// </summary>
    /// <param name="objectsToResolve">the list of objects that should be filtered out</param>
    /// <returns>the list of existing objects</returns>
    public static System.Collections.ObjectModel.Collection<XmlFileSystemObject> RetrieveExistingObjects(List<XmlFileSystemObject> objectsToResolve) {
        var resultList = new System.Collections.ObjectModel.Collection<XmlFileSystemObject>();

        foreach (XmlFileSystemObject fsObject in objectsToResolve) {
            if (fsObject.ObjectExists == false) {
                ServiceInterface.WriteToLog(string.Format("object {0} {1} is missing!",
                                                            fsObject.ObjectPath,
                                                            fsObject.ObjectName));
                continue;
            }

            resultList.Add(fsObject);
        }
        return resultList;
    }
    /// <summary>
    /// this function wraps together the given objects into a string to be passed in command lines to external applications
    /// </summary>
    /// <param name="typesToInclude">only list the objects with the specified XmlObjectType e.g. only list objects with this object type as argument: XmlFileSystemObjectType.Folder</param>
    public static string CreateListForSafeEraseEngine(List<XmlFileSystemObject> objects, XmlFileSystemObjectType[] typesToInclude, bool overwriteWithZerosIfLocked) {
        //convert array to list

        Collection<XmlFileSystemObjectType> types = new Collection<XmlFileSystemObjectType>(typesToInclude);

        List<XmlFileSystemObject> allDrives = ManagedMethods.GetDrivesAndRegions(false, false, false, false);
        System.Text.StringBuilder builder = new System.Text.StringBuilder();

        foreach (XmlFileSystemObject currentObject in objects) {
            if (types.Contains(currentObject.ObjectType) == false) {
                continue;
            }
            
            ServiceInterface.WriteToLog(string.Format("processing object {0} {1}", currentObject.ObjectPath, currentObject.ObjectName));
            
            
            string resultPath = currentObject.ObjectPath;

            //add an artficial escape sequence so that the file system managed can detect that this is a registry key
            if (currentObject.ObjectType == XmlFileSystemObjectType.RegistryKey) {
                resultPath = resultPath.Insert(0, "@");
            }
            //add an artificial escape sequence so that the filesystem managment can detect that this is a reparse point
            if (currentObject.ObjectType == XmlFileSystemObjectType.Folder) {
                if(currentObject.IsReparsePoint) {
                    //add an artificial escaoe sequence so that the filesystem managment can detect that this is a reparse point
                    resultPath = resultPath.Insert(0, "\"");
                }
                //add a backslash after the path for correct handling of nested folders
                resultPath = resultPath.Insert(resultPath.Length, "\\");
            }

            if(CheckIfObjectIsOnSSD(currentObject, allDrives)) {
                resultPath = resultPath.Insert(0, "^");
            }
            

            builder.Append("|");
            builder.Append(resultPath);                    
         }
         return builder.ToString().TrimStart(new char[] { '|' });            
    }
    /// <summary>
    /// This function checks if an object is persisted on ssd storage
    /// </summary>
    /// <returns>True: when the object ist on a SSD; otherwhise false</returns>
    private static bool CheckIfObjectIsOnSSD (XmlFileSystemObject objectToCheck, IEnumerable<XmlFileSystemObject> listOfAllDrives) {
        
        if(string.IsNullOrEmpty(objectToCheck.ObjectPath)) {
            return false;
        }

        if (objectToCheck.ObjectType != XmlFileSystemObjectType.File && objectToCheck.ObjectType != XmlFileSystemObjectType.Folder) {
            return false;
        }
        
        foreach (XmlFileSystemObject drive in listOfAllDrives) {
            if(string.IsNullOrEmpty(drive.ObjectMnemonicName)) {
                continue; 
            }
                
            if(drive.ObjectType != XmlFileSystemObjectType.Region) {
                continue;
            }

            if (drive.ObjectMnemonicName[0].ToString().ToUpper().Equals(objectToCheck.ObjectPath[0].ToString().ToUpper())) {
                    
                if (drive.DiskType == XmlDiskType.SSD) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// this function checks if another object is containt within this one
    /// </summary>
    /// <param name="obj">the object to test</param>
    /// <returns>true: contained; false: not contained</returns>
    public bool Contains(XmlFileSystemObject obj) {
        if(obj == null) {
            return false;
        }
        
        if (ObjectType == XmlFileSystemObjectType.Disk) {
            if (obj.ObjectType == XmlFileSystemObjectType.Region) {
                var regions = ManagedMethods.GetRegionsOfDisk(DiskId);
                foreach (XmlFileSystemObject region in regions) {
                    if (region.Equals(obj)) {
                        return true;
                    }
                }
            }
        }
        if (ObjectType == XmlFileSystemObjectType.Disk) {
            if (obj.ObjectType == XmlFileSystemObjectType.File || obj.ObjectType == XmlFileSystemObjectType.Folder) {
                var regions = ManagedMethods.GetRegionsOfDisk(DiskId);
                foreach (XmlFileSystemObject region in regions) {
                    if (region.ObjectMnemonicName.Length > 0) {
                        if (region.ObjectMnemonicName.Equals(System.IO.Path.GetPathRoot(obj.ObjectPath))) {
                            return true;
                        }
                    }
                }
            }
        }
        if(ObjectType == XmlFileSystemObjectType.Region) { 
            if (obj.ObjectType == XmlFileSystemObjectType.File || obj.ObjectType == XmlFileSystemObjectType.Folder) {
                if (ObjectMnemonicName.Length > 0) {
                    if (ObjectMnemonicName.Equals(System.IO.Path.GetPathRoot(obj.ObjectPath))) {
                        return true;
                    }
                }                
            }
        }

        return false;
    }

    public override bool Equals(object obj) {
        if (obj is not XmlFileSystemObject fsObject) {
            return false;
        }

        if (fsObject.ObjectType == XmlFileSystemObjectType.Disk && this.ObjectType == XmlFileSystemObjectType.Disk) {
            return this.SerialNumber.Equals(fsObject.SerialNumber) && this.DiskId == fsObject.DiskId;
        }
        if (fsObject.ObjectType == XmlFileSystemObjectType.Region && this.ObjectType == XmlFileSystemObjectType.Region) {
            bool serialNumbersMatch = true;
            if (SerialNumber != null) {
                serialNumbersMatch = this.SerialNumber.Equals(fsObject.SerialNumber);
            }
            return serialNumbersMatch && this.StartCluster == fsObject.StartCluster && this.DiskId == fsObject.DiskId;
        }
        if (fsObject.ObjectType == XmlFileSystemObjectType.File && this.ObjectType == XmlFileSystemObjectType.File) {
            return this.ObjectPath.Equals(fsObject.ObjectPath);
        }
        if (fsObject.ObjectType == XmlFileSystemObjectType.Folder && this.ObjectType == XmlFileSystemObjectType.Folder) {
            return this.ObjectPath.Equals(fsObject.ObjectPath);
        }
        if (fsObject.ObjectType == XmlFileSystemObjectType.RegistryKey && this.ObjectType == XmlFileSystemObjectType.RegistryKey) {
            return this.ObjectPath.Equals(fsObject.ObjectPath);
        }
        return false;
    }
    
    public bool ObjectExists {
        get {
            switch (ObjectType) {
                case XmlFileSystemObjectType.Disk:
                    var disks = ManagedMethods.GetDrivesAndRegions(false, false, false, false);
                    foreach (XmlFileSystemObject disk in disks)
                    {
                        if (disk.Equals(this)) {
                            return true;
                        }
                    }
                    break;
                case XmlFileSystemObjectType.File:
                    return System.IO.File.Exists(this.ObjectPath);
                case XmlFileSystemObjectType.Region:
                    var regions = ManagedMethods.GetDrivesAndRegions(false, false, false, false);
                    foreach (XmlFileSystemObject region in regions)
                    {
                        if (region.Equals(this)) {
                            return true;
                        }
                    }
                    break;
                case XmlFileSystemObjectType.RegistryKey:
                    return Helper.CheckIfRegKeyExists(this.ObjectPath);
                case XmlFileSystemObjectType.Folder:
                    return System.IO.Directory.Exists(ObjectPath);
            }
            return false;
        }
    }
}
