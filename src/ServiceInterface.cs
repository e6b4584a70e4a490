/*
 * Passes every call straight on to AgentFunctions and returns its result unchanged. The only state
 * kept here is one static callback field for each kind of progress report. Each method that takes
 * a callback stores it in its field before starting the operation, so the engine can reach the
 * callback while the call is still running. The field keeps that callback until the next call of
 * the same kind replaces it. RunList and ProcessTrash share _listCallback, and EraseRegion and
 * EraseDisk share _eraseDiskCallback. EngineTests expects an operation to return false once its
 * callback has returned 0.
 */
#region Using Directives

using FunctionNative;
using System;
using System.Collections.Generic;

#endregion Using Directives

namespace FunctionCore
{
    /// <summary>
    /// Public face of the library: it hands each call on to AgentFunctions and holds the callbacks
    /// through which the engine's progress reaches the caller. Every callback returns 0 to stop
    /// the running operation.
    /// </summary>
    public static class ServiceInterface
    {
        #region Public Delegates

        /// <summary>
        /// Signature of a log sink that takes one entry and answers with a bool.
        /// </summary>
        public delegate bool _LogFunc(string logEntry);

        #endregion Public Delegates

        #region Public Fields

        /// <summary>
        /// Set by UneraseAnalyze. EngineTests reads its arguments as file name, progress and a
        /// running count of files found, and the count reaches 2 after two files.
        /// </summary>
        public static Func<string, int, ulong, int> _uneraseCallback;

        /// <summary>
        /// Shared by RunList and ProcessTrash, so it holds the callback of whichever of them was
        /// called last.
        /// </summary>
        public static Func<ListEventArgs, int> _listCallback;

        /// <summary>
        /// Set by EraseFreespace before the engine starts.
        /// </summary>
        public static Func<FreespaceWipingEventArgs, int> _freespaceWipingCallback;

        /// <summary>
        /// Receives the engine's own move record directly rather than an EventArgs object.
        /// </summary>
        public static Func<NativeMethods._LISTMOVE_CALLBACK, int> _listMoveCallback;

        /// <summary>
        /// Shared by EraseRegion and EraseDisk, which report the same record type.
        /// </summary>
        public static Func<NativeMethods._DISKEARSE_CALLBACK, int> _eraseDiskCallback;

        #endregion Public Fields

        #region Public Classes

        /// <summary>
        /// One progress record of a file-list operation (RunList, ProcessTrash).
        /// </summary>
        public class ListEventArgs : EventArgs
        {
            /// <summary>
            /// Size of the finished item: analysing a 6-byte file with RunList reports 6 on that
            /// file's done record.
            /// </summary>
            public long itemDoneSize;
            public int processStep;
            public uint win32Error;
            public int passCurrent;
            /// <summary>
            /// Counts finished items from 1, so four finished items report 1, 2, 3 and 4.
            /// </summary>
            public int itemCurrent;
            /// <summary>
            /// Percentage for the current item, which reaches 100 when a pass over it completes.
            /// </summary>
            public int progress;
            public bool isItemFound;
            public bool isItemDone;
            public bool isErrorOccured;
            public bool checkForCancelOnly;
            public bool isItemErase;
            public bool isStepChange;
            public string itemName;
            public int itemTotal;
            /// <summary>
            /// OverwriteWithZeros reports 1 here in EngineTests.
            /// </summary>
            public int passTotal;
            public int timeRemain;
            public long totalBytesA;
        }

        /// <summary>
        /// One progress record of a free-space erase.
        /// </summary>
        public class FreespaceWipingEventArgs : EventArgs
        {
            public uint win32Error;
            public int progress;
            public int passCurrent;
            public int diskId;
            /// <summary>
            /// With cluster tips, file-system records and free space all selected, step changes
            /// report 1, 2 and 3 in turn.
            /// </summary>
            public int eProcessStep;
            public bool isStepChange;
            public int timeRemain;
            public bool checkForCancelOnly;
            public int passTotal;
            public long FSRecordTotal;
            public long clusterTipFileCurr;
            public string clusterTipFileName;
            public long clusterTipFileTotal;
            public long freeClusterTotalBytesE;
            public long freeFSRecordCurr;
            public long freeFSRecordTotal;
            public long freeFSTotalBytesE;
            public long freeSpaceClusterCurr;
            public long freeSpaceClusterTotal;
            public bool isErrorOccurred;
            public int regionId;
            public uint seError;
            /// <summary>
            /// Bytes found: analysing a 1048576-byte region that holds a 4096-byte file ends at
            /// 1048576 - 4096 = 1044480.
            /// </summary>
            public long totalBytesA;
            /// <summary>
            /// Bytes written: stays 0 when only analysing, and three LowSecurity passes over those
            /// 1044480 free bytes end at 3133440.
            /// </summary>
            public long totalBytesE;
        }

        #endregion Public Classes

        #region Public Methods

        public static bool WriteToLog(string logEntry)
        {
            return AgentFunctions.WriteToLog(logEntry);
        }

        public static bool IsAdministratorNoCache(string username)
        {
            return AgentFunctions.IsAdministratorNoCache(username);
        }

        public static bool InitEal()
        {
            return AgentFunctions.InitEal();
        }

        /// <summary>
        /// With getRecycleBinFolderPerDrive false, returns the SID's recycle-bin files across
        /// drives. With true, returns each drive's recycle-bin folder for that SID instead.
        /// </summary>
        public static string[] ListTrashFiles(string userSid, bool getRecycleBinFolderPerDrive)
        {
            return AgentFunctions.ListTrashFiles(userSid, getRecycleBinFolderPerDrive);
        }

