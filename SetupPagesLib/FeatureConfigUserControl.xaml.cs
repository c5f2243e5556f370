/*
 * Drives the feature-selection page of the setup wizard. The page's PlannedAction dependency
 * property is bound to the data context, and each change relabels the action button and hides
 * buttons that the chosen action does not use. Selection, click and mouse events on the feature
 * tree all rebuild the description pane from the selected FeatureViewModel. The Space key toggles
 * a feature's check state. Button visibility also depends on the shared SetupView's page sequence,
 * which is checked each time the page's visibility changes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace SetupPagesLib
{
	/// <summary>
	/// Interaction logic for FeatureConfigUserControl.xaml
	/// </summary>
	public partial class FeatureUserControl : WixInstallBA.UserControlBase
	{
		/// <summary>
		/// Registered under the name "PlannedAction" with a default of Unknown. WPF runs
		/// IsLaunchActionChanged only when the bound value differs from the current one, so a bound
		/// value of Unknown causes no relabelling.
		/// </summary>
		public static readonly DependencyProperty FeatureUserControlProperty =
			DependencyProperty.Register("PlannedAction",
				typeof(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction),
				typeof(FeatureUserControl),
				new PropertyMetadata(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Unknown,
					new PropertyChangedCallback(IsLaunchActionChanged)));

		public FeatureUserControl()
		{
			this.InitializeComponent();


			// The shield stays collapsed unless GetSystemImage returns an image, so a failed icon
			// lookup leaves no empty image slot.
			this.ShieldIcon.Visibility = Visibility.Collapsed;
			System.Windows.Media.Imaging.BitmapImage img = WixInstallBA.Util.GetSystemImage(System.Drawing.SystemIcons.Shield);
			if (img != null)
			{
				this.ShieldIcon.Source = img;

				this.ShieldIcon.Visibility = Visibility.Visible;
			}

		}

		/// <summary>
		/// The binding names an explicit Source rather than relying on DataContext inheritance. A
		/// Source-based binding does not follow later DataContext changes, so it is rebuilt here on
		/// every change.
		/// </summary>
		private void FeaturePage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			PropertyPath path = new PropertyPath("PlannedAction");

			// Bind PlannedAction Property in ViewModel class to FeatureUserControl class
			Binding actionBinding = new Binding()
			{
				Path = path,
				Source = this.DataContext,
			};

			this.SetBinding(FeatureUserControl.FeatureUserControlProperty, actionBinding);
		}

		/// <summary>
		/// The text and tooltip come from the shared SetupModel.PlannedAction, not from e.NewValue.
		/// Install, Modify, Repair and Uninstall hide the cancel button. Modify also hides the
		/// export button. Layout changes only the labels.
		/// </summary>
		private static void IsLaunchActionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (!(d is FeatureUserControl featureUserControl))
			{
				return;
			}

			string actionButtonText, actionButtonToolTip;

			switch (WixInstallBA.WixInstallBA.SetupModel.PlannedAction)
			{
				case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Install:
					actionButtonText = SetupPagesLib.Properties.Resources.ActionButtonName_Install;
					actionButtonToolTip = SetupPagesLib.Properties.Resources.ActionButtonToolTip_Install;

					featureUserControl.FeaturePageCancelButton_Grid.Visibility = Visibility.Collapsed;
					featureUserControl.FeaturePageCancelButton.Visibility = Visibility.Hidden;
					break;

				case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Layout:
					actionButtonText = SetupPagesLib.Properties.Resources.ActionButtonName_Layout;
					actionButtonToolTip = SetupPagesLib.Properties.Resources.ActionButtonToolTip_Layout;
					break;

				case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Modify:
					actionButtonText = SetupPagesLib.Properties.Resources.ActionButtonName_Modify;
					actionButtonToolTip = SetupPagesLib.Properties.Resources.ActionButtonToolTip_Modify;

					featureUserControl.FeaturePageCancelButton_Grid.Visibility = Visibility.Collapsed;
					featureUserControl.FeaturePageCancelButton.Visibility = Visibility.Hidden;
					featureUserControl.FeaturePageExportButton_Grid.Visibility = Visibility.Collapsed;
					break;

				case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Repair:
					actionButtonText = SetupPagesLib.Properties.Resources.ActionButtonName_Repair;
					actionButtonToolTip = SetupPagesLib.Properties.Resources.ActionButtonToolTip_Repair;

					featureUserControl.FeaturePageCancelButton_Grid.Visibility = Visibility.Collapsed;
					featureUserControl.FeaturePageCancelButton.Visibility = Visibility.Hidden;
					break;

				case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall:
					actionButtonText = SetupPagesLib.Properties.Resources.ActionButtonName_Uninstall;
					actionButtonToolTip = SetupPagesLib.Properties.Resources.ActionButtonToolTip_Uninstall;

					featureUserControl.FeaturePageCancelButton_Grid.Visibility = Visibility.Collapsed;
					featureUserControl.FeaturePageCancelButton.Visibility = Visibility.Hidden;
					break;

				// Any other action shows its enum name as both the button text and the tooltip, so
				// the button is never left blank.
				default:
					actionButtonText = WixInstallBA.WixInstallBA.SetupModel.PlannedAction.ToString();
					actionButtonToolTip = WixInstallBA.WixInstallBA.SetupModel.PlannedAction.ToString();
					break;
			}

			featureUserControl.FeaturePageActionButtonText.Text = actionButtonText;
			featureUserControl.FeaturePageActionButtonName.ToolTip = actionButtonToolTip;
		}
		/// <summary>
		/// Builds up to four lines: the description, the installed size, the download size and the
		/// state comments, joined by newlines. For example, a feature with a description and a Size
		/// above zero, but no download size and no comments, shows two lines. If nothing is
		/// selected, the pane keeps its previous text.
		/// </summary>
		private void UpdateDescriptionPane()
		{
			WixInstallBA.FeatureViewModel selectedFeature = (WixInstallBA.FeatureViewModel)this.FeatureTreeView.SelectedItem;

			if (selectedFeature == null)
				return;

			List<string> descriptions = new List<string>();
			// A description equal to the literal "0" is treated the same as an empty one and
			// skipped.
			if (selectedFeature.Description != "0" && !string.IsNullOrEmpty(selectedFeature.Description))
			{
				descriptions.Add(selectedFeature.Description);
			}
			if (selectedFeature.Size > 0)
			{
				descriptions.Add(string.Format(SetupPagesLib.Properties.Resources.FeatureDescription_Size, WixInstallBA.WixInstallBA.SizeSuffix(selectedFeature.Size)));
			}
			if (selectedFeature.DownloadSize > 0)
			{
				descriptions.Add(string.Format(SetupPagesLib.Properties.Resources.FeatureDescription_DownloadSize, WixInstallBA.WixInstallBA.SizeSuffix(selectedFeature.DownloadSize)));
			}
			if (!string.IsNullOrEmpty(selectedFeature.Comments))
			{
				descriptions.Add(string.Format(SetupPagesLib.Properties.Resources.FeatureDescription_State, selectedFeature.Comments));
			}

			this.FeatureDiscriptionTextBlock.Text = string.Join("\n", descriptions.ToArray());
		}

		private void FeatureItem_Click(object sender, RoutedEventArgs e)
		{
			this.UpdateDescriptionPane();
		}
		private void FeatureItem_MouseDown(object sender, MouseButtonEventArgs e)
		{
			this.UpdateDescriptionPane();
		}
		/// <summary>
		/// The back button is hidden only when the page becomes visible and the sequence has no
		/// back page. It is never shown again here. When a forward page exists, the export button
		/// replaces the action button; otherwise the action button is shown.
		/// </summary>
		private void FeatureConfigPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (!WixInstallBA.WixInstallBA.SetupView.IsUISequenceContainsBackPage)
			{
				if ((bool)e.NewValue)
				{
					this.FeaturePageBackButton_Grid.Visibility = Visibility.Collapsed;
					this.FeaturePageBackButton.Visibility = Visibility.Hidden;
				}

			}

			if (WixInstallBA.WixInstallBA.SetupView.IsUISequenceContainsForwardPage)
			{
				this.FeaturePageExportButton_Grid.Visibility = Visibility.Visible;
				this.FeaturePageActionButtonName_Grid.Visibility = Visibility.Collapsed;
			}
			else
			{
				this.FeaturePageExportButton_Grid.Visibility = Visibility.Collapsed;
				this.FeaturePageActionButtonName_Grid.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Does nothing if the data context is not a SetupViewModel, if AddedPackagePageName is
		/// empty, or if no page has that name. Otherwise it opens that page modally through the
		/// shared SetupView.
		/// </summary>
		private void ButtonClick_PageChange_Modal(object sender, RoutedEventArgs e)
		{
			WixInstallBA.SetupViewModel vm = this.DataContext as WixInstallBA.SetupViewModel;

			if (vm == null)
			{
				return;
			}

			if (string.IsNullOrEmpty(vm.AddedPackagePageName))
			{
				return;
			}

			Grid configPage = WixInstallBA.WixInstallBA.SetupView.GetPageByName(vm.AddedPackagePageName);
			if (configPage == null)
			{
				return;
			}

			WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(sender, e, configPage, true);
		}

		private void FeatureTreeView_KeyDown(object sender, KeyEventArgs e)
		{
			TreeView feautureTreeView = (TreeView)sender;

			if (!feautureTreeView.HasItems)
				return;

			WixInstallBA.FeatureViewModel selectedFeature = feautureTreeView.SelectedItem as WixInstallBA.FeatureViewModel;
			// With nothing selected, the first visible top-level item is selected, so Space still
			// acts on a feature. Hidden items and nested children are not searched.
			if (selectedFeature == null)
			{
				foreach (var item in feautureTreeView.Items)
				{
					if (item is WixInstallBA.FeatureViewModel featureItem && featureItem.IsVisible)
					{
						featureItem.IsSelected = true;
						selectedFeature = featureItem;
						break;
					}
				}
			}

			// Space toggles the feature only when its selection is enabled. Checked and Mix both
			// go to Unchecked, and any other state goes to Checked, so a partly checked node is
			// cleared rather than filled.
			if (e.Key == Key.Space && selectedFeature != null && selectedFeature.IsSelectionEnabled)
			{
				bool uncheckOrOmit = selectedFeature.IsCheckedInFeatureTree == WixInstallBA.FeatureTreeNodeState.Checked
					|| selectedFeature.IsCheckedInFeatureTree == WixInstallBA.FeatureTreeNodeState.Mix;

				if (uncheckOrOmit)
				{
					selectedFeature.IsCheckedInFeatureTree = WixInstallBA.FeatureTreeNodeState.Unchecked;
				}
				else
				{
					selectedFeature.IsCheckedInFeatureTree = WixInstallBA.FeatureTreeNodeState.Checked;
				}
			}
		}

		private void FeatureTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			this.UpdateDescriptionPane();
		}

		/// <summary>
		/// During a layout action, a click on the page background clears the tree's selection. At
		/// other times the click does nothing.
		/// </summary>
		private void FeatureConfigPage_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (WixInstallBA.WixInstallBA.SetupViewModel.IsLayoutAction)
			{
				WixInstallBA.FeatureViewModel selectedFeature = (WixInstallBA.FeatureViewModel)this.FeatureTreeView.SelectedItem;

				if (selectedFeature != null)
				{
					selectedFeature.IsSelected = false;
				}
			}
		}

		private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
		{
			WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Cancel(sender, e);
		}
	}
}
