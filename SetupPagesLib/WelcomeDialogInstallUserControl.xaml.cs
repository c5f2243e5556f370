/*
 * Welcome page with a license acceptance checkbox; the constructor sets a fresh
 * WelcomeDialogInstallViewModel as DataContext and builds the license sentence from a resource
 * string. The string is split on braces into leading text, an XML fragment whose Name attribute
 * becomes the hyperlink text, and trailing text. Clicking the hyperlink, or pressing Space or
 * Enter on it, calls LaunchLicenseAgreementDocument.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Key = System.Windows.Input.Key;

namespace SetupPagesLib
{
    public partial class WelcomeDialogInstallUserControl
    {
        #region Constructors
        public WelcomeDialogInstallUserControl()
        {
            InitializeComponent();
            DataContext = new WelcomeDialogInstallViewModel();
            var messageWithLink = Properties.Resources.AcceptCheckBoxCompanionApp_Title;
            if (!string.IsNullOrEmpty(messageWithLink))
            {
                var splitArray = messageWithLink.Split('{', '}');
                if (splitArray.Length >= 1)
                {
                    LicensingAgreement_Text1.Text = splitArray[0];
                }

                if (splitArray.Length >= 2)
                {
                    try
                    {
                        var doc = new System.Xml.XmlDocument();
                        // Malformed XML is swallowed and leaves the hyperlink's existing text; a
                        // missing Name attribute gives an empty string.
                        doc.LoadXml(splitArray[1]);
                        if (doc.DocumentElement != null)
                            LicensingAgreement_HyperLink.Text = doc.DocumentElement.GetAttribute("Name");
                    }
                    catch { }
                }

                if (splitArray.Length >= 3)
                {
                    LicensingAgreement_Text2.Text = splitArray[2];
                }
            }
        }
        #endregion
        #region Methods

        #region UserControlBase overrides

        public override void PageAnimatingToVisible()
        {
            var isEulaAccepted = EulaAcceptedCheckBox.IsChecked.GetValueOrDefault();
        }

        public override void PageAnimatingToHide()
        {
        }

        #endregion

        #region Event handlers
        private void EulaAcceptedCheckBox_Click(object sender, RoutedEventArgs e)
        {
        }

        private void LicensingAgreement_HyperLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            LaunchLicenseAgreementDocument(sender);
        }

        private void LicensingAgreement_HyperLink_KeyDown(object sender, KeyEventArgs e)
        {
            // Space and Return give keyboard users the same action as a mouse click.
            if (e.Key == Key.Space || e.Key == Key.Return)
            {
                LaunchLicenseAgreementDocument(sender);
            }
        }

        private void InstallDirectorySelectionPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                var checkEulaAccepted = EulaAcceptedCheckBox.IsChecked.GetValueOrDefault();
            }
        }
        #endregion

        #endregion
    }
}
