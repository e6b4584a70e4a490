#region Using Directives

using FunctionNative;
using System.Collections.Generic;

#endregion Using Directives

namespace FunctionCore
{
    /// <summary>
    /// Turns the engine's drive list into XmlFileSystemObjects: each disk followed by its regions.
    /// </summary>
    public static class ManagedMethods
    {
        #region Public Methods

        /// <summary>
        /// Returns one Disk object per engine drive, each followed by its Region objects.
        /// </summary>
        /// <param name="refreshDrives">if set to <c>true</c> the engine reads its drive list anew first</param>
        /// <param name="forDriveLetterLookup">set by callers that look a region up by its drive letter; the list is the same</param>
        /// <param name="includeHiddenRegions">set by no caller; the list is the same</param>
        /// <param name="includeUnmountedRegions">set by no caller; the list is the same</param>
        public static List<XmlFileSystemObject> GetDrivesAndRegions(bool refreshDrives, bool forDriveLetterLookup, bool includeHiddenRegions, bool includeUnmountedRegions)
        {
            if (refreshDrives)
            {
                AgentFunctions.RefreshDrives();
            }
            var drivesAndRegions = new List<XmlFileSystemObject>();
            uint driveCount = AgentFunctions.GetDriveCount();
            for (uint diskId = 0; diskId < driveCount; diskId++)
            {
                NativeMethods.DRIVE_PROPERTY drive = AgentFunctions.GetDriveProperty(diskId);
                drivesAndRegions.Add(new XmlFileSystemObject
                {
                    ObjectType = XmlFileSystemObjectType.Disk,
                    DiskId = (int)diskId,
                    DriveNumber = (int)diskId,
                    SerialNumber = drive.szSerialNumber ?? string.Empty,
                    ObjectName = drive.szVendorName,
                    DiskType = drive.bIsSSD ? XmlDiskType.SSD : XmlDiskType.HDD,
                    Size = drive.llSize
                });
                drivesAndRegions.AddRange(GetRegionsOfDisk((int)diskId));
            }
            return drivesAndRegions;
        }

        /// <summary>
        /// Returns the Region objects of one disk.
        /// </summary>
        public static List<XmlFileSystemObject> GetRegionsOfDisk(int diskId)
        {
            var regions = new List<XmlFileSystemObject>();
            NativeMethods.DRIVE_PROPERTY drive = AgentFunctions.GetDriveProperty((uint)diskId);
            uint regionCount = AgentFunctions.GetDriveRegionsCount((uint)diskId);
            for (uint regionNumber = 0; regionNumber < regionCount; regionNumber++)
            {
                NativeMethods.REGION_PROPERTY region = AgentFunctions.GetRegionProperty((uint)diskId, regionNumber);
                regions.Add(new XmlFileSystemObject
                {
                    ObjectType = XmlFileSystemObjectType.Region,
                    DiskId = diskId,
                    DriveNumber = diskId,
                    RegionNumber = (int)regionNumber,
                    SerialNumber = drive.szSerialNumber ?? string.Empty,
                    DiskType = drive.bIsSSD ? XmlDiskType.SSD : XmlDiskType.HDD,
                    StartCluster = region.llStartCluster,
                    ObjectMnemonicName = region.szMnemonicName ?? string.Empty,
                    ObjectName = region.szMnemonicName,
                    Size = region.llSize
                });
            }
            return regions;
        }

        #endregion Public Methods
    }
}
