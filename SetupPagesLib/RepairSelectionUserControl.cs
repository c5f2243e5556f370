/*
 * Code-behind for the repair choice page: it shows the system shield icon when one can be loaded,
 * adjusts the back and cancel buttons when visibility changes, and hands button clicks to the
 * shared SetupView for page navigation.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Media.Imaging;
using WixInstallBA;

namespace SetupPagesLib
{
    public partial class RepairSelectionUserControl : UserControlBase
    {
        public RepairSelectionUserControl()
        {
            InitializeComponent();
            // The icon stays collapsed if no shield image is returned, so no empty image slot
            // appears.
            this.ShieldIcon.Visibility = Visibility.Collapsed;
            BitmapImage shieldIcon = Util.GetSystemImage(SystemIcons.Shield);
            if (shieldIcon != null)
            {
                this.ShieldIcon.Source = shieldIcon;
                this.ShieldIcon.Visibility = Visibility.Visible;
            }
        }

        private void RepairSelectionPage_IsVisibleChanged(Object sender,
            DependencyPropertyChangedEventArgs e)
        {
            // Back is hidden only when the UI sequence has no back page and the page is becoming
            // visible; in every other case, including the page being hidden, both buttons are made
            // visible.
            if (!WixInstallBA.WixInstallBA.SetupView.IsUISequenceContainsBackPage && ((bool)e.NewValue == true))
            {
                this.RepairPageBackButton.Visibility = Visibility.Hidden;
            }
            else
            {
                this.RepairPageCancelButton.Visibility = Visibility.Visible;
                this.RepairPageBackButton.Visibility = Visibility.Visible;
            }
        }

        private void Button_ClickPageAction(Object sender, RoutedEventArgs args)
        {
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_ProgressPage(sender, args);
        }

        private void ButtonClick_PageChange_Cancel(Object sender, RoutedEventArgs e)
        {
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Cancel(sender, e);
        }
    }
}
