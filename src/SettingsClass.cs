using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security;
using FunctionNative;
using Microsoft.Win32;

namespace FunctionCore
{
    /// <summary>
    /// Setings read and write
    /// </summary>
    public static class SettingsClass
    {
        #region DateTime
        private static DateTime? _lastExecutionTime;
        #endregion

        #region int
        private static int? _maxActionPossibleOneTime;
        #endregion

        #region bool
        private static bool? _eraseClusterTips, _eraseFreeSpace, _eraseMftRecords, _logGui, _startLiveUpdateOnStart, _enableDeleteLists, _policyAllowDriveErase, _policyAllowFreespaceWiping, _policyAllowTotalErase, _policyAllowVolumeErase, _doNotShowSSDWarningAgain;
        #endregion

        #region string
        private static string _language, _affiliateId, _logDirectory;
        #endregion

        #region NativeMethods.ESafeEraseMethode
        private static NativeMethods.ESafeEraseMethode? _policyStdMethod;
        #endregion

        #region get/set

        /// <summary>
        /// Datum der letzten Scanaktion
        /// </summary>
        public static DateTime LastExecutionTime
        {
            get
            {
                if(_lastExecutionTime.HasValue)
                    return _lastExecutionTime.Value;

                string retVal = ReadFromRegistry(Properties.Resources.LastExecutionTimeRegKeyName, false);
                // An empty value is not cached, so every call re-reads the registry until
                // something is written.
                if(string.IsNullOrEmpty(retVal))
                    return DateTime.MinValue;
                
                // Parsing uses the current culture, matching the setter's format. The value only
                // round-trips while the culture stays the same. If parsing fails,
                // DateTime.MinValue is cached and returned.
                DateTime.TryParse(retVal, out var retTime);
                _lastExecutionTime = retTime;
                return retTime;
            }

            set
            {
                _lastExecutionTime = value;
                // The time is stored as culture-specific text, so the getter must parse it with
                // the same culture.
                WriteToRegistry(Properties.Resources.LastExecutionTimeRegKeyName, value.ToString(CultureInfo.CurrentCulture));
            }
        }

        /// <summary>
        /// Max number of removable media, that should be erased in one task
        /// </summary>
        public static int MaxActionPossibleOneTime
        {
            get
            {
                if(_maxActionPossibleOneTime.HasValue)
                    return _maxActionPossibleOneTime.Value;

                string valInRegistry = ReadFromRegistry(Properties.Resources.MaxActionPossibleOneTimeRegKey, false);
                // A missing value returns -1 without caching it, so the registry is read again on
                // the next call.
                if(string.IsNullOrEmpty(valInRegistry))
                    return -1;

                int.TryParse(valInRegistry, out int actionMax);
                // The value is capped at 16, so a registry value of "20" yields 16. Text that is
                // not a number fails TryParse and becomes 0, and that 0 is cached.
                if(actionMax > 16)
                {
                    _maxActionPossibleOneTime = 16;
                    return 16;
                }

                _maxActionPossibleOneTime = actionMax;
                return actionMax;
            }
        }

        /// <summary>
        /// Default report folder path
        /// </summary>
        public static string DefaultReportFolderPath => Path.Combine(Constants.PathToSafeErasesMyDocumentsFolder, "Reports");

        /// <summary>
        /// Status for the main switch "Scan for wiped files"
        /// </summary>
        [Flags]
        public enum AnalyseUnerasedFilesSettingState
        {
            //BIT 1
            ANALYSE_SCAN_IS_SET_TRUE = 1,
            //BIT 2
            ANALYSE_SCAN_ENABLED = 2
        }

        public static AnalyseUnerasedFilesSettingState GetAnalyseSettingForUnsafeDeletedFiles()
        {
            //read state from settings for the main switch
            //bit 0 = dtatus of main switch
            //bit 1 = available (true, if user is admin)
            string analyseValueString = (
                Properties.Settings.Default.EraseClusterTips &&
                Properties.Settings.Default.EraseFreeSpace &&
                Properties.Settings.Default.EraseMFT).ToString();

            if(string.IsNullOrEmpty(analyseValueString))
                analyseValueString = "true";
            
            bool.TryParse(analyseValueString, out bool analyse);

            // The result starts with no flags set. For example, all three erase settings on plus
            // an administrator user gives 1 | 2 = 3, while a non-administrator gets at most 1.
            AnalyseUnerasedFilesSettingState result = default;
            if(analyse)
                result = AnalyseUnerasedFilesSettingState.ANALYSE_SCAN_IS_SET_TRUE;

            // The enabled flag depends only on the current user being an administrator, not on the
            // stored settings.
            if(Helper.UserIsAdministrator)
                result |= AnalyseUnerasedFilesSettingState.ANALYSE_SCAN_ENABLED;

            return result;
        }

