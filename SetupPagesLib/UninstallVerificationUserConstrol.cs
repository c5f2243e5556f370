/*
 * Code-behind for the uninstall confirmation page. It shows the system shield icon when available
 * and, each time visibility changes, sets up the back and cancel buttons and an optional warning.
 * It then starts the uninstall through the shared SetupView.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Media.Imaging;
using WixInstallBA;

namespace SetupPagesLib
{
    public partial class UninstallVerificationUserConstrol : UserControlBase
    {
        public UninstallVerificationUserConstrol()
        {
            InitializeComponent();
            // The icon stays collapsed until a shield image is obtained, so a missing icon leaves
            // no gap.
            this.ShieldIcon.Visibility = Visibility.Collapsed;
            BitmapImage shieldIcon = Util.GetSystemImage(SystemIcons.Shield);
            if (shieldIcon != null)
            {
                this.ShieldIcon.Source = shieldIcon;
                this.ShieldIcon.Visibility = Visibility.Visible;
            }
        }

        private void UninstallVerificationPage_IsVisibleChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unlike the repair page, back is hidden whenever the sequence has no back page,
            // whether the page is appearing or disappearing.
            if (!WixInstallBA.WixInstallBA.SetupView.IsUISequenceContainsBackPage)
            {
                UninstallVerificationPageBackButton.Visibility = Visibility.Hidden;
            }
            else
            {
                UninstallVerificationPageCancelButton.Visibility = Visibility.Visible;
                UninstallVerificationPageBackButton.Visibility = Visibility.Visible;
            }

            // This reads the Visibility property, not the event's new value, so the warning is
            // refreshed unless the page is explicitly Hidden.
            if (UninstallVerificationPage.Visibility == Visibility.Hidden)
            {
                return;
            }

            // An empty BeWarningOnUninstall value hides both the message and its image; otherwise
            // the variable's text is shown beside the image.
            if (string.IsNullOrEmpty(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("BeWarningOnUninstall")))
            {
                warningMessageTextBlock.Visibility = Visibility.Hidden;
                warningImage.Visibility = Visibility.Hidden;
            }
            else
            {
                warningMessageTextBlock.Visibility = Visibility.Visible;
                warningImage.Visibility = Visibility.Visible;
                warningMessageTextBlock.Text = WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("BeWarningOnUninstall");
            }
        }

        private void ButtonClick_PageChange_Cancel(Object sender, RoutedEventArgs e)
        {
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Cancel(sender, e);
        }

        private void ButtonClick_PageChangeUnInstall(Object sender, RoutedEventArgs e)
        {
            // The button is disabled before moving on, so it cannot be clicked again while the
            // progress page starts.
            UninstallButton.IsEnabled = false;
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_ProgressPage(sender, e);
        }
    }
}
