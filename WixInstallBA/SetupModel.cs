using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace WixInstallBA
{
    /// <summary>
    /// Called when a bundle variable is set to a new value.
    /// </summary>
    /// <param name="sender">The setup model.</param>
    /// <param name="propertyName">The variable's name.</param>
    /// <param name="propertyValue">The variable's new value.</param>
    public delegate void BundlePropertyChanged(object sender, string propertyName, string propertyValue);

    /// <summary>
    /// The engine side of the setup: bundle variables, the command, the planned action and the result.
    /// </summary>
    public class SetupModel
    {
        #region Fields

        /// <summary>
        /// Called when a bundle variable is set to a new value through <see cref="SetStringVariable"/>.
        /// </summary>
        public BundlePropertyChanged BundlePropertyChanged;

        // The variables that the pages' view models follow through BundlePropertyChanged.
        private static readonly string[] s_followedVariables =
        {
            "InstallDirectory", "ConfigurationDirectory", "InstallDesktopShortcut", "IsInstallDirectoryConfigurable",
            "LaunchInstalledApplication", "BeWarningMessage", "OrganizationDirectory", "WorkSpacesDirectory",
            "WorkSpacesLabel", "WixBundleLayoutDirectory",
        };

        private readonly Dictionary<string, string> _variablesSetInThisRun = new Dictionary<string, string>();
        private LaunchAction _plannedAction;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SetupModel"/> class.
        /// </summary>
        /// <param name="bootstrapperApplication">The running bootstrapper application.</param>
        public SetupModel(BootstrapperApplication bootstrapperApplication)
        {
            BootstrapperApplication = bootstrapperApplication;
            string folder = Path.GetDirectoryName(typeof(SetupModel).Assembly.Location);
            LayoutSettings = LayoutSettings.Load(Path.Combine(folder, "Layout.xml"));
            BootstrapperApplicationData = BootstrapperApplicationData.Load(Path.Combine(folder, "BootstrapperApplicationData.xml"));
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when the planned action changes.
        /// </summary>
        public event EventHandler<LaunchAction> PlannedActionChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the bootstrapper application.
        /// </summary>
        public BootstrapperApplication BootstrapperApplication { get; }

        /// <summary>
        /// Gets the engine.
        /// </summary>
        public Engine Engine => BootstrapperApplication.Engine;

        /// <summary>
        /// Gets the command line the bundle was started with.
        /// </summary>
        public Command Command => BootstrapperApplication.Command;

        /// <summary>
        /// Gets the display level of the bundle.
        /// </summary>
        public Display Display => Command.Display;

        /// <summary>
        /// Gets or sets the action to plan.
        /// </summary>
        public LaunchAction PlannedAction
        {
            get
            {
                return _plannedAction;
            }

            set
            {
                if (_plannedAction != value)
                {
                    _plannedAction = value;
                    PlannedActionChanged?.Invoke(this, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the status that the bundle quits with: the failing status of detect, plan or apply, else 0.
        /// </summary>
        public int Result { get; set; }

        /// <summary>
        /// Gets the bundle's log file.
        /// </summary>
        public string LogFilePath => SafeStringVariable("WixBundleLog");

        /// <summary>
        /// Gets the address of the page naming the bundle's system requirements.
        /// </summary>
        public string KbRequirementUrl => SafeStringVariable("BeKbRequirementUrl");

        /// <summary>
        /// Gets whether the bundle is installed already.
        /// </summary>
        public bool IsMaintenanceMode
        {
            get
            {
                try
                {
                    return Engine.NumericVariables.Contains("WixBundleInstalled") && Engine.NumericVariables["WixBundleInstalled"] == 1;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets whether the bundle runs on a 64-bit system.
        /// </summary>
        public bool IsWin64Bundle => IsWixVariableExists("VersionNT64");

        /// <summary>
        /// Sets the folder of a layout.
        /// </summary>
        public string LayoutDirectory
        {
            set
            {
                SetStringVariable("WixBundleLayoutDirectory", value);
            }
        }

        /// <summary>
        /// Sets the display level that the layout runs the bundle with.
        /// </summary>
        public Display LayoutUIMode
        {
            set
            {
                SetStringVariable("BeLayoutDisplay", value.ToString());
            }
        }

        /// <summary>
        /// Gets the package data that Burn writes beside the bootstrapper application; null when there is none.
        /// </summary>
        public BootstrapperApplicationData BootstrapperApplicationData { get; }

        /// <summary>
        /// Gets the pages, sequences and features of the bootstrapper application's layout.
        /// </summary>
        public LayoutSettings LayoutSettings { get; }

        /// <summary>
        /// Gets the variables set through <see cref="SetStringVariable"/> in this run.
        /// </summary>
        internal IDictionary<string, string> VariablesSetInThisRun => _variablesSetInThisRun;

        #endregion

        #region Methods

        /// <summary>
        /// Gets the value of a bundle variable.
        /// </summary>
        /// <param name="name">The variable's name.</param>
        /// <returns>The value; empty when the variable does not exist.</returns>
        public string SafeStringVariable(string name)
        {
            try
            {
                return IsWixVariableExists(name) ? Engine.StringVariables[name] ?? string.Empty : string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Sets a bundle variable and tells <see cref="BundlePropertyChanged"/> when its value changed.
        /// </summary>
        /// <param name="name">The variable's name.</param>
        /// <param name="value">The new value.</param>
        public void SetStringVariable(string name, string value)
        {
            value = value ?? string.Empty;
            bool changed = SafeStringVariable(name) != value;
            Engine.StringVariables[name] = value;
            _variablesSetInThisRun[name] = value;
            if (changed)
            {
                BundlePropertyChanged?.Invoke(this, name, value);
            }
        }

        /// <summary>
        /// Tells <see cref="BundlePropertyChanged"/> the value that the bundle gives each variable the pages follow,
        /// once the pages are created.
        /// </summary>
        internal void AnnounceBundleVariables()
        {
            foreach (string name in s_followedVariables.Where(IsWixVariableExists))
            {
                BundlePropertyChanged?.Invoke(this, name, SafeStringVariable(name));
            }
        }

        /// <summary>
        /// Replaces the [Variable] references of a text by their values.
        /// </summary>
        /// <param name="value">The text.</param>
        /// <returns>The text with its variables expanded.</returns>
        public string ExpandStringVariables(string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : Engine.FormatString(value);
        }

        /// <summary>
        /// Tells whether a bundle variable exists.
        /// </summary>
        /// <param name="name">The variable's name.</param>
        /// <returns>True when it exists.</returns>
        public bool IsWixVariableExists(string name)
        {
            return Engine.StringVariables.Contains(name);
        }

        #endregion
    }
}
