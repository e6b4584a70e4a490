#region Using Directives

using System;

#endregion Using Directives

namespace FunctionCore
{
    /// <summary>
    /// Facts about the running operating system.
    /// </summary>
    public static class OperatingSystemHelper
    {
        #region Public Methods

        /// <summary>
        /// Returns 64 on a 64-bit operating system, else 32.
        /// </summary>
        public static int GetOperatingSystemArchitecture()
        {
            return Environment.Is64BitOperatingSystem ? 64 : 32;
        }

        #endregion Public Methods
    }
}
