/*
 * Runs the companion product feature selection page. A PlannedAction dependency property is bound
 * to the page's DataContext, and changes to the planned launch action reconfigure the action and
 * Next buttons. The description pane is filled from the tree's selected FeatureViewModel:
 * selection changes, item clicks and item mouse downs all go through UpdateDescriptionPane. The
 * space key toggles the selected feature's install state. Progress, modal and cancel navigation
 * are handed to the shared SetupView.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using WixInstallBA;
using WixInstallBA.LayoutUtil;

namespace SetupPagesLib
{
    /// <summary>
    /// This is Feature selection usercontrol class.
    /// </summary>
    public partial class CompanionProductFeatureSelectionUserControl : UserControlBase
    {
        /// <summary>
        /// The property is registered under the name "PlannedAction", not the field name. WPF calls
        /// IsLaunchActionChanged only when the effective value changes, so a bound value equal to
        /// the default Unknown does not trigger it.
        /// </summary>
        public static readonly System.Windows.DependencyProperty FeatureUserControlProperty =
            DependencyProperty.Register(
                "PlannedAction", typeof(LaunchAction), typeof(CompanionProductFeatureSelectionUserControl),
            new PropertyMetadata(LaunchAction.Unknown, IsLaunchActionChanged));

        #region Constructor
        /// <summary>
        /// Initialize Event for CompanionProductFeatureSelectionUserControl class.
        /// </summary>
        public CompanionProductFeatureSelectionUserControl()
        {
            InitializeComponent();
            // The shield stays collapsed here; its Source is set only when a system image was
            // obtained, so a null result leaves it without a source.
            ShieldIcon.Visibility = Visibility.Collapsed;
            BitmapImage icon = Util.GetSystemImage(SystemIcons.Shield);
            if (icon != null)
            {
                ShieldIcon.Source = icon;
            }
        }
        #endregion

        #region Step_Feature_Selection
        /// <summary>
        /// Event for check state of parent class.
        /// </summary>
        private void FeaturePage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each DataContext change builds a fresh binding to the new context's PlannedAction
            // and replaces the previous one. This is how the page learns that the model's planned
            // action changed.
            PropertyPath path = new PropertyPath("PlannedAction", new object[0]);
            Binding myBinding = new Binding() { Path = path, Source = this.DataContext };
            this.SetBinding(CompanionProductFeatureSelectionUserControl.FeatureUserControlProperty, myBinding);
       
        }
        /// <summary>
        /// Event for event args changed.
        /// </summary>
        private static void IsLaunchActionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            
            // The callback is static and shared by every instance, so the owning control is
            // recovered from d before any of its buttons are touched.
            CompanionProductFeatureSelectionUserControl sender = d as CompanionProductFeatureSelectionUserControl;
            if (sender == null)
            {
                return;
            }

            // The texts are read from the global SetupModel.PlannedAction rather than from
            // e.NewValue; the bound change only serves as the trigger.
            string buttonText = WixInstallBA.WixInstallBA.SetupModel.PlannedAction.ToString();       
            string toolTip = WixInstallBA.WixInstallBA.SetupModel.PlannedAction.ToString();

            switch (WixInstallBA.WixInstallBA.SetupModel.PlannedAction)
            {
                // Layout, Modify and Repair hide the action button, collapse its grid and show
                // Next; the Done text and tooltip are still written to the hidden button.
                case LaunchAction.Layout:
                    buttonText = Properties.Resources.Done_Title;
                    toolTip = Properties.Resources.DoneButton_ToolTip;
                    sender.FeaturePageActionButtonName.Visibility = Visibility.Hidden;
                    sender.FeaturePageActionButtonNameGrid.Visibility = Visibility.Collapsed;
                    sender.FeaturePageNextButton.Visibility = Visibility.Visible;

                    break;

                case LaunchAction.Modify:
                case LaunchAction.Repair:
                    buttonText = Properties.Resources.Done_Title;
                    toolTip = Properties.Resources.DoneButton_ToolTip;
                    sender.FeaturePageActionButtonName.Visibility = Visibility.Hidden;
                    sender.FeaturePageActionButtonNameGrid.Visibility = Visibility.Collapsed;
                    sender.FeaturePageNextButton.Visibility = Visibility.Visible;
                    break;
     
                // Other actions leave button visibility as it was and use the enum name as both
                // text and tooltip, e.g. LaunchAction.Install gives "Install".
                default:
                    buttonText = WixInstallBA.WixInstallBA.SetupModel.PlannedAction.ToString();
                    toolTip = WixInstallBA.WixInstallBA.SetupModel.PlannedAction.ToString();
                    break;
            }

            sender.FeaturePageActionButtonText.Text = buttonText;
            sender.FeaturePageActionButtonName.ToolTip = toolTip;
        }
        /// <summary>
        /// Event for Button Click PageAction.
        /// </summary>
        private void Button_ClickPageAction(object sender, RoutedEventArgs e)
        {
            //This will prevent from double click on the button
            FeaturePageActionButtonName.IsEnabled = false;

            // The button is disabled before the page change and nothing here enables it again.
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_ProgressPage(sender, e);
        }

        private void UpdateDescriptionPane()
        {

            // The direct cast assumes tree items are FeatureViewModel. With no selection the
            // method returns and the pane keeps its previous text.
            FeatureViewModel feature = (FeatureViewModel)FeatureTreeView.SelectedItem;

            if (feature == null)
            {
                return;
            }

            List<string> messageStrings = new List<string>();

            // Companion features and companion products get an empty pane and none of the lines
            // below.
            if (StrValueInterpreter.YesNoToBool(feature.FeatureNodeFromLayout.IsCompanionFeature) || StrValueInterpreter.YesNoToBool(feature.FeatureNodeFromLayout.IsCompanionProduct))
            {
                FeatureDiscriptionTextBlock.Text = string.Empty;
                return;
            }

            // A description of "0" is treated the same as a missing one.
            if (feature.Description != "0" && !String.IsNullOrEmpty(feature.Description))
            {
                messageStrings.Add(feature.Description);
            }

            // Sizes are formatted through SizeSuffix, and a size of zero or less adds no line.
            if (feature.Size > 0)
            {
                messageStrings.Add(String.Format(Properties.Resources.FeatureDescription_Size, WixInstallBA.WixInstallBA.SizeSuffix(feature.Size)));
            }
            if (feature.DownloadSize > 0)
            {
                messageStrings.Add(String.Format(Properties.Resources.FeatureDescription_DownloadSize, WixInstallBA.WixInstallBA.SizeSuffix(feature.DownloadSize)));
            }

            if (!string.IsNullOrEmpty(feature.Comments))
            {
                messageStrings.Add(String.Format(Properties.Resources.FeatureDescription_State, feature.Comments));
            }
 
            if (feature.IsPackageMajorUpgradeDetected)
            {
                messageStrings.Add(Properties.Resources.FeatureDescription_PackageUpgradeDetected);
            }

            // Collected lines are joined with newlines; if none were collected the pane becomes
            // empty.
            FeatureDiscriptionTextBlock.Text = string.Join("\n", messageStrings.ToArray());
        }
        /// <summary>
        /// Event for Feature tree item click.
        /// </summary>
        private void FeatureItem_Click(object sender, RoutedEventArgs e)
        {
            //important - do not remove this, else the feature name and comment updates only on every 2nd ste selection
            UpdateDescriptionPane();
        }

        /// <summary>
        /// Event for Feature Item Mouse down.
        /// </summary>
        private void FeatureItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //important - do not remove this, else the update description pane only on every 2nd mouse down

            UpdateDescriptionPane();
        }
        /// <summary>
        /// Event for Button Modal.
        /// </summary>
        private void ButtonClick_PageChange_Modal(object sender, RoutedEventArgs e)
        {

            // Each guard below returns silently: a DataContext that is not a SetupViewModel, no
            // added-package page name, or no page found under that name.
            SetupViewModel model = this.DataContext as SetupViewModel;

            if (model == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(model.AddedPackagePageName))
            {
                return;
            }

            Grid addedPackageUIpage = WixInstallBA.WixInstallBA.SetupView.GetPageByName(model.AddedPackagePageName);

            if (addedPackageUIpage == null)
            {
                return;
            }
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(sender, e, addedPackageUIpage, true);
        }
        /// <summary>
        /// Event for Feature tree view KeyDown.
        /// </summary>
        private void FeatureTreeView_KeyDown(object sender, KeyEventArgs e)
        {
            // This handler assumes its sender is a TreeView and casts it directly.
            TreeView treeView = (TreeView)sender;

            if (!treeView.HasItems)
            {
                return;
            }

            FeatureViewModel selectedItem = treeView.SelectedItem as FeatureViewModel;
            // With nothing selected, the first visible top-level item is selected, so any key
            // press, not only space, can pick a default item. Only treeView.Items is scanned, so
            // nested children are never chosen here.
            if (selectedItem == null)
            {
                // if nothing is selected, select the first visible item in the treeview

                foreach (var item in treeView.Items)
                    if (item is FeatureViewModel model && model.IsVisible)
                    {
                        model.IsSelected = true;
                        selectedItem = model;
                        break;
                    }
            }
            // Only space changes a feature's state, and only when a selected or auto-selected item
            // exists.
            if (e.Key == Key.Space && selectedItem != null)
            {
         
                FeatureTreeNodeState checkState = selectedItem.IsCheckedInFeatureTree;
                bool isSelectionEnabled = selectedItem.IsSelectionEnabled;
                // Installed or Advertised becomes NotPresent; any other state, such as NotPresent,
                // becomes Installed. Items whose selection is disabled stay unchanged.
                bool isInstalled = (((checkState == FeatureTreeNodeState.Installed)));
                bool isAdvertised = (((checkState == FeatureTreeNodeState.Advertised)));

         
                if (isSelectionEnabled)
                {
                    if(isInstalled | isAdvertised)
                    {
                        selectedItem.IsCheckedInFeatureTree = FeatureTreeNodeState.NotPresent;
                    }
                    else
                    {
                        selectedItem.IsCheckedInFeatureTree = FeatureTreeNodeState.Installed;
                    }  
                }
            }
        }
        /// <summary>
        /// Event for Feature tree view selected item change.
        /// </summary>
        private void FeatureTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

            UpdateDescriptionPane();
    
    
        }

        /// <summary>
        /// Event for Feature config page is visible.
        /// </summary>
        private void FeatureConfigPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
       
            // An empty tree leaves nothing to describe, so any old description text is cleared.
            if (!FeatureTreeView.HasItems)
            {
                FeatureDiscriptionTextBlock.Text = string.Empty;
            }

            // The Next button reads Next when the UI sequence has a forward page, otherwise Done,
            // and its tooltip follows the same choice.
            if (WixInstallBA.WixInstallBA.SetupView.IsUISequenceContainsForwardPage)
            {
                FeaturePageNextButton.Content = Properties.Resources.NextButton_Title;
                FeaturePageNextButton.ToolTip = Properties.Resources.NextButton_ToolTip;
            }
            else
            {
                FeaturePageNextButton.Content = Properties.Resources.Done_Title;
                FeaturePageNextButton.ToolTip = Properties.Resources.DoneButton_ToolTip;
            }
        }
        /// <summary>
        /// Event for Feature config page mouse down.
        /// </summary>
        private void FeatureConfigPage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // In a layout action, a mouse down on the page clears the selected feature; in other
            // actions this handler does nothing.
            if (WixInstallBA.WixInstallBA.SetupViewModel.IsLayoutAction)
            {
                FeatureViewModel model = (FeatureViewModel)FeatureTreeView.SelectedItem;
                if (model != null)
                {
                    model.IsSelected = false;
                }
            } 
        }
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
