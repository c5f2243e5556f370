/*
 * Keeps the companion-features page's navigation buttons and the shared warning text in step with
 * the setup state. Each visibility change swaps Cancel and Back depending on whether the UI
 * sequence has a back page. Each visibility change or feature click then re-evaluates the warning,
 * which is stored on the shared setup view model rather than on this control.
 */
using WixInstallBA.Properties;
using System.Windows;
using WixInstallBAControls;

namespace SetupPagesLib
{
    public partial class CompanionFeaturesUserControl
    {
        public CompanionFeaturesUserControl()
        {
            InitializeComponent();
        }

        private void CompanionFeaturesPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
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
            UpdateWarningText();
        }
        
        private void FeatureItem_Click(object sender, RoutedEventArgs e)
        {
            UpdateWarningText();
        }

        /// <summary>
        /// Sets the warning only when the planned action is Repair and some companion feature that
        /// was checked at start is now unchecked. Unchecking one such feature sets it, and
        /// re-checking that feature clears it on the next click. Every other case clears it.
        /// </summary>
        private void UpdateWarningText()
        {
            if (WixInstallBA.WixInstallBA.SetupViewModel.PlannedAction == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Repair)
            {
                foreach (var companionProductViewModel in WixInstallBA.WixInstallBA.SetupViewModel.FlatenedCompanionList)
                {
                    if (companionProductViewModel.FeatureViewModel.CheckedAtStart && !companionProductViewModel.FeatureViewModel.IsChecked)
                    {
                        WixInstallBA.WixInstallBA.SetupViewModel.ActionButtonsWarningText = WixInstallBA.Properties.Resources.ModifyFeatureWarningMessage;
                        return;
                    }
                }
            }
            WixInstallBA.WixInstallBA.SetupViewModel.ActionButtonsWarningText = string.Empty;
        }
    }
}