        /// <summary>
        /// Maximal number of unerased files, that should be saved in the report
        /// </summary>
        public static int MaxNumberOfFoundUneraserFilesPerDriveSavedInReport
        {
            get
            {
                // The value the setter wrote to the registry comes first. Without one,
                // 10000 is returned only when Max10000Files is set, otherwise -1.
                if(int.TryParse(ReadFromRegistry(Properties.Resources.MaxNumberOfFoundUneraserFilesPerDriveSavedInReportRegKey, false), out int maxNumber))
                    return maxNumber;
                return Properties.Settings.Default.Max10000Files ? 10000 : -1;
            }

            set
            {
                WriteToRegistry(Properties.Resources.MaxNumberOfFoundUneraserFilesPerDriveSavedInReportRegKey, value.ToString());
            }
        }

        /// <summary>
        /// Delegate for the Bool setting method
        /// </summary>
        /// <param name="newState"></param>
        public delegate void SetBoolSettingDelegate(bool newState);

        /// <summary>
        /// Should MFT records on erasable devices and media should be erased
        /// </summary>
        public static bool EraseMFTRecords
        {
            get
            {
                if(_eraseMftRecords.HasValue)
                    return _eraseMftRecords.Value;

                string valInSettings = Properties.Settings.Default.EraseMFT.ToString();
                if(string.IsNullOrEmpty(valInSettings))
                    return true;

                bool.TryParse(valInSettings, out bool retVal);
                _eraseMftRecords = retVal;
                return retVal;
            }

            set
            {
                // The value is saved to application settings immediately, not to the registry.
                _eraseMftRecords = value;
                Properties.Settings.Default.EraseMFT = value;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Should cluster tips on erasable devices and media should be erased
        /// </summary>
        public static bool EraseClusterTips
        {
            get
            {
                if(_eraseClusterTips.HasValue)
                    return _eraseClusterTips.Value;

                string valInSettings = Properties.Settings.Default.EraseClusterTips.ToString();
                if(string.IsNullOrEmpty(valInSettings))
                {
                    // Win7 is detected from the ntdll.dll product major version 6 combined with OS
                    // minor version 1. Any other combination counts as Win8 or later and defaults
                    // to true.
                    if(FileVersionInfo.GetVersionInfo(Path.Combine(Environment.SystemDirectory, "ntdll.dll")).ProductMajorPart == 6 && Environment.OSVersion.Version.Minor == 1)
                        return false; //Win7 

                    return true; //Win8 and greater

                }

                bool.TryParse(valInSettings, out bool retVal);
                _eraseClusterTips = retVal;
                return retVal;
            }

            set
            {
                _eraseClusterTips = value;
                Properties.Settings.Default.EraseClusterTips = value;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Sets whether the SSD warning should not be shown again
        /// </summary>
        /// <param name="newValue"></param>
        public static void SetDoNotShowWarningAgain(bool newValue)
        {
            // This wraps the property so it can be passed where a SetBoolSettingDelegate is
            // expected.
            DoNotShowSSDWarningAgain = newValue;
        }
        public static bool DoNotShowSSDWarningAgain
        {
            get
            {
                if(_doNotShowSSDWarningAgain.HasValue)
                    return _doNotShowSSDWarningAgain.Value;

                string valInRegistry = ReadFromRegistry(Properties.Resources.DoNotShowSSDWarningAgainRegKeyName, false);
                if(string.IsNullOrEmpty(valInRegistry))
                    return false;

                bool.TryParse(valInRegistry, out bool retVal);
                _doNotShowSSDWarningAgain = retVal;
                return retVal;
            }

            set
            {
                // The cache is set first, so the new value is returned even if the registry write
                // is only logged as failed.
                _doNotShowSSDWarningAgain = value;
                WriteToRegistry(Properties.Resources.DoNotShowSSDWarningAgainRegKeyName, value.ToString());
            }
        }


        /// <summary>
        /// Should free space on erasable devices and media should be erased
        /// </summary>
        public static bool EraseFreeSpace
        {
            get
            {
                if(_eraseFreeSpace.HasValue)
                    return _eraseFreeSpace.Value;

                string valInSettings = Properties.Settings.Default.EraseFreeSpace.ToString();
                if(string.IsNullOrEmpty(valInSettings))
                    return true;

                bool.TryParse(valInSettings, out bool retVal);
                _eraseFreeSpace = retVal;
                return retVal;
            }

            set
            {
                _eraseFreeSpace = value;
                Properties.Settings.Default.EraseFreeSpace = value;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Language settings
        /// </summary>
        public static string Language
        {
            get
            {
                if(!string.IsNullOrEmpty(_language))
                    return _language;

                // Language is read from the LocalMachine key. An empty or missing value falls back
                // to "de", and that default is cached.
                string valInRegistry = ReadFromRegistry(HKLMRegistryPath, Properties.Resources.LanguageRegKeyname, false);

                if(string.IsNullOrEmpty(valInRegistry))
                    valInRegistry = "de";


                _language = valInRegistry;
                return valInRegistry;
            }

            set
            {
                // The cache is updated before writing, so the new language is returned even if the
                // registry write fails and is only logged. It is written to the LocalMachine key
                // the getter reads.
                _language = value;
                WriteToRegistry(HKLMRegistryPath, Properties.Resources.LanguageRegKeyname, value);
            }
        }

        /// <summary>
        /// Should GUI actions logged
        /// </summary>
        public static bool LogGui
        {
            get
            {
                // The path is built on every call, even when the cached value is returned. It uses
                // the product registry path, not the publisher path used by HKCURegistryPath.
                string path = $"{Registry.CurrentUser}\\Software\\" +
                              $"{Properties.Resources.SafeEraseRegistryPath}\\{Constants.MajorAssemblyVersion}";

                if(_logGui.HasValue)
                    return _logGui.Value;

                string valInRegistry = ReadFromRegistry(path, Properties.Resources.LogGuiRegKeyname, false);
                if(string.IsNullOrEmpty(valInRegistry))
                    return false;

                bool.TryParse(valInRegistry, out bool retVal);
                _logGui = retVal;
                return retVal;
            }

            set
            {
                _logGui = value;
                // This must be the same path the getter reads from, otherwise the value written
                // here would not be seen after a restart.
                WriteToRegistry($"{Registry.CurrentUser}\\Software\\" +
                                $"{Properties.Resources.SafeEraseRegistryPath}\\{Constants.MajorAssemblyVersion}", Properties.Resources.LogGuiRegKeyname, value.ToString());
            }
        }

        /// <summary>
        /// Log file directory
        /// </summary>
        public static string LogDirectory
        {
            get
            {
                if(!string.IsNullOrEmpty(_logDirectory))
                    return _logDirectory;

                // The assignment expression caches the default folder and returns it in one step.
                return _logDirectory = Constants.PathToSafeErasesDefaultLogFolder;
            }
        }

        /// <summary>
        /// Should SE check every time SE start, if a new version is available
        /// </summary>
        public static bool StartLiveUpdateOnStart
        {
            get
            {
                if(_startLiveUpdateOnStart.HasValue)
                    return _startLiveUpdateOnStart.Value;

                string valInRegistry = ReadFromRegistry(Properties.Resources.StartLiveUpdateOnStartRegKeyname, false);
                if(string.IsNullOrEmpty(valInRegistry))
                    return true;

                bool.TryParse(valInRegistry, out bool retVal);
                _startLiveUpdateOnStart = retVal;
                return retVal;
            }

            set
            {
                // The cache is set before writing, so a failed write still changes behaviour for
                // this run.
                _startLiveUpdateOnStart = value;
                WriteToRegistry(Properties.Resources.StartLiveUpdateOnStartRegKeyname, value.ToString());
            }
        }

        /// <summary>
        /// Enable erasing own Lists of a user
        /// </summary>
        public static bool EnableDeleteLists
        {
            get
            {
                if(_enableDeleteLists.HasValue)
                    return _enableDeleteLists.Value;

                string valInRegistry = ReadFromRegistry(Properties.Resources.EnableDeleteListsRegKeyname, false);
                if(string.IsNullOrEmpty(valInRegistry))
                {
                    //No default of this value. Default is false
                    EnableDeleteLists = false;
                    return false;
                }

                bool.TryParse(valInRegistry, out bool retVal);
                _enableDeleteLists = retVal;
                return retVal;
            }

            set
            {
                _enableDeleteLists = value;
                WriteToRegistry(Properties.Resources.EnableDeleteListsRegKeyname, value.ToString());
            }
        }

        /// <summary>
        /// Affiliate ID of user
        /// </summary>
        public static string AffiliateId
        {
            get
            {
                if (!string.IsNullOrEmpty(_affiliateId))
                    return _affiliateId;

                // Null or empty results are stored but do not count as cached, because of the
                // IsNullOrEmpty check above. A missing ID is therefore looked up on every call.
                _affiliateId = ReadFromRegistry(HKLMRegistryPathWithoutMajorVersion, Properties.Resources.AffiliateIDRegKeyName, false);

                return _affiliateId;
            }
        }

        /// <summary>
        /// true, if program should display the button for erasing the whole drive and all of its partitions and volumes
        /// </summary>
        public static bool Policy_Allow_TotalErase
        {
            get
            {
                if(_policyAllowTotalErase.HasValue)
                    return _policyAllowTotalErase.Value;

                // Policies are read from the policies key only. A missing policy value allows the
                // action, and that default is not cached.
                string valInRegistry = ReadFromRegistry(Properties.Resources.Policy_Allow_TotalEraseRegKeyName, true);
                if(string.IsNullOrEmpty(valInRegistry))
                    return true;

                bool.TryParse(valInRegistry, out bool retVal);
                _policyAllowTotalErase = retVal;
                return retVal;
            }
        }

        /// <summary>
        /// true, if program should display the button for erasing the whole drive and all of its partitions and volumes
        /// </summary>
        public static bool Policy_AllowDriveErase
        {
            get
            {
                if(_policyAllowDriveErase.HasValue)
                    return _policyAllowDriveErase.Value;

                string valInRegistry = ReadFromRegistry(Properties.Resources.Policy_Allow_DriveEraseRegKeyName, true);
                if(string.IsNullOrEmpty(valInRegistry))
                    return true;

                bool.TryParse(valInRegistry, out bool retVal);
                _policyAllowDriveErase = retVal;
                return retVal;
            }
        }

        /// <summary>
        /// true, if program should display the button for erasing a volume partition
        /// </summary>
        public static bool Policy_AllowVolumeErase
        {
            get
            {
                if(_policyAllowVolumeErase.HasValue)
                    return _policyAllowVolumeErase.Value;

                string valInRegistry = ReadFromRegistry(Properties.Resources.Policy_Allow_VolumeEraseRegKeyName, true);
                if(string.IsNullOrEmpty(valInRegistry))
                    return true;

                bool.TryParse(valInRegistry, out bool retVal);
                _policyAllowVolumeErase = retVal;
                return retVal;
            }
        }

        /// <summary>
        /// true, if program should display the button for erasing free space
        /// </summary>
        public static bool Policy_AllowFreeSpaceWiping
        {
            get
            {
                if(_policyAllowFreespaceWiping.HasValue)
                    return _policyAllowFreespaceWiping.Value;

                string valInRegistry = ReadFromRegistry(Properties.Resources.Policy_Allow_FreeSpaceWipingRegKeyName, true);
                if(string.IsNullOrEmpty(valInRegistry))
                    return true;

                bool.TryParse(valInRegistry, out bool retVal);
                _policyAllowFreespaceWiping = retVal;
                return retVal;
            }
        }

        /// <summary>
        /// Standard safe erase method defined in policies
        /// </summary>
        public static NativeMethods.ESafeEraseMethode? Policy_StdSafeEraseMethod
        {
            get
            {
                if(_policyStdMethod.HasValue)
                    return _policyStdMethod;

                string valInRegistry = ReadFromRegistry(Properties.Resources.Policy_DefaultSecurityMethodRegKeyName, true);
                // No policy value means no enforced method, so null is returned rather than a
                // default method.
                if(string.IsNullOrEmpty(valInRegistry))
                    return null;

                try
                {
                    // Enum.Parse is case-sensitive here and also accepts a numeric string, so "3"
                    // is converted even if no member has that value. An unknown name throws
                    // ArgumentException, which is logged. The cache then stays empty, so every
                    // later call parses the registry text again.
                    _policyStdMethod = (NativeMethods.ESafeEraseMethode)Enum.Parse(typeof(NativeMethods.ESafeEraseMethode), valInRegistry);
                }
                catch(ArgumentException e)
                {
                    Helper.LogException(e);
                }

                // This returns null when parsing failed, the same as when no policy is set.
                return _policyStdMethod;
            }
        }
        #endregion

        #region registry

        /// <summary>
        /// Reg-path for settings
        /// </summary>
        private static string HKCURegistryPath => $"{Registry.CurrentUser}\\Software\\{Constants.PublisherRegistryPath}\\{Constants.MajorAssemblyVersion}";
        /// <summary>
        /// Reg-path for LocalMachine values
        /// </summary>
        private static string HKLMRegistryPath => HKLMRegistryPathWithoutMajorVersion + "\\" + Constants.MajorAssemblyVersion;
        /// <summary>
        /// Reg-path for LocalMachine values without Major Version
        /// </summary>
        private static string HKLMRegistryPathWithoutMajorVersion => $"{Registry.LocalMachine}\\Software\\{Constants.PublisherRegistryPath}";
        /// <summary>
        /// Reg-path for group policies (settings)
        /// </summary>
        private static string RegistryPoliciesPath => $"{Registry.CurrentUser}\\Software\\" +
                                                      $"Policies\\{Constants.PublisherRegistryPath}\\{Constants.MajorAssemblyVersion}.0\\Settings";

        /// <summary>
        /// Secure reading value from registry
        /// </summary>
        /// <param name="valueName"></param>
        /// <param name="readFromPoliciesKey"></param>
        /// <returns></returns>
        public static string ReadFromRegistry(string valueName, bool readFromPoliciesKey)
        {
            // Without a path, values are read from the per-user, per-major-version key.
            return ReadFromRegistry(HKCURegistryPath, valueName, readFromPoliciesKey);
        }

        /// <summary>
        /// Secure reading value from registry
        /// </summary>
        /// <param name="path"></param>
        /// <param name="valueName"></param>
        /// <param name="readFromPoliciesKey"></param>
        /// <returns></returns>
        public static string ReadFromRegistry(string path, string valueName, bool readFromPoliciesKey)
        {
            // Security, IO and argument errors are logged and become an empty string, so callers
            // fall back to their defaults instead of failing.
            try
            {
                object val;

                // When reading a policy, the policies path is used and the passed path is ignored
                // completely.
                if(readFromPoliciesKey)
                    val = Registry.GetValue(RegistryPoliciesPath, valueName, string.Empty);
                else
                    val = Registry.GetValue(path, valueName, string.Empty);

                // Registry.GetValue returns null when the key itself does not exist and returns
                // the string.Empty default when only the value is missing. Both cases reach
                // callers as an empty string, which each getter treats as "use the default".
                return val == null ? string.Empty : val.ToString();
            }
            catch(SecurityException e)
            {
                Helper.LogException(e);
                return string.Empty;
            }
            catch(IOException e)
            {
                Helper.LogException(e);
                return string.Empty;
            }
            catch(ArgumentException e)
            {
                Helper.LogException(e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Secure writing value in registry
        /// </summary>
        /// <param name="valueName"></param>
        /// <param name="valueData"></param>
        private static void WriteToRegistry(string valueName, string valueData)
        {
            // Argument, security and access errors are logged and swallowed, so a failed write
            // leaves only the in-memory cache updated.
            try
            {
                // Registry.SetValue creates the key if it does not exist. Every value is stored as
                // a string and parsed again on read.
                Registry.SetValue(HKCURegistryPath, valueName, valueData);
            }
            catch(ArgumentException e)
            {
                Helper.LogException(e);
            }
            catch(SecurityException e)
            {
                Helper.LogException(e);
            }
            catch(UnauthorizedAccessException e)
            {
                Helper.LogException(e);
            }
        }

        /// <summary>
        /// Secure writing value in registry
        /// </summary>
        /// <param name="path"></param>
        /// <param name="valueName"></param>
        /// <param name="valueData"></param>
        private static void WriteToRegistry(string path, string valueName, string valueData)
        {
            // This is the same as the other overload but writes to an explicit path, used for
            // values that live outside the default HKCU key.
            try
            {
                Registry.SetValue(path, valueName, valueData);
            }
            catch(ArgumentException e)
            {
                Helper.LogException(e);
            }
            catch(SecurityException e)
            {
                Helper.LogException(e);
            }
            catch(UnauthorizedAccessException e)
            {
                Helper.LogException(e);
            }
        }
        #endregion
    }
}
