/*
 * Code-behind for the progress page, whose only action forwards a cancel click to the shared setup
 * view.
 */
using System.Windows;
using WixInstallBA;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace SetupPagesLib
{
    /// <summary>
    /// Interaction logic for ProgressUserControl.xaml
    /// </summary>
    public partial class ProgressUserControl : UserControlBase
    {
        public ProgressUserControl()
        {
            InitializeComponent();
        }

        public void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            // Passes the original sender and event args through unchanged.
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Cancel(sender, e);
        }
    }
}
