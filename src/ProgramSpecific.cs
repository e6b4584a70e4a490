#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;

#endregion Using Directives

namespace FunctionCore
{
    /// <summary>
    /// Path rules that belong to one program only.
    /// </summary>
    public static class ProgramSpecific
    {
        #region Private Fields

        private const string FirefoxProfileXmlTag = "%FIREFOXPROFILE%";

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Expands the Firefox profile placeholder into one path per profile that the profiles.ini
        /// lists. A path without the placeholder comes back alone.
        /// </summary>
        /// <param name="additionalConfigFilePath">Path of the profiles.ini; it may hold the known xml tags</param>
        /// <param name="path">Path that may hold the profile placeholder</param>
        /// <returns>the expanded paths; empty when the ini is missing or lists no profile</returns>
        public static string[] ReplaceFirefoxProfilePath(string additionalConfigFilePath, string path)
        {
            if (!path.Contains(FirefoxProfileXmlTag))
            {
                return new[] { path };
            }
            var paths = new List<string>();
            if (string.IsNullOrEmpty(additionalConfigFilePath))
            {
                return paths.ToArray();
            }
            foreach (KeyValuePair<string, string> tag in XmlPrograms.BasicKnownXmlTags)
            {
                additionalConfigFilePath = additionalConfigFilePath.Replace(tag.Key, tag.Value);
            }
            if (!File.Exists(additionalConfigFilePath))
            {
                return paths.ToArray();
            }

            // A profile section lists its Path, relative to the ini's folder when IsRelative=1.
            bool inProfile = false, isRelative = true;
            string profilePath = null;
            foreach (string rawLine in File.ReadAllLines(additionalConfigFilePath))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("["))
                {
                    AddProfile(paths, path, additionalConfigFilePath, profilePath, isRelative);
                    inProfile = line.StartsWith("[Profile", StringComparison.OrdinalIgnoreCase);
                    isRelative = true;
                    profilePath = null;
                }
                else if (inProfile && line.StartsWith("Path="))
                {
                    profilePath = line.Substring("Path=".Length).Replace('/', Path.DirectorySeparatorChar);
                }
                else if (inProfile && line.StartsWith("IsRelative="))
                {
                    isRelative = line.Substring("IsRelative=".Length) == "1";
                }
            }
            AddProfile(paths, path, additionalConfigFilePath, profilePath, isRelative);
            return paths.ToArray();
        }

        #endregion Public Methods

        #region Private Methods

        private static void AddProfile(List<string> paths, string path, string iniPath, string profilePath, bool isRelative)
        {
            if (string.IsNullOrEmpty(profilePath))
            {
                return;
            }
            if (isRelative)
            {
                // The ini's own path may be written with either separator.
                profilePath = Path.Combine(iniPath.Substring(0, iniPath.LastIndexOfAny(new[] { '\\', '/' })), profilePath);
            }
            paths.Add(path.Replace(FirefoxProfileXmlTag, profilePath));
        }

        #endregion Private Methods
    }
}