        /// <summary>
        /// The callback is stored first because the engine invokes it during this call, not after
        /// it returns.
        /// </summary>
        public static bool UneraseAnalyze(uint driveId, uint regionNumber, Func<string, int, ulong, int> callback)
        {
            _uneraseCallback = callback;
            return AgentFunctions.UneraseAnalyze(driveId, regionNumber);
        }

        /// <summary>
        /// EngineTests shows only the given SID's recycle-bin files being erased, while bins of
        /// other SIDs stay.
        /// </summary>
        public static bool ProcessTrash(string userSid, NativeMethods.ESafeEraseMethode sem, bool analyzeOnly, bool ignoreSSD, Func<ListEventArgs, int> callback)
        {
            _listCallback = callback;
            return AgentFunctions.ProcessTrash(userSid, sem, analyzeOnly, ignoreSSD);
        }

        /// <summary>
        /// szList is the '|'-joined, marked list that
        /// XmlFileSystemObject.CreateListForSafeEraseEngine builds. With bAnalyzeOnly nothing is
        /// removed, but sizes are still reported.
        /// </summary>
        public static bool RunList(string szList, NativeMethods.ESafeEraseMethode sem, bool bAnalyzeOnly, bool ignoreSSD, Func<ListEventArgs, int> callback)
        {
            _listCallback = callback;
            return AgentFunctions.RunList(szList, sem, bAnalyzeOnly, ignoreSSD);
        }

        public static bool EraseFreespace(uint diskId, uint regionNumber, bool analyzeOnly, bool doClusterTips, bool doFsRecords, bool doFreeSpace, NativeMethods.ESafeEraseMethode sem, bool ignoreSSD, Func<FreespaceWipingEventArgs, int> callback)
        {
            _freespaceWipingCallback = callback;
            return AgentFunctions.EraseFreespace(diskId, regionNumber, analyzeOnly, doClusterTips, doFsRecords, doFreeSpace, sem, ignoreSSD);
        }

        /// <summary>
        /// Copies the '|'-separated files into szTarget, creating that folder when absent, and then
        /// erases the sources.
        /// </summary>
        public static bool MoveFiles(string szList, string szTarget, NativeMethods.ESafeEraseMethode sem, bool ignoreSSD, Func<NativeMethods._LISTMOVE_CALLBACK, int> callback)
        {
            _listMoveCallback = callback;
            return AgentFunctions.MoveFiles(szList, szTarget, sem, ignoreSSD);
        }

        /// <summary>
        /// szReportPath receives a text report naming the region and its disk. An unknown drive id
        /// makes the call return false.
        /// </summary>
        public static bool EraseRegion(uint dwDriveId, uint dwRegionNumber, NativeMethods.ESafeEraseMethode sem, bool bAnalyzeOnly, string szReportPath, bool ignoreSSD, Func<NativeMethods._DISKEARSE_CALLBACK, int> callback)
        {
            _eraseDiskCallback = callback;
            return AgentFunctions.EraseRegion(dwDriveId, dwRegionNumber, sem, bAnalyzeOnly, szReportPath, ignoreSSD);
        }

        public static bool EraseDisk(uint dwDriveId, NativeMethods.ESafeEraseMethode sem, bool bAnalyzeOnly, bool ignoreSSD, Func<NativeMethods._DISKEARSE_CALLBACK, int> callback)
        {
            _eraseDiskCallback = callback;
            return AgentFunctions.EraseDisk(dwDriveId, sem, bAnalyzeOnly, ignoreSSD);
        }

        public static long GetMillisecondsForGigabyteDeletion(string tempfile)
        {
            return AgentFunctions.GetMillisecondsForGigabyteDeletion(tempfile);
        }

        /// <summary>
        /// While paused, a running operation delivers no callbacks and changes no files until
        /// ContinueEngine.
        /// </summary>
        public static bool PauseEngine()
        {
            return AgentFunctions.PauseEngine();
        }

        public static bool ContinueEngine()
        {
            return AgentFunctions.ContinueEngine();
        }

        public static bool SetLogging(bool guiLog, string logDirectory)
        {
            return AgentFunctions.SetLogging(guiLog, logDirectory);
        }

        public static bool InitDiskImageBaseLog()
        {
            return AgentFunctions.InitDiskImageBaseLog();
        }

        public static bool InitOOSEEngineLog()
        {
            return AgentFunctions.InitOOSEEngineLog();
        }

        public static bool InitDiskImageBaseLog2(string path)
        {
            return AgentFunctions.InitDiskImageBaseLog2(path);
        }

        public static bool InitOOSEEngineLog2(string path)
        {
            return AgentFunctions.InitOOSEEngineLog2(path);
        }

        public static bool DeInitDiskImageBaseLog()
        {
            return AgentFunctions.DeInitDiskImageBaseLog();
        }

        public static bool DeInitOOSEEngineLog()
        {
            return AgentFunctions.DeInitOOSEEngineLog();
        }

        public static int DelFromWebcacheV01(string path, string toDelete)
        {
            return AgentFunctions.DelFromWebcacheV01(path, toDelete);
        }

        /// <summary>
        /// Returns the names of processes holding the file open, and an empty list once every
        /// handle is closed.
        /// </summary>
        public static List<string> WhoIsLocking(string path)
        {
            return AgentFunctions.WhoIsLocking(path);
        }

        public static bool CopyTempfileToTarget(string tempfile, string target)
        {
            return AgentFunctions.CopyTempfileToTarget(tempfile, target);
        }

        /// <summary>
        /// EngineTests expects 2 with two disks configured.
        /// </summary>
        public static int GetMaxActionsPossible()
        {
            return AgentFunctions.GetMaxActionsPossible();
        }

        public static bool SetUpdateInterval(int interval)
        {
            return AgentFunctions.SetUpdateInterval(interval);
        }

        #endregion Public Methods
    }
}
