using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Windows.Forms;
using FunctionCore.StringResources;

namespace FunctionCore
{
    /// <summary>
    /// Provides some useful helper methods to use in FunctionCore
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Cached after the first read, so the role check against the process token runs once per
        /// process lifetime.
        /// </summary>
        private static bool? _startedAsAdministrator;

        /// <summary>
        /// Returns true if the FunctionProject is currently open in Administrator-Mode
        /// </summary>
        public static bool IsStartedAsAdministrator
        {
            get
            {
                // The token does not change while the process runs, so a computed value stays
                // valid; a nullable is used so that "not yet checked" differs from false.
                if (!_startedAsAdministrator.HasValue)
                {
                    var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                    _startedAsAdministrator = principal.IsInRole(WindowsBuiltInRole.Administrator);
                }
                // By this point the nullable always has a value; Convert.ToBoolean turns a null
                // into false, so no exception is possible either way.
                return Convert.ToBoolean(_startedAsAdministrator);
            }
        }

        /// <summary>
        /// Logs the specified Exception to the Log as debug-Information only! It will be not shown to the user!
        /// </summary>
        /// <param name="ex">The Exception you want to log</param>
        public static void LogException(Exception ex)
        {
            // A null exception writes nothing, not even the banner lines.
            if (ex == null)
            {
                return;
            }
            ServiceInterface.WriteToLog("*****************************" + Environment.NewLine +
                                         "*****     Exception     *****" + Environment.NewLine +
                                         "*****************************" + Environment.NewLine +
                                         GetFormatedException(ex) +
                                         "Exception END");
        }

        /// <summary>
        /// Returns standardized view of an Exception
        /// </summary>
        /// <param name="ex">Exception, which want to log</param>
        /// <returns>String with the standardized exception-view</returns>
        private static string GetFormatedException(Exception ex)
        {
            // Recursion stops here when there is no further inner exception.
            if (ex == null)
            {
                return null;
            }
            string tmpMessage = ex.Message + Environment.NewLine;
            tmpMessage = tmpMessage + "-----------------------------" + Environment.NewLine;
            tmpMessage = tmpMessage + ex.GetType() + Environment.NewLine;
            tmpMessage = tmpMessage + ex.StackTrace + Environment.NewLine;
            tmpMessage += Environment.NewLine;
            tmpMessage += Environment.NewLine;
            // Inner exceptions are appended recursively, so the whole chain is logged, outermost
            // first, each with its own type and stack trace.
            if (ex.InnerException != null)
            {
                tmpMessage = tmpMessage + "**********************************" + Environment.NewLine;
                tmpMessage = tmpMessage + "*****     InnerException     *****" + Environment.NewLine;
                tmpMessage = tmpMessage + "**********************************" + Environment.NewLine;
                tmpMessage += Environment.NewLine;
                tmpMessage += GetFormatedException(ex.InnerException);
            }
            return tmpMessage;
        }

        /// <summary>
        /// Caches whether the user belongs to an administrator group, which can be true even when
        /// the process is not elevated.
        /// </summary>
        private static bool? _userIsAdministrator;

