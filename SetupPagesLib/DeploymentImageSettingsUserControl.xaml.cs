/*
 * Runs the layout (deployment image) settings page, which sets the layout UI mode from three radio
 * buttons and binds to a LayoutSettingsPageDataContext. The data context listens for bundle
 * property changes. A new WixBundleLayoutDirectory value is expanded and sent through the
 * validating LayoutDirectory setter. That setter stores the path in the setup model only when it
 * passes validation, and otherwise publishes the validation message through
 * InvalidDeploymentPathErrorText. The LayoutDirectory getter reads the expanded bundle variable,
 * not the stored model value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WixInstallBA;
using Button = System.Windows.Controls.Button;
using TextBox = System.Windows.Controls.TextBox;


namespace SetupPagesLib
{
    /// <summary>
    /// Interaction logic for DeploymentImageSettingsControl.xaml
    /// </summary>
    public partial class DeploymentImageSettingsUserControl : WixInstallBA.UserControlBase
    {
        public DeploymentImageSettingsUserControl()
        {
            InitializeComponent();

            // Create a data context and attach it
            this.DataContext = new LayoutSettingsPageDataContext();

        }

        /// <summary>
        /// The button's element name picks the Display mode; a checked button with any other name
        /// leaves LayoutUIMode unchanged.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;   
            if (rb.IsChecked.Value)
            {
                if (rb.Name.Equals("RadioButtonFullUI"))
                {
                    WixInstallBA.WixInstallBA.SetupModel.LayoutUIMode = Display.Full;
                }
                else if (rb.Name.Equals("RadioButtonPassiveUI"))
                {
                    WixInstallBA.WixInstallBA.SetupModel.LayoutUIMode = Display.Passive;
                }
                else if (rb.Name.Equals("RadioButtonNoUI"))
                {
                    WixInstallBA.WixInstallBA.SetupModel.LayoutUIMode = Display.None;
                }
            }
        }
    }


    public class LayoutSettingsPageDataContext : SetupNotifyPropertyChanged
    {
        /// <summary>
        /// Holds the latest validation message; the setter below sets it to empty whenever a path
        /// is accepted.
        /// </summary>
        private string _invalidDeploymentPathErrorText;
        private RelayCommand _layoutUIMode;

        public LayoutSettingsPageDataContext()
        {
            // Each instance subscribes to the shared model's event, so every page built this way
            // receives bundle property changes.
            WixInstallBA.WixInstallBA.SetupModel.BundlePropertyChanged += BundlePropertyChanged;
        }

        /// <summary>
        /// Bundle Property Change Event
        /// </summary>
        private void BundlePropertyChanged(object sender, string propertyName, string propertyValue)
        {
            if (propertyName == "WixBundleLayoutDirectory")
            {
                // The value is expanded before it is validated, so variable references inside it
                // are resolved first.
                this.LayoutDirectory = WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables(propertyValue);
            }
        }

        public string InvalidDeploymentPathErrorText
        {
            get
            {
                return _invalidDeploymentPathErrorText;
            }
            set
            {
                _invalidDeploymentPathErrorText = value;
                this.OnPropertyChanged("InvalidDeploymentPathErrorText");
            }
        }

        public string LayoutDirectory
        {
            set
            {
                string validateResult = String.Empty;
                // On failure, CheckIfLocalFullPathIsValid writes its message into validateResult
                // by ref, and that message becomes the visible error text.
                if (WixInstallBA.WixInstallBA.CheckIfLocalFullPathIsValid(value, ref validateResult) == false)
                {
                    InvalidDeploymentPathErrorText = validateResult;
                }
                else
                {
                    InvalidDeploymentPathErrorText = string.Empty;
                    WixInstallBA.WixInstallBA.SetupModel.LayoutDirectory = value;
                    // Change notification for LayoutDirectory is raised only for accepted paths; a
                    // rejected path notifies only InvalidDeploymentPathErrorText.
                    this.OnPropertyChanged("LayoutDirectory");
                }
            }
            get
            {
                return WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables("[WixBundleLayoutDirectory]");
            }
        }

        public string ProductTitle
        {
            get
            {
                return WixInstallBA.WixInstallBA.SetupViewModel.ProductTitle;
            }
        }

        public RelayCommand LayoutUIMode
        {
            get
            {
                // The command is created lazily on first access and the same instance is returned
                // from then on.
                if (_layoutUIMode == null)
                {
                    _layoutUIMode = new RelayCommand(param =>this.ExecuteSetLayoutUIModeAction(param));
                }
                return _layoutUIMode;
            }
        }

        private void ExecuteSetLayoutUIModeAction(object param)
        {
            // Writes the command parameter's string form into the engine's BeLayoutDisplay
            // variable; this is separate from the LayoutUIMode set by the radio buttons.
            WixInstallBA.WixInstallBA.SetupModel.Engine.StringVariables["BeLayoutDisplay"] = param.ToString();
        }
    }
}
