using System;
using System.Windows;
using WixInstallBA;

namespace SetupPagesLib
{
    public partial class CompanionProductConfigurationSettingsUserControl : UserControlBase
    {
        #region Constructor
        public CompanionProductConfigurationSettingsUserControl()
        {
            this.InitializeComponent();
        }

        #endregion

        #region ButtonClick Events
        private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            // On cancel button clicked the product installation will be 
            // cancelled. In case of minimized application installer, it will simply exit.
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Cancel(sender, e);
        }

   
        #endregion

        #region Step_Feature_Selection
        /// <summary>
        /// This is event hander when user checks one of the two radio buttons.
        /// It shows or hides the corresponding settings group.
        /// "Keep configuration only on this machine" shows only the local settings group.
        /// "Share configuration and license with other users on this machine" shows both the local and the shared settings group.
        /// </summary>
        private void RadioButtonChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked is a nullable bool, so comparing it to true treats null as unchecked;
                // if neither button is checked, both groups keep their current visibility.
                if (RbLocalConfigOnly.IsChecked == true)
                {
                    gridLocalConfigOnly.Visibility = Visibility.Visible;
                    // Hidden, unlike Collapsed, still reserves the group's layout space, so the
                    // page does not shift when switching between the options.
                    gridSharedConfigurationOnly.Visibility = Visibility.Hidden;
                }
                else if (RbSharedWithLocalConfig.IsChecked == true)
                {
                    // The local group is visible under both options; only the shared group's
                    // visibility differs.
                    gridLocalConfigOnly.Visibility = Visibility.Visible;
                    gridSharedConfigurationOnly.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                string errormsg = ex.Message;
            }
        }
        
        #endregion
    }
}
