using System;
using System.Collections.Generic;
using Microsoft.Deployment.WindowsInstaller;
using System.IO;

namespace UsersAddedPackageInstaller
{
    /// <summary>
    /// This class allows installing an MSI.
    /// </summary>
    internal class MsiInstaller : PackageInstaller
    {
        /// <summary>
        /// Indicates whether this can be installed. It reflects the state of the input data to this class.
        /// </summary>
        private bool m_isValidInstallSet = false;

        /// <summary>
        /// Path to log created after installing package.
        /// </summary>
        private string m_logFilePath = string.Empty;

        /// <summary>
        /// Path to MSI package.
        /// </summary>
        private string m_packageFilePath = string.Empty;

        /// <summary>
        /// Reason to skip this install
        /// </summary>
        private string m_reasonToSkip = string.Empty;

        /// <summary>
        /// Error message
        /// </summary>
        private string m_errorMessage = string.Empty;

        /// <summary>
        /// Properties of this MSI.
        /// </summary>
        private Dictionary<string, string> m_msiProperties = new Dictionary<string, string>();

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MsiInstaller" /> class.
        /// </summary>
        /// <param name="packagePath">Path to package</param>
        public MsiInstaller(string packagePath)
        {
            // A missing file leaves m_isValidInstallSet false, so the controller skips the
            // package. ReasonToSkip stays empty in that case.
            if (!File.Exists(packagePath))
            {
                return;
            }

            this.m_packageFilePath = packagePath;
            try
            {
                this.LoadMsiPackage();
            }
            catch
            {
                // do not do anythign as this is a bad MSI.
            }
        }

        #endregion

        public void LoadMsiPackage()
        {
            Database msi = null;
            try
            {
                msi = new Database(this.m_packageFilePath, DatabaseOpenMode.ReadOnly);
                System.Collections.IList records = msi.ExecuteQuery("SELECT * FROM Property");
                // ExecuteQuery returns the Property and Value fields of all rows as one flat list,
                // so they are read in pairs. Stopping at Count - 1 keeps i + 1 in range. Example:
                // 6 entries give the pairs (0,1), (2,3) and (4,5).
                for (int i = 0; i < (records.Count - 1); i += 2)
                {
                    // A duplicate name overwrites the earlier value.
                    this.m_msiProperties[records[i].ToString()] = records[i + 1].ToString();
                }

                this.m_isValidInstallSet = true;
            }
            catch (Exception caught)
            {
                this.m_isValidInstallSet = false;
                // The failure text and stack trace become the skip remark written to the results.
                this.m_reasonToSkip = caught.Message + "#STACKTRACE#" + caught.StackTrace;
                return;
            }
            finally
            {
                // The database is closed on both success and failure, so the package file is not
                // held open when it is installed later.
                if (msi != null && !msi.IsClosed)
                {
                    msi.Dispose();
                }
            }

            this.m_isValidInstallSet = true;
        }

        /// <summary>
        /// Does the actual installation of MSI.
        /// </summary>
        /// <param name="parameters">parameters to use while executing</param>
        /// <returns>success/failure status</returns>
        int PackageInstaller.Execute(string parameters)
        {
            // SetInternalUI returns the previous UI level. The finally block restores it, so the
            // silent setting lasts only for this install.
            InstallUIOptions uiOptions = Installer.SetInternalUI(InstallUIOptions.Silent);
            int returnValue = 0;

            try
            {
                // A verbose log is written only when its folder exists; otherwise the install
                // still runs, without a log.
                if (!string.IsNullOrEmpty(this.m_logFilePath) && Directory.Exists(Path.GetDirectoryName(this.m_logFilePath)))
                {
                    Installer.EnableLog(InstallLogModes.Verbose, this.m_logFilePath);
                }

                // InstallProduct throws on failure. The catch turns that into -1 and an error
                // message.
                Installer.InstallProduct(this.m_packageFilePath, parameters);
            }
            catch (Exception caught)
            {
                this.m_errorMessage = caught.Message + "STACKTRACE: " + caught.StackTrace;
                returnValue = -1;
            }
            finally
            {
                Installer.SetInternalUI(uiOptions);
            }

            return returnValue;
        }

