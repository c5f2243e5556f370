/*
 * Keeps the organization directory, workspaces directory, workspace label and an edit-enabled flag
 * for data binding, fed by events from the shared WixInstallBA.WixInstallBA.SetupModel. The
 * constructor subscribes to its bundle-property and planned-action events. Bundle values whose
 * names match the constants are expanded and stored, and every setter raises a change notification
 * so bound controls refresh. Editing is turned off only when an Install is planned from a layout
 * image.
 */
using System;
using System.Windows;
using WixInstallBA;

namespace SetupPagesLib
{
    public class CustomWorkSpacesViewModel : SetupNotifyPropertyChanged
    {
        /// <summary>
        /// Each constant is both the bundle variable name matched in BundlePropertyChanged and the
        /// name passed to OnPropertyChanged, so it must equal the public property's name or
        /// bindings will not refresh.
        /// </summary>
        internal const string OrganizationPropertyName = "OrganizationDirectory";
        internal const string WorkspacesPropertyName = "WorkSpacesDirectory";
        internal const string WorkspacelabelPropertyName = "WorkSpacesLabel";
        private String _organizationDirectory;
        private String _workSpacesDirectory;
        private String _workspaceLabel;
        /// <summary>
        /// Starts true, so editing is allowed before any planned action arrives.
        /// </summary>
        private bool _isCustomWorkSpaceEditEnabled = true;
        
        public CustomWorkSpacesViewModel()
        {
            WixInstallBA.WixInstallBA.SetupModel.BundlePropertyChanged += BundlePropertyChanged;
            WixInstallBA.WixInstallBA.SetupModel.PlannedActionChanged += PannedActionChanged;
        }

        private void PannedActionChanged(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction e)
        {
            // Install from a layout image disables editing; every other action, including Install
            // from a non-layout image, re-enables it.
            if (e == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Install &&
                (WixInstallBA.WixInstallBA.SetupModel.LayoutSettings.CurrentImageIsLayout))
            {
                IsCustomWorkSpaceEditEnabled = false;
                return;
            }

            IsCustomWorkSpaceEditEnabled = true;
        }

        private void BundlePropertyChanged(object sender, string propertyName, string propertyValue)
        {
            // Names other than the three constants are ignored.
            if (propertyName == OrganizationPropertyName)
                OrganizationDirectory = WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables(propertyValue);
            else if (propertyName == WorkspacesPropertyName)
                WorkSpacesDirectory = WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables(propertyValue);
            else if (propertyName == WorkspacelabelPropertyName)
                WorkSpacesLabel = WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables(propertyValue);
        }

        public string OrganizationDirectory
        {
            get => _organizationDirectory;
            // Raises the notification even when the value is unchanged.
            set
            {
                _organizationDirectory = value;
                OnPropertyChanged(OrganizationPropertyName);
            }
        }
        public string WorkSpacesDirectory
        {
            get => _workSpacesDirectory;
            set
            {
                _workSpacesDirectory = value;
                OnPropertyChanged(WorkspacesPropertyName);
            }
        }
        public string WorkSpacesLabel
        {
            get => _workspaceLabel;
            set
            {
                _workspaceLabel = value;
                OnPropertyChanged(WorkspacelabelPropertyName);
            }
        }

        public bool IsCustomWorkSpaceEditEnabled
        {
            get => _isCustomWorkSpaceEditEnabled;
            set
            {
                _isCustomWorkSpaceEditEnabled = value;
                OnPropertyChanged(nameof(IsCustomWorkSpaceEditEnabled));
            }
        }
    }
}
