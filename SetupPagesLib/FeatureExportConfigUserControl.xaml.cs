/*
 * Lets the user choose where the feature configuration is exported and then run the export. The
 * text box and the shared CliConfigFile.ExportPath are kept in step in both directions. The export
 * fills the export dictionary from the shared setup view model, writes it out, and shows the
 * returned message in an info dialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace SetupPagesLib
{
	/// <summary>
	/// Interaction logic for FeatureExportUserControl.xaml
	/// </summary>
	public partial class FeatureExportUserControl : WixInstallBA.UserControlBase
	{
		public FeatureExportUserControl()
		{
			this.InitializeComponent();

			this.Loaded += FeatureExportUserControl_Loaded;
		}

		/// <summary>
		/// Setting Text here also fires TextChanged, which writes the same value back into
		/// ExportPath.
		/// </summary>
		private void FeatureExportUserControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.TextExportDirectory.Text = WixInstallBA.CLI.CliConfigFile.ExportPath;
		}

		private void FeatureConfigPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (WixInstallBA.WixInstallBA.SetupView.IsUISequenceContainsForwardPage)
			{
				this.ExportPageNextButton_Grid.Visibility = Visibility.Visible;
				this.FeaturePageActionButtonName_Grid.Visibility = Visibility.Collapsed;
			}
			else
			{
				this.ExportPageNextButton_Grid.Visibility = Visibility.Collapsed;
				this.FeaturePageActionButtonName_Grid.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// ExportPath follows every keystroke, so an export uses whatever the box holds at that
		/// moment.
		/// </summary>
		private void TextExportDirectory_TextChanged(object sender, TextChangedEventArgs e)
		{
			WixInstallBA.CLI.CliConfigFile.ExportPath = this.TextExportDirectory.Text;

		}

		private void ButtonClick_Export(object sender, RoutedEventArgs e)
		{
			// The dictionary has to be populated before ExportFeaturesProperties runs, since the
			// export writes out what was gathered.
			WixInstallBA.CLI.CliConfigFile.PopulateExportDictionary(WixInstallBA.WixInstallBA.SetupViewModel);
			var msg = WixInstallBA.CLI.CliConfigFile.ExportFeaturesProperties();

			WixInstallBA.WixInstallBA.SetupView.ShowModalDialog(
						  SetupPagesLib.Properties.Resources.HelpMenu_ExportSuccess_TitleText
						, msg
						, string.Empty
						, () => { return (true, null); }
						, WixInstallBA.SetupView.DialogType.Info);


		}
	}
}
