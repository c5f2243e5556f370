/*
 * Keeps the install-directory page in step with bundle variables held by the shared setup model.
 * The constructor subscribes to the model's BundlePropertyChanged event, and the handler sends
 * each relevant change through the matching public setter, so a change from the bundle is
 * validated, written back and announced the same way as an edit in the UI. Most getters re-read
 * and expand the model variable on every call instead of caching it. The error texts, organization
 * lines, warning text and configurable flag keep their own fields. On/off options are stored in
 * the model as "1" or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WixInstallBA;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SetupPagesLib
{
    /// <summary>
    /// View model for the install directory page.
    /// </summary>
    public class InstallDirectorySettings : SetupNotifyPropertyChanged
    {
        /// <summary>
        /// Created on first read of LaunchHelpCommand, so every binding shares one command
        /// instance.
        /// </summary>
        private RelayCommand _launchHelpCommand;
        private string _customOrganizationFirstLine = String.Empty;
        private string _customOrganizationFirstLineToolTip = String.Empty;
        private string _customOrganizationSecondLineToolTip = String.Empty;
        private string _customOrganizationSecondLine = String.Empty;
        /// <summary>
        /// Null until the first validation runs, and set to an empty string once a valid path is
        /// accepted.
        /// </summary>
        private string _invalidInstallProgramFilesDirectoryText;
        private string _invalidInstallConfigurationDirectoryText;
        private string _beWarningMessage = String.Empty;
        /// <summary>
        /// Starts as true, so the directory fields stay editable until an
        /// IsInstallDirectoryConfigurable change arrives through BundlePropertyChanged.
        /// </summary>
        private bool _isInstallDirectoryConfigurable = true;

        /// <summary>
        /// Only changes raised after construction reach this object. Getters that read the model
        /// still show earlier values, but the fields above keep their defaults until an event
        /// arrives.
        /// </summary>
        public InstallDirectorySettings()
        {
            // Subscribe to bundle property changes so the directory paths can be validated.
            WixInstallBA.WixInstallBA.SetupModel.BundlePropertyChanged += BundlePropertyChanged;
        }

        /// <summary>
        /// Visible when the bundle defines the IsDesktopShortcutAvailable variable.
        /// </summary>
        public Visibility IsDesktopShortcutAvailable
        {
            get
            {
                // Only whether the variable exists is checked, not its value. Hidden keeps the
                // control's layout space, unlike Collapsed.
                if (!WixInstallBA.WixInstallBA.SetupModel.IsWixVariableExists("IsDesktopShortcutAvailable"))
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Property is changed then validate the path
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="propertyName"></param>
        /// <param name="propertyValue"></param>
        private void BundlePropertyChanged(object sender, string propertyName, string propertyValue)
        {
            // Property names that have no case here are ignored.
            switch (propertyName)
            {
                case "InstallDirectory":
                    // The value is expanded before the setter validates it, so the check runs on
                    // the resolved path rather than on a string that still holds variable
                    // references.
                    InstallProgramFilesDirectory = WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables(propertyValue);
                    break;
                case "ConfigurationDirectory":
                    InstallConfigurationDirectory = WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables(propertyValue);
                    break;
                case "InstallDesktopShortcut":
                    // Any non-empty string, including "0", counts as true. This matches the
                    // getter, which also tests only for a non-empty value.
                    InstallDesktopShortcut = (propertyValue.Length > 0);
                    break;
                case "IsInstallDirectoryConfigurable":
                    // A missing or empty value keeps the directory configurable. Only a value that
                    // the yes/no interpreter reads as false turns it off.
                    IsInstallDirectoryConfigurable = string.IsNullOrEmpty(propertyValue)
                        || WixInstallBA.LayoutUtil.StrValueInterpreter.YesNoToBool(propertyValue);
                    break;
                case "LaunchInstalledApplication":
                    LaunchInstalledApplication = (propertyValue.Length > 0);
                    break;
                case "BeWarningMessage":
                    // The setter also raises IsBeWarningMessageBoxAvailable, whose getter reads
                    // the model variable and not this field.
                    BeWarningMessage = propertyValue;
                    break;
                case "OrganizationDirectory":
                case "WorkSpacesDirectory":
                    // A change to either variable rebuilds both lines, because the remaining
                    // message moves up to the first line when the other one becomes empty.
                    SetCustomOrganizationLines();
                    break;
            }
        }

        /// <summary>
        /// Launch Windows help
        /// </summary>
        public RelayCommand LaunchHelpCommand
        {
            get
            {
                if (_launchHelpCommand == null)
                {
                    // The command parameter is ignored; the command only opens the help document.
                    _launchHelpCommand = new RelayCommand((param) =>
                    {
                        BaHelpDocument.Launch();
                    });
                }
                return _launchHelpCommand;
            }
        }

        public bool IsHelpDocumentAvailable
        {
            // Evaluated again on every read; the result is not cached.
            get { return BaHelpDocument.IsHelpDocument(); }
        }

        /// <summary>
        /// We can only run with custom workspaces if the custom work spaces page is installed.
        /// </summary>
        public bool IsCustomWorkSpaceAvailable
        {
            // True only when the view has a registered page whose name matches the constant
            // declared on PpCustomWorkSpaces.
            get { return (WixInstallBA.WixInstallBA.SetupView.GetPageByName(PpCustomWorkSpaces.CustomWorkspacePageName) != null); }
        }

        /// <summary>
        /// Get the current install program files directory
        /// </summary>
        public string InstallProgramFilesDirectory
        {
            get
            {
                // The path is expanded on every read, so the UI shows the resolved stored value.
                // After a rejected edit it still shows the last accepted path.
                return WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("InstallDirectory"));
            }
            set
            {
                string invalidPathExplanation = String.Empty;
                // On failure the validator fills the explanation through the ref argument, and the
                // model variable keeps its previous value.
                if (!WixInstallBA.WixInstallBA.CheckIfLocalFullPathIsValid(value, ref invalidPathExplanation))
                {
                    InvalidInstallProgramFilesDirectoryText = invalidPathExplanation;
                }
                else
                {
                    InvalidInstallProgramFilesDirectoryText = String.Empty;
                    WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("InstallDirectory", value);
                }
                // Raised on both branches, so bound views re-read the getter, which returns the
                // stored path.
                OnPropertyChanged("InstallProgramFilesDirectory");
            }
        }

        /// <summary>
        /// The reason why the current installation directory is invalid (if it is).
        /// </summary>
        public string InvalidInstallProgramFilesDirectoryText
        {
            get
            {
                return _invalidInstallProgramFilesDirectoryText;
            }
            set
            {
                _invalidInstallProgramFilesDirectoryText = value;

                // Raised even when the text has not changed.
                OnPropertyChanged("InvalidInstallProgramFilesDirectoryText");
            }
        }

        /// <summary>
        /// Get or set the custom organization first line.
        /// </summary>
        public string CustomOrganizationFirstLine 
        { 
            get
            {
                return this._customOrganizationFirstLine;
            }
            set 
            {
                _customOrganizationFirstLine = value;

                OnPropertyChanged("CustomOrganizationFirstLine");
            }
        }

        /// <summary>
        /// Get or set the custom organization first line tool tip.
        /// </summary>
        public string CustomOrganizationFirstLineToolTip
        {
            get
            {
                return this._customOrganizationFirstLineToolTip;
            }
            set
            {
                this._customOrganizationFirstLineToolTip = value;

                OnPropertyChanged("CustomOrganizationFirstLineToolTip");
            }
        }

        /// <summary>
        /// Get or set the custom organization second line tool tip.
        /// </summary>
        public string CustomOrganizationSecondLineToolTip
        {
            get
            {
                return this._customOrganizationSecondLineToolTip;
            }
            set
            {
                this._customOrganizationSecondLineToolTip = value;

                OnPropertyChanged("CustomOrganizationSecondLineToolTip");
            }
        }

        /// <summary>
        /// Get or set the custom organization second line.
        /// </summary>
        public string CustomOrganizationSecondLine
        {
            get
            {
                return this._customOrganizationSecondLine;
            }
            set
            {
                _customOrganizationSecondLine = value;

                OnPropertyChanged("CustomOrganizationSecondLine");
            }
        }

        /// <summary>
        /// Set custom organization lines from the setup model.
        /// </summary>
        private void SetCustomOrganizationLines()
        {
            // The raw variable values are read without expansion, so the messages show the paths
            // as they are stored.
            string organizationDirectory = WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("OrganizationDirectory");
            string workSpacesDirectory = WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("WorkSpacesDirectory");

            // Build the list of custom paths.
            Dictionary<string, string> CustomOrganizationLines = new Dictionary<string, string>();
            if (!String.IsNullOrEmpty(organizationDirectory))
            {
                CustomOrganizationLines.Add(String.Format(Properties.Resources.InstallDirectory_CustomOrganizationMsg, organizationDirectory), 
                    String.Format(Properties.Resources.InstallDirectory_CustomOrganizationToolTip, organizationDirectory));
            }
            if (!String.IsNullOrEmpty(workSpacesDirectory))
            {
                CustomOrganizationLines.Add(String.Format(Properties.Resources.InstallDirectory_CustomWorkSpacesMsg, workSpacesDirectory),
                    String.Format(Properties.Resources.InstallDirectory_CustomWorkSpacesPathToolTip, workSpacesDirectory));
            }

            // Only two adds are possible, so the count is 0, 1 or 2. For example, with only
            // WorkSpacesDirectory set the count is 1: the workspaces message goes on the first
            // line and the second line and its tooltip are cleared.
            switch (CustomOrganizationLines.Count)
            {
                case 0:
                    CustomOrganizationFirstLine = String.Empty;
                    CustomOrganizationFirstLineToolTip = String.Empty;
                    CustomOrganizationSecondLine = String.Empty;
                    CustomOrganizationSecondLineToolTip = String.Empty;
                    break;

                case 1:
                    // With one entry, First returns that single pair whichever variable produced
                    // it.
                    CustomOrganizationFirstLine = CustomOrganizationLines.Keys.First();
                    CustomOrganizationFirstLineToolTip = CustomOrganizationLines.Values.First();
                    CustomOrganizationSecondLine = String.Empty;
                    CustomOrganizationSecondLineToolTip = String.Empty;
                    break;

                case 2:
                    CustomOrganizationFirstLine = CustomOrganizationLines.Keys.First();
                    CustomOrganizationFirstLineToolTip = CustomOrganizationLines.Values.First();
                    // Keys.Last and Values.Last take the pair that the dictionary enumerates last.
                    CustomOrganizationSecondLine = CustomOrganizationLines.Keys.Last();
                    CustomOrganizationSecondLineToolTip = CustomOrganizationLines.Values.Last();
                    break;
            }
        }
        /// <summary>
        /// Get the current install configuration directory
        /// </summary>
        public string InstallConfigurationDirectory
        {
            get
            {
                // Read and expanded on every call, in the same way as
                // InstallProgramFilesDirectory.
                return WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("ConfigurationDirectory"));
            }
            set
            {
                string errorMsg = string.Empty;
                // The validator writes its reason into errorMsg through the ref argument.
                if (!WixInstallBA.WixInstallBA.CheckIfLocalFullPathIsValid(value, ref errorMsg))
                {
                    InvalidInstallConfigurationDirectoryText = errorMsg;
                    // A rejected path updates only the error text. No
                    // InstallConfigurationDirectory notification is raised and the model variable
                    // is left unchanged.
                    return;
                }

                InvalidInstallConfigurationDirectoryText = string.Empty;
                // The variable is written only after the error text has been cleared, so a valid
                // path never shows a stale error.
                WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("ConfigurationDirectory", value);
                OnPropertyChanged("InstallConfigurationDirectory");
            }
        }

        /// <summary>
        /// The reason why the current configuration is invalid (if it is).
        /// </summary>
        public string InvalidInstallConfigurationDirectoryText
        {
            get
            {
                return _invalidInstallConfigurationDirectoryText;
            }
            set
            {
                _invalidInstallConfigurationDirectoryText = value;

                OnPropertyChanged("InvalidInstallConfigurationDirectoryText");
            }
        }

        /// <summary>
        /// Get or Set the text to display in the install directory page warning message.
        /// </summary>
        public string BeWarningMessage
        {
            get
            {
                return this._beWarningMessage;
            }
            set
            {
                this._beWarningMessage = value;
                OnPropertyChanged("BeWarningMessage");
                // Raised as well because the box's visibility depends on the warning text.
                OnPropertyChanged("IsBeWarningMessageBoxAvailable");
            }
        }

        /// <summary>
        /// Get the visibility of the warning message box.
        /// </summary>
        public Visibility IsBeWarningMessageBoxAvailable
        {
            get
            {
                // Shown only when the model variable holds a non-empty message.
                if (string.IsNullOrEmpty(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("BeWarningMessage")))
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Get the current desktop shortcut installation option
        /// </summary>
        public bool InstallDesktopShortcut
        {
            get 
            {
                // Any non-empty stored value reads as true.
                return !string.IsNullOrEmpty(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("InstallDesktopShortcut"));
            }
            set 
            {
                // Stores "1" for true and an empty string for false, which the getter's non-empty
                // test turns back into the bool.
                WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("InstallDesktopShortcut", value ? "1" : string.Empty);
                OnPropertyChanged("InstallDesktopShortcut");
            }
        }
        /// <summary>
        /// Get the current install configuration enabled/disabled status
        /// </summary>
        public bool IsInstallDirectoryConfigurable
        {
            get
            {
                // Unlike the other flags, this value comes from a field and not from the model, so
                // it reflects only changes that arrived through BundlePropertyChanged.
                return _isInstallDirectoryConfigurable;
            }
            set
            {
                _isInstallDirectoryConfigurable = value;
                OnPropertyChanged("IsInstallDirectoryConfigurable");
            }
        }

        /// <summary>
        /// Get the current option as to whether to launch the installed program.
        /// </summary>
        public bool LaunchInstalledApplication
        {
            get
            {
                // Any non-empty stored value means launch after install.
                return !string.IsNullOrEmpty(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("LaunchInstalledApplication"));
            }
            set
            {
                // Stores "1" or an empty string, the same encoding as InstallDesktopShortcut.
                WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("LaunchInstalledApplication", value ? "1" : string.Empty);
                OnPropertyChanged("LaunchInstalledApplication");
            }
        }

        /// <summary>
        /// Show Layout controls on the Install Location page
        /// if the user went for layout installation.
        /// </summary>
        public bool IsLayoutControlsVisible
        {
            get
            {
                // True only when the engine command's action is Layout, and it is re-evaluated on
                // each read.
                return WixInstallBA.WixInstallBA.SetupModel.Command.Action == LaunchAction.Layout;
            }
        }

        /// <summary>
        /// Hide the Configure button if the bundle sets DisableFeatureConfigButton.
        /// </summary>
        public bool IsConfigureButtonVisible
        {
            get
            {
                // Any non-empty value, including "0", hides the button.
                if (!string.IsNullOrEmpty(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("DisableFeatureConfigButton")))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Add the apply command as a public property so that
        /// it can be used in the XAML strings
        /// </summary>
        public RelayCommand ApplyCommand
        {
            get
            {
                // Returns the shared setup view model's command, so this page runs the same apply
                // action as the rest of the UI.
                return WixInstallBA.WixInstallBA.SetupViewModel.ApplyCommand;
            }
        }
    }
}
