namespace UsersAddedPackageInstaller
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// This class does the control of flow of logic that is:
    ///  1. Parses the configuration on what packages to be installed.
    ///  2. Sets scope on logging as well.
    /// </summary>
    internal class PackageController
    {
        /// <summary>
        /// This holds one entry per package handled, plus entries for config elements that failed
        /// to load. It is written out by Serialize.
        /// </summary>
        private Results results = new Results();

        /// <summary>
        /// Current working directory to use when attempting to find packages to install
        /// </summary>
        private string m_currentDirectory = string.Empty;

        /// <summary>
        /// Configuration file.
        /// </summary>
        private string m_configXml = string.Empty;

        /// <summary>
        /// Output log file to hold results of operation.
        /// </summary>
        private string m_logFileXml = string.Empty;

        /// <summary>
        /// List of packages that need to be installed.
        /// </summary>
        private List<PackageDefinition> m_packagesToInstall = new List<PackageDefinition>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageController"/> class.
        /// </summary>
        /// <param name="configXml">Configuration file.</param>
        /// <param name="logFileXml">Log file.</param>
        /// <param name="currentDir">Current directory to scan.</param>
        public PackageController(string configXml, string logFileXml, string currentDir)
        {
            this.m_configXml = configXml;
            this.m_logFileXml = logFileXml;
            this.m_currentDirectory = currentDir;

            // Load errors are rethrown, so a bad config fails the constructor and Main exits with
            // -1.
            this.LoadPackags();
        }

        /// <summary>
        /// Does the INSTALLATION.
        /// </summary>
        public void InstallPackages()
        {
            // LoadPackags may already have created this list for elements that failed to load, so
            // it is created only if still null.
            if (this.results.Package == null)
            {
                this.results.Package = new List<ResultsPackage>();
            }

            foreach (PackageDefinition package in this.m_packagesToInstall)
            {
                // Default to the status of the install items to "0"
                var resultsPackage = new ResultsPackage();
                resultsPackage.Name = Path.GetFileName(package.PackagePath);
                resultsPackage.Source = package.PackagePath;
                // The status stays "0" for installed and skipped packages alike. Only a failed
                // install replaces it, with the installer's error message.
                resultsPackage.InstallStatus = "0";
                // Each package gets its own log in the temp folder, named by a new GUID so logs
                // never collide. ExeInstaller ignores it.
                resultsPackage.InstallLogLoc = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".log");
                this.results.Package.Add(resultsPackage);
                
                PackageInstaller installer = InstallerFactory.CreateInstaller(package);
                if (null == installer)
                {
                    resultsPackage.Remarks = "Skipping: since no supporting installer is available for item: " + package.PackagePath;
                    continue;
                }

                // Because of short-circuiting, ShallInstall is asked only of valid installers, so
                // an unreadable MSI never queries installed products.
                if (!installer.IsValidInstall() || !installer.ShallInstall())
                {
                    resultsPackage.Remarks = installer.ReasonToSkip();
                    continue;
                }

                installer.SetLogPath(resultsPackage.InstallLogLoc);
                int iResult = installer.Execute(package.Parameters);
                if (iResult != 0)
                {
                    resultsPackage.InstallStatus = installer.ErrorMessage();
                }
            }

            // Results are written once, after all packages. An exception before this point leaves
            // no results file.
            this.Serialize();
        }

        /// <summary>
        /// Loads package from configuration xml.
        /// </summary>
        private void LoadPackags()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the config are not
                // loaded.
                doc.XmlResolver = null;
                doc.Load(this.m_configXml);
                // Only elements named MsiPackage are read, at any depth in the document.
                foreach (XmlElement packageElement in doc.GetElementsByTagName("MsiPackage"))
                {
                    PackageDefinition package = null;
                    try
                    {
                        package = new PackageDefinition(packageElement, new List<string>() { this.m_currentDirectory, Directory.GetCurrentDirectory() });
                        // A definition that is not valid is dropped without a results entry. Only
                        // definitions that throw are recorded.
                        if (package.IsValidPackage)
                        {
                            this.m_packagesToInstall.Add(package);
                        }
                    }
                    catch (Exception caught)
                    {
                        this.results.Package = this.results.Package ?? new List<ResultsPackage>();
                        this.results.Package.Add(new ResultsPackage() { Source = packageElement.GetAttribute("SourcePath"), InstallStatus = "0", Remarks = "Skipping: " + caught.Message });
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        private void Serialize()
        {
            XmlSerializer writer = new XmlSerializer(typeof(Results));
            // StreamWriter replaces any existing file at this path.
            using (TextWriter file = new StreamWriter(this.m_logFileXml))
            {
                writer.Serialize(file, this.results);
            }
        }
    }
}
