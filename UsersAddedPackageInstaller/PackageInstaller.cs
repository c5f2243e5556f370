namespace UsersAddedPackageInstaller
{
    /// <summary>
    /// Type of package
    /// Msi, Msp, Exe
    /// </summary>
    internal enum PackageType
    {
        /// <summary>
        /// Unknown package type
        /// </summary>
        Unknown,

        /// <summary>
        /// Msi package type
        /// </summary>
        Msi,

        /// <summary>
        /// Exe package type
        /// </summary>
        Exe,

        /// <summary>
        /// Msp package type
        /// </summary>
        Msp
    }

    /// <summary>
    /// Interface that provides a way to install/re-install a package
    /// </summary>
    internal interface PackageInstaller
    {
        /// <summary>
        /// Installs/Re-install
        /// </summary>
        /// <param name="parameters">params to use while doing this setup</param>
        /// <returns>success/error</returns>
        int Execute(string parameters);

        /// <summary>
        /// Sets log path
        /// </summary>
        /// <param name="logFilePath">Log file path</param>
        void SetLogPath(string logFilePath);

        /// <summary>
        /// Should this package be installed
        /// </summary>
        /// <returns>True/False</returns>
        bool ShallInstall();

        /// <summary>
        /// Is the package valid and can be installed
        /// </summary>
        /// <returns>True/False</returns>
        bool IsValidInstall();

        /// <summary>
        /// A string-message that says why this package wasn't installed
        /// </summary>
        /// <returns>String detailing why setup wasn't executed</returns>
        string ReasonToSkip();

        /// <summary>
        /// Error message
        /// </summary>
        /// <returns>String holding error message that can be logged</returns>
        string ErrorMessage();
    }
}
