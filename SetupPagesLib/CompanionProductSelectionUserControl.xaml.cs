/*
 * Drives a bootstrapper setup page that lists companion items, adjusts whether each can be
 * selected and which message it shows according to the planned launch action, and routes button
 * clicks to other pages through the shared static SetupView. A dependency property is re-bound to
 * the DataContext's PlannedAction whenever the data context changes, and its change callback
 * rebuilds the action button, shield icon and per-item state by reading SetupModel and
 * SetupViewModel directly. The constructor turns a braced resource string into text, hyperlink
 * text and text. The EULA check box and the edition combo box together decide whether the action
 * button is enabled, and the navigation handlers also enable or disable it.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using Bentley.InstllFramework.Common;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using SetupPagesLib.Properties;
using WixInstallBA;

namespace SetupPagesLib
{
    public partial class CompanionProductSelectionUserControl : UserControlBase
    {
        /// <summary>
        /// Registered under the name "PlannedAction" with the default LaunchAction.Unknown. WPF
        /// calls IsLaunchActionChanged only when the effective value actually changes, so
        /// re-binding to a context whose PlannedAction is unchanged does not rerun the list
        /// updates.
        /// </summary>
        public static readonly DependencyProperty FeatureUserControlProperty = DependencyProperty.Register("PlannedAction", typeof(LaunchAction), typeof(CompanionProductSelectionUserControl), new PropertyMetadata(LaunchAction.Unknown, new PropertyChangedCallback(CompanionProductSelectionUserControl.IsLaunchActionChanged)));

        /// <summary>
        /// Created once in the constructor with the argument 0 and used only by
        /// DownloadLumenRTUrl_Click to obtain the link it opens.
        /// </summary>
        readonly BuddiClient _buddiClient;

        /// <summary>
        /// Cancelling is delegated unchanged to the shared SetupView, so this page keeps no cancel
        /// logic of its own.
        /// </summary>
        private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Cancel(sender, e);
        }

        /// <summary>
        /// The shield icon starts collapsed, and only IsLaunchActionChanged makes it visible, for
        /// Install and Modify.
        /// </summary>
        public CompanionProductSelectionUserControl()
        {
            InitializeComponent();
            _buddiClient = new BuddiClient(0);
            ShieldIcon.Visibility = Visibility.Collapsed;
            // If GetSystemImage returns null, ShieldIcon keeps whatever source the XAML gave it.
            var systemIcon = WixInstallBA.Util.GetSystemImage(SystemIcons.Shield);
            if (systemIcon != null)
                ShieldIcon.Source = systemIcon;

            // Accept Licence dialogue HyperLink generation.
            string licensingAgreementTitleText = SetupPagesLib.Properties.Resources.AcceptCheckBoxCompanionApp_Title;

            if (!string.IsNullOrEmpty(licensingAgreementTitleText))
            {
                // Splitting on both braces turns a title shaped like "before {xml} after" into
                // three parts. For example, "Accept the {<a Name="terms"/>} here" yields "Accept
                // the ", "<a Name="terms"/>" and " here". A title with no braces yields a single
                // part, and all of it goes to LicensingAgreement_Text1. Any parts after the third
                // are ignored.
                char[] delimiter = new char[] { '{', '}' };
                var textwithHyperlink = licensingAgreementTitleText.Split(delimiter);

                if (textwithHyperlink.Length > 0)
                {
                    LicensingAgreement_Text1.Text = textwithHyperlink[0];
                }
                if (textwithHyperlink.Length > 1)
                {
                    try
                    {
                        // The middle part must parse as one well-formed XML element. Only its Name
                        // attribute becomes the link text, and GetAttribute returns an empty
                        // string when that attribute is missing. Malformed XML throws, the catch
                        // swallows the exception, and the hyperlink keeps its XAML text.
                        var hyperlinkNode = new XmlDocument();
                        hyperlinkNode.LoadXml(textwithHyperlink[1]);

                        if (null != hyperlinkNode.DocumentElement)
                        {
                            LicensingAgreement_HyperLink.Text = hyperlinkNode.DocumentElement.GetAttribute("Name");
                        }
                    }
                    catch
                    {
                        // Ignore.
                    }
                }

                if (textwithHyperlink.Length > 2)
                {
                    // The trailing text is shown only when the title produced at least three
                    // parts, which requires an opening and a closing brace.
                    LicensingAgreement_Text2.Text = textwithHyperlink[2];
                }
            }
        }

        /// <summary>
        /// The binding source is the new DataContext object itself, so the path "PlannedAction"
        /// reads that property from it. SetBinding replaces any earlier binding on the property, so
        /// only the latest context drives the callback.
        /// </summary>
        private void FeaturePage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var plannedActionPath = new System.Windows.PropertyPath("PlannedAction");
            var binding = new System.Windows.Data.Binding()
            {
                Path = plannedActionPath,
                Source = DataContext
            };
            this.SetBinding(FeatureUserControlProperty, binding);
        }

        /// <summary>
        /// The callback uses the property change only as a trigger: it ignores e.NewValue and reads
        /// the action from SetupModel.PlannedAction. The whole body sits in a try block, so any
        /// exception is logged at Error level instead of reaching the WPF property system. A throw
        /// part-way through skips every remaining item and list.
        /// </summary>
        private static void IsLaunchActionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                var userControl = d as CompanionProductSelectionUserControl;
                if (null == userControl)
                    return;
                // These starting values are applied to the controls only in the Install, Layout
                // and Modify cases. For any other action, such as Repair, the button text, the
                // tooltip and the shield visibility are left as they were.
                string displayText = WixInstallBA.WixInstallBA.SetupModel.PlannedAction.ToString();
                string toolTipText = WixInstallBA.WixInstallBA.SetupModel.PlannedAction.ToString();
                switch (WixInstallBA.WixInstallBA.SetupModel.PlannedAction)
                {
                    // Install and Modify show the shield icon, and Layout does not. Nothing in
                    // this callback collapses the icon again, so once it is shown it stays visible
                    // through later action changes.
                    case LaunchAction.Install:
                    {
                        displayText = SetupPagesLib.Properties.Resources.ActionButtonName_Install;
                        toolTipText = SetupPagesLib.Properties.Resources.ActionButtonToolTip_Install;
                        userControl.ShieldIcon.Visibility =Visibility.Visible;
                        userControl.FeaturePageActionButtonText.Text = displayText;
                        userControl.FeaturePageActionButtonName.ToolTip = toolTipText;
                        break;
                    }
                    case LaunchAction.Layout:
                    {
                        displayText = SetupPagesLib.Properties.Resources.ActionButtonName_Layout;
                        toolTipText = SetupPagesLib.Properties.Resources.ActionButtonToolTip_Layout;
                        userControl.FeaturePageActionButtonText.Text = displayText;
                        userControl.FeaturePageActionButtonName.ToolTip = toolTipText;
                        break;
                    }
                    case LaunchAction.Modify:
                    {
                        displayText = SetupPagesLib.Properties.Resources.ActionButtonName_Modify;
                        toolTipText = SetupPagesLib.Properties.Resources.ActionButtonToolTip_Modify;
                        userControl.ShieldIcon.Visibility = Visibility.Visible;
                        userControl.FeaturePageActionButtonText.Text = displayText;
                        userControl.FeaturePageActionButtonName.ToolTip = toolTipText;
                        // The back button is made visible only for Modify outside maintenance
                        // mode, and it is never hidden here.
                        if (!WixInstallBA.WixInstallBA.SetupModel.IsMaintenanceMode)
                        {
                            userControl.BackButton.Visibility = Visibility.Visible;
                        }
                        break;
                    }
                    default:
                    {
                        displayText = WixInstallBA.WixInstallBA.SetupModel.PlannedAction.ToString();
                        toolTipText = WixInstallBA.WixInstallBA.SetupModel.PlannedAction.ToString();
                        break;
                    }
                }

                // For Install or Repair, items in both lists whose feature reports a detected
                // major upgrade get the upgrade message. The visibility flag is only ever set to
                // true here and is never cleared.
                if (WixInstallBA.WixInstallBA.SetupModel.PlannedAction == LaunchAction.Install || WixInstallBA.WixInstallBA.SetupModel.PlannedAction == LaunchAction.Repair)
                {
                    foreach (CompanionProductViewModel item in WixInstallBA.WixInstallBA.SetupViewModel.CompanionProductsList)
                    {
                        if (item.FeatureViewModel.IsPackageMajorUpgradeDetected)
                        {
                            item.CompanionUpgradeMessage = SetupPagesLib.Properties.Resources.Companion_UpgradeMessage;
                            item.CompanionUpgradeMessageVisibility = true;
                        }
                    }

                    foreach (CompanionProductViewModel item in WixInstallBA.WixInstallBA.SetupViewModel.CompanionProductFeatureList)
                    {
                        if (item.FeatureViewModel.IsPackageMajorUpgradeDetected)
                        {
                            item.CompanionUpgradeMessage = SetupPagesLib.Properties.Resources.Companion_UpgradeMessage;
                            item.CompanionUpgradeMessageVisibility = true;
                        }
                    }
                }

                // Modify makes two passes, first over CompanionProductsList and then over
                // CompanionProductFeatureList. They use parallel logic, except that products use
                // IsCompanionProductSelecatable and the product resource strings, while features
                // use IsCompanionFeatureSelecatable and the feature strings.
                if (WixInstallBA.WixInstallBA.SetupModel.PlannedAction == LaunchAction.Modify)
                {
                    foreach (CompanionProductViewModel item in WixInstallBA.WixInstallBA.SetupViewModel.CompanionProductsList)
                    {
                        // If a feature is selected that has a dependency then set the value for that featue.
                        if (item.IsSelected)
                        {
                            // When the item is selected but its own feature model is not, the
                            // feature stored under the item's PackageID in
                            // FeatureIdToFeatureViewModelMap is marked selected and checked. If
                            // the map has no entry for that id, nothing changes.
                            if (!item.FeatureViewModel.IsSelected)
                            {
                                FeatureViewModel featureToUpdate = null;
                                if (WixInstallBA.WixInstallBA.SetupViewModel.FeatureIdToFeatureViewModelMap.TryGetValue(item.PackageID, out featureToUpdate))
                                {
                                    featureToUpdate.IsSelected = true;
                                    featureToUpdate.IsChecked = true;
                                }
                            }
                        }

                        // For an item whose feature is present on the machine, the first package
                        // property whose Package matches PackageID (ignoring case) decides the
                        // outcome. Permanent containing "no" keeps the item selectable and
                        // selected with the uninstall message, while "yes" makes it unselectable
                        // and deselected with the already-installed message. The "no" test runs
                        // first, so a value containing both substrings takes that branch. If no
                        // package matches, the item is left unchanged.
                        if (item.FeatureViewModel.FeatureNodeMachineState.Present && WixInstallBA.WixInstallBA.SetupModel.BootstrapperApplicationData != null && WixInstallBA.WixInstallBA.SetupModel.BootstrapperApplicationData.WixPackageProperties != null)
                        {
                            foreach (BootstrapperApplicationDataWixPackageProperties package in WixInstallBA.WixInstallBA.SetupModel.BootstrapperApplicationData.WixPackageProperties)
                            {
                                if (package.Package.Equals(item.PackageID, StringComparison.InvariantCultureIgnoreCase) && package.Permanent.Contains("no"))
                                {
                                    item.IsCompanionProductSelecatable = true;
                                    item.ErrorMessageVisibility = true;
                                    item.IsSelected = true;
                                    item.ErrorMessage = SetupPagesLib.Properties.Resources.CompanionProduct_UninstallMessage;                                   

                                    break;
                                }
                                else
                                {
                                    if (package.Package.Equals(item.PackageID, StringComparison.InvariantCultureIgnoreCase) && package.Permanent.Contains("yes"))
                                    {
                                        item.IsCompanionProductSelecatable = false;
                                        item.ErrorMessageVisibility = true;
                                        item.IsSelected = false;
                                        item.ErrorMessage = SetupPagesLib.Properties.Resources.CompanionProduct_AlreadyInstalled;                                        
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // For an item whose package is absent, a matching package whose
                            // Compressed value contains "no" is made selectable with no further
                            // checks. Otherwise, whether the item is available depends on whether
                            // the file named by the WixBundleOriginalSource variable exists.
                            if (item.FeatureViewModel.FeatureNodeMachineState.PackageState == PackageState.Absent && WixInstallBA.WixInstallBA.SetupModel.BootstrapperApplicationData != null && WixInstallBA.WixInstallBA.SetupModel.BootstrapperApplicationData.WixPackageProperties != null)
                            {
                                foreach (BootstrapperApplicationDataWixPackageProperties package in WixInstallBA.WixInstallBA.SetupModel.BootstrapperApplicationData.WixPackageProperties)
                                {
                                    if (package.Package.Equals(item.PackageID, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        if (package.Compressed.Contains("no"))
                                        {
                                            item.IsCompanionProductSelecatable = true;
                                            if (item.FeatureViewModel.IsPackageMajorUpgradeDetected)
                                            {
                                                item.CompanionUpgradeMessage = SetupPagesLib.Properties.Resources.Companion_UpgradeMessage;
                                                item.CompanionUpgradeMessageVisibility = true;
                                            }
                                            break;
                                        }
                                        else
                                        {
                                            // If the original source file exists, the item becomes
                                            // selectable. The upgrade message is added only when
                                            // the item was not selectable before, so running this
                                            // again does not reapply it.
                                            if (File.Exists(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("WixBundleOriginalSource")))
                                            {
                                                if (!item.IsCompanionProductSelecatable)
                                                {
                                                    item.IsCompanionProductSelecatable = true;
                                                    if (item.FeatureViewModel.IsPackageMajorUpgradeDetected)
                                                    {
                                                        item.CompanionUpgradeMessage = SetupPagesLib.Properties.Resources.Companion_UpgradeMessage;
                                                        item.CompanionUpgradeMessageVisibility = true;
                                                    }
                                                }
                                                break;
                                            }
                                            else
                                            {
                                                // If the source file is missing, a selectable item
                                                // is disabled and deselected. Its message is
                                                // formatted with {0} as the bundle file name and {1}
                                                // as the full source path, so a path ending in
                                                // "\setup.exe" gives "setup.exe" for {0}. An item
                                                // that is already unselectable is left as it is, and
                                                // no break occurs, so the scan continues.
                                                if (item.IsCompanionProductSelecatable)
                                                {
                                                    var bundleName = Path.GetFileName(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("WixBundleOriginalSource"));
                                                    item.IsCompanionProductSelecatable = false;
                                                    item.IsSelected = false;
                                                    string errorMessage = string.Format(SetupPagesLib.Properties.Resources.CompanionProduct_BundleNotAvailable, bundleName, WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("WixBundleOriginalSource"));

                                                    item.ErrorMessage = errorMessage;
                                                    item.ErrorMessageVisibility = true;

                                                    break;
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }

                    // Unlike the product pass, the feature pass sets no upgrade messages. Apart
                    // from the Permanent "no" match, it does not stop at the first matching
                    // package, so a later entry with the same id can overwrite what an earlier one
                    // set.
                    foreach (CompanionProductViewModel item in WixInstallBA.WixInstallBA.SetupViewModel.CompanionProductFeatureList)
                    {
                        // If a feature is selected that has a dependency then set the value for that featue.
                        if (item.IsSelected)
                        {
                            if (!item.FeatureViewModel.IsSelected)
                            {
                                FeatureViewModel featureToUpdate = null;
                                if (WixInstallBA.WixInstallBA.SetupViewModel.FeatureIdToFeatureViewModelMap.TryGetValue(item.PackageID, out featureToUpdate))
                                {
                                    featureToUpdate.IsSelected = true;
                                    featureToUpdate.IsChecked = true;
                                }
                            }
                        }

                        if (item.FeatureViewModel.FeatureNodeMachineState.Present && WixInstallBA.WixInstallBA.SetupModel.BootstrapperApplicationData != null && WixInstallBA.WixInstallBA.SetupModel.BootstrapperApplicationData.WixPackageProperties != null)
                        {
                            foreach (BootstrapperApplicationDataWixPackageProperties package in WixInstallBA.WixInstallBA.SetupModel.BootstrapperApplicationData.WixPackageProperties)
                            {
                                if (package.Package.Equals(item.PackageID, StringComparison.InvariantCultureIgnoreCase) && package.Permanent.Contains("no"))
                                {
                                    item.IsCompanionFeatureSelecatable = true;
                                    item.ErrorMessageVisibility = true;
                                    item.IsSelected = true;
                                    item.ErrorMessage = SetupPagesLib.Properties.Resources.CompanionFeature_UninstallMessage;

                                    break;
                                }
                                else
                                {
                                    if (package.Package.Equals(item.PackageID, StringComparison.InvariantCultureIgnoreCase) && package.Permanent.Contains("yes"))
                                    {
                                        item.IsCompanionFeatureSelecatable = false;
                                        item.ErrorMessageVisibility = true;
                                        item.IsSelected = false;
                                        item.ErrorMessage = SetupPagesLib.Properties.Resources.CompanionFeature_AlreadyInstalled;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (item.FeatureViewModel.FeatureNodeMachineState.PackageState == PackageState.Absent && WixInstallBA.WixInstallBA.SetupModel.BootstrapperApplicationData != null && WixInstallBA.WixInstallBA.SetupModel.BootstrapperApplicationData.WixPackageProperties != null)
                            {
                                foreach (BootstrapperApplicationDataWixPackageProperties package in WixInstallBA.WixInstallBA.SetupModel.BootstrapperApplicationData.WixPackageProperties)
                                {
                                    if (package.Package.Equals(item.PackageID, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        if (package.Compressed.Contains("no"))
                                        {
                                            item.IsCompanionFeatureSelecatable = true;
                                        }
                                        else
                                        {
                                            if (File.Exists(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("WixBundleOriginalSource")))
                                            {
                                                if (!item.IsCompanionFeatureSelecatable)
                                                {
                                                    item.IsCompanionFeatureSelecatable = true;
                                                }
                                            }
                                            else
                                            {
                                                if (item.IsCompanionFeatureSelecatable)
                                                {
                                                    var bundleName = Path.GetFileName(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("WixBundleOriginalSource"));
                                                    item.IsCompanionFeatureSelecatable = false;
                                                    item.IsSelected = false;
                                                    string errorMessage = string.Format(SetupPagesLib.Properties.Resources.CompanionFeature_BundleNotAvailable, bundleName, WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("WixBundleOriginalSource"));
                                                    item.ErrorMessage = errorMessage;
                                                    item.ErrorMessageVisibility = true;
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch ( Exception ex)
            {
                // Only ex.Message is written to the engine log. The stack trace is not logged, and
                // the page keeps whatever state had been set before the throw.
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "Exception: CompanionProductSelectionUserControl IsLaunchActionChanged:" + ex.Message);
            }

        }

        /// <summary>
        /// A mouse press on the link passes the sender to LaunchLicenseAgreementDocument, the same
        /// call the keyboard handler makes.
        /// </summary>
        private void LicensingAgreement_HyperLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            LaunchLicenseAgreementDocument(sender);
        }

        private void LicensingAgreement_HyperLink_KeyDown(object sender, KeyEventArgs e)
        {
            // Space/Enter key should also display the licence agreement document.
            if (e.Key == Key.Space || e.Key == Key.Return)
            {
                LaunchLicenseAgreementDocument(sender);
            }
        }

        /// <summary>
        /// Moves on through this control's own ButtonClick_PageChangeNext. Unlike
        /// ButtonClick_MainConfigureButton, it does not first update the primary UI sequence.
        /// </summary>
        private void MainApplicationConfigureButton_Click(object sender, RoutedEventArgs e)
        {
            ButtonClick_PageChangeNext(sender, e);
        }

        /// <summary>
        /// The gating applies only while the edition combo box is visible. Checked with index 2
        /// enables the action button, checked with index 0 disables it, and unchecked always
        /// disables it. With no selection, SelectedIndex is -1, which counts as a non-zero choice,
        /// so a checked box then enables the button.
        /// </summary>
        private void EulaAcceptedCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (!ContextCaptureEditionComboBox.IsVisible)
                return;

            CheckBox checkbox = sender as CheckBox;
            if (checkbox == null)
                return;

            if (checkbox.IsChecked == true)
            {
                if (ContextCaptureEditionComboBox.SelectedIndex == 0)
                {
                    FeaturePageActionButtonName.IsEnabled = false;
                }
                else
                {
                    FeaturePageActionButtonName.IsEnabled = true;
                }
            }
            else
            {
                FeaturePageActionButtonName.IsEnabled = false;
            }
        }

        /// <summary>
        /// The action button is disabled before the progress page opens. It becomes enabled again
        /// only through InstallDirectorySelectionPage_IsVisibleChanged for Layout or Modify, or
        /// through the EULA and edition handlers while the combo box is visible.
        /// </summary>
        private void Button_ClickPageChangeInstall(object sender, RoutedEventArgs e)
        {
            FeaturePageActionButtonName.IsEnabled = false;
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_ProgressPage(sender, e);
        }

        /// <summary>
        /// Assumes the sender is a Button whose DataContext is a CompanionProductViewModel;
        /// otherwise the dereference below throws, because this handler has no try block. The loop
        /// only checks that some list entry shares the clicked entry's CheckBoxContent. Every value
        /// used afterwards comes from the clicked view model.
        /// </summary>
        private void Button_ClickConfigureSelectedProduct(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            CompanionProductViewModel clickedButtonViewModel = button.DataContext as CompanionProductViewModel;
            foreach (CompanionProductViewModel item in WixInstallBA.WixInstallBA.SetupViewModel.CompanionProductsList)
            {
                if (item.CheckBoxContent == clickedButtonViewModel.CheckBoxContent)
                {
                    if (string.IsNullOrEmpty(clickedButtonViewModel.SecSeqName))
                        break;

                    // Uses the first secondary sequence whose Action equals the clicked entry's
                    // SecSeqName. An empty name or a missing sequence ends the handler without
                    // navigating, so the click does nothing.
                    SecondarySequence secondarySequence = WixInstallBA.WixInstallBA.SetupModel.LayoutSettings.SecondarySequences.Find(scSeq => scSeq.Action == clickedButtonViewModel.SecSeqName);
                    if (secondarySequence == null)
                        break;
                    WixInstallBA.WixInstallBA.SetupView.UpdateSecondaryProductUISequenceItems(secondarySequence);

                    WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChangeNext(sender, e);
                    break;
                }
            }
        }

        /// <summary>
        /// Runs both when the page becomes visible and when it is hidden. For Layout and Modify it
        /// enables the action button either way, overriding the disabled state left by
        /// Button_ClickPageChangeInstall.
        /// </summary>
        private void InstallDirectorySelectionPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (WixInstallBA.WixInstallBA.SetupModel.PlannedAction == LaunchAction.Layout || WixInstallBA.WixInstallBA.SetupModel.PlannedAction == LaunchAction.Modify)
            {
                // Enable the next button, when user route from this page.
                FeaturePageActionButtonName.IsEnabled = true;
            }

        }

        /// <summary>
        /// Opens MaintenancePage modally, passing this control as the source and null event
        /// arguments. If SetupView has no page by that name, the click does nothing.
        /// </summary>
        private void ButtonClick_PageChangeMaintenancePage(object sender, RoutedEventArgs e)
        {
            Grid page = WixInstallBA.WixInstallBA.SetupView.GetPageByName("MaintenancePage");
            if (null == page)
                return;

            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(this, null, page, true);
        }

        private void ButtonClick_MainConfigureButton(object sender, RoutedEventArgs e)
        {
            // The primary UI sequence is chosen by the action's enum name, for example "Modify",
            // before moving to the next page. The next page therefore reflects the planned action.
            WixInstallBA.WixInstallBA.SetupView.UpdatePrimaryUISequence(WixInstallBA.WixInstallBA.SetupModel.PlannedAction.ToString());
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChangeNext(sender, e);
        }

        private void ButtonClick_PageChange_PackageCacheLocation(object sender, RoutedEventArgs e)
        {
            // Follows the same pattern as the maintenance button: if the package cache page is not
            // found, the click does nothing; otherwise it opens as a modal page.
            Grid page = WixInstallBA.WixInstallBA.SetupView.GetPageByName("RedefineWixPackageCachePage");
            if (null == page)
                return;

            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(this, null, page, true);
        }

        /// <summary>
        /// Index 0 disables the action button and passes "0" to SetCcEdition. Indices 1 and 2 pass
        /// the two listed codes. Any other index re-enables the button when the EULA box is checked
        /// but does not call SetCcEdition, so the previously stored edition remains.
        /// </summary>
        private void ContextCaptureEditionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!ContextCaptureEditionComboBox.IsVisible)
                return;

            if (ContextCaptureEditionComboBox.SelectedIndex == 0)
            {
                // Disable next button until user accepts license agreement
                if (FeaturePageActionButtonName.IsEnabled)
                {
                    FeaturePageActionButtonName.IsEnabled = false;
                }
                WixInstallBA.WixInstallBA.SetupViewModel.SetCcEdition("0");

            }
            else
            {
                // Enable next button if license agreement was accepted
                if (EulaAcceptedCheckBox.IsChecked == true && !FeaturePageActionButtonName.IsEnabled)
                {
                    FeaturePageActionButtonName.IsEnabled = true;
                }
                // 1 and 2 are offline entitlements
                if (ContextCaptureEditionComboBox.SelectedIndex == 1)
                {
                    WixInstallBA.WixInstallBA.SetupViewModel.SetCcEdition("2474");  //cc_offline_site_entitlement
                }
                else if (ContextCaptureEditionComboBox.SelectedIndex == 2)
                {
                    WixInstallBA.WixInstallBA.SetupViewModel.SetCcEdition("2477");  //cc_offline_model_entitlement
                }
            }
        }

        /// <summary>
        /// The string returned by GetUrl for the key "DownloadLumenRT" is passed directly to
        /// Process.Start.
        /// </summary>
        public void DownloadLumenRTUrl_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(_buddiClient.GetUrl("DownloadLumenRT"));
        }

        /// <summary>
        /// Returns true only when the bundle variable DisplayLumenrtDownloadLink equals "true"
        /// ignoring case, so "TRUE" counts but "1" or "yes" does not. The getter reads the variable
        /// afresh each time it is evaluated and raises no change notification itself.
        /// </summary>
        public bool IsLumenrtDownloadlinkVisible
        {
            get
            {               
                if (WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("DisplayLumenrtDownloadLink").Equals("true", StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
                return false;
            }
        }

    }
}
