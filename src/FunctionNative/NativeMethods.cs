/*
 * Declares the native calls and the records that cross the boundary with the erase engine, plus
 * three user32 window calls. Drives and regions are addressed by disk id and region number,
 * bounded by the counts from GetDriveCountIntern and GetDriveRegionsCountIntern. Their properties
 * come back as pointers to DRIVE_PROPERTY and REGION_PROPERTY records. The erase and analysis
 * calls take an EngineCallback, directly or inside _ERASEFREESPACE_PARAM, and most also take an
 * ESafeEraseMethode.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace FunctionNative
{
    /// <summary>
    /// P/Invoke declarations of the native erase engine (EraseEngine.dll) and the few user32
    /// window functions the library calls. Records are sequential with fixed-size UTF-16 strings,
    /// so Marshal.DestroyStructure frees nothing the engine owns.
    /// </summary>
    public static class NativeMethods
    {
        #region Private Fields

        /// <summary>
        /// One constant names the library for every engine import. The loader resolves it by file
        /// name at the first call, so EraseEngine.dll has to be findable on the DLL search path
        /// then.
        /// </summary>
        private const string EngineDll = "EraseEngine.dll";

        #endregion Private Fields

        #region Public Delegates

        /// <summary>
        /// Progress hook of every engine operation: param0 points at the operation's record.
        /// Returning 0 stops the operation.
        /// </summary>
        public delegate int EngineCallback(IntPtr param0);

        #endregion Public Delegates

        #region Public Enums

        /// <summary>
        /// The overwrite methods, one for each security level.
        /// </summary>
        public enum ESafeEraseMethode
        {
            /// <summary>
            /// OverwriteWithZeros is 0, and each following member is one more, up to
            /// HighestSecurity at 5. The engine receives these numbers, so inserting or reordering
            /// members changes which method it runs.
            /// </summary>
            OverwriteWithZeros,
            LowestSecurity,
            LowSecurity,
            MediumSecurity,
            HighSecurity,
            HighestSecurity
        }

        #endregion Public Enums

        #region Public Structs

        /// <summary>
        /// Read from the pointer GetDrivePropertyIntern returns. Each ByValTStr field embeds 260
        /// UTF-16 units, 520 bytes, in the record, and the string read back ends at the first null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DRIVE_PROPERTY
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szSerialNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szVendorName;
            /// <summary>
            /// A bool field marshals by default as a 4-byte Win32 BOOL, so the engine's record must
            /// use that width here.
            /// </summary>
            public bool bIsSSD;
            /// <summary>
            /// With default packing this long sits at offset 1048. The two strings end at 1040, the
            /// BOOL takes 1040–1043, and 4 bytes of padding align the long.
            /// </summary>
            public long llSize;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct REGION_PROPERTY
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szMnemonicName;
            /// <summary>
            /// No padding is needed here: the 520-byte name ends on an 8-byte boundary, so this
            /// long sits at 520 and llSize at 528.
            /// </summary>
            public long llStartCluster;
            public long llSize;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ANALYZE_CALLBACK
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szFilename;
            public int iProgress;
            public ulong ullFoundCount;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct LISTEARSE_CALLBACK
        {
            public long llItemDoneSize;
            public long llTotalBytesA;
            public int eProcessStep;
            public uint dwWin32Error;
            public int iPassCurr;
            public int iPassTotal;
            public int iItemCurr;
            public int iItemTotal;
            public int iProgress;
            public int iTimeRemain;
            public bool bIsItemFound;
            public bool bIsItemDone;
            public bool bIsErrorOccurred;
            public bool bCheckForCancelOnly;
            public bool bIsItemErase;
            public bool bIsStepChange;
            /// <summary>
            /// Two longs take 16 bytes, and fourteen 4-byte fields follow them. That places the
            /// name at offset 72 and makes the record 592 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szItemName;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct FREESPACEWIPING_CALLBACK
        {
            public long llTotalBytesA;
            public long llTotalBytesE;
            public long llFSRecordTotal;
            public long llFreeFSRecordCurr;
            public long llFreeFSRecordTotal;
            public long llFreeFSTotalBytesE;
            public long llClusterTipFileCurr;
            public long llClusterTipFileTotal;
            public long llFreeSpaceClusterCurr;
            public long llFreeSpaceClusterTotal;
            public long llFreeClsuterTotalBytesE;
            public int eProcessStep;
            public uint dwWin32Error;
            public uint dwSeError;
            public int iDiskId;
            public int iRegionId;
            public int iPassCurr;
            public int iPassTotal;
            public int iProgress;
            public int iTimeRemain;
            public bool bIsStepChange;
            public bool bCheckForCancelOnly;
            public bool bIsErrorOccurred;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szClusterTipFileName;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct _LISTMOVE_CALLBACK
        {
            public int iPassCurr;
            public int iProgress;
            public uint dwWin32Error;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szItemName;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct _DISKEARSE_CALLBACK
        {
            public int iDiskId;
            public int iPassCurr;
            public int iProgress;
            public uint dwWin32Error;
        }

        /// <summary>
        /// No CharSet is needed since no field holds a string. The sem field crosses as a 4-byte
        /// int, each bool as a 4-byte BOOL, and cb as a function pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct _ERASEFREESPACE_PARAM
        {
            public uint dwDiskId;
            public uint dwRegionNumber;
            public ESafeEraseMethode sem;
            public bool bAnalyzeOnly;
            public bool bIsDoClusterTips;
            public bool bIsDoFsRecords;
            public bool bIsDoFreeSpace;
            /// <summary>
            /// The marshaller keeps a delegate alive only for the call it is passed to. Hold a
            /// reference to it for as long as the engine may still call it.
            /// </summary>
            public EngineCallback cb;
        }

        #endregion Public Structs

        #region Engine Methods

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern void InitEalIntern();

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern void RefreshDrivesIntern();

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern uint GetDriveCountIntern();

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern uint GetDriveRegionsCountIntern(uint diskId);

        /// <summary>
        /// The bool result is read as a 4-byte BOOL, so any nonzero value is true. The record
        /// arrives as a pointer that the caller reads into DRIVE_PROPERTY.
        /// </summary>
        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern bool GetDrivePropertyIntern(uint driveNumber, out IntPtr driveProperty);

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern bool GetRegionPropertyIntern(uint diskId, uint regionNumber, out IntPtr regionProperty);

        /// <summary>
        /// FreeTrashFiles takes the same pair of a pointer and a count that this call reports
        /// through its ref parameters.
        /// </summary>
        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern IntPtr ListTrashFiles(string userSid, ref IntPtr outPointer, ref uint outNumber, bool getRecycleBinFolderPerDrive);

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern void FreeTrashFiles(IntPtr trashFiles, uint number);

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern bool ProcessTrash(string userSid, ESafeEraseMethode sem, bool analyzeOnly, EngineCallback cb, bool ignoreSSD);

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern bool UneraseAnalyze(uint driveId, uint regionNumber, EngineCallback cb);

        /// <summary>
        /// CharSet.Unicode passes szList as a null-terminated UTF-16 string.
        /// </summary>
        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern bool RunList(string szList, ESafeEraseMethode sem, bool analyzeOnly, EngineCallback cb, bool ignoreSSD);

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern bool MoveFiles(string szList, string szTarget, ESafeEraseMethode sem, EngineCallback cb, bool ignoreSSD);

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern bool EraseRegion(uint dwDriveId, uint dwRegionNumber, ESafeEraseMethode sem, bool analyzeOnly, string szReportPath, EngineCallback cb, bool ignoreSSD);

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern bool EraseDisk(uint dwDriveId, ESafeEraseMethode sem, bool analyzeOnly, EngineCallback cb, bool ignoreSSD);

        /// <summary>
        /// The parameter block goes by reference: the engine gets a pointer to a marshalled copy,
        /// and its changes are copied back into param on return.
        /// </summary>
        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern bool EraseFreespace(ref _ERASEFREESPACE_PARAM param, bool ignoreSSD);

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern int GetMaxActionPossible();

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern void SetUpdateInterval(int interval);

        #endregion Engine Methods

        #region Window Methods

        /// <summary>
        /// CharSet.Unicode selects FindWindowW. A null class or title matches any, and IntPtr.Zero
        /// comes back when no window matches.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// The result tells whether the window was visible before the call, not whether the call
        /// succeeded.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        #endregion Window Methods
    }
}
