using System;
using System.Collections.Generic;
using System.Diagnostics;
using FunctionCore.Properties;
using FunctionCore.StringResources;
using Microsoft.Win32.TaskScheduler;
using Process = System.Diagnostics.Process;

namespace FunctionCore
{
    /// <summary>
    /// Provides some useful helper methods for the Internt Explorer. Only methods working in FE, AFU and FA!
    /// </summary>
    public class IEHelper
    {
        /// <summary>
        /// Gets the version of the Internet Explorer
        /// </summary>
        /// <returns>Returns the version of the Internet Explorer or 0.0 if not found</returns>
        public static Version RetrieveIEVersion()
        {
            // 0.0 means "not found" and is also what callers get after any failure.
            Version tmpVersion = new Version(0, 0);

            try
            {
                using var ieKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer");
                if (ieKey != null)
                {
                    // svcVersion is preferred over Version when both exist. A key with neither
                    // value throws here, and 0.0 is returned.
                    tmpVersion = new Version((ieKey.GetValue("svcVersion") ?? ieKey.GetValue("Version")).ToString());
                }

                // Nothing more do to on a 32-bit OS.
                if (OperatingSystemHelper.GetOperatingSystemArchitecture() != 64)
                {
                    return tmpVersion;
                }
                // Is the 32-bit version installed?
                using var wow64Key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WoW6432Node\Microsoft\Internet Explorer");
                if (wow64Key == null)
                {
                    return tmpVersion;
                }

                if (ieKey == null)
                {
                    return tmpVersion;
                }
                // This reads the same key again, so the result matches the value already set
                // above.
                tmpVersion = new Version((ieKey.GetValue("svcVersion") ?? ieKey.GetValue("Version")).ToString());
            }
            catch (Exception)
            {
                // do not care
            }

            return tmpVersion;
        }

        /// <summary>
        /// Erases the internet explorer cookies
        /// </summary>
        public static void CleanUpIECookies()
        {
            IEClearMyTracksByProcess(2);
        }

        /// <summary>
        /// Erases the internet explorer tempory files
        /// </summary>
        public static void CleanUpIETempFiles()
        {
            IEClearMyTracksByProcess(4104);
        }

        /// <summary>
        /// Erases the internet explorer form data
        /// </summary>
        public static void CleanUpIEFormData()
        {
            IEClearMyTracksByProcess(16);
        }

        /// <summary>
        /// Erases the internet explorer passwords
        /// </summary>
        /// <param name="checkIfIEIsInstalled">Set to false if you don't want to check if internet explorer is installed</param>
        public static void CleanUpIEPasswords(bool checkIfIEIsInstalled = true)
        {
            IEClearMyTracksByProcess(32, checkIfIEIsInstalled);
        }

        /// <summary>
        /// Erases the Internet explorer browsing history
        /// </summary>
        public static void CleanUpIEBrowsingHistory()
        {
            IEClearMyTracksByProcess(193);
        }

        /// <summary>
        /// Erases the Internet explorer download history
        /// </summary>
        public static void CleanUpIEDownloads()
        {
            // The product version of ntdll.dll is read instead of Environment.OSVersion, which can
            // report an older version to applications without a matching manifest.
            FileVersionInfo windowsVersion = FileVersionInfo.GetVersionInfo(System.IO.Path.Combine(Environment.SystemDirectory, "ntdll.dll"));
            if (windowsVersion.ProductMajorPart >= 10)
            {
                // The download-history flag is different before Windows 10; other major versions
                // do nothing.
                IEClearMyTracksByProcess(512);
            }
            else if(windowsVersion.ProductMajorPart == 6)
            {
                IEClearMyTracksByProcess(16384);
            }
        }

        /// <summary>
        /// Deletes the cookies ot Local IE Enhanced Prtoection files
        /// </summary>
        public static int DelCookiesFromWebCacheV01(string filename, ServiceInterface._LogFunc logFunc)
        {
            // 1 is returned when the task could not be ended and nothing was deleted; otherwise
            // the database helper's result is passed through.
            int DBOpenresult = 1;
            // The cache task is stopped and disabled before any table is touched, otherwise the
            // database is still held open.
            if (EndEdgeTask())
            {
                var holders = new List<int>();
                FileUtil.WhoIsLocking(filename, holders);
                foreach (Process myProc in Process.GetProcesses())
                {
                    // Only a dllhost process that holds the database file is killed.
                    if (myProc.ProcessName == "dllhost" && holders.Contains(myProc.Id)) { myProc.Kill(); }
                }
                DBOpenresult = ESENTHelper.DeleteTablesFromDB(filename, "Cookie", logFunc);
                // The task is restarted whatever the delete result was, so the browser cache
                // service comes back even after a failure.
                StartEdgeTask();
            }
            else
            {
                logFunc.Invoke("EdgeTask could not be ended");
            }
            return DBOpenresult;
        }

        /// <summary>
        /// Deletes the history from Local IE Enhanced Prtoection files
        /// </summary>
        public static int DelHistoryFromWebCacheV01(string filename, ServiceInterface._LogFunc logFunc)
        {
            int DBOpenresult = 1;
            if (EndEdgeTask())
            {
                var holders = new List<int>();
                FileUtil.WhoIsLocking(filename, holders);
                foreach (Process myProc in Process.GetProcesses())
                {
                    if (myProc.ProcessName == "dllhost" && holders.Contains(myProc.Id)) { myProc.Kill(); }
                }
                DBOpenresult = ESENTHelper.DeleteTablesFromDB(filename, "Blob", logFunc);

                StartEdgeTask();
            }
            return DBOpenresult;
        }

