/*
 * Backs the install-directory page by mirroring engine string variables as bindable properties.
 * Writes go through the property setters: each setter stores the value in its engine variable and
 * raises change notification. Reads come back from the engine, with variables expanded. The
 * constructor subscribes to the model's bundle-property event. The handler routes changed
 * variables into these same setters or into the custom-organization summary lines, so values set
 * elsewhere in the bundle reach the bound UI. Boolean options are kept as "1" for true and an
 * empty string for false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WixInstallBA;
using WixInstallBAControls;
using WixToolset.BootstrapperApplicationApi;
 
namespace SetupPagesLib
{
    public class InstallDirectoryViewModel : SetupNotifyPropertyChanged
    {
        private RelayCommand _launchHelpCommand;
        private string _invalidInstallProgramFilesDirectoryText;
        private string _invalidInstallConfigurationDirectoryText;
        /// <summary>
        /// Copied from the shared setup view model once, at construction. Later changes there are
        /// not picked up.
        /// </summary>
        private string _nextButtonText = WixInstallBA.WixInstallBA.SetupViewModel.NextButtonText;
        private string _customOrganizationFirstLine = string.Empty;
        private string _customOrganizationFirstLineToolTip = string.Empty;
        private string _customOrganizationSecondLineToolTip = string.Empty;
        private string _customOrganizationSecondLine = string.Empty;
        private string _beWarningMessage = string.Empty;
        private bool _isInstallDirectoryConfigurable = true;

        /// <summary>
        /// The subscription is made here and is never removed in this class, so the model holds a
        /// reference to each instance it has created.
        /// </summary>
        public InstallDirectoryViewModel()
        {
            WixInstallBA.WixInstallBA.SetupModel.BundlePropertyChanged += BundlePropertyChanged;
        }

        /// <summary>
        /// Hidden rather than Collapsed, so the shortcut option keeps its layout space even when
        /// the "IsDesktopShortcutAvailable" variable does not exist.
        /// </summary>
        public Visibility IsDesktopShortcutAvailable
        {
            get
            {
                if (!WixInstallBA.WixInstallBA.SetupModel.IsWixVariableExists("IsDesktopShortcutAvailable"))
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }
        /// <summary>
        /// Maps each bundle variable name to the property that shows it. Directory values are
        /// expanded before assignment, and assigning them runs path validation again. Unknown names
        /// are ignored.
        /// </summary>
        private void BundlePropertyChanged(object sender, string propertyName, string propertyValue)
        {
            switch (propertyName)
            {
                case "InstallDirectory":
                    InstallProgramFilesDirectory =
                        WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables(propertyValue);
                    break;
                case "ConfigurationDirectory":
                    InstallConfigurationDirectory =
                        WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables(propertyValue);
                    break;
                case "InstallDesktopShortcut":
                    // Any non-empty value counts as true, matching the "1"/empty convention used
                    // by the setter.
                    InstallDesktopShortcut = propertyValue.Length > 0;
                    break;
                case "IsInstallDirectoryConfigurable":
                    // An absent or empty value leaves the directory configurable. Any other value
                    // is passed to the yes/no interpreter.
                    IsInstallDirectoryConfigurable = string.IsNullOrEmpty(propertyValue) ||
                                                     LayoutUtil.StrValueInterpreter.YesNoToBool(propertyValue);
                    break;
                case "LaunchInstalledApplication":
                    LaunchInstalledApplication = propertyValue.Length > 0;
                    break;
                case "BeWarningMessage":
                    BeWarningMessage = propertyValue;
                    break;
                case "OrganizationDirectory":
                // Either variable changing rebuilds both summary lines, because their order and
                // count depend on both values.
                case "WorkSpacesDirectory":
                    SetCustomOrganizationLines();
                    break;
            }
        }

        /// <summary>
        /// Created on first access and reused afterwards, so bindings always get the same command
        /// instance.
        /// </summary>
        public RelayCommand LaunchHelpCommand
        {
            get
            {
                if (_launchHelpCommand == null)
                {
                    _launchHelpCommand = new RelayCommand(param => BaHelpDocument.Launch());
                }
                return _launchHelpCommand;
            }
        }

        public bool IsHelpDocumentAvailable
        {
            get { return BaHelpDocument.IsHelpDocument(); }
        }

        public bool IsCustomWorkSpaceAvailable
        {
            // True only when the view can find a page registered under this name.
            get { return WixInstallBA.WixInstallBA.SetupView.GetPageByName("PPCustomWorkSpacesPage") != null; }
        }

        public string InstallProgramFilesDirectory
        {
            get
            {
                return
                    WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables(
                        WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("InstallDirectory"));
            }
            // The path is checked first, and any message goes to the bound error text. The value
            // is written to the engine whether or not a message was produced. A null value is
            // stored as an empty string.
            set
            {
                var message = string.Empty;
                WixInstallBA.WixInstallBA.CheckIfLocalFullPathIsValid(value, ref message);
                
                InvalidInstallProgramFilesDirectoryText = message;
                WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("InstallDirectory", value ?? string.Empty);
                
                OnPropertyChanged("InstallProgramFilesDirectory");
            }
        }

        public string NextButtonText
        {
            get { return _nextButtonText; }
            set { _nextButtonText = value; }
        }

        public string InvalidInstallProgramFilesDirectoryText
        {
            get { return _invalidInstallProgramFilesDirectoryText; }
            set
            {
                _invalidInstallProgramFilesDirectoryText = value;
                OnPropertyChanged("InvalidInstallProgramFilesDirectoryText");
            }
        }

        public string CustomOrganizationFirstLine
        {
            get { return _customOrganizationFirstLine; }
            set
            {
                _customOrganizationFirstLine = value;
                OnPropertyChanged("CustomOrganizationFirstLine");
            }
        }

        public string CustomOrganizationFirstLineToolTip
        {
            get { return _customOrganizationFirstLineToolTip; }
            set
            {
                _customOrganizationFirstLineToolTip = value;
                OnPropertyChanged("CustomOrganizationFirstLineToolTip");
            }
        }

        public string CustomOrganizationSecondLineToolTip
        {
            get { return _customOrganizationSecondLineToolTip; }
            set
            {
                _customOrganizationSecondLineToolTip = value;
                OnPropertyChanged("CustomOrganizationSecondLineToolTip");
            }
        }
        public string CustomOrganizationSecondLine
        {
            get { return _customOrganizationSecondLine; }
            set
            {
                _customOrganizationSecondLine = value;
                OnPropertyChanged("CustomOrganizationSecondLine");
            }
        }

        /// <summary>
        /// Builds up to two lines from the organization and workspaces directories, each paired
        /// with a tooltip in a dictionary keyed by the line text. The organization entry is added
        /// before the workspaces entry. Keys.First/Last therefore pick them in that order: with
        /// only a workspaces directory set, the count is 1 and the workspaces line becomes the
        /// first line. Add throws if the two formatted messages come out identical.
        /// </summary>
        private void SetCustomOrganizationLines()
        {
            var organizationDirectory =
                WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("OrganizationDirectory");
            var workSpacesDirectory =
                WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("WorkSpacesDirectory");

            var organizationsLines = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(organizationDirectory))
            {
                organizationsLines
                    .Add(string.Format(Properties.Resources.InstallDirectoryViewModel_CustomOrganization_Message, organizationDirectory),
                        string.Format(Properties.Resources.InstallDirectoryViewModel_CustomOrganization_ToolTip, organizationDirectory));
            }

            if (!string.IsNullOrEmpty(workSpacesDirectory))
            {
                organizationsLines
                    .Add(string.Format(Properties.Resources.InstallDirectoryViewModel_CustomWorkSpaces_Message, workSpacesDirectory),
                        string.Format(Properties.Resources.InstallDirectoryViewModel_CustomWorkSpaces_ToolTip, workSpacesDirectory));
            }

            switch (organizationsLines.Count)
            {
                // When neither directory is set, all four properties are cleared so stale text
                // from an earlier change does not remain.
                case 0:
                    CustomOrganizationFirstLine = string.Empty;
                    CustomOrganizationFirstLineToolTip = string.Empty;
                    CustomOrganizationSecondLine = string.Empty;
                    CustomOrganizationSecondLineToolTip = string.Empty;
                    break;

                case 1:
                    CustomOrganizationFirstLine = organizationsLines.Keys.First();
                    CustomOrganizationFirstLineToolTip = organizationsLines.Values.First();
                    CustomOrganizationSecondLine = string.Empty;
                    CustomOrganizationSecondLineToolTip = string.Empty;
                    break;

                case 2:
                    CustomOrganizationFirstLine = organizationsLines.Keys.First();
                    CustomOrganizationFirstLineToolTip = organizationsLines.Values.First();
                    CustomOrganizationSecondLine = organizationsLines.Keys.Last();
                    CustomOrganizationSecondLineToolTip = organizationsLines.Values.Last();
                    break;
            }
        }

        public string InstallConfigurationDirectory
        {
            get
            {
                return
                    WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables(
                        WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("ConfigurationDirectory"));
            }
            // Uses the same validate-then-store sequence as the program-files directory, with its
            // own error text and engine variable.
            set
            {
                var message = string.Empty;
                WixInstallBA.WixInstallBA.CheckIfLocalFullPathIsValid(value, ref message);
                InvalidInstallConfigurationDirectoryText = message;
                WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("ConfigurationDirectory", value ?? string.Empty);
                OnPropertyChanged("InstallConfigurationDirectory");
            }
        }

        public string InvalidInstallConfigurationDirectoryText
        {
            get { return _invalidInstallConfigurationDirectoryText; }
            set
            {
                _invalidInstallConfigurationDirectoryText = value;
                OnPropertyChanged("InvalidInstallConfigurationDirectoryText");
            }
        }

        /// <summary>
        /// Also notifies IsBeWarningMessageBoxAvailable so that the box's visibility is re-read.
        /// That getter reads the engine variable, not this field.
        /// </summary>
        public string BeWarningMessage
        {
            get { return _beWarningMessage; }
            set
            {
                _beWarningMessage = value;
                OnPropertyChanged("BeWarningMessage");
                OnPropertyChanged("IsBeWarningMessageBoxAvailable");
            }
        }

        public Visibility IsBeWarningMessageBoxAvailable
        {
            get
            {
                return
                    string.IsNullOrEmpty(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("BeWarningMessage"))
                        ? Visibility.Hidden
                        : Visibility.Visible;
            }
        }

        public bool InstallDesktopShortcut
        {
            get
            {
                return
                    !string.IsNullOrEmpty(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("InstallDesktopShortcut"));
            }
            // Writes "1" or empty into the engine variable. The getter derives its value from that
            // variable alone, so nothing is cached here.
            set
            {
                WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("InstallDesktopShortcut", value ? "1" : string.Empty);
                OnPropertyChanged("InstallDesktopShortcut");
            }
        }

        public bool IsInstallDirectoryConfigurable
        {
            get { return _isInstallDirectoryConfigurable; }
            set
            {
                _isInstallDirectoryConfigurable = value;
                OnPropertyChanged("IsInstallDirectoryConfigurable");
            }
        }

        public bool LaunchInstalledApplication
        {
            get
            {
                return
                    !string.IsNullOrEmpty(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("LaunchInstalledApplication"));
            }
            set
            {
               WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("LaunchInstalledApplication", value ? "1" : string.Empty);
               OnPropertyChanged("LaunchInstalledApplication");
            }
        }

        public bool IsLayoutControlsVisible
        {
            // True only when the bundle was launched with the Layout action.
            get { return WixInstallBA.WixInstallBA.SetupModel.Command.Action == LaunchAction.Layout; }
        }

        public bool IsConfigureButtonVisible
        {
            get
            {
                // Any non-empty value of "DisableFeatureConfigButton" hides the button.
                if (!string.IsNullOrEmpty(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("DisableFeatureConfigButton")))
                {
                    return false;
                }
                return true;
            }
        }

        public RelayCommand ApplyCommand
        {
            // Returns the shared view model's command, so Apply on this page runs the same action
            // as elsewhere in the UI.
            get { return WixInstallBA.WixInstallBA.SetupViewModel.ApplyCommand; }
        }
    }
}
