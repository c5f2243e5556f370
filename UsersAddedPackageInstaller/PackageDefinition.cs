namespace UsersAddedPackageInstaller
{
    using System.Collections.Generic;
    using System.Xml;
    using System.IO;

    /// <summary>
    /// Definition about a package
    /// </summary>
    internal class PackageDefinition
    {
        /// <summary>
        /// XML Node of this package
        /// </summary>
        private XmlElement m_xmlNode;

        /// <summary>
        /// Type of package (msi,msp,exe)
        /// </summary>
        private PackageType m_type = PackageType.Unknown;

        /// <summary>
        /// Path to this package.
        /// </summary>
        private string m_packagePath = string.Empty;

        /// <summary>
        /// A package might have parameters defined that will be used while executing the package.
        /// </summary>
        private string m_parameters = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageDefinition" /> class.
        /// </summary>
        /// <param name="xmlNode">XMLElement representing this package</param>
        /// <param name="searchDirs">directories to search</param>
        public PackageDefinition(XmlElement xmlNode, IEnumerable<string> searchDirs)
        {
            this.m_xmlNode = xmlNode;
            if (null == this.m_xmlNode)
            {
                // With no node, PackagePath stays empty, so IsValidPackage is false and Type stays
                // Unknown.
                return;
            }

            // The path must be resolved before the extension checks below, because they read
            // PackagePath.
            this.ResolvePackagePath(searchDirs);
            if (this.m_xmlNode.HasAttribute("Parameters"))
            {
                this.Parameters = this.m_xmlNode.GetAttribute("Parameters");
            }

            if (this.IsValidPackage)
            {
                // Type comes only from the resolved file's extension, ignoring case, so
                // "Setup.MSI" is Msi; any other extension leaves Unknown.
                if (this.PackagePath.EndsWith(".msi", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    this.Type = PackageType.Msi;
                }
                else if (this.PackagePath.EndsWith(".exe", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    this.Type = PackageType.Exe;
                }
                else if (this.PackagePath.EndsWith(".msp", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    this.Type = PackageType.Msp;
                }
            }
        }

        /// <summary>
        /// Is this a valid package?
        /// </summary>
        public bool IsValidPackage
        {
            // True only after ResolvePackagePath has found an existing file.
            get { return !string.IsNullOrEmpty(this.PackagePath); }
        }

        /// <summary>
        /// Gets the type of package.
        /// </summary>
        public PackageType Type
        {
            get
            {
                return this.m_type;
            }

            private set
            {
                this.m_type = value;
            }
        }

        /// <summary>
        /// Gets the path to package file.
        /// </summary>
        public string PackagePath
        {
            get
            {
                return this.m_packagePath;
            }

            private set
            {
                this.m_packagePath = value;
            }
        }

        /// <summary>
        /// Gets the parameters to use while executing this package
        /// </summary>
        public string Parameters
        {
            get
            {
                return this.m_parameters;
            }

            private set
            {
                this.m_parameters = value;
            }
        }

        /// <summary>
        /// Attempts to resolve the packagePath from the xmlNode using the searchDirs.
        /// </summary>
        /// <param name="searchDirs">searching directories</param>
        private void ResolvePackagePath(IEnumerable<string> searchDirs)
        {
            if (this.m_xmlNode == null)
            {
                return;
            }

            string sourcePath = this.m_xmlNode.GetAttribute("SourcePath");
            // A SourcePath that exists as given, either absolute or relative to the current
            // directory, wins over the search directories. A missing attribute reads as empty and
            // fails here.
            if (File.Exists(sourcePath))
            {
                this.PackagePath = sourcePath;
                return;
            }

            // searchDirs is only enumerated when SourcePath is not found directly. The first
            // listed directory holding the file wins; if none does, PackagePath stays empty.
            foreach (string dirCandidate in searchDirs)
            {
                // Quotes become spaces and the ends are trimmed, so "\"C:\Pkgs\"" is searched as
                // C:\Pkgs.
                string newDir = dirCandidate.Replace('"', ' ').Trim();
                if (Directory.Exists(newDir))
                {
                    string newPackagePath = Path.Combine(newDir, sourcePath);
                    if (File.Exists(newPackagePath))
                    {
                        this.PackagePath = newPackagePath;
                        return;
                    }
                }
            }
        }
    }
}
