#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace FunctionCore
{
    /// <summary>
    /// Finds the processes that hold a file open, by asking the Windows Restart Manager.
    /// </summary>
    public static class FileUtil
    {
        #region Private Fields

        private const int RmRebootReasonNone = 0;
        private const int CCH_RM_MAX_APP_NAME = 255;
        private const int CCH_RM_MAX_SVC_NAME = 63;
        private const int ERROR_MORE_DATA = 234;

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Returns the names of the processes that hold the file open; an empty list when none
        /// does. The Restart Manager session opened for the query is ended in every case; a
        /// Restart Manager call that fails throws a Win32Exception with its error code.
        /// </summary>
        /// <param name="path">Full path of the file</param>
        /// <param name="processIds">When given, receives the ids of those processes</param>
        public static List<string> WhoIsLocking(string path, List<int> processIds = null)
        {
            int result = RmStartSession(out uint sessionHandle, 0, Guid.NewGuid().ToString());
            if (result != 0)
            {
                throw new Win32Exception(result, "The Restart Manager did not open a session to look for the holders of " + path);
            }

            try
            {
                result = RmRegisterResources(sessionHandle, 1, new[] { path }, 0, null, 0, null);
                if (result != 0)
                {
                    throw new Win32Exception(result, "The Restart Manager did not take " + path + " into its session");
                }

                // Asked with room for no entry, RmGetList answers ERROR_MORE_DATA and the number of
                // holders when there are any, and success when there are none.
                RM_PROCESS_INFO[] affectedApps = new RM_PROCESS_INFO[0];
                uint affectedCount = 0;
                uint rebootReasons = RmRebootReasonNone;
                result = RmGetList(sessionHandle, out uint neededCount, ref affectedCount, affectedApps, ref rebootReasons);
                if (result == ERROR_MORE_DATA)
                {
                    affectedApps = new RM_PROCESS_INFO[neededCount];
                    affectedCount = neededCount;
                    result = RmGetList(sessionHandle, out neededCount, ref affectedCount, affectedApps, ref rebootReasons);
                }
                if (result != 0)
                {
                    throw new Win32Exception(result, "The Restart Manager did not list the holders of " + path);
                }

                processIds?.AddRange(affectedApps.Take((int)affectedCount).Select(app => app.Process.dwProcessId));
                return affectedApps.Take((int)affectedCount).Select(app => app.strAppName).ToList();
            }
            finally
            {
                RmEndSession(sessionHandle);
            }
        }

        #endregion Public Methods

        #region Private Structs

        [StructLayout(LayoutKind.Sequential)]
        private struct RM_UNIQUE_PROCESS
        {
            public int dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RM_PROCESS_INFO
        {
            public RM_UNIQUE_PROCESS Process;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_APP_NAME + 1)]
            public string strAppName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_SVC_NAME + 1)]
            public string strServiceShortName;
            public int ApplicationType;
            public uint AppStatus;
            public uint TSSessionId;
            [MarshalAs(UnmanagedType.Bool)]
            public bool bRestartable;
        }

        #endregion Private Structs

        #region Native Methods

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(uint dwSessionHandle);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(uint dwSessionHandle, uint nFiles, string[] rgsFileNames, uint nApplications, RM_UNIQUE_PROCESS[] rgApplications, uint nServices, string[] rgsServiceNames);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo, [In, Out] RM_PROCESS_INFO[] rgAffectedApps, ref uint lpdwRebootReasons);

        #endregion Native Methods
    }
}
