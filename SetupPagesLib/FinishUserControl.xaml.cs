/*
 * Runs the final page of the setup wizard. When the bound InstallState becomes Applied, it marks
 * the features that failed, disables cancel and shows the finish page modally. On close, it can
 * launch an application named by the view model with arguments from a bundle variable. A separate
 * close path first sets a bundle variable that allows a restart. A link opens Explorer with the
 * zipped log file selected.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WixInstallBA;
using static WixInstallBA.WixInstallBA;

namespace SetupPagesLib
{
	/// <summary>
	/// Interaction logic for FinishUserControl.xaml
	/// </summary>
	public partial class FinishUserControl : EndUserControlBase
	{
		public FinishUserControl()
		{
			this.InitializeComponent();

			// Without a SetupModel, the launch text keeps its value from the XAML.
			if (SetupModel == null)
			{
				return;
			}

			// The bundle variable BePostInstallLaunchText overrides the default launch text when
			// it is not empty.
			if (!string.IsNullOrEmpty(SetupModel.SafeStringVariable("BePostInstallLaunchText")))
			{
				this.PostInstallLaunchTextBlock.Text = SetupModel.SafeStringVariable("BePostInstallLaunchText");
			}
			else
			{
				this.PostInstallLaunchTextBlock.Text = SetupPagesLib.Properties.Resources.LaunchActivationWizard_Title;
			}
		}

		public static readonly DependencyProperty FinishUserControlProperty =
			DependencyProperty.Register("InstallState",
				typeof(WixInstallBA.InstallState), typeof(FinishUserControl),
				new PropertyMetadata(WixInstallBA.InstallState.NotPresent, new PropertyChangedCallback(IsFinishOccuredCallBack)));
		/// <summary>
		/// The binding's Source is fixed to the current DataContext, so it is recreated on every
		/// DataContext change.
		/// </summary>
		private void FinishPage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			PropertyPath path = new PropertyPath("InstallState");

			// Bind InstallState Property in ViewModel class to FinishUserControl class
			Binding bindToInstallState = new Binding()
			{
				Path = path,
				Source = this.DataContext,
			};

			this.SetBinding(FinishUserControl.FinishUserControlProperty, bindToInstallState);
		}

		/// <summary>
		/// Sets BeRestartAllowedAtCompletion and then calls the base close directly. This skips
		/// this class's override, so no post-install application is launched on this path.
		/// </summary>
		public void ButtonClick_CloseApplicationRestart(object sender, RoutedEventArgs e)
		{
			SetupModel.Engine.StringVariables["BeRestartAllowedAtCompletion"] = "1";
			base.ButtonClick_CloseApplication(sender, e);
		}

		protected override void ButtonClick_CloseApplication(object sender, RoutedEventArgs e)
		{
			string AppLaunch = WixInstallBA.WixInstallBA.SetupViewModel.ApplicationToLaunchAfterInstallation;
			string AppLaunchArgs = SetupModel.SafeStringVariable("BeApplicationToLaunchAfterInstallationArgs");

			// The application is launched only when the checkbox is checked, the path is non-empty
			// and the file exists. A missing file is only logged. In every case the base close
			// still runs afterwards.
			if (this.PostInstallApplicationLaunchCheckBox.IsChecked.GetValueOrDefault()
				&& !string.IsNullOrEmpty(AppLaunch))
			{
				if (File.Exists(AppLaunch))
				{
					WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Launching application " + AppLaunch + " " + AppLaunchArgs);
					System.Diagnostics.Process.Start(AppLaunch, AppLaunchArgs);
				}
				else
				{
					WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Cannot find application " + AppLaunch);
				}
			}

			base.ButtonClick_CloseApplication(sender, e);
		}

		private void HyperLinkZipAllLogFiles_Click(object sender, RoutedEventArgs e)
		{
			SetupViewModel vm = this.DataContext as SetupViewModel;
			if (vm == null)
			{
				return;
			}

			if (File.Exists(vm.ZipPathAllLogFiles))
			{
				// Explorer's /Select switch opens the folder with the zip highlighted. The path is
				// quoted so that spaces do not split the argument.
				string argument = "/Select, \"" + vm.ZipPathAllLogFiles + "\"";
				Process.Start(new ProcessStartInfo("Explorer.exe", argument));
			}
		}

		/// <summary>
		/// The callback runs on every InstallState change, but it acts only on Applied. Features
		/// whose state is something other than Absent, Local or Source have their status row
		/// collapsed. Any feature left in one of those three states sets InstallFailedForAFeature.
		/// </summary>
		static private void IsFinishOccuredCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			FinishUserControl finishPage = d as FinishUserControl;
			if (finishPage == null || WixInstallBA.WixInstallBA.SetupView == null)
			{
				return;
			}

			SetupViewModel vm = finishPage.DataContext as SetupViewModel;
			if (vm == null)
			{
				return;
			}

			if (vm.InstallState == WixInstallBA.InstallState.Applied)
			{
				vm.IsCancelEnabled = false;

				foreach (var feature in vm.FlatenedFeatureList)
				{
					if (!feature.InstallState.Equals(WixInstallBA.InstallState.Absent)
						&& !feature.InstallState.Equals(WixInstallBA.InstallState.Local)
						&& !feature.InstallState.Equals(WixInstallBA.InstallState.Source))
					{
						feature.VisibilityOnInstallStatus = Visibility.Collapsed.ToString();
						continue;
					}

					vm.InstallFailedForAFeature = true;
				}

				WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(null, null, finishPage.FinishPage, true);

				// Cancel is disabled both on the page's view model and on the shared
				// SetupViewModel.
				WixInstallBA.WixInstallBA.SetupViewModel.IsCancelEnabled = false;
			}
		}
	}
}