        /// <summary>
        /// Returns true if the current User is in the administrator-group, not the program itself!
        /// </summary>
        public static bool UserIsAdministrator
        {
            get
            {
                // An elevated process already proves admin membership, so the group scan and the
                // cache are skipped.
                if (IsStartedAsAdministrator)
                {
                    return true;
                }
                // The cache stays empty if the scan throws before any value is set, so a failed
                // lookup is tried again on the next read.
                if (!_userIsAdministrator.HasValue)
                {
                    try
                    {
                        var currentUser = WindowsIdentity.GetCurrent();
                        foreach (var irCurrent in currentUser.Groups)
                        {
                            // Groups that cannot be mapped to a SID are skipped rather than
                            // raising an exception from Translate.
                            if (irCurrent.IsValidTargetType(typeof(SecurityIdentifier)))
                            {
                                var sidGroupLocal =
                                    (SecurityIdentifier)irCurrent.Translate(typeof(SecurityIdentifier));
                                if (sidGroupLocal.IsWellKnown(WellKnownSidType.AccountAdministratorSid)
                                    || sidGroupLocal.IsWellKnown(WellKnownSidType.BuiltinAdministratorsSid)
                                    || sidGroupLocal.IsWellKnown(WellKnownSidType.AccountCertAdminsSid)
                                    || sidGroupLocal.IsWellKnown(WellKnownSidType.AccountDomainAdminsSid)
                                    || sidGroupLocal.IsWellKnown(WellKnownSidType.AccountEnterpriseAdminsSid)
                                    || sidGroupLocal.IsWellKnown(WellKnownSidType.AccountPolicyAdminsSid)
                                    || sidGroupLocal.IsWellKnown(WellKnownSidType.AccountSchemaAdminsSid))
                                {
                                    // The loop is not broken after a match; later groups can only
                                    // set true again, never reset it.
                                    _userIsAdministrator = true;
                                }
                            }
                        }

                        // The fallback is asked only when no well-known admin SID matched, which
                        // also covers a user with no groups.
                        if (!Convert.ToBoolean(_userIsAdministrator))
                        {
                            _userIsAdministrator = ServiceInterface.IsAdministratorNoCache(currentUser.Name);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged and read as "not administrator" by the return below,
                        // because an unset cache converts to false.
                        LogException(ex);
                    }
                }

                return Convert.ToBoolean(_userIsAdministrator);
            }
        }

        /// <summary>
        /// Checks if a RegistryKey exists
        /// </summary>
        /// <param name="keyName">Full qualified RegKeyName</param>
        /// <returns>true if it exists, else false</returns>
        public static bool CheckIfRegKeyExists(string keyName)
        {
            // Null or empty names count as missing rather than raising an exception.
            if (string.IsNullOrEmpty(keyName))
            {
                return false;
            }
            // The hive name plus the backslash that follows it is stripped from the front. For
            // "HKEY_CURRENT_USER\Software\X" that removes 18 characters and leaves "Software\X".
            // The check uses Contains, but the removal always cuts from index 0, so the hive name
            // must open the string.
            if (keyName.Contains("HKEY_LOCAL_MACHINE"))
            {
                // The opened key is only compared against null, then closed; any other hive
                // prefix falls through to false.
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyName.Remove(0, "HKEY_LOCAL_MACHINE".Length+1)))
                {
                    return key != null;
                }
            }
            else if (keyName.Contains("HKEY_CURRENT_USER"))
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyName.Remove(0, "HKEY_CURRENT_USER".Length+1)))
                {
                    return key != null;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if any of the processes from the List is currently present
        /// </summary>
        /// <param name="processNames">List of processes, which should be checked</param>
        /// <returns>true if any of the processes is found</returns>
        public static bool ProcessesFound(List<string> processNames)
        {
            // Null or empty input counts as "nothing running".
            if (processNames == null || processNames.Count == 0)
            {
                return false;
            }
            try
            {
                foreach (string tmpProcessName in processNames)
                {
                    // Null or empty names in the list are skipped instead of being passed to
                    // GetProcessesByName.
                    if (!string.IsNullOrEmpty(tmpProcessName))
                    {
                        // Names are matched the way GetProcessesByName expects them, without the
                        // ".exe" extension. The first match returns at once.
                        if (Process.GetProcessesByName(tmpProcessName).Length > 0)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // do not care
            }
            return false;
        }

        /// <summary>
        /// Gets the content of a file within the current application startup-path
        /// </summary>
        /// <param name="path">Path to file, relative to application startup-path</param>
        /// <returns>content of the file or if failed - empty string</returns>
        public static string GetApplicationFile(string path)
        {
            try
            {
                // The path is the startup folder, a backslash and the given relative path, e.g.
                // "C:\App" with "data\a.txt" gives "C:\App\data\a.txt".
                using (var streamReader =
                    new StreamReader(String.Format(CultureInfo.InvariantCulture, "{0}\\{1}", Application.StartupPath, path)))
                {
                    return streamReader.ReadToEnd();
                }
            }
            catch
            {
                // Any failure, whether a missing file, an access error or a bad path, gives an
                // empty string, so callers cannot tell a missing file from an empty one.
                return string.Empty;
            }
        }

        /// <summary>
        /// Calculates the size of a folder recursive, means with the content of all subfolders.
        /// </summary>
        /// <param name="path">Folder to calculate its size</param>
        /// <param name="doNotResolveReparsePointTarget">if set to <c>true</c> 0 is returned without calculating anything.</param>
        /// <returns>Size of the folder, including its content in byte</returns>
        public static long GetDirectorySize(string path, bool doNotResolveReparsePointTarget)
        {
            try
            {
                // When the flag is true the method returns 0 straight away and looks at nothing,
                // not even the top-level files.
                if (doNotResolveReparsePointTarget)
                {
                    return 0;
                }
                // Only the top level is listed here; subfolders are added by the recursion below,
                // so each file is counted exactly once.
                string[] files = Directory.GetFiles(path, "*.*", SearchOption.TopDirectoryOnly);

                long sizeOfFiles = 0;

                foreach (string fileName in files)
                {
                    FileInfo objInfo = new FileInfo(fileName);
                    sizeOfFiles += objInfo.Length;
                }

                DirectoryInfo dirInfo = new DirectoryInfo(path);
                // Files directly inside a reparse point are counted, but its subfolders are never
                // followed, which avoids cycles through junctions and counting a linked target
                // twice.
                if (((dirInfo.Attributes & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint))
                {
                    DirectoryInfo[] subDirs = dirInfo.GetDirectories("*.*", SearchOption.TopDirectoryOnly);
                    foreach (DirectoryInfo subDir in subDirs)
                    {
                        // The flag is passed down unchanged; since it is false on this path, every
                        // level is calculated.
                        sizeOfFiles += GetDirectorySize(subDir.FullName, doNotResolveReparsePointTarget);
                    }
                }

                return sizeOfFiles;
            }
            catch (DirectoryNotFoundException)
            {
                // A folder that vanishes while being scanned counts as 0 without logging; only
                // unexpected errors are logged.
                return 0;
            }
            catch (FileNotFoundException)
            {
                return 0;
            }
            catch (Exception ex)
            {
                // Any other error, such as access denied, is logged and the whole subtree counts
                // as 0, including sizes already summed at this level.
                LogException(ex);
                return 0;
            }
        }

        /// <summary>
        /// Returns the DriveLetter for a DriveLetter-Char-Code
        /// </summary>
        /// <param name="code">Char-Code of the DriveLetter wanted</param>
        /// <returns>DriveLetter (for ex. &quot;c:\&quot;) for the DriveLetter-Char-Code, or if failed <see cref="string"/>.Empty</returns>
        public static string GetDriveLetterFromCharCode(int code)
        {
            // A code of 0 is read as "no drive" and gives an empty string without logging.
            if (code == 0)
            {
                return string.Empty;
            }
            try
            {
                // The code is a Unicode code point, e.g. 67 gives "C:\". Values outside the valid
                // range, or in the surrogate range, throw and are caught below.
                return char.ConvertFromUtf32(code) + ":\\";   
            }
            catch (ArgumentOutOfRangeException ex)
            {
                LogException(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets a List of all files of the folder and all subfolders recursive.
        /// </summary>
        /// <param name="folderName">Folder to get all files od</param>
        /// <param name="includeFolder">if set to <c>true</c> the folder itself is added as well.</param>
        /// <param name="resolveReparsePoints">if set to <c>true</c> the content of the folder is added even if it is a reparse point</param>
        /// <returns>A List of all files of the folder and all subfolders recursive. List of String with full filenames.</returns>
        public static List<XmlFileSystemObject> GetFilesOfFoldersRecursive(string folderName, bool includeFolder, bool resolveReparsePoints)
        {
            List<XmlFileSystemObject> filesList = new List<XmlFileSystemObject>();
            DirectoryInfo dirInfo = new DirectoryInfo(folderName);

            // Contents are listed unless the folder is a reparse point; resolveReparsePoints
            // applies only to this top folder, because the recursion always passes false.
            if ((((dirInfo.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint) == false) || (resolveReparsePoints))
            {
                DirectoryInfo[] folders = GetFoldersOfFolder(dirInfo);
                foreach (DirectoryInfo folderSearch in folders)
                {
                    // Reparse-point subfolders are neither followed nor listed as entries of their
                    // own.
                    if ((folderSearch.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                    {
                        continue;
                    }
                    // Subfolder contents come before the files of this folder, and each subfolder
                    // adds itself after its own contents, so a folder always follows everything
                    // inside it.
                    filesList.AddRange(GetFilesOfFoldersRecursive(folderSearch.FullName, true, false));
                }
                string[] files = GetFilesOfFolder(folderName);
                foreach (string fileName in files)
                {
                    filesList.Add(new XmlFileSystemObject(fileName, XmlFileSystemObjectType.File, GetFileSize(fileName)));
                }
            }
            if (includeFolder)
            {
                // The folder entry is added last. Its size is a separate recursive walk, so large
                // trees are scanned more than once.
                filesList.Add(new XmlFileSystemObject(folderName, XmlFileSystemObjectType.Folder,
                    GetDirectorySize(folderName, false)){IsReparsePoint = (((dirInfo.Attributes
                                                                            & FileAttributes.ReparsePoint) ==
                                                                            FileAttributes
                                                                                .ReparsePoint))});
            }
            return filesList;
        }

        /// <summary>
        /// Get size, in byte, of a file
        /// </summary>
        /// <param name="fileName">File to get size of</param>
        /// <returns>Size of a file</returns>
        public static long GetFileSize(string fileName)
        {
            // Any failure, such as a missing or locked file, gives 0 instead of an exception.
            try
            {
                var tmpFileInfo = new FileInfo(fileName);
                return tmpFileInfo.Length;
            }
            catch (Exception)
            {
                // do not care
            }
            return 0;
        }

        /// <summary>
        /// Get a List of all subfolders of the folder recursive.
        /// </summary>
        /// <param name="parentFolderName">Folder to get all subfolders of</param>
        /// <returns>List of <see cref="XmlFileSystemObject"/></returns>
        public static List<XmlFileSystemObject> GetFoldersOfFoldersRecursive(string parentFolderName)
        {
            List<XmlFileSystemObject> folderList = new List<XmlFileSystemObject>();
            DirectoryInfo rootDir = new DirectoryInfo(parentFolderName);
            // AllDirectories follows every level in a single call; any access error aborts the
            // whole listing, and this method does not catch it.
            DirectoryInfo[] subDirectories = rootDir.GetDirectories("*.*", SearchOption.AllDirectories);
            foreach (DirectoryInfo dirInfo in subDirectories)
            {
                // Each folder's size is recalculated for its own subtree, so nested folders are
                // walked repeatedly and parent sizes include their children.
                XmlFileSystemObject tmpFolder = new XmlFileSystemObject(dirInfo.FullName, XmlFileSystemObjectType.Folder)
                {
                    Size = GetDirectorySize(dirInfo.FullName, false)
                };
                folderList.Add(tmpFolder);
            }
            return folderList;
        }

        /// <summary>
        /// Set up the print header for the Internet Explorer to keep it clean.
        /// </summary>
        public static void SetupHeaderForIePrinting()
        {
            try
            {
                // The current user's key is tried first and the machine-wide key only if that is
                // missing; writing to the machine key normally needs elevation, and a failure is
                // ignored.
                var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\PageSetup", true) ??
                      Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer\PageSetup", true);
                if (key != null)
                {
                    // Empty header and footer values remove the page title, URL and page numbers
                    // that Internet Explorer prints by default.
                    key.SetValue("header", "");
                    key.SetValue("footer", "");
                    key.Close();
                }
            }
            catch (Exception)
            {
                // do not care
            }
        }

        /// <summary>
        /// Gets all found files of a specified folder
        /// </summary>
        /// <param name="folderPath">Folder, which should be investigated</param>
        /// <returns>String Array containing the FullFileNames</returns>
        private static string[] GetFilesOfFolder(string folderPath)
        {
            try
            {
                // Only the top level is listed; recursion is done by the caller.
                return Directory.GetFiles(folderPath);
            }
            catch (Exception tmpException)
            {
                LogException(tmpException);
            }
            // After logging, an empty array is returned so callers can iterate without a null
            // check.
            return new string[0];
        }

        /// <summary>
        /// Gets all found subfolders of a specified folder
        /// </summary>
        /// <param name="parentDir">Folder, which should be investigated</param>
        /// <returns>Array containing the subfolders</returns>
        private static DirectoryInfo[] GetFoldersOfFolder(DirectoryInfo parentDir)
        {
            try
            {
                return parentDir.GetDirectories();
            }
            catch (Exception tmpException)
            {
                LogException(tmpException);
            }
            // After logging, an empty array is returned so callers can iterate without a null
            // check.
            return new DirectoryInfo[0];
        }

        /// <summary>
        /// Converts the size of a folder (byte count) into a human Readable-String
        /// No magic numbers here! GigaByte here is 1024^3!
        /// </summary>
        /// <param name="byteCount">size of the folder in byte</param>
        /// <returns>Readable String of the Size (for example 5,5 GB or 400 MB or 10 Bytes)</returns>
        public static string GetReadableFileSize(long byteCount)
        {
            // Zero and negative counts fall through every branch and keep the "0 bytes" default.
            string returnString = string.Format("0 {0}", Strings.BytesAbbreviation);

            // The thresholds come from resources and are parsed on every call. The largest unit
            // that fits is chosen, e.g. 1536 with a kilobyte factor of 1024 gives "1.5" plus the
            // kilobyte abbreviation.
            if (byteCount >= Convert.ToInt64(Properties.Resources.TeraByteToBytesMultiplicator))
            {
                // The "##.##" format drops trailing zeros, so an exact 2 GB shows as "2", and the
                // separator follows the current culture, e.g. "5,5" in German.
                returnString = string.Format("{0:##.##} {1}", (float)byteCount / Convert.ToInt64(Properties.Resources.TeraByteToBytesMultiplicator), Strings.TerabytesAbbreviation);
            }
            else if (byteCount >= Convert.ToInt64(Properties.Resources.GigaByteToBytesMultiplicator))
            {
                returnString = string.Format("{0:##.##} {1}", (float)byteCount / Convert.ToInt64(Properties.Resources.GigaByteToBytesMultiplicator), Strings.GigabytesAbbreviation);
            }
            else if (byteCount >= Convert.ToInt64(Properties.Resources.MegaByteToBytesMultiplicator))
            {
                returnString = string.Format("{0:##.##} {1}", (float)byteCount / Convert.ToInt64(Properties.Resources.MegaByteToBytesMultiplicator), Strings.MegabytesAbbreviation);
            }
            else if (byteCount >= Convert.ToInt64(Properties.Resources.KiloByteToBytesMultiplicator))
            {
                returnString = string.Format("{0:##.##} {1}", (float)byteCount / Convert.ToInt64(Properties.Resources.KiloByteToBytesMultiplicator), Strings.KilobytesAbbreviation);
            }
            else if ((byteCount > 0) && (byteCount < Convert.ToInt64(Properties.Resources.KiloByteToBytesMultiplicator)))
            {
                // Plain bytes are shown with no decimals.
                returnString = string.Format("{0} {1}", byteCount, Strings.BytesAbbreviation);
            }

            return returnString;
        }

        /// <summary>
        /// Converts a string of a human readable size back to byte count
        /// No magic numbers here! GigaByte here is 1024^3!
        /// </summary>
        /// <param name="sizeString">string of the size (for example 5,5 GB or 400 MB or 10 Bytes)</param>
        /// <returns>size of the folder in byte</returns>
        public static long ConvertToBytes(string sizeString)
        {
            // There is no null check; a null input throws, as does a number the current culture
            // cannot parse.
            double returnValue = 0;

            // Units are tested from largest to smallest. If one abbreviation contains another,
            // such as the bytes abbreviation inside the others, this order decides the match.
            if (sizeString.Contains(Strings.TerabytesAbbreviation))
            {
                // The string is cut at the first character that appears anywhere in the
                // abbreviation, not where the abbreviation starts, so that character must not
                // occur in the number part.
                sizeString = sizeString.Remove(sizeString.IndexOfAny(Strings.TerabytesAbbreviation.ToCharArray()));
                sizeString = sizeString.Trim();
                // Parsing uses the current culture, which matches the culture-formatted output of
                // GetReadableFileSize; a string made under another culture may parse wrongly or
                // throw.
                returnValue = Convert.ToDouble(sizeString);
                returnValue *= Convert.ToInt64(Properties.Resources.TeraByteToBytesMultiplicator);
            }
            else if (sizeString.Contains(Strings.GigabytesAbbreviation))
            {
                sizeString = sizeString.Remove(sizeString.IndexOfAny(Strings.GigabytesAbbreviation.ToCharArray()));
                sizeString = sizeString.Trim();
                returnValue = Convert.ToDouble(sizeString);
                returnValue *= Convert.ToInt64(Properties.Resources.GigaByteToBytesMultiplicator);
            }
            else if (sizeString.Contains(Strings.MegabytesAbbreviation))
            {
                sizeString = sizeString.Remove(sizeString.IndexOfAny(Strings.MegabytesAbbreviation.ToCharArray()));
                sizeString = sizeString.Trim();
                returnValue = Convert.ToDouble(sizeString);
                returnValue *= Convert.ToInt64(Properties.Resources.MegaByteToBytesMultiplicator);
            }
            else if (sizeString.Contains(Strings.KilobytesAbbreviation))
            {
                sizeString = sizeString.Remove(sizeString.IndexOfAny(Strings.KilobytesAbbreviation.ToCharArray()));
                sizeString = sizeString.Trim();
                returnValue = Convert.ToDouble(sizeString);
                returnValue *= Convert.ToInt64(Properties.Resources.KiloByteToBytesMultiplicator);
            }
            else if (sizeString.Contains(Strings.BytesAbbreviation))
            {
                sizeString = sizeString.Remove(sizeString.IndexOfAny(Strings.BytesAbbreviation.ToCharArray()));
                sizeString = sizeString.Trim();
                returnValue = Convert.ToDouble(sizeString);
            }

            // The result rounds to the nearest whole byte. A string with no known unit gives 0.
            return Convert.ToInt64(returnValue);
        }

        /// <summary>
        /// Outputs a readable string of the time span.
        /// If its more then 24 hours, minutes and seconds are cutted.
        /// If its more then 1 hour minutes and seconds are cutted.
        /// If its more then 5 minutes the seconds are cutted.
        /// If its more then 1 minute it shows minutes and seconds.
        /// </summary>
        /// <param name="time">Time span</param>
        /// <returns>Readable string</returns>
        public static string GetFormatedTimeString(TimeSpan time)
        {
            string tmpValue = string.Empty;

            // A negative span is treated as "not yet known" and shows the calculating text.
            if (time.Ticks < 0)
            {
                return Strings.CalculatingRemainingTime;
            }

            // Above the resource-set hour limit only the total hours are shown. Days are folded
            // into hours, e.g. 1 day 3 hours gives 27.
            if (time > new TimeSpan(Convert.ToInt32(Properties.Resources.CutMinutesAndSecondsIfMoreHoursAs), 0, 0))
            {
                return string.Format(Strings.MoreAsHours, time.Days * 24 + time.Hours);
            }

            // From one hour up to that limit only hours and minutes are shown; seconds are
            // dropped.
            if (time >= new TimeSpan(1, 0, 0))
            {
                tmpValue += AddHours(time);
                tmpValue += AddMinutes(time);
                return tmpValue.Trim();
            }

            // The Minutes component, not the total, is tested here, but any span under an hour has
            // both equal.
            if ((time >= new TimeSpan(0, Convert.ToInt32(Properties.Resources.CutSecondsIfMoreMinutesAs), 0)) && (time.Minutes > 0))
            {
                tmpValue = AddMinutes(time);
                return tmpValue.Trim();
            }

            // Between one minute and the seconds cut-off both minutes and seconds are shown, e.g.
            // "2 minutes 5 seconds" in the resource format.
            if (((time >= new TimeSpan(0, 1, 0)) && (time.Minutes > 0)))
            {
                tmpValue += AddMinutes(time);
                tmpValue += AddSeconds(time);
                return tmpValue.Trim();
            }
            // A span under one second, zero included, gives an empty string.
            if (time.Seconds > 0)
            {
                tmpValue = AddSeconds(time);
            }
            return tmpValue.Trim();
        }

        /// <summary>
        /// Adds the given timespan hours to a string for GetTimeString-Method
        /// </summary>
        private static string AddHours(TimeSpan ts)
        {
            string tmpValue = string.Empty;
            if (ts.Hours > 0)
            {
                // Singular and plural use separate resource strings; a zero component adds
                // nothing.
                tmpValue = ts.Hours > 1 ? string.Format(Strings.MoreHoursTimeFormat, ts.Hours) : Strings.OneHourTimeFormat;
            }
            return tmpValue;
        }

        /// <summary>
        /// Adds the given timespan minutes to a string for GetTimeString-Method
        /// </summary>
        private static string AddMinutes(TimeSpan ts)
        {
            string tmpValue = string.Empty;
            if (ts.Minutes > 0)
            {
                tmpValue = ts.Minutes > 1 ? string.Format(Strings.MoreMinutesTimeFormat, ts.Minutes) : Strings.OneMinuteTimeFormat;
            }
            return tmpValue;
        }

        /// <summary>
        /// Adds the given timespan seconds to a string for GetTimeString-Method
        /// </summary>
        private static string AddSeconds(TimeSpan ts)
        {
            string tmpValue = string.Empty;
            if (ts.Seconds > 0)
            {
                tmpValue = ts.Seconds > 1 ? string.Format(Strings.MoreSecondsTimeFormat, ts.Seconds) : Strings.OneSecondTimeFormat;
            }
            return tmpValue;
        }

        /// <summary>
        /// Detects if we running in the Blue-Con.
        /// </summary>
        /// <returns>If we are running in the Blue-Con then true else false</returns>
        public static bool AmIBlueCon()
        {
            // The flag is a custom value under HKLM\SYSTEM; anything other than the exact string
            // "Yes", including a missing or non-string value, counts as false.
            using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM");
            if (key == null)
            {
                return false;
            }
            return (string)key.GetValue("AmIBlueCon") == "Yes";
        }

        /// <summary>
        /// Detects if we running in PE.
        /// </summary>
        /// <returns>If we running in PE then true else false</returns>
        public static bool AmIPE()
        {
            // The hive list is read because, in this environment, hive paths are expected to name
            // a RAM disk.
            using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\hivelist");
            if (key == null)
            {
                return false;
            }
            bool amIpe = false;
            try
            {
                foreach (var valueName in key.GetValueNames())
                {
                    // A non-string value, or one that turns out null, throws; that is caught below
                    // and the result so far is kept.
                    if (((string)key.GetValue(valueName)).ToUpper().Contains("RAMDISK"))
                    {
                        amIpe = true;
                        break;
                    }
                }
            }
            catch
            {
                // do not care
            }
            // The Blue-Con environment also runs from a RAM disk, so it is excluded here to keep
            // the two checks mutually exclusive.
            return amIpe && !AmIBlueCon();
        }
    }
}
