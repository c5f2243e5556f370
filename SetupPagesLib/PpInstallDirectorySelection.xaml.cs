/*
 * Code-behind for the install-directory page: the constructor shows the system shield icon when
 * one can be loaded, binds the view to a new InstallDirectorySettings, and fills the licence
 * sentence from a resource string. The overrides for the page becoming visible or hidden set the
 * button pane to top alignment and hand it to the shared SetupView's CollapseButtonPane.
 * Text-style hyperlinks answer both mouse and keyboard: one opens the licence document, the other
 * opens the custom workspaces page modally. The install button records a setup variable and then
 * moves to the progress page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml;
using WixInstallBA;
using System.Drawing;

namespace SetupPagesLib
{
    /// <summary>
    /// Interaction logic for InstallDirectorySelectionUserControl.xaml
    /// </summary>
    public partial class InstallDirectorySelectionUserControl : UserControlBase
    {
        /// <summary>
        /// Starts true and is cleared by the first PageAnimatingToVisible call made while the
        /// checkbox is unchecked, so only that call passes false as CollapseButtonPane's last
        /// argument.
        /// </summary>
        private bool firstTimeLoad = true;

        #region Constructors
        public InstallDirectorySelectionUserControl()
        {
            InitializeComponent();

            // Clear the icon, loading may be time consuming
            this.ShieldIcon.Visibility = Visibility.Hidden;

            // Set the Icon from the system
            BitmapImage shieldIcon = Util.GetSystemImage(SystemIcons.Shield);
            // Util.GetSystemImage can return null; the icon then stays hidden rather than showing
            // an empty image.
            if (shieldIcon != null)
            {
                this.ShieldIcon.Source = shieldIcon;
                this.ShieldIcon.Visibility = Visibility.Visible;
            }

            // Set the default data context for the view
            this.DataContext = new InstallDirectorySettings();

            // Dynamically build the licensing agreement text block
            string resourceString = Properties.Resources.AcceptCheckBoxCompanionApp_Title;

            if (!string.IsNullOrEmpty(resourceString))
            {
                // Each brace ends a part, so "Accept {<a Name='terms'/>} here" gives three parts:
                // plain text, the link's XML, plain text. The resource must hold no other braces.
                string[] dataOut = resourceString.Split(new char[] { '{', '}' });

                if (dataOut.Length > 0) //first part is normal text
                {
                    LicensingAgreement_Text1.Text = dataOut[0];
                }

                if (dataOut.Length > 1) //second part is XML for the hyperlink
                {
                    try
                    {
                        //use XMLDocument instead of XMLReader in case XML is modified and attributes are in different order
                        XmlDocument document = new XmlDocument();

                        document.LoadXml(dataOut[1]);
                        // GetAttribute yields an empty string when the element has no Name
                        // attribute, so the link then shows no text.
                        if (document.DocumentElement != null)
                        {
                            LicensingAgreement_HyperLink.Text = document.DocumentElement.GetAttribute("Name");
                        }
                    }
                    catch
                    {
                        //XMLDocument load failed. Leave Hyperlink Text Element empty
                    }
                }

                if (dataOut.Length > 2) //last part is normal text
                {
                    LicensingAgreement_Text2.Text = dataOut[2];
                }
            }
        }

        private void InstallDirectorySelectionPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion


        #region Overridden Methods

        public override void PageAnimatingToVisible()
        {
            // A null (indeterminate) IsChecked counts as unchecked, so the pane is handled on
            // every show until the licence is accepted.
            if (!EulaAcceptedCheckBox.IsChecked.GetValueOrDefault())
            {
                InstallDirectorySetupButtonPage.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                WixInstallBA.WixInstallBA.SetupView.CollapseButtonPane(false, InstallDirectorySetupButtonPage, firstTimeLoad == false);
                firstTimeLoad = false;
            }
        }

        public override void PageAnimatingToHide()
        {
            InstallDirectorySetupButtonPage.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            // Unlike the visible path, hiding always passes true and does not depend on the
            // checkbox or firstTimeLoad.
            WixInstallBA.WixInstallBA.SetupView.CollapseButtonPane(false, InstallDirectorySetupButtonPage, true);

           
        }

        #endregion

        private void EulaAcceptedCheckBox_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Its only effect is to re-enable the licence acceptance checkbox.
        /// </summary>
        private void TimerEvent(Object sender, EventArgs args)
        {
            this.EulaAcceptedCheckBox.IsEnabled = true;
        }

        #region Hyperlink events for the license file agreement hyperlink
        private void LicensingAgreement_HyperLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            LaunchLicenseAgreementDocument(sender);
        }

        private void LicensingAgreement_HyperLink_KeyDown(object sender, KeyEventArgs e)
        {
            // Space and Return let a keyboard user trigger the text hyperlink as a click would.
            if (e.Key == Key.Space || e.Key == Key.Return)
            {
                LaunchLicenseAgreementDocument(sender);
            }
        }
        private void CustomWorkSpaces_HyperLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            WorkSpaceConfigurePage();
        }

        private void CustomWorkSpaces_HyperLink_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space || e.Key == Key.Return)
            {
                WorkSpaceConfigurePage();
            }
        }
        #endregion
        #region Utility methods
        private void WorkSpaceConfigurePage()
        {
            // The page is looked up by its constant name; if SetupView has no such page, the
            // method returns and nothing happens.
            Grid customWorkSpacesPage = WixInstallBA.WixInstallBA.SetupView.GetPageByName(PpCustomWorkSpaces.CustomWorkspacePageName);

            if (customWorkSpacesPage == null) return;

            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(this, null, customWorkSpacesPage, true);
        }
        #endregion

        private void Button_ClickPageChangeInstall(object sender, RoutedEventArgs e)
        {
            // The variable is set before the page change, so the setup model already holds "1"
            // when the progress page takes over.
            WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("BeSkipFeatureConfigDialog", "1");
            this.ButtonClick_PageChange_ProgressPage(sender, e);
        }
    }
}
