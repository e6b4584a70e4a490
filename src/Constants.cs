#region Using Directives

using System;
using System.IO;

#endregion Using Directives

namespace FunctionCore
{
    /// <summary>
    /// Values shared by the whole library: the product's version, registry path and folders, and
    /// its registration state.
    /// </summary>
    public static class Constants
    {
        #region Private Fields

        private const string ProductFolderName = "ALRITRA SafeErase";

        #endregion Private Fields

        #region Public Fields

        /// <summary>
        /// The major part of this assembly's version, as text.
        /// </summary>
        public static readonly string MajorAssemblyVersion = typeof(Constants).Assembly.GetName().Version.Major.ToString();

        /// <summary>
        /// The same value as MajorAssemblyVersion, so keys written under one are found under the
        /// other.
        /// </summary>
        public static readonly string MajorVersion = MajorAssemblyVersion;

        #endregion Public Fields

        #region Public Properties

        public static string PublisherRegistryPath => Properties.Resources.PublisherRegistryPath;

        /// <summary>
        /// The product's folder under My Documents.
        /// </summary>
        public static string PathToSafeErasesMyDocumentsFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ProductFolderName);

        /// <summary>
        /// The product's log folder under the common application data.
        /// </summary>
        public static string PathToSafeErasesDefaultLogFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Properties.Resources.PublisherProgramDataPath, ProductFolderName, "Logs");

        #endregion Public Properties

        #region Public Classes

        /// <summary>
        /// The registration state. Nothing in this library registers a licence, so the product
        /// runs as a trial.
        /// </summary>
        public static class RegistrationData
        {
            public static bool pbIsTrial = true;
        }

        #endregion Public Classes
    }
}
