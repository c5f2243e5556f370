/*
 * On registration, logs the bootstrapper's display level and, only when setup runs with no UI,
 * logs that the post-install launch is skipped and sets a string variable to NoStartPostInstall=1.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WixInstallBA;


namespace FenbeNo
{
    public class CheckBundleUILevel: WixInstallBA.IBeBootstrapperApplication
    {
    #region Public functions

        // Register the extension
        public void Register(BootstrapperApplication baApplication)
        {
            
            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, string.Format("Setting BeBundleUIlevel={0} ({1})", (int)WixInstallBA.WixInstallBA.SetupModel.Display, WixInstallBA.WixInstallBA.SetupModel.Display.ToString()));
            if (WixInstallBA.WixInstallBA.SetupModel.Display == Display.None)
            {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Skipping CONNECTIONClient post install launch");
                // Other display levels leave this variable unset by this code.
                WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("NoCCStartPostInstall", "NoStartPostInstall=1");
            }
        }
    #endregion
    }
}
