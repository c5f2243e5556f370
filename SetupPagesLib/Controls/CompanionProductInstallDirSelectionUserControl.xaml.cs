using System.Windows;
using WixInstallBA;

namespace SetupPagesLib
{
    /// <summary>
    /// This is InstallDirSelection class.
    /// </summary>
    public partial class CompanionProductInstallDirSelectionUserControl : UserControlBase
    {
        #region Constructor
        /// <summary>
        /// Initialize CompanionProductInstallDirSelectionUserControl Event.
        /// </summary>
        public CompanionProductInstallDirSelectionUserControl()
        {
            this.InitializeComponent();
            // Each instance of this control gets its own InstallDirectorySettings object as the
            // default source for its XAML bindings, so values entered here are not shared with
            // other instances.
            base.DataContext = new InstallDirectorySettings();
        }

        #endregion
        #region ButtonClick Events
        /// <summary>
        /// Event for Button Click PageChange Cancel.
        /// </summary>
        private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            // On cancel button clicked the product installation will be 
            // cancelled. In case of minimized application installer, it will simply exit.
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Cancel(sender, e);
        }
        #endregion
    }
}
