// Stands in for the Windows Installer (msi.dll behind WiX DTF) on machines that lack it;
// used by non-Windows builds only. "Installing" records the product in the stand-in's product store.
namespace Microsoft.Deployment.WindowsInstaller
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// User interface level of installations.
    /// </summary>
    public enum InstallUIOptions
    {
        /// <summary>
        /// No user interface.
        /// </summary>
        Silent = 2,
    }

    /// <summary>
    /// What an installation writes to its log.
    /// </summary>
    [Flags]
    public enum InstallLogModes
    {
        /// <summary>
        /// Verbose output.
        /// </summary>
        Verbose = 0x1000,
    }

    /// <summary>
    /// Installs packages.
    /// </summary>
    public static class Installer
    {
        /// <summary>
        /// Current user interface level.
        /// </summary>
        private static InstallUIOptions _uiOptions;

        /// <summary>
        /// Log file of the next installations, or null.
        /// </summary>
        private static string _logFile;

        /// <summary>
        /// Sets the user interface level.
        /// </summary>
        /// <param name="uiOptions">New level.</param>
        /// <returns>The previous level.</returns>
        public static InstallUIOptions SetInternalUI(InstallUIOptions uiOptions)
        {
            InstallUIOptions previous = _uiOptions;
            _uiOptions = uiOptions;
            return previous;
        }

        /// <summary>
        /// Makes the next installations log to a file.
        /// </summary>
        /// <param name="logModes">What to log.</param>
        /// <param name="logFile">Log file, or null/empty to stop logging.</param>
        public static void EnableLog(InstallLogModes logModes, string logFile)
        {
            _logFile = string.IsNullOrEmpty(logFile) ? null : logFile;
        }

        /// <summary>
        /// Installs a package: records its product in the product store.
        /// </summary>
        /// <param name="packagePath">Path to the .msi.</param>
        /// <param name="commandLine">Command line (property settings).</param>
        /// <exception cref="Exception">The package can't be read or lacks ProductCode/ProductVersion.</exception>
        public static void InstallProduct(string packagePath, string commandLine)
        {
            var log = new List<string> { "=== Verbose logging started: " + DateTime.Now + "  (Windows Installer stand-in) ===" };
            log.Add("Package: " + packagePath);
            log.Add("Command line: " + commandLine);
            try
            {
                var properties = new Dictionary<string, string>();
                using (var database = new Database(packagePath, DatabaseOpenMode.ReadOnly))
                {
                    IList fields = database.ExecuteQuery("SELECT * FROM Property");
                    for (int i = 0; i < fields.Count - 1; i += 2)
                    {
                        properties[fields[i].ToString()] = Convert.ToString(fields[i + 1]);
                    }
                }

                if (!properties.TryGetValue("ProductCode", out string code) || !properties.TryGetValue("ProductVersion", out string version))
                {
                    throw new Exception("This installation package could not be opened: it lacks ProductCode or ProductVersion.");
                }

                properties.TryGetValue("ProductName", out string name);
                log.Add("Product: ProductCode=" + code + "; ProductVersion=" + version + "; ProductName=" + name);
                log.Add("Recorded in " + ProductInstallation.Record(code, version, name, Path.GetFullPath(packagePath), commandLine));
                log.Add("Product: " + name + " -- Installation completed successfully. Installation success or error status: 0.");
            }
            catch (Exception caught)
            {
                log.Add("Product: " + packagePath + " -- Installation failed: " + caught.Message);
                throw;
            }
            finally
            {
                log.Add("=== Logging stopped: " + DateTime.Now + " ===");
                if (_logFile != null)
                {
                    File.WriteAllLines(_logFile, log);
                }
            }
        }
    }
}