        /// <summary>
        /// Sets the path where log will be generated.
        /// </summary>
        /// <param name="logFilePath">Log file path</param>
        void PackageInstaller.SetLogPath(string logFilePath)
        {
            this.m_logFilePath = logFilePath;
        }

        /// <summary>
        /// Is this product installed?
        /// </summary>
        /// <param name="products">List of products</param>
        /// <param name="currentVersion">Current version</param>
        /// <returns>Bool</returns>
        private bool IsProductInstalled(IEnumerable<ProductInstallation> products, Version currentVersion, string propertyUsed)
        {
            // A null list counts as not installed.
            if (null == products)
            {
                return false;
            }

            foreach (var product in products)
            {
                // The product counts as installed when a found product's version is at least this
                // package's. Example: installed 2.1.0 against package 2.0.5 means skip.
                if (product.ProductVersion >= currentVersion)
                {
                    this.m_reasonToSkip = string.Format("Product with ProductCode={0};ProductVersion{1};{2} is already installed", product.ProductCode, product.ProductVersion, propertyUsed);
                    return true;
                }

                if (product.AdvertisedVersion >= currentVersion)
                {
                    this.m_reasonToSkip = string.Format("Product with ProductCode={0};AdvertisedVersion{1};{2} is already installed", product.ProductCode, product.AdvertisedVersion, propertyUsed);
                    return true;
                }

                // A found product whose Context is not All also counts as installed, whatever its
                // version.
                if (product.Context != UserContexts.All)
                {
                    this.m_reasonToSkip = string.Format("Product with ProductCode={0};Context{1};{2} is already installed", product.ProductCode, product.Context.ToString(), propertyUsed);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Given this package, should it be installed?
        /// </summary>
        /// <returns>should it be installed</returns>
        bool PackageInstaller.ShallInstall()
        {
            string productVersionString = null;
            // Without a ProductVersion there is nothing to compare, so the package is always
            // installed.
            if (!this.m_msiProperties.TryGetValue("ProductVersion", out productVersionString))
            {
                return true;
            }
            
            // This throws for a string Version cannot parse, such as "1" or "1.0 beta". The call
            // is outside the try blocks below.
            Version productVersion = new Version(productVersionString);
            bool shouldInstall;

            string productCode = null;
            // ProductCode takes precedence; UpgradeCode is consulted only when ProductCode is
            // absent. A failed lookup means install.
            if (this.m_msiProperties.TryGetValue("ProductCode", out productCode))
            {
                try
                {
                    shouldInstall = !IsProductInstalled(ProductInstallation.GetProducts(productCode, null, UserContexts.All), productVersion, string.Empty);
                }
                catch
                {
                    shouldInstall = true;
                }

                return shouldInstall;
            }

            // The skip remark names the UpgradeCode used, so the results show which code matched.
            string upgradeCode = null;
            if (this.m_msiProperties.TryGetValue("UpgradeCode", out upgradeCode))
            {
                try
                {
                    shouldInstall = !IsProductInstalled(ProductInstallation.GetProducts(upgradeCode, null, UserContexts.All), productVersion, "UpgradeCode=" + upgradeCode);
                }
                catch
                {
                    shouldInstall = true;
                }

                return shouldInstall;
            }

            return true;
        }

        /// <summary>
        /// Is this a valid install?
        /// </summary>
        /// <returns>valid/invalid</returns>
        bool PackageInstaller.IsValidInstall()
        {
            // This is true only after the Property table was read without error.
            return this.m_isValidInstallSet;
        }

        /// <summary>
        /// Reason to skip installation.
        /// </summary>
        /// <returns>string detailing why this was skipped</returns>
        string PackageInstaller.ReasonToSkip()
        {
            return this.m_reasonToSkip;
        }

        /// <summary>
        /// Gets the error-message if any.
        /// </summary>
        /// <returns>error messgage or empty</returns>
        string PackageInstaller.ErrorMessage()
        {
            return this.m_errorMessage;
        }
    }
}
