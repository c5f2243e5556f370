using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace WixInstallBA
{
    /// <summary>
    /// An extension that the bootstrapper application creates and registers at start.
    /// </summary>
    public interface IBeBootstrapperApplication
    {
        /// <summary>
        /// Registers the extension with the bootstrapper application.
        /// </summary>
        /// <param name="baApplication">The running bootstrapper application.</param>
        void Register(BootstrapperApplication baApplication);
    }
}
