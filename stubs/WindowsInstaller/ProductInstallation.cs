// Stands in for the Windows Installer (msi.dll behind WiX DTF) on machines that lack it;
// used by non-Windows builds only. Products live in the stand-in's store: one file per product code
// in the folder named by WINDOWS_INSTALLER_STANDIN_DIR (default: LocalApplicationData/WindowsInstallerStandIn).
namespace Microsoft.Deployment.WindowsInstaller
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Installation contexts of a product.
    /// </summary>
    [Flags]
    public enum UserContexts
    {
        /// <summary>
        /// No context.
        /// </summary>
        None = 0,

        /// <summary>
        /// Per-user managed.
        /// </summary>
        UserManaged = 1,

        /// <summary>
        /// Per-user unmanaged.
        /// </summary>
        UserUnmanaged = 2,

        /// <summary>
        /// Per-machine.
        /// </summary>
        Machine = 4,

        /// <summary>
        /// All contexts.
        /// </summary>
        All = UserManaged | UserUnmanaged | Machine,
    }

    /// <summary>
    /// An installed product, as recorded in the stand-in's product store.
    /// </summary>
    public class ProductInstallation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProductInstallation"/> class.
        /// </summary>
        /// <param name="productCode">Product code.</param>
        /// <param name="productVersion">Installed version.</param>
        private ProductInstallation(string productCode, Version productVersion)
        {
            ProductCode = productCode;
            ProductVersion = productVersion;
        }

        /// <summary>
        /// Gets the product code.
        /// </summary>
        public string ProductCode { get; }

        /// <summary>
        /// Gets the installed version.
        /// </summary>
        public Version ProductVersion { get; }

        /// <summary>
        /// Gets the advertised version; the stand-in advertises nothing.
        /// </summary>
        public Version AdvertisedVersion => null;

        /// <summary>
        /// Gets the context the product is installed in; the stand-in installs per machine.
        /// </summary>
        public UserContexts Context => UserContexts.Machine;

        /// <summary>
        /// Gets the folder of the product store.
        /// </summary>
        private static string StoreDirectory =>
            Environment.GetEnvironmentVariable("WINDOWS_INSTALLER_STANDIN_DIR") is string dir && dir.Length > 0
                ? dir
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WindowsInstallerStandIn");

        /// <summary>
        /// Gets the products installed under a product code.
        /// </summary>
        /// <param name="productCode">Product code.</param>
        /// <param name="userSid">User SID (ignored: the stand-in installs per machine).</param>
        /// <param name="context">Contexts to look in.</param>
        /// <returns>The recorded product, or none.</returns>
        public static IEnumerable<ProductInstallation> GetProducts(string productCode, string userSid, UserContexts context)
        {
            string file = RecordPath(productCode);
            if ((context & UserContexts.Machine) == 0 || !File.Exists(file))
            {
                yield break;
            }

            Dictionary<string, string> record = File.ReadAllLines(file).Where(l => l.Contains("="))
                .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
            yield return new ProductInstallation(record["ProductCode"], new Version(record["ProductVersion"]));
        }

        /// <summary>
        /// Records a product as installed.
        /// </summary>
        /// <param name="productCode">Product code.</param>
        /// <param name="productVersion">Product version.</param>
        /// <param name="productName">Product name.</param>
        /// <param name="packagePath">Package it came from.</param>
        /// <param name="commandLine">Command line it was installed with.</param>
        /// <returns>Path of the record.</returns>
        internal static string Record(string productCode, string productVersion, string productName, string packagePath, string commandLine)
        {
            string file = RecordPath(productCode);
            Directory.CreateDirectory(StoreDirectory);
            File.WriteAllLines(file, new[]
            {
                "ProductCode=" + productCode,
                "ProductVersion=" + productVersion,
                "ProductName=" + productName,
                "PackagePath=" + packagePath,
                "CommandLine=" + commandLine,
            });
            return file;
        }

        /// <summary>
        /// Gets the path of a product's record.
        /// </summary>
        /// <param name="productCode">Product code.</param>
        /// <returns>Path in the product store.</returns>
        private static string RecordPath(string productCode)
        {
            return Path.Combine(StoreDirectory, productCode.ToUpperInvariant() + ".product");
        }
    }
}
