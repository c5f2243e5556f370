/*
 * Shows a message that the core product cannot be uninstalled, built from a resource format string
 * and the BundleCoreProductName bundle variable.
 */
using WixInstallBA;

namespace SetupPagesLib
{
    public partial class UpdateErrorControl : UserControlBase
    {
        public UpdateErrorControl()
        {
            InitializeComponent();
            UpdateErrorTextBlock.Text = string.Format(SetupPagesLib.Properties.Resources.UpdateErrorControl_CantUninstall,
                WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("BundleCoreProductName"));
        }
    }
}
