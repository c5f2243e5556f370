/*
 * Backs the layout-settings page. It shows and validates the bundle layout directory and records
 * the chosen layout display mode in an engine variable. The constructor subscribes to
 * bundle-property changes, so that when "WixBundleLayoutDirectory" changes, the expanded value is
 * pushed back through the LayoutDirectory setter.
 */
using System.Windows;
using WixInstallBA;

namespace SetupPagesLib
{
    public class LayoutSettingsViewModel : SetupNotifyPropertyChanged
    {
        private string _invalidDeploymentPathErrorText;
        private RelayCommand _layoutUIMode;
        private string _nextButtonText = WixInstallBA.WixInstallBA.SetupViewModel.NextButtonText;

        public LayoutSettingsViewModel()
        {
            WixInstallBA.WixInstallBA.SetupModel.BundlePropertyChanged += BundlePropertyChanged;
        }

        private void BundlePropertyChanged(object sender, string propertyName, string propertyValue)
        {
            if (propertyName == "WixBundleLayoutDirectory")
            {
                LayoutDirectory = WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables(propertyValue);
            }
        }

        public string InvalidDeploymentPathErrorText
        {
            get { return _invalidDeploymentPathErrorText; }
            set
            {
                _invalidDeploymentPathErrorText = value;
                OnPropertyChanged("InvalidDeploymentPathErrorText");
            }
        }
        public string LayoutDirectory
        {
            // Reads the current value by expanding the bracketed variable reference rather than by
            // querying the variable directly.
            get { return WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables("[WixBundleLayoutDirectory]"); }
            // Validates the path into the error text, then stores the value on the model even if a
            // message was produced. A null value becomes an empty string.
            set
            {
                var message = string.Empty;
                WixInstallBA.WixInstallBA.CheckIfLocalFullPathIsValid(value, ref message);
                InvalidDeploymentPathErrorText = message;
                WixInstallBA.WixInstallBA.SetupModel.LayoutDirectory = value ?? string.Empty;
                OnPropertyChanged("LayoutDirectory");
            }
        }

        public RelayCommand LayoutUIMode
        {
            get
            {
                if (_layoutUIMode == null)
                {
                    // Created once. The command parameter is written as a string into
                    // "BeLayoutDisplay", and a null parameter throws when ToString is called on
                    // it.
                    _layoutUIMode =
                        new RelayCommand(param => WixInstallBA.WixInstallBA.SetupModel.Engine.StringVariables["BeLayoutDisplay"] = param.ToString());
                }
                return _layoutUIMode;
            }
        }

        public string NextButtonText
        {
            get { return _nextButtonText; }
            set { _nextButtonText = value; }
        }
    }
}
