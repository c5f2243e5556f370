using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Button = System.Windows.Controls.Button;
using Panel = System.Windows.Controls.Panel;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace WixInstallBA
{
    /// <summary>
    /// Base class of the setup pages: the handlers their buttons share.
    /// </summary>
    public class UserControlBase : UserControl
    {
        #region Methods

        /// <summary>
        /// Called when the page is about to be shown.
        /// </summary>
        public virtual void PageAnimatingToVisible()
        {
        }

        /// <summary>
        /// Called when the page is about to be hidden.
        /// </summary>
        public virtual void PageAnimatingToHide()
        {
        }

        /// <summary>
        /// Opens the licence agreement (variable BeLicenseAgreement).
        /// </summary>
        /// <param name="sender">The link clicked.</param>
        protected void LaunchLicenseAgreementDocument(object sender)
        {
            string document = WixInstallBA.SetupModel.ExpandStringVariables(WixInstallBA.SetupModel.SafeStringVariable("BeLicenseAgreement"));
            if (!string.IsNullOrEmpty(document))
            {
                Process.Start(document);
            }
        }

        /// <summary>
        /// Ends the setup.
        /// </summary>
        protected virtual void ButtonClick_CloseApplication(object sender, RoutedEventArgs e)
        {
            WixInstallBA.WixInstallBADispatcher.InvokeShutdown();
        }

        /// <summary>
        /// Shows the next page.
        /// </summary>
        protected void ButtonClick_PageChangeNext(object sender, RoutedEventArgs e)
        {
            WixInstallBA.SetupView.ButtonClick_PageChangeNext(sender, e);
        }

        /// <summary>
        /// Shows the previous page.
        /// </summary>
        protected void ButtonClick_PageChangeBack(object sender, RoutedEventArgs e)
        {
            WixInstallBA.SetupView.ButtonClick_PageChangeBack(sender, e);
        }

        /// <summary>
        /// Shows the progress page and applies the planned action.
        /// </summary>
        protected void ButtonClick_PageChange_ProgressPage(object sender, RoutedEventArgs e)
        {
            WixInstallBA.SetupView.ButtonClick_PageChange_ProgressPage(sender, e);
        }

        /// <summary>
        /// Leaves a modal page.
        /// </summary>
        protected void ButtonClick_PageChange_ModalBack(object sender, RoutedEventArgs e, Grid page, bool flag = false)
        {
            WixInstallBA.SetupView.ButtonClick_PageChange_ModalBack(sender, e, page, flag);
        }

        /// <summary>
        /// Asks whether to cancel the setup.
        /// </summary>
        protected void ButtonClick_CancelApplication(object sender, RoutedEventArgs e)
        {
            WixInstallBA.SetupView.ButtonClick_PageChange_Cancel(sender, e);
        }

        /// <summary>
        /// Lets the user choose a folder for the text box placed before the button.
        /// </summary>
        protected void ButtonClick_BrowseFolder(object sender, RoutedEventArgs e)
        {
            TextBox textBox = TextBoxBefore(sender as FrameworkElement);
            if (textBox == null)
            {
                return;
            }

            using (var dialog = new FolderBrowserDialog { SelectedPath = textBox.Text })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    SetText(textBox, dialog.SelectedPath);
                }
            }
        }

        /// <summary>
        /// Lets the user choose a package for the text box in the button's tag.
        /// </summary>
        protected void ButtonClick_BrowseFile(object sender, RoutedEventArgs e)
        {
            var textBox = (sender as Button)?.Tag as TextBox;
            if (textBox == null)
            {
                return;
            }

            using (var dialog = new OpenFileDialog { Filter = "Packages (*.msi;*.exe)|*.msi;*.exe" })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    SetText(textBox, dialog.FileName);
                }
            }
        }

        private static TextBox TextBoxBefore(FrameworkElement button)
        {
            var panel = button?.Parent as Panel;
            if (panel == null)
            {
                return null;
            }

            int index = panel.Children.IndexOf(button);
            for (int i = index - 1; i >= 0; i--)
            {
                if (panel.Children[i] is TextBox textBox)
                {
                    return textBox;
                }
            }

            return null;
        }

        private static void SetText(TextBox textBox, string text)
        {
            textBox.Text = text;
            textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        }

        #endregion
    }

    /// <summary>
    /// Base class of the pages that end the setup.
    /// </summary>
    public class EndUserControlBase : UserControlBase
    {
        /// <summary>
        /// Gets the engine side of the setup.
        /// </summary>
        protected static SetupModel SetupModel => WixInstallBA.SetupModel;
    }
}
