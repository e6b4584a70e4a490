#region Using Directives

using Microsoft.Win32;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

#endregion Using Directives

namespace FunctionCore
{
    /// <summary>
    /// Finds installed programs through the uninstall and App Paths entries of the registry.
    /// </summary>
    public static class RegistryHelper
    {
        #region Private Fields

        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        private const string UninstallKeyWow64 = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

        private const string AppPathsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths";

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Looks for the uninstall entry whose DisplayName starts with name and whose Publisher is
        /// publisher, in HKLM, HKCU and, on a 64-bit OS, HKLM's WOW6432Node.
        /// </summary>
        /// <param name="installLocation">a path inside the install folder: the DisplayIcon file, else InstallLocation with a trailing separator; empty when nothing is found</param>
        /// <param name="installedVersion">the major of DisplayVersion; null when nothing is found</param>
        /// <param name="versionIsSupported">true when majorVersions holds installedVersion</param>
        public static void RetrieveProductInstallPathFromRegistry(string name, List<int> majorVersions, string publisher, out string installLocation, out int? installedVersion, out bool versionIsSupported)
        {
            installLocation = string.Empty;
            installedVersion = null;
            versionIsSupported = false;

            var uninstallKeys = new List<RegistryKey> { Registry.LocalMachine.OpenSubKey(UninstallKey), Registry.CurrentUser.OpenSubKey(UninstallKey) };
            if (OperatingSystemHelper.GetOperatingSystemArchitecture() == 64)
            {
                uninstallKeys.Add(Registry.LocalMachine.OpenSubKey(UninstallKeyWow64));
            }
            foreach (RegistryKey uninstallKey in uninstallKeys)
            {
                if (uninstallKey == null)
                {
                    continue;
                }
                foreach (string subKeyName in uninstallKey.GetSubKeyNames())
                {
                    RegistryKey entry = uninstallKey.OpenSubKey(subKeyName);
                    string displayName = entry?.GetValue("DisplayName") as string;
                    if (displayName == null || !displayName.StartsWith(name) || (entry.GetValue("Publisher") as string) != publisher)
                    {
                        continue;
                    }
                    string displayIcon = entry.GetValue("DisplayIcon") as string;
                    installLocation = !string.IsNullOrEmpty(displayIcon)
                        ? displayIcon.Split(',')[0].Trim('"')
                        : (entry.GetValue("InstallLocation") as string ?? string.Empty).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                    installedVersion = int.TryParse((entry.GetValue("DisplayVersion") as string ?? string.Empty).Split('.')[0], out int major) ? major : (int?)null;
                    versionIsSupported = installedVersion.HasValue && majorVersions.Contains(installedVersion.Value);
                    return;
                }
            }
        }

        /// <summary>
        /// Reads the App Paths entry of executableName: installLocation is the file's path, and
        /// the version comes from the file itself.
        /// </summary>
        public static void RetrieveAppInfosViaExecutableName(string executableName, List<int> majorVersions, out string installLocation, out int? installedVersion, out bool versionIsSupported)
        {
            installLocation = string.Empty;
            installedVersion = null;
            versionIsSupported = false;

            string executablePath = Registry.LocalMachine.OpenSubKey(AppPathsKey + "\\" + executableName)?.GetValue(null) as string;
            if (string.IsNullOrEmpty(executablePath) || !File.Exists(executablePath.Trim('"')))
            {
                return;
            }
            installLocation = executablePath.Trim('"');
            installedVersion = FileVersionInfo.GetVersionInfo(installLocation).FileMajorPart;
            versionIsSupported = majorVersions.Contains(installedVersion.Value);
        }

        #endregion Public Methods
    }
}
