using System.Diagnostics;
using System.IO;

namespace UsersAddedPackageInstaller
{
    /// <summary>
    /// This class allows installing an EXE
    /// </summary>
    internal class ExeInstaller : PackageInstaller
    {
        /// <summary>
        /// Path to EXE package.
        /// </summary>
        private string m_packagePath = string.Empty;

        /// <summary>
        /// Exit code
        /// empty when exit code is 0, the reason when the EXE could not be started
        /// </summary>
        private string m_exitCode = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExeInstaller"/> class.
        /// </summary>
        /// <param name="exePath">EXE path</param>
        public ExeInstaller(string exePath)
        {
            this.m_packagePath = exePath;
        }

        /// <summary>
        /// Does the actual installation of EXE.
        /// </summary>
        /// <param name="parameters">parameters used to create this instance</param>
        /// <returns>success/failure status</returns>
        int PackageInstaller.Execute(string parameters)
        {
            int returnValue = 0;

            try
            {
                // The path is started directly, with the parameters as its command line.
                // WaitForExit blocks until the EXE ends, so packages install one after another.
                ProcessStartInfo info = new ProcessStartInfo(this.m_packagePath);
                info.Arguments = parameters;
                using (Process process = Process.Start(info))
                {
                    process.WaitForExit();
                    returnValue = process.ExitCode;
                    // After a normal run this holds the exit code as text. The controller reads it
                    // only when Execute returns non-zero.
                    this.m_exitCode = process.ExitCode.ToString();
                }
            }
            catch (System.Exception caught)
            {
                // If the process cannot be started, Execute returns -1 and the exception message
                // becomes the error.
                returnValue = -1;
                this.m_exitCode = caught.Message;
            }

            return returnValue;
        }

        /// <summary>
        /// Log file path
        /// No-ops
        /// </summary>
        /// <param name="logFilePath">Log file path</param>
        void PackageInstaller.SetLogPath(string logFilePath)
        {
            // no-ops.
        }

        /// <summary>
        /// Yes, whenever someone instantiates this, let's install it.
        /// </summary>
        /// <returns>yes, it should be installed</returns>
        bool PackageInstaller.ShallInstall()
        {
            return true;
        }

        /// <summary>
        /// Is the provided EXE a valid one.
        /// </summary>
        /// <returns>yes/no</returns>
        bool PackageInstaller.IsValidInstall()
        {
            // The only check is that the file exists. Because ReasonToSkip is always empty, a
            // missing EXE is skipped with an empty remark.
            return File.Exists(this.m_packagePath);
        }

        /// <summary>
        /// Empty string here
        /// </summary>
        /// <returns>empty</returns>
        string PackageInstaller.ReasonToSkip()
        {
            return string.Empty;
        }

        /// <summary>
        /// Error message if any, empty otherwise.
        /// </summary>
        /// <returns>Error message or empty string</returns>
        string PackageInstaller.ErrorMessage()
        {
            return this.m_exitCode;
        }
    }
}