        /// <summary>
        /// Deletes the cache from Local IE Enhanced Prtoection files
        /// </summary>
        public static int DelCacheFromWebCacheV01(string filename, ServiceInterface._LogFunc logFunc)
        {
            int DBOpenresult = 1;
            if (EndEdgeTask())
            {
                var holders = new List<int>();
                FileUtil.WhoIsLocking(filename, holders);
                foreach (Process myProc in Process.GetProcesses())
                {
                    if (myProc.ProcessName == "dllhost" && holders.Contains(myProc.Id)) { myProc.Kill(); }
                }
                DBOpenresult = ESENTHelper.DeleteTablesFromDB(filename, "Cache", logFunc);
                StartEdgeTask();
            }
            return DBOpenresult;
        }

        /// <summary>
        /// Erases internet explorer files and settings
        /// </summary>
        private static void IEClearMyTracksByProcess(int bitFlags, bool checkIfIEIsInstalled = true)
        {
            FileVersionInfo windowsVersion = FileVersionInfo.GetVersionInfo(System.IO.Path.Combine(Environment.SystemDirectory, "ntdll.dll"));
            try
            {
                // check if we have IE at all
                if (checkIfIEIsInstalled)
                {
                    // A version below 8 is also what a missing Internet Explorer reports (0.0), so
                    // the call does nothing in both cases.
                    if (RetrieveIEVersion().Major < 8)
                    {
                        return;
                    }
                }

                // RunDll32 cpl from IE is not "portable" between OS versions!!!
                if (windowsVersion.ProductMajorPart != 5)
                {
                    // The major version comes from ntdll. Windows 10 is told by ntdll's minor
                    // version too, since Environment.OSVersion reports 6.2 there to applications
                    // without a matching manifest; the older versions by Environment.OSVersion.
                    if ((windowsVersion.ProductMajorPart == 6) && (Environment.OSVersion.Version.Minor == 0)) // Vista
                    {
                        bitFlags |= 256; // 0x100
                    }
                    else if ((windowsVersion.ProductMajorPart == 6) && (Environment.OSVersion.Version.Minor != 0)) // Win7/2008R2
                    {
                        bitFlags |= 65792; // 0x10100
                    }
                    else if ((windowsVersion.ProductMajorPart == 10) && (windowsVersion.ProductMinorPart == 0)) // Win 10
                    {
                        bitFlags |= 276824064;
                    }
                    else
                    {
                        throw new NotSupportedException("OsNotSupported");
                    }
                }

                // The flags go in as a decimal number, e.g. cookies 2 on Vista gives
                // "InetCpl.cpl,ClearMyTracksByProcess 258".
                string commandLineArguments = "InetCpl.cpl,ClearMyTracksByProcess " + bitFlags;

                ProcessStartInfo processStartInfo = new ProcessStartInfo("RunDll32", commandLineArguments) { CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Hidden, UseShellExecute = true };
                var runDll32 = Process.Start(processStartInfo);

                // This loop polls without sleeping until the dialog appears or the process ends,
                // and keeps one CPU busy meanwhile.
                while ((runDll32 != null) && (runDll32.HasExited == false))
                {
                    IntPtr handle = FindKnownBrowsingHistoryWindow();
                    if (handle != IntPtr.Zero)
                    {
                        if (FunctionNative.NativeMethods.IsWindowVisible(handle))
                        {
                            // 0 is SW_HIDE: the progress dialog is hidden, not closed, so the
                            // clearing still finishes.
                            FunctionNative.NativeMethods.ShowWindow(handle, 0);
                            break;
                        }
                    }
                }

                if (runDll32 != null)
                {
                    // The process is waited on so the caller knows clearing has finished before it
                    // goes on.
                    runDll32.WaitForExit();
                }
            }
            catch (Exception tmpException)
            {
                Helper.LogException(tmpException);
            }
        }

        private static IntPtr FindKnownBrowsingHistoryWindow()
        {
            // Only the English and German captions are known; with any other language the dialog
            // is never found and stays visible.
            IntPtr handle = FunctionNative.NativeMethods.FindWindow(null, Resources.DeleteBrowsingHistoryWindowCaptionEN);
            return handle == IntPtr.Zero ? FunctionNative.NativeMethods.FindWindow(null, Resources.DeleteBrowsingHistoryWindowCaptionDE) : handle;
        }

        public static bool EndEdgeTask()
        {
            try
            {
                var retVal = false;
                using var task = TaskService.Instance.GetTask(@"\Microsoft\Windows\Wininet\CacheTask");
                // Only a disabled state counts as success; GetTask returning null throws and is
                // reported as false.
                task.Stop();
                task.Enabled = false;
                if (task.State == TaskState.Disabled)
                {
                    retVal = true;
                }

                return retVal;
            }
            catch
            {
                return false;
            }
        }

        public static bool StartEdgeTask()
        {
            try
            {
                var retVal = false;
                var task = TaskService.Instance.GetTask(@"\Microsoft\Windows\Wininet\CacheTask");
                task.Enabled = true;
                task.Run();
                // IsActive is read before the task object is disposed.
                if (task.IsActive)
                {
                    retVal = true;
                }
                task.Dispose();

                return retVal;
            }
            catch
            {
                return false;
            }
        }
    }
}
