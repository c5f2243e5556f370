using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WixInstallBA;
using SetupPagesLib.Properties;
using System.Xml;
using System.Drawing;

namespace SetupPagesLib
{
    /// <summary>
    /// Interaction logic for InstallDirectoryOnlySelectionUserControl.xaml
    /// </summary>
    public partial class InstallDirectoryOnlySelectionUserControl : UserControlBase
    {
        #region Constructors
        public InstallDirectoryOnlySelectionUserControl()
        {
            InitializeComponent();

            // Clear the icon, loading may be time consuming
            this.ShieldIcon.Visibility = Visibility.Hidden;

            // Set the Icon from the system
            BitmapImage shieldIcon = Util.GetSystemImage(SystemIcons.Shield);
            // When GetSystemImage returns null, the icon stays hidden instead of showing an empty
            // image.
            if (shieldIcon != null)
            {
                this.ShieldIcon.Source = shieldIcon;
                this.ShieldIcon.Visibility = Visibility.Visible;
            }

            // Set the default data context for the view
            this.DataContext = new InstallDirectorySettings();
            // MultiLingualSupport gets its own context, so it does not inherit the
            // InstallDirectorySettings assigned just above.
            MultiLingualSupport.DataContext = new LanguageSelectionViewModel();
            // Dynamically build the licensing agreement text block
            string resourceString = Properties.Resources.AcceptCheckBoxCompanionApp_Title;

            if (!string.IsNullOrEmpty(resourceString))
            {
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
                        if (document.DocumentElement != null)
                        {
                            // GetAttribute returns an empty string when Name is absent, so the
                            // hyperlink text stays blank.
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
        }

        public override void PageAnimatingToHide()
        {
         
        }

        #endregion

        private void EulaAcceptedCheckBox_Click(object sender, RoutedEventArgs e)
        {
           
        }



        #region Hyperlink events for the license file agreement hyperlink
        private void LicensingAgreement_HyperLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            LaunchLicenseAgreementDocument(sender);
        }

        private void LicensingAgreement_HyperLink_KeyDown(object sender, KeyEventArgs e)
        {
            // Space and Return let keyboard users open the document the same way a mouse click
            // does.
            if (e.Key == Key.Space || e.Key == Key.Return)
            {
                LaunchLicenseAgreementDocument(sender);
            }
        }

        #endregion
    }
}
