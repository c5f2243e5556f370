/*
 * Runs the error page, which reacts to the data context's InstallState through a bound dependency
 * property. Every change of that state runs IsErrorOccuredCallBack. When the state is Error, the
 * callback disables cancel, points the error-report link at the setup log and switches SetupView
 * to this page modally. On every change, it also logs the model's Result and shows the
 * requirement-link block only when Result is -2. Click handlers open the link targets and show the
 * zipped log archive in Explorer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Data;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WixInstallBA;
using Diagnostics = System.Diagnostics;

namespace SetupPagesLib
{
    /// <summary>
    /// Interaction logic for ErrorUserControl.xaml
    /// </summary>
    public partial class ErrorUserControl : EndUserControlBase
    {
        /// <summary>
        /// Registered under the name "InstallState" with the default NotPresent, so the callback
        /// runs only when the bound state changes from its previous value.
        /// </summary>
        public static readonly DependencyProperty ErrorUserControlProperty = DependencyProperty.Register(
            "InstallState", typeof(WixInstallBA.InstallState), typeof(ErrorUserControl),
            new PropertyMetadata(WixInstallBA.InstallState.NotPresent, IsErrorOccuredCallBack));

        public ErrorUserControl()
        {
            InitializeComponent();
        }

        /// Set Binding for Error Page
        private void ErrorPage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // needed to bind InstallState from View model
            Binding binding = new Binding("InstallState") { Source = DataContext };
            SetBinding(ErrorUserControlProperty, binding);
        }
        private static void IsErrorOccuredCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ErrorUserControl _this = d as ErrorUserControl;
            // Returns early when d is not this control or when the shared SetupView has not been
            // set.
            if (_this == null || WixInstallBA.WixInstallBA.SetupView == null)
            {
                return;
            }

            SetupViewModel dataContext = _this.DataContext as SetupViewModel;
            if (dataContext == null)
            {
                return;
            }

            if (dataContext.InstallState == WixInstallBA.InstallState.Error)
            {
                dataContext.IsCancelEnabled = false;
                // Points the report link at the model's log file path, so clicking it opens the
                // log.
                _this.HyperLinkErrorReport.NavigateUri = new Uri(WixInstallBA.WixInstallBA.SetupModel.LogFilePath);
                // Switches to the error page as a modal page change; there is no originating
                // button, so sender and event args are null.
                WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(null, null, _this.ErrorPage, false);
            }

            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, string.Format("ErrorPage Code: {0}", WixInstallBA.WixInstallBA.SetupModel.Result));
            // Runs on every state change, not only on Error. Result -2 shows the requirement block
            // linked to KbRequirementUrl, and any other value hides it; both branches left-align
            // the message and call UpdateLayout to re-measure at once.
            if (WixInstallBA.WixInstallBA.SetupModel.Result == -2)
            {
                _this.KbReqUrl.NavigateUri = new Uri(WixInstallBA.WixInstallBA.SetupModel.KbRequirementUrl);
                _this.KbTblock.Visibility = System.Windows.Visibility.Visible;
                _this.ErrorMessageTextBlock.TextAlignment = System.Windows.TextAlignment.Left;
                _this.UpdateLayout();
            }
            else 
            {
                _this.KbTblock.Visibility = System.Windows.Visibility.Collapsed;
                _this.ErrorMessageTextBlock.TextAlignment = System.Windows.TextAlignment.Left;
                _this.UpdateLayout();
            }
        }


        // Hyperlink Navigation
        private void HyperLinkErrorReport_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.HyperLinkErrorReport.NavigateUri.ToString()))
            {
                return;
            }
            // Process.Start with a URI string opens it through the shell's default handler for
            // that URI.
            Process.Start(this.HyperLinkErrorReport.NavigateUri.ToString());
        }

        private void KbReqUrl_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.KbReqUrl.NavigateUri.ToString()))
            {
                return;
            }
            Process.Start(this.KbReqUrl.NavigateUri.ToString());
        }


        private void HyperLinkZipAllLogFiles_Click(object sender, RoutedEventArgs e)
        {
            SetupViewModel setupViewModel = this.DataContext as SetupViewModel;
            if (setupViewModel == null)
            {
                return;
            }

            // Does nothing when the archive file is absent. The "/Select," argument opens Explorer
            // with the file highlighted, and the quotes keep paths that contain spaces as one
            // argument.
            if (File.Exists(setupViewModel.ZipPathAllLogFiles))
            {
                string argument = "/Select, \"" + setupViewModel.ZipPathAllLogFiles + "\"";
                Process.Start(new ProcessStartInfo("Explorer.exe", argument));
            }
        }

    }
}
