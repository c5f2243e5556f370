/*
 * Runs the dataset selection page of setup, where a tree of DatasetViewModel items decides whether
 * the user may go forward. Key, click, mouse and selection events on the tree go through two
 * helpers. UpdateDescriptionPane rebuilds the text pane from the selected item's feature data.
 * UpdateActionButtonsBackAndDone enables Back and Next only while at least one top-level item is
 * checked, and otherwise shows the select-at-least-one error. The navigation buttons hand off to
 * the shared SetupView, and a dependency property follows the data context's PlannedAction so that
 * its changes reach IsLaunchActionChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Linq;
using System.Windows.Media;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WixInstallBA;

namespace SetupPagesLib
{
    /// <summary>
    /// Interaction logic for Datasets.xaml
    /// </summary>
    public partial class DatasetSelectionUserControl : WixInstallBA.UserControlBase
    {
        /// <summary>
        /// Registered under the name "PlannedAction" with the default LaunchAction.Unknown, so the
        /// change callback runs only once the bound value differs from the one it held before.
        /// </summary>
        public static readonly DependencyProperty FeatureUserControlProperty = DependencyProperty.Register(
            "PlannedAction", typeof(LaunchAction), typeof(DatasetSelectionUserControl),
            new PropertyMetadata(LaunchAction.Unknown, IsLaunchActionChanged));

        public DatasetSelectionUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set Binding for Feature Configuration Page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DatasetPage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // needed to bind LaunchAction from View model
            Binding binding = new Binding("PlannedAction") { Source = DataContext };
            // The binding is rebuilt on every DataContext change, and SetBinding replaces the
            // earlier one, so the property always tracks the current context's PlannedAction.
            SetBinding(FeatureUserControlProperty, binding);
        }

        /// <summary>
        /// Static change callback, where WPF passes the owning control as d; any exception is
        /// written to the engine log at error level instead of escaping into the binding system.
        /// </summary>
        private static void IsLaunchActionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // ignore if sender is not type of DatasetSelectionUserControl
                if (!(d is DatasetSelectionUserControl))
                {
                    return;
                }

                LaunchAction launchAction = WixInstallBA.WixInstallBA.SetupModel.PlannedAction;
            }
            catch (Exception ex)
            {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "Exception: DatasetSelectionUserControl IsLaunchActionChanged:" + ex.Message);
            }
        }

        private void Button_ClickPageAction(object sender, RoutedEventArgs e)
        {
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_ProgressPage(sender, e);
        }

        /// <summary>
        /// When nothing is selected, the first top-level item whose feature is visible is selected,
        /// so a Space press acts on it at once; for example, with A hidden and B visible, B is
        /// selected and then toggled.
        /// </summary>
        private void FeatureTreeView_KeyDown(object sender, KeyEventArgs e)
        {
            TreeView treeView = (TreeView)sender;
            if (!treeView.HasItems)
            {
                return;
            }

            DatasetViewModel SelectedItem = treeView.SelectedItem as DatasetViewModel;

            if (SelectedItem == null)
            {
                // Select any visible node
                foreach (object treeItem in treeView.Items)
                {
                    DatasetViewModel item = treeItem as DatasetViewModel;
                    // Only the tree's top-level Items are scanned, and items that are not
                    // DatasetViewModel are skipped.
                    if (item != null && item.FeatureViewModel.IsVisible)
                    {
                        item.FeatureViewModel.IsSelected = true;
                        SelectedItem = item;
                        break;
                    }
                }
            }

            if (e.Key == Key.Space && SelectedItem != null)
            {
                // Only the Space key toggles the check state; other keys fall through to the
                // button refresh below.
                SelectedItem.IsChecked = !SelectedItem.IsChecked;
            }

            // Runs for every key press, including presses that changed nothing, so the Back/Next
            // state cannot lag behind the check state.
            UpdateActionButtonsBackAndDone(sender);

        }

        /// <summary>
        /// Collects text lines in a fixed order (description, installed size, download size, state
        /// comments, upgrade notice) and joins them with newlines; for example, Description "0",
        /// Size 0 and a nonzero DownloadSize yield a single download-size line.
        /// </summary>
        private void UpdateDescriptionPane()
        {
            TreeView treeView = this.FeatureTreeView;
            if (!treeView.HasItems)
            {
                return;
            }

            DatasetViewModel SelectedItem = (DatasetViewModel)treeView.SelectedItem;
            if (SelectedItem == null)
            {
                return;
            }
            List<string> discriptionTextList = new List<string>();
            // A description of "0" is treated the same as an empty one and is left out.
            if (SelectedItem.FeatureViewModel.Description != "0" && !string.IsNullOrEmpty(SelectedItem.FeatureViewModel.Description))
                discriptionTextList.Add(SelectedItem.FeatureViewModel.Description);
            // Sizes of zero or less are skipped; positive ones are formatted by SizeSuffix and
            // placed into the localized resource template.
            if (SelectedItem.FeatureViewModel.Size > 0)
                discriptionTextList.Add(string.Format(SetupPagesLib.Properties.Resources.FeatureDescription_Size, WixInstallBA.WixInstallBA.SizeSuffix(SelectedItem.FeatureViewModel.Size)));
            if (SelectedItem.FeatureViewModel.DownloadSize > 0)
                discriptionTextList.Add(string.Format(SetupPagesLib.Properties.Resources.FeatureDescription_DownloadSize, WixInstallBA.WixInstallBA.SizeSuffix(SelectedItem.FeatureViewModel.DownloadSize)));
            if (!string.IsNullOrEmpty(SelectedItem.FeatureViewModel.Comments))
                discriptionTextList.Add(string.Format(SetupPagesLib.Properties.Resources.FeatureDescription_State, SelectedItem.FeatureViewModel.Comments));
            if (SelectedItem.FeatureViewModel.IsPackageMajorUpgradeDetected)
                discriptionTextList.Add(SetupPagesLib.Properties.Resources.FeatureDescription_PackageUpgradeDetected);

            FeatureDiscriptionTextBlock.Text = string.Join("\n", discriptionTextList.ToArray());
        }

        private void DatasetTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            UpdateDescriptionPane();
        }

        /// <summary>
        /// Runs on both show and hide. It clears the pane when the tree is empty and labels the
        /// forward button Next when the UI sequence has a later page, and Done otherwise.
        /// </summary>
        private void DatasetConfigPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!this.FeatureTreeView.HasItems)
            {
                this.FeatureDiscriptionTextBlock.Text = string.Empty;
            }

            if (WixInstallBA.WixInstallBA.SetupView.IsUISequenceContainsForwardPage)
            {
                this.FeaturePageNextButton.Content = SetupPagesLib.Properties.Resources.NextButton_Title;
                this.FeaturePageNextButton.ToolTip = SetupPagesLib.Properties.Resources.NextButton_ToolTip;
            }
            else
            {
                this.FeaturePageNextButton.Content = SetupPagesLib.Properties.Resources.Done_Title;
                this.FeaturePageNextButton.ToolTip = SetupPagesLib.Properties.Resources.DoneButton_ToolTip;
            }
        }

        /// <summary>
        /// With an empty tree it returns early and leaves the buttons as they were; otherwise the
        /// scan stops at the first top-level item whose feature is checked.
        /// </summary>
        private void UpdateActionButtonsBackAndDone(object sender)
        {
            TreeView treeView = this.FeatureTreeView;
            if (!treeView.HasItems)
            {
                return;
            }
            bool anyChecked = false;
            foreach (object treeItem in treeView.Items)
            {
                DatasetViewModel item = treeItem as DatasetViewModel;
                if (item != null && item.FeatureViewModel.IsChecked)
                {
                    anyChecked = true;
                    break;
                }
            }

            if (anyChecked)
            {
                this.BackButton.IsEnabled = true;
                this.FeaturePageNextButton.IsEnabled = true;
                this.FeaturePageNextButton.Foreground = Brushes.DarkBlue;
                this.FeaturePageNextButton.Background = Brushes.White;
                this.ErrorSelectAtleastonedataset.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Back is disabled together with Next, so the user must check at least one item
                // before leaving the page in either direction.
                this.BackButton.IsEnabled = false;
                this.FeaturePageNextButton.IsEnabled = false;
                this.FeaturePageNextButton.Foreground = Brushes.LightGray;
                this.FeaturePageNextButton.Background = Brushes.Transparent;
                this.ErrorSelectAtleastonedataset.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Only during a layout action, a mouse press on the page unchecks the feature of the
        /// currently selected item.
        /// </summary>
        private void FeatureConfigPage_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (WixInstallBA.WixInstallBA.SetupViewModel.IsLayoutAction)
            {
                DatasetViewModel selectedItem = (DatasetViewModel)this.FeatureTreeView.SelectedItem;
                if (selectedItem != null)
                {
                    selectedItem.FeatureViewModel.IsChecked = false;
                }
            }
        }

        private List<DatasetViewModel> GetListOfCheckedAndSelectedItems()
        {
            // ToList gives a new list, so FindAll below filters that list and not the shared
            // BeDatasetPackagesList.
            List<DatasetViewModel>  listItems = WixInstallBA.WixInstallBA.SetupViewModel.BeDatasetPackagesList.ToList();

            return listItems.FindAll(item => item.FeatureViewModel.IsChecked && item.FeatureViewModel.IsVisible && item.FeatureViewModel.IsChecked);
        }

        /// <summary>
        /// A click refreshes both the description pane and the button state, in the same way as a
        /// mouse press on an item.
        /// </summary>
        private void FeatureItem_Click(object sender, RoutedEventArgs e)
        {
            this.UpdateDescriptionPane();
            this.UpdateActionButtonsBackAndDone(sender);
        }

        private void FeatureItem_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UpdateDescriptionPane();
            UpdateActionButtonsBackAndDone(sender);
        }

        private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Cancel(sender, e);
        }

        /// <summary>
        /// Page Change from Feature Page to Install choice page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonClick_DatasetPageChangeBack(object sender, RoutedEventArgs e)
        {
            // Hands the back navigation to the shared SetupView, which chooses the target page.
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChangeBack(sender, e);
        }
    }
}
