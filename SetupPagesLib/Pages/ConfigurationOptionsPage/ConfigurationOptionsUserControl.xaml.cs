/*
 * Code-behind for the configuration-options page. Whenever the page's visibility changes, it shows
 * Cancel and hides Back if the UI sequence has no back page, and does the reverse otherwise.
 */
using System.Windows;

namespace SetupPagesLib
{
    public partial class ConfigurationOptionsUserControl
    {
        public ConfigurationOptionsUserControl()
        {
            InitializeComponent();
        }

        private void ConfigurationOptionsPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!WixInstallBA.WixInstallBA.SetupView.IsUISequenceContainsBackPage)
            {
                CancelButton.Visibility = Visibility.Visible;
                BackButton.Visibility = Visibility.Hidden;
            }
            else
            {
                CancelButton.Visibility = Visibility.Hidden;
                BackButton.Visibility = Visibility.Visible;
            }
        }
    }
}
