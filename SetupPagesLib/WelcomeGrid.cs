/*
 * Welcome grid that shows the system shield icon only when an image for it can be produced, and
 * builds the license sentence from a resource string exactly as the welcome dialog does. The
 * hyperlink opens the license document on a mouse press or on Space or Enter.
 */
using System.Windows.Media.Imaging;
using System.Windows;
using WixInstallBA;
using WelcomeGrid = SetupPagesLib.WelcomeGrid;
using System.Windows.Controls;
using System.Windows.Input;
using Key = System.Windows.Input.Key;
using System;

namespace SetupPagesLib
{
    public partial class WelcomeGrid
    {
        #region Constructors
        public WelcomeGrid()
        {
            InitializeComponent();
            // Collapsed first so the icon stays hidden when Util.GetSystemImage returns null.
            ShieldIcon.Visibility = Visibility.Collapsed;
            BitmapImage image = Util.GetSystemImage(System.Drawing.SystemIcons.Shield);
            if (image != null)
            {
                ShieldIcon.Source = image;
                ShieldIcon.Visibility = Visibility.Visible;
            }

            var messageWithLink = Properties.Resources.AcceptCheckBoxCompanionApp_Title;
            if (!string.IsNullOrEmpty(messageWithLink))
            {
                // Pieces are leading text, an XML element whose Name attribute becomes link text,
                // and trailing text; text without braces fills only the first label.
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
                        // A parse failure is swallowed, leaving the hyperlink with the text set in
                        // XAML.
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

        #region Event handlers
        private void LicensingAgreement_HyperLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            LaunchLicenseAgreementDocument(sender);
        }

        private void LicensingAgreement_HyperLink_KeyDown(object sender, KeyEventArgs e)
        {
            // Space and Return let keyboard users open the document the same way as a click.
            if (e.Key == Key.Space || e.Key == Key.Return)
            {
                LaunchLicenseAgreementDocument(sender);
            }
        }
        #endregion
    }
}
