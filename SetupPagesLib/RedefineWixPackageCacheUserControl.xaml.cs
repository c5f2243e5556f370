/*
 * Lets the user set the WiX Burn package cache folder through a modal page. It reads any existing
 * machine policy value and writes a new one through an elevated helper program. The registry check
 * runs in the constructor and again on every visibility change, copying a found path into the
 * WixPackageCacheDirectory bundle variable and the static PackageCacheSettings state. Saving
 * validates the entered path, asks for confirmation and runs the helper from the
 * WixExtractedTempFolder directory with elevation. Its exit code is mapped through the Error enum
 * to a message, the bundle variable and whether the modal closes.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using WixInstallBA;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace SetupPagesLib
{
    /// <summary>
    /// Interaction logic for RedefineWixPackageCacheUserControl.xaml
    /// </summary>
    public partial class RedefineWixPackageCacheUserControl : UserControlBase
    {
        private readonly ObservableCollection<PackageCacheSettings> _packageCacheWarningLists = new ObservableCollection<PackageCacheSettings>();

        public RedefineWixPackageCacheUserControl()
        {
            InitializeComponent();
            
            ShieldIcon.Visibility = Visibility.Visible;
            // The default icon stays in place when no system image is returned.
            var img = Util.GetSystemImage(System.Drawing.SystemIcons.Shield);
            if (img != null)
                ShieldIcon.Source = img;
            
            var wixLocation = string.Empty;
            if (CheckIfPackageCacheLocationIsAlreadyDefined(ref wixLocation))
            {
                WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("WixPackageCacheDirectory", wixLocation);
            }
            DataContext = new PackageCacheSettings();
        }

        public ObservableCollection<PackageCacheSettings> PackageCacheWarningLists => _packageCacheWarningLists;

        private void IsVisibleChanged_RedefineWixPackageCache(object sender, DependencyPropertyChangedEventArgs e)
        {
            var wixLocation = string.Empty;

            // Fires on both show and hide; state is reset first, so a value from an earlier visit
            // does not remain when the registry has none.
            PackageCacheSettings.PackageCacheLocation = string.Empty;
            PackageCacheSettings.PackageCacheLocationAlreadyDefined = true;
            PackageCacheSettings.Error = string.Empty;
            PackageCacheRedefineTextBox.Text = string.Empty;

            if (CheckIfPackageCacheLocationIsAlreadyDefined(ref wixLocation))
            {
                PackageCacheRedefineTextBox.Text = wixLocation;
                WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("WixPackageCacheDirectory", wixLocation);
            }
            else
            {
                // The only difference from the reset above is that
                // PackageCacheLocationAlreadyDefined becomes false.
                PackageCacheSettings.PackageCacheLocation = string.Empty;
                PackageCacheSettings.PackageCacheLocationAlreadyDefined = false;
                PackageCacheSettings.Error = string.Empty;
                PackageCacheRedefineTextBox.Text = string.Empty;
            }
        }

       
        /// <summary>
        /// Clears the entered path and errors before returning from the modal, so reopening starts
        /// empty.
        /// </summary>
        private  void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            PackageCacheRedefineTextBox.Text = string.Empty;
            ErrorMsg.Text = string.Empty;
            PackageCacheSettings.Error = string.Empty;
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_ModalBack(this, null, RedefineWixPackageCachePage, false);
        }

        private bool CheckIfPackageCacheLocationIsAlreadyDefined(ref string wixPackageLocation)
        {
            // Chooses the 64-bit or 32-bit machine registry view to match the bundle's bitness.
            using var hklm = WixInstallBA.WixInstallBA.SetupModel.IsWin64Bundle ? RegistryKeyX.LocalMachine64 : RegistryKeyX.LocalMachine32;
            if (hklm == null) return false;

            using var burnPolicyKey = hklm.OpenSubKey("Software\\Policies\\WiX\\Burn", Regoptions.KEY_READ);
            if (burnPolicyKey == null)
                return false;
            if (burnPolicyKey.GetValue("PackageCache") == null)
            {
                return false;
            }

            // The ref argument is overwritten here even when the value turns out empty and false
            // is returned.
            wixPackageLocation = burnPolicyKey.GetValue("PackageCache").ToString();

            // Returns true only for a non-empty value, and only then updates the static settings.
            if (!string.IsNullOrEmpty(wixPackageLocation))
            {
                PackageCacheSettings.PackageCacheLocationAlreadyDefined = true;
                PackageCacheSettings.PackageCacheLocation = wixPackageLocation;
                return true;
            }

            return false;
        }

        private void ButtonClick_PageChangeSave(object sender, RoutedEventArgs e)
        {
            // Quotes are removed because the path is quoted again as the helper's argument.
            var textBoxString = PackageCacheRedefineTextBox.Text.Replace("\"", string.Empty);
            if (string.IsNullOrEmpty(textBoxString))
            {
                ErrorMsg.Text = Properties.Resources.ErrorText_EmptyPackageCacheLocation;
                return;
            }

            var redefinePackageCacheExePath = Path.Combine(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("WixExtractedTempFolder")
                ,"RedefineWixPackageCacheExe.exe");
            // A missing helper ends the save silently, with no message and the page left open.
            if (!File.Exists(redefinePackageCacheExePath))
                return;
            // One trailing backslash is dropped, so D:\Cache\ becomes D:\Cache; otherwise it would
            // precede the closing quote added below and be read as escaping that quote by the
            // usual Windows argument parsing.
            if (textBoxString.EndsWith("\\"))
                textBoxString = textBoxString.Substring(0, textBoxString.Length - 1);
            const MessageBoxButton buttons = MessageBoxButton.YesNo;
            var result = MessageBox.Show(Properties.Resources.Alert_Confirmation_SavePackageCache, Properties.Resources.Alert_Confirmation_Title,
                buttons, MessageBoxImage.Warning);
            if (result != MessageBoxResult.Yes)
                return;
            // Shell execution with the runas verb requests administrator elevation through a
            // consent prompt.
            var startInfo = new ProcessStartInfo(redefinePackageCacheExePath) {UseShellExecute = true, Verb = "runas",CreateNoWindow = true,
                Arguments = "\""+textBoxString+"\""};
            try
            {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "PackageCacheDirectory:: Running the application");
                using (var process = Process.Start(startInfo))
                {
                    // Blocks the calling thread until the helper exits.
                    process.WaitForExit();
                    // Success and the two already-available codes store the path in the bundle
                    // variable and fall through to close the modal; the failure codes show an
                    // error and return with the page open. An exit code outside the enum matches
                    // no case, so the modal closes without the variable being set.
                    switch ((Error) process.ExitCode)
                    {
                        case Error.Success:
                            PackageCacheSettings.Error = string.Empty;
                            WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("WixPackageCacheDirectory", textBoxString);
                            break;
                        case Error.HklmFailed:
                            ErrorMsg.Text = Properties.Resources.ErrorText_FaileToRegister;
                            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, Properties.Resources.ErrorText_FaileToRegister);
                            return;
                        case Error.CantCreateHkcu:
                        case Error.HkcuFailed:
                            ErrorMsg.Text = Properties.Resources.ErrorText_FaileToRegister;
                            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, Properties.Resources.ErrorText_FaileToRegister);
                            return;
                        case Error.DeletedBothReg:
                            ErrorMsg.Text = Properties.Resources.ErrorText_FaileToRegister;
                            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "Failed to create registry so deleting the both registeries");
                            return;
                        case Error.HklmAlreadyAvailable:
                            // This message is set even though the modal is closed below anyway.
                            ErrorMsg.Text = Properties.Resources.ErrorText_AlreadyAvailable;
                            WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("WixPackageCacheDirectory", textBoxString);
                            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "both registeries are already there so not creating new.");
                            break;
                        case Error.HkcuAlreadyAvailable:
                            ErrorMsg.Text = string.Empty;
                            WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("WixPackageCacheDirectory", textBoxString);
                            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "HKCU is already there so not creating it");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A message containing elevation, compared in lower case, selects the
                // elevation-specific text; any other exception gets the generic invalid-path text.
                ErrorMsg.Text = Properties.Resources.ErrorText_InvalidPackageCache;
                if (ex.Message.ToLower().Contains("elevation"))
                    ErrorMsg.Text = Properties.Resources.ErrorText_Admin_Elevation_PackageCache;

                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "Exception: PackageCacheDirectory " +ex.Message);
                return;
            }

            // Reached only after an exit code case that does not return.
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_ModalBack(this, null, RedefineWixPackageCachePage, false);
        }

        /// <summary>
        /// Values are the helper's process exit codes, matched by casting ExitCode.
        /// </summary>
        public enum Error
        {
            Success = 0,
            HklmFailed = 1,
            HkcuFailed = 2,
            HklmAlreadyAvailable = 3,
            HkcuAlreadyAvailable = 4,
            DeletedBothReg = 5,
            CantCreateHkcu = 6
        }
    }
}
