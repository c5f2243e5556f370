using System.Windows;
using System.Windows.Controls;
using WixInstallBA;

namespace SetupPagesLib
{
    /// <summary>
    /// Interaction logic for PPCustomWorkSpacesUserControl.xaml
    /// </summary>
    public partial class PpCustomWorkSpaces : UserControlBase
    {
        readonly CustomWorkSpacesViewModel _customWorkSpacesViewModel;

        public static string CustomWorkspacePageName = "PPCustomWorkSpacesPage";

        /// <summary>
        /// Constructor.
        /// </summary>
        public PpCustomWorkSpaces()
        {
            _customWorkSpacesViewModel = new CustomWorkSpacesViewModel();
            // The DataContext is assigned before InitializeComponent, so bindings declared in the
            // XAML resolve against this view model as soon as they are created.
            this.DataContext = _customWorkSpacesViewModel;
            InitializeComponent();
        }

        /// <summary>
        /// Allow users to save changes to the custom work space directory path.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonClick_PageModalChangeBackSave(object sender, RoutedEventArgs e)
        {
            // All three variables are written before navigating back, so the page being returned
            // to sees the saved values.
            WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("OrganizationDirectory", _customWorkSpacesViewModel.OrganizationDirectory);
            WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("WorkSpacesDirectory", _customWorkSpacesViewModel.WorkSpacesDirectory);
            WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("WorkSpacesLabel", _customWorkSpacesViewModel.WorkSpacesLabel);
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_ModalBack(this, null, PPCustomWorkSpacesPage, false);
        }

        /// <summary>
        /// Allow users to abandon changes to the custom work space directory path.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonClick_PageModalChangeBackCancel(object sender, RoutedEventArgs e)
        {
            // Reloading from the stored setup variables discards any edits still held in the view
            // model, so the next time the page opens it shows the last saved values.
            _customWorkSpacesViewModel.OrganizationDirectory = WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("OrganizationDirectory");
            _customWorkSpacesViewModel.WorkSpacesDirectory = WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("WorkSpacesDirectory");
            _customWorkSpacesViewModel.WorkSpacesLabel = WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("WorkSpacesLabel");
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_ModalBack(this, null, PPCustomWorkSpacesPage, false);
        }
    }
}
