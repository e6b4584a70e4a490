/*
 * Wraps a native erase engine for the service layer. Drive and region queries are copied from
 * unmanaged structures into managed values. Long-running operations such as analysis, trash
 * processing, list runs, moves, free-space, region and disk erasure are started with a private
 * callback that the engine calls with progress records. Each callback waits while the shared
 * _pauseEngine flag is set, then copies the record and hands it to a delegate held in
 * ServiceInterface; a zero from that delegate goes back to the engine as 0, and every other
 * result, as well as a null record, yields 1. The remaining helpers write or remove the engine's
 * logging values under the local-machine registry, run hidden processes, time a one-gigabyte
 * write, copy files and test administrator group membership.
 */
#region Using Directives

using FunctionNative;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace FunctionCore
{
    public static class AgentFunctions
    {
        #region Public Fields

        /// <summary>
        /// Shared pause flag read by every progress callback in this class. While it is true, each
        /// callback sleeps in 500 ms steps and does not return to the engine, so the native
        /// operation stays held at its next progress report. It is public, so code outside this
        /// class may also change it besides PauseEngine and ContinueEngine.
        /// </summary>
        public static bool _pauseEngine;

        #endregion Public Fields

        #region Internal Methods

        internal static void RefreshDrives()
        {
            NativeMethods.RefreshDrivesIntern();
        }

        internal static uint GetDriveCount()
        {
            return NativeMethods.GetDriveCountIntern();
        }

        internal static uint GetDriveRegionsCount(uint diskId)
        {
            return NativeMethods.GetDriveRegionsCountIntern(diskId);
        }

        /// <summary>
        /// Returns a managed copy of the drive's property structure. When the native lookup reports
        /// failure, a default-initialised structure is returned instead of throwing, so callers see
        /// zeroed fields rather than an exception.
        /// </summary>
        internal static NativeMethods.DRIVE_PROPERTY GetDriveProperty(uint driveNumber)
        {
            IntPtr driveProp = new IntPtr();
            try
            {
                if (!NativeMethods.GetDrivePropertyIntern(driveNumber, out driveProp))
                {
                    return new NativeMethods.DRIVE_PROPERTY();
                }
                // PtrToStructure copies the data into managed memory before the finally block
                // runs, so the returned value does not depend on the native block afterwards.
                return (NativeMethods.DRIVE_PROPERTY)Marshal.PtrToStructure(driveProp, typeof(NativeMethods.DRIVE_PROPERTY));
            }
            finally
            {
                // Runs on both the success and failure path, after the structure has been copied
                // into managed memory. A failed lookup leaves no structure to destroy.
                if (driveProp != IntPtr.Zero)
                {
                    Marshal.DestroyStructure(driveProp, typeof(NativeMethods.DRIVE_PROPERTY));
                }
            }
        }

        /// <summary>
        /// Same pattern as GetDriveProperty, but a region is addressed by its disk id plus region
        /// number, and a failed lookup yields a default REGION_PROPERTY.
        /// </summary>
        internal static NativeMethods.REGION_PROPERTY GetRegionProperty(uint diskId, uint regionNumber)
        {
            IntPtr regionProp = new IntPtr();
            try
            {
                if (!NativeMethods.GetRegionPropertyIntern(diskId, regionNumber, out regionProp))
                {
                    return new NativeMethods.REGION_PROPERTY();
                }
                return (NativeMethods.REGION_PROPERTY)Marshal.PtrToStructure(regionProp, typeof(NativeMethods.REGION_PROPERTY));
            }
            finally
            {
                if (regionProp != IntPtr.Zero)
                {
                    Marshal.DestroyStructure(regionProp, typeof(NativeMethods.REGION_PROPERTY));
                }
            }
        }

        /// <summary>
        /// The native call returns an array of outNumber pointers, each to a UTF-16 string. These
        /// are copied into managed strings and the native array is then released with the same
        /// count. A null result returns an empty array and frees nothing.
        /// </summary>
        internal static string[] ListTrashFiles(string userSid, bool getRecycleBinFolderPerDrive)
        {
            var trashFiles = new List<string>();
            IntPtr outPointer = IntPtr.Zero;
            uint outNumber = 0;
            LogClass.WriteToLog("try List NativeMethods.ListTrashFiles");
            IntPtr res = NativeMethods.ListTrashFiles(userSid, ref outPointer, ref outNumber, getRecycleBinFolderPerDrive);

            LogClass.WriteToLog("successfully listed Trashfiles");
            if (res == IntPtr.Zero)
            {
                return new string[0];
            }
            LogClass.WriteToLog("res contains trashfiles");
            // outNumber is filled in by the native call; for example, a count of 3 gives a
            // three-slot array that receives the first three pointers from res.
            IntPtr[] ptrArray = new IntPtr[outNumber];
            LogClass.WriteToLog("try Marshal.copy");
            // The count is cast to int because Marshal.Copy takes an int length.
            Marshal.Copy(res, ptrArray, 0, (int)outNumber);
            LogClass.WriteToLog("successfully copied from unmanaged pointer to managed pointer");
            for (int i = 0; i < outNumber; i++)
            {
                trashFiles.Add(Marshal.PtrToStringUni(ptrArray[i]));
            }
            LogClass.WriteToLog("successfully added all trashfiles to list");
            LogClass.WriteToLog("try NativeMethods.FreeTrashFiles");
            // The release has to come after the loop, because every string is read from native
            // memory that this call frees.
            NativeMethods.FreeTrashFiles(res, outNumber);
            LogClass.WriteToLog("successfully freed Trashfiles");

            return trashFiles.ToArray();
        }

        /// <summary>
        /// Progress callback for UneraseAnalyze. It forwards the file name, progress and found
        /// count from the engine's record to the service delegate. That delegate's zero result is
        /// passed back unchanged, and any other result becomes 1.
        /// </summary>
        private static int UneraseCallback(IntPtr param0)
        {
            // Blocks the engine's calling thread until ContinueEngine clears the flag, checking
            // twice a second.
            while (_pauseEngine)
            {
                System.Threading.Thread.Sleep(500);
            }

            // A null record is answered with 1 without calling the service delegate.
            if (param0 == IntPtr.Zero)
            {
                return 1;
            }
            NativeMethods.ANALYZE_CALLBACK analyzeRecord = (NativeMethods.ANALYZE_CALLBACK)Marshal.PtrToStructure(param0, typeof(NativeMethods.ANALYZE_CALLBACK));

            if (ServiceInterface._uneraseCallback.Invoke(analyzeRecord.szFilename, analyzeRecord.iProgress, analyzeRecord.ullFoundCount) == 0)
            {
                return 0;
            }

            return 1;
        }

        internal static bool UneraseAnalyze(uint driveId, uint regionNumber)
        {
            return NativeMethods.UneraseAnalyze(driveId, regionNumber, UneraseCallback);
        }

        /// <summary>
        /// Progress callback shared by ProcessTrash and RunList. It copies each field of the native
        /// list record one to one into a ListEventArgs so the service delegate receives only
        /// managed data.
        /// </summary>
        private static int ListCallback(IntPtr param0)
        {
            while (_pauseEngine)
            {
                System.Threading.Thread.Sleep(500);
            }

            if (param0 == IntPtr.Zero)
            {
                return 1;
            }
            NativeMethods.LISTEARSE_CALLBACK listRecord = (NativeMethods.LISTEARSE_CALLBACK)Marshal.PtrToStructure(param0, typeof(NativeMethods.LISTEARSE_CALLBACK));

            ServiceInterface.ListEventArgs ea = new ServiceInterface.ListEventArgs()
            {
                itemDoneSize = listRecord.llItemDoneSize,
                processStep = listRecord.eProcessStep,
                win32Error = listRecord.dwWin32Error,
                passCurrent = listRecord.iPassCurr,
                itemCurrent = listRecord.iItemCurr,
                progress = listRecord.iProgress,
                isItemFound = listRecord.bIsItemFound,
                isItemDone = listRecord.bIsItemDone,
                isErrorOccured = listRecord.bIsErrorOccurred,
                checkForCancelOnly = listRecord.bCheckForCancelOnly,
                isItemErase = listRecord.bIsItemErase,
                isStepChange = listRecord.bIsStepChange,
                itemName = listRecord.szItemName,
                itemTotal = listRecord.iItemTotal,
                passTotal = listRecord.iPassTotal,
                timeRemain = listRecord.iTimeRemain,
                totalBytesA = listRecord.llTotalBytesA,
            };

            // Only a zero from the service delegate is returned as 0; every other value becomes 1.
            if (ServiceInterface._listCallback.Invoke(ea) == 0)
            {
                return 0;
            }

            return 1;
        }

        internal static bool ProcessTrash(string userSid, NativeMethods.ESafeEraseMethode sem, bool analyzeOnly, bool ignoreSSD)
        {
            return NativeMethods.ProcessTrash(userSid, sem, analyzeOnly, ListCallback, ignoreSSD);
        }

        /// <summary>
        /// Runs a command hidden and blocks until it exits, returning its exit code.
        /// UseShellExecute must be false for the EnvironmentVariables entries below to reach the
        /// child process. Any exception while starting or waiting is logged and reported as -2.
        /// </summary>
        public static int ExecuteProcess(string command, string parameter, string winPERoot, string oscdImgRoot)
        {
            var startInfo = new System.Diagnostics.ProcessStartInfo(command, parameter)
            {
                CreateNoWindow = true,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                UseShellExecute = false
            };

            // The child inherits this process's environment. WinPERoot and OSCDImgRoot are added
            // or overwritten only when a non-blank value is passed, so blank arguments leave any
            // inherited value in place.
            if (!string.IsNullOrWhiteSpace(winPERoot))
            {
                startInfo.EnvironmentVariables["WinPERoot"] = winPERoot;
            }

            if (!string.IsNullOrWhiteSpace(oscdImgRoot))
            {
                startInfo.EnvironmentVariables["OSCDImgRoot"] = oscdImgRoot;
            }

            try
            {
                using var process = new System.Diagnostics.Process()
                {
                    StartInfo = startInfo
                };

                process.Start();

                process.WaitForExit();

                return process.ExitCode;
            }
            catch (Exception exc)
            {
                LogClass.WriteToLog(exc.Message);
                return -2;
            }
        }

        /// <summary>
        /// Progress callback for EraseFreespace. It converts the native free-space record field by
        /// field into FreespaceWipingEventArgs before calling the service delegate, and applies the
        /// same pause, null and zero rules as the other callbacks.
        /// </summary>
        private static int EraseFreespaceCallback(IntPtr param0)
        {
            while (_pauseEngine)
            {
                System.Threading.Thread.Sleep(500);
            }

            if (param0 == IntPtr.Zero)
            {
                return 1;
            }

            NativeMethods.FREESPACEWIPING_CALLBACK freespaceRecord = (NativeMethods.FREESPACEWIPING_CALLBACK)Marshal.PtrToStructure(param0, typeof(NativeMethods.FREESPACEWIPING_CALLBACK));

            ServiceInterface.FreespaceWipingEventArgs ea = new ServiceInterface.FreespaceWipingEventArgs()
            {
                win32Error = freespaceRecord.dwWin32Error,
                progress = freespaceRecord.iProgress,
                passCurrent = freespaceRecord.iPassCurr,
                diskId = freespaceRecord.iDiskId,
                eProcessStep = freespaceRecord.eProcessStep,
                isStepChange = freespaceRecord.bIsStepChange,
                timeRemain = freespaceRecord.iTimeRemain,
                checkForCancelOnly = freespaceRecord.bCheckForCancelOnly,
                passTotal = freespaceRecord.iPassTotal,
                FSRecordTotal = freespaceRecord.llFSRecordTotal,
                clusterTipFileCurr = freespaceRecord.llClusterTipFileCurr,
                clusterTipFileName = freespaceRecord.szClusterTipFileName,
                clusterTipFileTotal = freespaceRecord.llClusterTipFileTotal,
                freeClusterTotalBytesE = freespaceRecord.llFreeClsuterTotalBytesE,
                freeFSRecordCurr = freespaceRecord.llFreeFSRecordCurr,
                freeFSRecordTotal = freespaceRecord.llFreeFSRecordTotal,
                freeFSTotalBytesE = freespaceRecord.llFreeFSTotalBytesE,
                freeSpaceClusterCurr = freespaceRecord.llFreeSpaceClusterCurr,
                freeSpaceClusterTotal = freespaceRecord.llFreeSpaceClusterTotal,
                isErrorOccurred = freespaceRecord.bIsErrorOccurred,
                regionId = freespaceRecord.iRegionId,
                seError = freespaceRecord.dwSeError,
                totalBytesA = freespaceRecord.llTotalBytesA,
                totalBytesE = freespaceRecord.llTotalBytesE,
            };

            if (ServiceInterface._freespaceWipingCallback(ea) == 0)
            {
                return 0;
            }
            return 1;
        }

        internal static bool EraseFreespace(uint diskId, uint regionNumber, bool analyzeOnly, bool doClusterTips, bool doFsRecords, bool doFreeSpace, NativeMethods.ESafeEraseMethode sem, bool ignoreSSD)
        {
            // All options are packed into one structure passed by reference. Here the progress
            // callback travels inside the structure as cb, not as a separate argument as in the
            // other engine calls.
            var eraseFreespaceParam = new NativeMethods._ERASEFREESPACE_PARAM()
            {
                sem = sem,
                dwRegionNumber = regionNumber,
                bAnalyzeOnly = analyzeOnly,
                bIsDoClusterTips = doClusterTips,
                bIsDoFreeSpace = doFreeSpace,
                bIsDoFsRecords = doFsRecords,
                cb = EraseFreespaceCallback,
                dwDiskId = diskId,
            };
            return NativeMethods.EraseFreespace(ref eraseFreespaceParam, ignoreSSD);
        }

        internal static bool RunList(string szList, NativeMethods.ESafeEraseMethode sem, bool bAnalyzeOnly, bool ignoreSSD)
        {
            return NativeMethods.RunList(szList, sem, bAnalyzeOnly, ListCallback, ignoreSSD);
        }

        /// <summary>
        /// Progress callback for MoveFiles. Unlike the list and free-space callbacks, it passes the
        /// native move record itself to the service delegate without converting it to event
        /// arguments.
        /// </summary>
        private static int MoveFilesCallback(IntPtr param0)
        {
            while (_pauseEngine)
            {
                System.Threading.Thread.Sleep(500);
            }

            if (param0 == IntPtr.Zero)
            {
                return 1;
            }
            NativeMethods._LISTMOVE_CALLBACK moveRecord = (NativeMethods._LISTMOVE_CALLBACK)Marshal.PtrToStructure(param0, typeof(NativeMethods._LISTMOVE_CALLBACK));

            if (ServiceInterface._listMoveCallback(moveRecord) == 0)
            {
                return 0;
            }

            return 1;
        }

        internal static bool MoveFiles(string szList, string szTarget, NativeMethods.ESafeEraseMethode sem, bool ignoreSSD)
        {
            return NativeMethods.MoveFiles(szList, szTarget, sem, MoveFilesCallback, ignoreSSD);
        }

        /// <summary>
        /// Progress callback shared by EraseRegion and EraseDisk. The native disk-erase record is
        /// handed to the service delegate as is.
        /// </summary>
        private static int EraseRegionCallback(IntPtr param0)
        {
            while (_pauseEngine)
            {
                System.Threading.Thread.Sleep(500);
            }

            if (param0 == IntPtr.Zero)
            {
                return 1;
            }
            NativeMethods._DISKEARSE_CALLBACK eraseDisk = (NativeMethods._DISKEARSE_CALLBACK)Marshal.PtrToStructure(param0, typeof(NativeMethods._DISKEARSE_CALLBACK));

            if (ServiceInterface._eraseDiskCallback.Invoke(eraseDisk) == 0)
            {
                return 0;
            }
            return 1;
        }

        internal static bool EraseRegion(uint dwDriveId, uint dwRegionNumber, NativeMethods.ESafeEraseMethode sem, bool bAnalyzeOnly, string szReportPath, bool ignoreSSD)
        {
            return NativeMethods.EraseRegion(dwDriveId, dwRegionNumber, sem, bAnalyzeOnly, szReportPath, EraseRegionCallback, ignoreSSD);
        }

        internal static bool EraseDisk(uint dwDriveId, NativeMethods.ESafeEraseMethode sem, bool bAnalyzeOnly, bool ignoreSSD)
        {
            return NativeMethods.EraseDisk(dwDriveId, sem, bAnalyzeOnly, EraseRegionCallback, ignoreSSD);
        }

        /// <summary>
        /// Times how long it takes to generate and write 1,073,741,824 bytes (1024 * 1024 * 1024)
        /// of random data to tempfile with write-through, and returns that time in milliseconds.
        /// Deleting the file afterwards is outside the timed span. Any failure, such as being
        /// unable to allocate the one-gigabyte buffer or running out of disk space, returns -1.
        /// </summary>
        internal static long GetMillisecondsForGigabyteDeletion(string tempfile)
        {
            try
            {
                byte[] buffer = new byte[1024 * 1024 * 1024];
                System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
                // The stopwatch starts before the random fill, so the result includes generating
                // the bytes as well as writing them.
                stopwatch.Start();
                new Random(DateTime.Now.GetHashCode()).NextBytes(buffer);
                // The buffer size equals the whole length, so the single Write call below covers
                // the file in one piece. WriteThrough asks the system to send writes through to
                // the disk rather than leaving them in its cache.
                using var fs = File.Create(tempfile, 1024 * 1024 * 1024, FileOptions.WriteThrough);
                fs.Write(buffer, 0, 1024 * 1024 * 1024);
                // The stream is closed before the stop and the delete, so buffered data is counted
                // in the timing and the file is no longer held open when it is deleted.
                fs.Close();
                stopwatch.Stop();
                File.Delete(tempfile);
                return stopwatch.ElapsedMilliseconds;
            }
            catch
            {
                // The stream is closed by now, so a partly written file is removed.
                if (File.Exists(tempfile))
                {
                    File.Delete(tempfile);
                }
                return -1;
            }
            finally
            {
                // Runs on both the success and failure paths, so the one-gigabyte buffer can be
                // reclaimed before the method returns.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Sets the flag that every progress callback waits on. It must be cleared from a thread
        /// other than the engine's, because a paused callback holds that thread. Always returns
        /// true.
        /// </summary>
        internal static bool PauseEngine()
        {
            _pauseEngine = true;
            return true;
        }

        internal static bool ContinueEngine()
        {
            _pauseEngine = false;
            return true;
        }

        /// <summary>
        /// LogDirectory has to be set here before the first log write made with guiLog true,
        /// because the log writer reads the directory once when it is first created.
        /// </summary>
        internal static bool SetLogging(bool guiLog, string logDirectory)
        {
            LogClass.LogGui = guiLog;
            LogClass.LogDirectory = logDirectory;
            return true;
        }

        internal static bool WriteToLog(string logEntry)
        {
            LogClass.WriteToLog(logEntry);
            return true;
        }

        /// <summary>
        /// Sets ProcessRegistryBaseKey for this process and then writes LogFile under that key in
        /// HKLM, pointing to DI_Engine.log in LogClass.LogDirectory. The environment variable is
        /// set even if the registry write fails. Any exception, for example from missing write
        /// access to HKLM, returns false.
        /// </summary>
        internal static bool InitDiskImageBaseLog()
        {
            Environment.SetEnvironmentVariable("ProcessRegistryBaseKey", "SOFTWARE\\ALRITRA\\ALRITRA SafeErase\\" + Constants.MajorVersion);
            try
            {
                RegistryKey localMachine = Registry.LocalMachine;
                localMachine.CreateSubKey("SOFTWARE\\ALRITRA\\ALRITRA SafeErase\\" + Constants.MajorVersion).SetValue("LogFile", Path.Combine(LogClass.LogDirectory, "DI_Engine.log"));
            }
            catch
            {
                return false;
            }
            return true;
        }

        internal static bool InitOOSEEngineLog()
        {
            Environment.SetEnvironmentVariable("ProcessRegistryBaseKey", "SOFTWARE\\ALRITRA\\ALRITRA SafeErase\\" + Constants.MajorVersion);
            // The name is "Engine_" followed by today's date in year-month-day form, so each day
            // gets its own file.
            string filename = string.Format("Engine_{0}.log", DateTime.Today.ToString("yyyy-MM-dd"));
            try
            {
                RegistryKey localMachine = Registry.LocalMachine;
                localMachine.CreateSubKey("SOFTWARE\\ALRITRA\\ALRITRA SafeErase\\" + Constants.MajorVersion).SetValue("__LogFile__", Path.Combine(LogClass.LogDirectory, filename));
                // SetValue with an Int32 stores REG_DWORD, so these integers and the explicit
                // DWord here are stored the same way.
                localMachine.CreateSubKey("SOFTWARE\\ALRITRA\\ALRITRA SafeErase\\" + Constants.MajorVersion).SetValue("__LogLevel__", 15, RegistryValueKind.DWord);
                localMachine.CreateSubKey("SOFTWARE\\ALRITRA\\ALRITRA SafeErase\\" + Constants.MajorVersion).SetValue("__LogNoEncrypt_@@__", 1298);
                localMachine.CreateSubKey("SOFTWARE\\ALRITRA\\ALRITRA SafeErase\\" + Constants.MajorVersion).SetValue("__LogToFile__", 1);
                localMachine.CreateSubKey("SOFTWARE\\ALRITRA\\ALRITRA SafeErase\\" + Constants.MajorVersion).SetValue("__NoFlush__", 0);
                localMachine.CreateSubKey("SOFTWARE\\ALRITRA\\ALRITRA SafeErase\\" + Constants.MajorVersion).SetValue("__OpenConsole__", 0);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same as InitDiskImageBaseLog, but the log directory is passed in rather than taken from
        /// LogClass.LogDirectory.
        /// </summary>
        internal static bool InitDiskImageBaseLog2(string path)
        {
            Environment.SetEnvironmentVariable("ProcessRegistryBaseKey", "SOFTWARE\\ALRITRA\\ALRITRA SafeErase\\" + Constants.MajorVersion);
            try
            {
                RegistryKey localMachine = Registry.LocalMachine;
                localMachine.CreateSubKey("SOFTWARE\\ALRITRA\\ALRITRA SafeErase\\" + Constants.MajorVersion).SetValue("LogFile", Path.Combine(path, "DI_Engine.log"));
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same values as InitOOSEEngineLog, except that the directory comes from the caller and
        /// __NoFlush__ is written as 1 instead of 0.
        /// </summary>
        internal static bool InitOOSEEngineLog2(string path)
        {
            Environment.SetEnvironmentVariable("ProcessRegistryBaseKey", "SOFTWARE\\ALRITRA\\ALRITRA SafeErase\\" + Constants.MajorVersion);
            string filename = string.Format("Engine_{0}.log", DateTime.Today.ToString("yyyy-MM-dd"));
            try
            {
                RegistryKey localMachine = Registry.LocalMachine;
                localMachine.CreateSubKey("SOFTWARE\\ALRITRA\\ALRITRA SafeErase\\" + Constants.MajorVersion).SetValue("__LogFile__", Path.Combine(path, filename));
                localMachine.CreateSubKey("SOFTWARE\\ALRITRA\\ALRITRA SafeErase\\" + Constants.MajorVersion).SetValue("__LogLevel__", 15, RegistryValueKind.DWord);
                localMachine.CreateSubKey("SOFTWARE\\ALRITRA\\ALRITRA SafeErase\\" + Constants.MajorVersion).SetValue("__LogNoEncrypt_@@__", 1298);
                localMachine.CreateSubKey("SOFTWARE\\ALRITRA\\ALRITRA SafeErase\\" + Constants.MajorVersion).SetValue("__LogToFile__", 1);
                localMachine.CreateSubKey("SOFTWARE\\ALRITRA\\ALRITRA SafeErase\\" + Constants.MajorVersion).SetValue("__NoFlush__", 1);
                localMachine.CreateSubKey("SOFTWARE\\ALRITRA\\ALRITRA SafeErase\\" + Constants.MajorVersion).SetValue("__OpenConsole__", 0);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the key writable and removes the LogFile value. If the key does not exist,
        /// OpenSubKey returns null, the call on it throws, and the method returns false. The
        /// ProcessRegistryBaseKey variable is left as it is.
        /// </summary>
        internal static bool DeInitDiskImageBaseLog()
        {
            try
            {
                RegistryKey regSoftware = Registry.LocalMachine.OpenSubKey("SOFTWARE\\ALRITRA\\ALRITRA SafeErase\\" + Constants.MajorVersion, true);

                // The check is needed because DeleteValue with only a name throws when the value
                // is absent.
                if (regSoftware.GetValue("LogFile") != null)
                {
                    regSoftware.DeleteValue("LogFile");
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes each of the six values that InitOOSEEngineLog and InitOOSEEngineLog2 write,
        /// skipping any that are absent. The key itself stays in place.
        /// </summary>
        internal static bool DeInitOOSEEngineLog()
        {
            try
            {
                RegistryKey regSoftware = Registry.LocalMachine.OpenSubKey("SOFTWARE\\ALRITRA\\ALRITRA SafeErase\\" + Constants.MajorVersion, true);

                if (regSoftware.GetValue("__LogFile__") != null)
                {
                    regSoftware.DeleteValue("__LogFile__");
                }
                if (regSoftware.GetValue("__LogLevel__") != null)
                {
                    regSoftware.DeleteValue("__LogLevel__");
                }
                if (regSoftware.GetValue("__LogNoEncrypt_@@__") != null)
                {
                    regSoftware.DeleteValue("__LogNoEncrypt_@@__");
                }
                if (regSoftware.GetValue("__LogToFile__") != null)
                {
                    regSoftware.DeleteValue("__LogToFile__");
                }
                if (regSoftware.GetValue("__NoFlush__") != null)
                {
                    regSoftware.DeleteValue("__NoFlush__");
                }
                if (regSoftware.GetValue("__OpenConsole__") != null)
                {
                    regSoftware.DeleteValue("__OpenConsole__");
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Dispatches on the exact lowercase strings "history", "cache" and "cookies" and returns
        /// IEHelper's result. An unrecognised value, or any exception, returns 1. The log delegate
        /// routes IEHelper's messages through WriteToLog to the GUI log.
        /// </summary>
        internal static int DelFromWebcacheV01(string path, string toDelete)
        {
            try
            {
                if (toDelete == "history")
                {
                    return IEHelper.DelHistoryFromWebCacheV01(path, new ServiceInterface._LogFunc(WriteToLog));
                }

                if (toDelete == "cache")
                {
                    return IEHelper.DelCacheFromWebCacheV01(path, new ServiceInterface._LogFunc(WriteToLog));
                }

                if (toDelete == "cookies")
                {
                    return IEHelper.DelCookiesFromWebCacheV01(path, new ServiceInterface._LogFunc(WriteToLog));
                }

                return 1;
            }
            catch (Exception ex)
            {
                WriteToLog(ex.ToString());
                return 1;
            }
        }

        internal static List<string> WhoIsLocking(string path)
        {
            return FileUtil.WhoIsLocking(path);
        }

        /// <summary>
        /// Deletes an existing target before copying with overwrite. Any exception is logged and
        /// reported as false.
        /// </summary>
        internal static bool CopyTempfileToTarget(string tempfile, string target)
        {
            try
            {
                if (File.Exists(target))
                {
                    File.Delete(target);
                }
                File.Copy(tempfile, target, true);
                return true;
            }
            catch (Exception ex)
            {
                LogClass.WriteToLog(ex.ToString());
                return false;
            }
        }

        internal static int GetMaxActionsPossible()
        {
            return NativeMethods.GetMaxActionPossible();
        }

        internal static bool SetUpdateInterval(int interval)
        {
            NativeMethods.SetUpdateInterval(interval);
            return true;
        }

        /// <summary>
        /// Picks a principal context: the domain when the computer is domain-joined and a domain
        /// server answers, otherwise the local machine. It then looks up the user and returns true
        /// if any of the user's authorization groups has one of four well-known administrator SIDs.
        /// A user who is not found, or any exception, gives false.
        /// </summary>
        internal static bool IsAdministratorNoCache(string username)
        {
            try
            {
                System.DirectoryServices.AccountManagement.PrincipalContext context;
                try
                {
                    // Used only as a probe; its result is discarded, and it throws
                    // ActiveDirectoryObjectNotFoundException on a computer that is not in a
                    // domain.
                    System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain();
                    try
                    {
                        context = new System.DirectoryServices.AccountManagement.PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Domain);
                    }
                    catch (System.DirectoryServices.AccountManagement.PrincipalServerDownException)
                    {
                        // Falls back to the local machine context when the domain exists but no
                        // server can be reached.
                        context = new System.DirectoryServices.AccountManagement.PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Machine);
                    }
                }
                catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryObjectNotFoundException)
                {
                    context = new System.DirectoryServices.AccountManagement.PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Machine);
                }
                // The context and the found user are both disposed when the block ends, whichever
                // context was chosen.
                using (context)
                using (System.DirectoryServices.AccountManagement.UserPrincipal user = System.DirectoryServices.AccountManagement.UserPrincipal.FindByIdentity(context, username))
                {
                    if (user != null)
                    {
                        // GetAuthorizationGroups includes nested group memberships, so
                        // administrator rights held through another group are also found.
                        return user.GetAuthorizationGroups().Any(principal => principal.Sid.IsWellKnown(System.Security.Principal.WellKnownSidType.BuiltinAdministratorsSid) ||
                                                        principal.Sid.IsWellKnown(System.Security.Principal.WellKnownSidType.AccountDomainAdminsSid) ||
                                                        principal.Sid.IsWellKnown(System.Security.Principal.WellKnownSidType.AccountAdministratorSid) ||
                                                        principal.Sid.IsWellKnown(System.Security.Principal.WellKnownSidType.AccountEnterpriseAdminsSid));
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        internal static bool InitEal()
        {
            NativeMethods.InitEalIntern();
            return true;
        }

        #endregion Internal Methods
    }
}
