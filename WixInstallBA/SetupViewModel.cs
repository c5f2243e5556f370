/*
 * Turns the layout's feature nodes into feature view models and steers the engine's detect, plan
 * and apply callbacks through them. Detect callbacks record what is on the machine, DetectComplete
 * picks the planned action and starts a page sequence, ApplyCommand calls Plan, the plan callbacks
 * turn checkboxes into requested states, and PlanComplete calls Apply. Progress callbacks answer
 * Cancel once IsCancelled is set. ApplyComplete may run an elevated installer for user-added
 * packages, then EndSetup zips the logs and publishes the final state. Callbacks that touch bound
 * state go through OnUiThread, so they run on the dispatcher's thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Interop;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using SetupPagesLib;
using UsersAddedPackageInstaller;
using WixInstallBA.LayoutUtil;

namespace WixInstallBA
{
    /// <summary>
    /// The view model of the setup pages: the features and the flow detect → plan → apply.
    /// </summary>
    public class SetupViewModel : SetupNotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Read once at construction, so the shared model must already exist when this view model
        /// is created.
        /// </summary>
        private readonly SetupModel _model = WixInstallBA.SetupModel;
        /// <summary>
        /// Holds every layout node in layout order; the constructor finds a parent only if it
        /// appears earlier in this order.
        /// </summary>
        private readonly ObservableCollection<FeatureViewModel> _flatenedFeatureList = new ObservableCollection<FeatureViewModel>();
        /// <summary>
        /// A later node with an id already seen replaces the map entry, though both view models
        /// stay in the flattened list.
        /// </summary>
        private readonly Dictionary<string, FeatureViewModel> _featureIdToFeatureViewModelMap = new Dictionary<string, FeatureViewModel>();
        private readonly List<CompanionProductViewModel> _companionProductsList = new List<CompanionProductViewModel>();
        private readonly List<CompanionProductViewModel> _companionProductFeatureList = new List<CompanionProductViewModel>();
        private readonly List<DatasetViewModel> _beDatasetPackagesList = new List<DatasetViewModel>();
        /// <summary>
        /// Features that got a DetectMsiFeature callback; their feature-level state is kept when
        /// DetectPackageComplete reports the whole package.
        /// </summary>
        private readonly HashSet<FeatureViewModel> _detectedMsiFeatures = new HashSet<FeatureViewModel>();
        private InstallState _installState = InstallState.Initializing;
        private string _maintenanceModeAction = string.Empty;
        private WarningViewModel _warningViewModel = new WarningViewModel();
        /// <summary>
        /// The engine's warning arguments, kept while the warning page waits, so CancelWarning can
        /// write the answer into them.
        /// </summary>
        private ExecuteMsiMessageEventArgs _pendingWarning;
        private bool _isCancelEnabled = true;
        private bool _installFailedForAFeature;
        private string _invalidConfigDirDirectoryText = string.Empty;
        private string _invalidInstallDirProgramFilesDirectoryText = string.Empty;
        private string _actionButtonsWarningText = string.Empty;
        private string _zipPathAllLogFiles = string.Empty;
        private int _progress;
        /// <summary>
        /// Set by ApplyComplete and read only when the dispatcher shuts down.
        /// </summary>
        private bool _restartRequired;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SetupViewModel"/> class: builds the features of the layout
        /// and follows the engine's events.
        /// </summary>
        public SetupViewModel()
        {
            // Each node is wrapped once; its parent is looked up among the nodes already built, so
            // a child listed before its parent gets a null parent.
            foreach (FeatureNode node in _model.LayoutSettings.Features)
            {
                FeatureViewModel parent;
                _featureIdToFeatureViewModelMap.TryGetValue(node.Parent, out parent);
                var feature = new FeatureViewModel(node, parent);
                // On a fresh install every feature starts checked; in maintenance mode all start
                // unchecked until the detect callbacks set them from the machine.
                feature.IsChecked = feature.CheckedAtStart = !_model.IsMaintenanceMode;
                SetSizes(feature);
                _featureIdToFeatureViewModelMap[node.Id] = feature;
                _flatenedFeatureList.Add(feature);
                // The flags are tried in order, so a node marked both companion product and
                // dataset lands only in the companion product list.
                if (StrValueInterpreter.YesNoToBool(node.IsCompanionProduct))
                {
                    _companionProductsList.Add(new CompanionProductViewModel(feature));
                }
                else if (StrValueInterpreter.YesNoToBool(node.IsCompanionFeature))
                {
                    _companionProductFeatureList.Add(new CompanionProductViewModel(feature));
                }
                else if (StrValueInterpreter.YesNoToBool(node.IsDataset))
                {
                    _beDatasetPackagesList.Add(new DatasetViewModel(feature));
                }
            }

            // The default is written only when the bundle defines no such variable, and going
            // through SetStringVariable records it for this run and raises BundlePropertyChanged.
            if (!_model.IsWixVariableExists("AddedPackagePageName"))
            {
                _model.SetStringVariable("AddedPackagePageName", "AddedPackagePage");
            }

            // IsLayoutAction is derived from PlannedAction, so both change notices are raised
            // together.
            _model.PlannedActionChanged += (sender, action) =>
            {
                OnPropertyChanged("PlannedAction");
                OnPropertyChanged("IsLayoutAction");
            };

            BootstrapperApplication ba = _model.BootstrapperApplication;
            ba.DetectPackageComplete += DetectPackageComplete;
            ba.DetectMsiFeature += DetectMsiFeature;
            ba.DetectRelatedMsiPackage += DetectRelatedMsiPackage;
            ba.DetectComplete += DetectComplete;
            ba.PlanPackageBegin += PlanPackageBegin;
            ba.PlanMsiFeature += PlanMsiFeature;
            ba.PlanComplete += PlanComplete;
            // Both progress events feed ReportProgress, whose return value becomes the engine's
            // answer, which is how a user cancel reaches the engine.
            ba.Progress += (sender, e) => e.Result = ReportProgress(e.OverallPercentage, e.Result);
            ba.ExecuteProgress += (sender, e) => e.Result = ReportProgress(e.OverallPercentage, e.Result);
            ba.ExecuteMsiMessage += ExecuteMsiMessage;
            ba.ExecuteFilesInUse += ExecuteFilesInUse;
            ba.ResolveSource += ResolveExternalPayload.Instance.ResolveSource;
            ba.ExecutePackageComplete += ExecutePackageComplete;
            ba.ApplyComplete += ApplyComplete;
            // Shutdown is where a restart asked for by the apply is carried out.
            WixInstallBA.WixInstallBADispatcher.ShutdownStarted += WixInstallBADispatcher_ShutdownStarted;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the action to plan.
        /// </summary>
        public LaunchAction PlannedAction => _model.PlannedAction;

        /// <summary>
        /// Gets or sets the state of the bundle.
        /// </summary>
        public InstallState InstallState
        {
            get
            {
                return _installState;
            }

            set
            {
                // Raises the change even when the value is the same.
                _installState = value;
                OnPropertyChanged("InstallState");
            }
        }

        /// <summary>
        /// Gets or sets the maintenance page's choice: setting it plans that action.
        /// </summary>
        public string MaintenanceModeAction
        {
            get
            {
                return _maintenanceModeAction;
            }

            set
            {
                LaunchAction action;
                // Names such as "Repair" or "Uninstall" set the planned action; Enum.TryParse also
                // accepts a numeric string, while text that parses neither way leaves the planned
                // action as it was but is still stored below.
                if (Enum.TryParse(value, out action))
                {
                    _model.PlannedAction = action;
                }

                _maintenanceModeAction = value;
                OnPropertyChanged("MaintenanceModeAction");
            }
        }

        /// <summary>
        /// Gets the command of the maintenance page's buttons; its parameter is the action chosen.
        /// </summary>
        public RelayCommand MaintenanceModeCommand => new RelayCommand(action => MaintenanceModeAction = action.ToString());

        /// <summary>
        /// Gets or sets the warning that waits for the user.
        /// </summary>
        public WarningViewModel WarningViewModel
        {
            get
            {
                return _warningViewModel;
            }

            set
            {
                // Raises the change even when the same instance is assigned, which
                // ExecuteMsiMessage relies on.
                _warningViewModel = value;
                OnPropertyChanged("WarningViewModel");
            }
        }

        /// <summary>
        /// Gets the companion products.
        /// </summary>
        public IEnumerable<CompanionProductViewModel> CompanionProductsList => _companionProductsList;

        /// <summary>
        /// Gets the companion features.
        /// </summary>
        public IEnumerable<CompanionProductViewModel> CompanionProductFeatureList => _companionProductFeatureList;

        /// <summary>
        /// Gets the companion products and features.
        /// </summary>
        public IEnumerable<CompanionProductViewModel> FlatenedCompanionList => _companionProductsList.Concat(_companionProductFeatureList).ToList();

        /// <summary>
        /// Gets every feature, the packages the user added among them.
        /// </summary>
        public ObservableCollection<FeatureViewModel> FlatenedFeatureList => _flatenedFeatureList;

        /// <summary>
        /// Gets the datasets.
        /// </summary>
        public IEnumerable<DatasetViewModel> BeDatasetPackagesList => _beDatasetPackagesList;

        /// <summary>
        /// Gets the features by id.
        /// </summary>
        public IDictionary<string, FeatureViewModel> FeatureIdToFeatureViewModelMap => _featureIdToFeatureViewModelMap;

        /// <summary>
        /// Gets the feature selected in the tree.
        /// </summary>
        public FeatureViewModel SelectedFeatureViewModel => _flatenedFeatureList.FirstOrDefault(feature => feature.IsSelected);

        /// <summary>
        /// Gets whether the planned action is a layout.
        /// </summary>
        public bool IsLayoutAction => PlannedAction == LaunchAction.Layout;

        /// <summary>
        /// Gets or sets whether the user may cancel.
        /// </summary>
        public bool IsCancelEnabled
        {
            get
            {
                return _isCancelEnabled;
            }

            set
            {
                _isCancelEnabled = value;
                OnPropertyChanged("IsCancelEnabled");
            }
        }

        /// <summary>
        /// Gets or sets whether a feature failed.
        /// </summary>
        public bool InstallFailedForAFeature
        {
            get
            {
                return _installFailedForAFeature;
            }

            set
            {
                _installFailedForAFeature = value;
                OnPropertyChanged("InstallFailedForAFeature");
            }
        }

        /// <summary>
        /// Gets or sets why the configuration folder is not valid.
        /// </summary>
        public string InvalidConfigDirDirectoryText
        {
            get
            {
                return _invalidConfigDirDirectoryText;
            }

            set
            {
                _invalidConfigDirDirectoryText = value;
                OnPropertyChanged("InvalidConfigDirDirectoryText");
            }
        }

        /// <summary>
        /// Gets or sets why the installation folder is not valid.
        /// </summary>
        public string InvalidInstallDirProgramFilesDirectoryText
        {
            get
            {
                return _invalidInstallDirProgramFilesDirectoryText;
            }

            set
            {
                _invalidInstallDirProgramFilesDirectoryText = value;
                OnPropertyChanged("InvalidInstallDirProgramFilesDirectoryText");
            }
        }

        /// <summary>
        /// Gets or sets the warning shown beside the action buttons.
        /// </summary>
        public string ActionButtonsWarningText
        {
            get
            {
                return _actionButtonsWarningText;
            }

            set
            {
                _actionButtonsWarningText = value;
                OnPropertyChanged("ActionButtonsWarningText");
            }
        }

        /// <summary>
        /// Gets the text of the Next button.
        /// </summary>
        public string NextButtonText => SetupPagesLib.Properties.Resources.NextButton_Title;

        /// <summary>
        /// Gets the bundle's name.
        /// </summary>
        public string ProductTitle => _model.SafeStringVariable("WixBundleName");

        /// <summary>
        /// Gets the application that the finish page offers to start.
        /// </summary>
        public string ApplicationToLaunchAfterInstallation => _model.ExpandStringVariables(_model.SafeStringVariable("BeApplicationToLaunchAfterInstallation"));

        /// <summary>
        /// Gets the zip of the bundle's log files, made when the setup ended.
        /// </summary>
        public string ZipPathAllLogFiles => _zipPathAllLogFiles;

        /// <summary>
        /// Gets the name of the page where the user adds packages.
        /// </summary>
        public string AddedPackagePageName => _model.SafeStringVariable("AddedPackagePageName");

        /// <summary>
        /// Gets the command that plans and applies the planned action.
        /// </summary>
        public RelayCommand ApplyCommand => new RelayCommand(param =>
        {
            // The cancel flag is cleared and IsApplying set before Plan, so a Cancel or window
            // close during planning already takes the cancel path. Plan only starts the work;
            // PlanComplete follows and calls Apply.
            IsCancelled = false;
            IsApplying = true;
            _model.Engine.Plan(PlannedAction);
        });

        /// <summary>
        /// Gets or sets the progress of the apply, in percent.
        /// </summary>
        public int Progress
        {
            get
            {
                return _progress;
            }

            set
            {
                _progress = value;
                OnPropertyChanged("Progress");
            }
        }

        /// <summary>
        /// Gets whether the engine is planning or applying.
        /// </summary>
        internal bool IsApplying { get; private set; }

        /// <summary>
        /// Gets or sets whether the user cancelled the apply: the next engine callback cancels it.
        /// </summary>
        internal bool IsCancelled { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Chooses the ContextCapture edition.
        /// </summary>
        /// <param name="editionId">The edition's entitlement id; "0" for none.</param>
        public void SetCcEdition(string editionId)
        {
            // Stored as a bundle variable, so it also reaches BundlePropertyChanged subscribers
            // when it changes.
            _model.SetStringVariable("BeCcEdition", editionId);
        }

        /// <summary>
        /// Answers the warning shown with Cancel: the warning page leaves, and the engine, which it held, gets the answer.
        /// </summary>
        internal void CancelWarning()
        {
            // The answer is written first; clearing ResultIsPending is what lets the warning page
            // release the engine, which then reads it.
            _pendingWarning.Result = Result.Cancel;
            WarningViewModel.ResultIsPending = false;
        }

        /// <summary>
        /// Runs the action inline when already on the dispatcher's thread; otherwise Invoke blocks
        /// the calling thread until the action has run, so callers can use its results right after.
        /// </summary>
        private static void OnUiThread(Action action)
        {
            if (WixInstallBA.WixInstallBADispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                WixInstallBA.WixInstallBADispatcher.Invoke((Delegate)action);
            }
        }

        /// <summary>
        /// Engine statuses are HRESULT-style: any negative value fails, while 0 and positive values
        /// count as success.
        /// </summary>
        private static bool Failed(int status)
        {
            return status < 0;
        }

        private IEnumerable<FeatureViewModel> FeaturesOfPackage(string packageId)
        {
            // Package ids match case-insensitively, and several features may share one package, so
            // each callback may touch many features.
            return _flatenedFeatureList.Where(feature => string.Equals(feature.FeatureNodeFromLayout.Package, packageId, StringComparison.OrdinalIgnoreCase));
        }

        private void SetSizes(FeatureViewModel feature)
        {
            // With no package data, no package properties or no matching package, the chain yields
            // null and both sizes stay untouched.
            BootstrapperApplicationDataWixPackageProperties package = _model.BootstrapperApplicationData?.WixPackageProperties?
                .FirstOrDefault(p => string.Equals(p.Package, feature.FeatureNodeFromLayout.Package, StringComparison.OrdinalIgnoreCase));
            long size;
            if (package != null && long.TryParse(package.InstalledSize, out size))
            {
                feature.Size = size;
            }

            // A download size is set only when the package is marked exactly "no" for compressed;
            // compressed packages travel inside the bundle.
            if (package != null && package.Compressed == "no" && long.TryParse(package.PackageSize, out size))
            {
                feature.DownloadSize = size;
            }
        }

        /// <summary>
        /// Outside maintenance mode every feature stays checked whatever is found; in maintenance
        /// mode the checkbox mirrors presence, and CheckedAtStart records that as the baseline for
        /// later choices.
        /// </summary>
        private void SetDetectedState(FeatureViewModel feature, bool present, string state)
        {
            feature.FeatureNodeMachineState.Present = present;
            feature.Comments = state;
            feature.SetIsChecked(present || !_model.IsMaintenanceMode, false);
            feature.CheckedAtStart = feature.IsChecked;
        }

        private void DetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            OnUiThread(() =>
            {
                // Every feature gets the package state, but only features without a feature-level
                // report take their checkbox and comment from it.
                foreach (FeatureViewModel feature in FeaturesOfPackage(e.PackageId))
                {
                    feature.FeatureNodeMachineState.PackageState = e.State;
                    if (!_detectedMsiFeatures.Contains(feature))
                    {
                        SetDetectedState(feature, e.State == PackageState.Present, e.State.ToString());
                    }
                }
            });
        }

        private void DetectMsiFeature(object sender, DetectMsiFeatureEventArgs e)
        {
            OnUiThread(() =>
            {
                FeatureViewModel feature = FeaturesOfPackage(e.PackageId).FirstOrDefault(f => f.FeatureNodeFromLayout.Id == e.FeatureId);
                if (feature != null)
                {
                    _detectedMsiFeatures.Add(feature);
                    // Local, Source and Advertised count as present; any other feature state
                    // counts as absent.
                    bool present = e.State == FeatureState.Local || e.State == FeatureState.Source || e.State == FeatureState.Advertised;
                    SetDetectedState(feature, present, e.State.ToString());
                }
            });
        }

        private void DetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e)
        {
            // Only a major upgrade marks the package's features; other related-package operations
            // are ignored.
            if (e.Operation != RelatedOperation.MajorUpgrade)
            {
                return;
            }

            OnUiThread(() =>
            {
                foreach (FeatureViewModel feature in FeaturesOfPackage(e.PackageId))
                {
                    feature.IsPackageMajorUpgradeDetected = true;
                }
            });
        }

        private void DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            OnUiThread(() =>
            {
                // A failed detect records its status as the bundle's result and ends the setup at
                // once.
                if (Failed(e.Status))
                {
                    _model.Result = e.Status;
                    EndSetup(InstallState.Error);
                    return;
                }

                // Fresh machine: Layout stays Layout and any other command becomes Install.
                // Installed bundle: Repair, Modify, Uninstall and Layout are taken as given, as is
                // any action without full UI; with full UI and another action the planned action
                // is left for the maintenance page to choose.
                LaunchAction action = _model.Command.Action;
                bool maintenanceAction = action == LaunchAction.Repair || action == LaunchAction.Modify || action == LaunchAction.Uninstall;
                if (!_model.IsMaintenanceMode)
                {
                    _model.PlannedAction = action == LaunchAction.Layout ? LaunchAction.Layout : LaunchAction.Install;
                }
                else if (maintenanceAction || action == LaunchAction.Layout || _model.Display != Display.Full)
                {
                    _model.PlannedAction = action;
                }

                InstallState = _model.IsMaintenanceMode ? InstallState.Installed : InstallState.NotPresent;
                // Without full UI no page waits for the user, so the progress page is shown and
                // the apply starts. In maintenance mode, unless planning a layout, no sequence is
                // started here.
                if (_model.Display != Display.Full)
                {
                    WixInstallBA.SetupView.ButtonClick_PageChange_ProgressPage(null, null);
                }
                else if (!_model.IsMaintenanceMode || PlannedAction == LaunchAction.Layout)
                {
                    WixInstallBA.SetupView.UpdateCurrentPageAndUISequence(PlannedAction.ToString());
                }
            });
        }

        private bool IsPlanFollowingChoices()
        {
            // Only Install and Modify follow the checkboxes; other actions keep the engine's
            // requested states.
            return PlannedAction == LaunchAction.Install || PlannedAction == LaunchAction.Modify;
        }

        private void PlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
        {
            List<FeatureViewModel> features = FeaturesOfPackage(e.PackageId).ToList();
            // A package is requested present if any of its features is checked, else absent; for
            // example, a package with one of two features checked stays present.
            if (features.Count > 0 && IsPlanFollowingChoices())
            {
                e.State = features.Any(feature => feature.IsChecked) ? RequestState.Present : RequestState.Absent;
            }

            foreach (FeatureViewModel feature in features)
            {
                // Absent maps to Absent, Present and Repair to Local, and any other request to
                // Source; this is recorded for every action and is what ExecutePackageComplete
                // shows on failure.
                feature.RequestedState = e.State == RequestState.Absent ? InstallState.Absent
                    : e.State == RequestState.Present || e.State == RequestState.Repair ? InstallState.Local : InstallState.Source;
            }
        }

        private void PlanMsiFeature(object sender, PlanMsiFeatureEventArgs e)
        {
            FeatureViewModel feature = FeaturesOfPackage(e.PackageId).FirstOrDefault(f => f.FeatureNodeFromLayout.Id == e.FeatureId);
            if (feature == null)
            {
                return;
            }

            if (IsPlanFollowingChoices())
            {
                // Each MSI feature follows its own checkbox, independent of the package-level
                // decision.
                e.State = feature.IsChecked ? FeatureState.Local : FeatureState.Absent;
            }

            feature.RequestedState = e.State == FeatureState.Absent ? InstallState.Absent
                : e.State == FeatureState.Source ? InstallState.Source : InstallState.Local;
        }

        private void PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            // A failed plan records its status and ends the setup without applying.
            if (Failed(e.Status))
            {
                _model.Result = e.Status;
                OnUiThread(() => EndSetup(InstallState.Error));
                return;
            }

            IntPtr windowHandle = IntPtr.Zero;
            // Apply needs the window's handle, which is read on the dispatcher's thread; the
            // Invoke is synchronous, so the handle is set before Apply runs.
            OnUiThread(() => windowHandle = new WindowInteropHelper(WixInstallBA.SetupView).Handle);
            _model.Engine.Apply(windowHandle);
        }

        private Result ReportProgress(int percent, Result result)
        {
            Progress = percent;
            // Once the user has cancelled, every later progress callback answers Cancel; otherwise
            // the engine's own answer is passed back.
            return IsCancelled ? Result.Cancel : result;
        }

        private void ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            // Only warnings with full UI are shown; any other message, or any message in a quiet
            // run, keeps the result the engine set.
            if (e.MessageType != InstallMessage.Warning || _model.Display != Display.Full)
            {
                return;
            }

            // The warning page follows this one WarningViewModel: it shows itself when the view model is set anew,
            // holds the engine in its own handler, called next, and leaves when ResultIsPending turns false.
            _pendingWarning = e;
            OnUiThread(() =>
            {
                WarningViewModel warning = WarningViewModel;
                // ResultIsPending is set before the view model is published, so the page sees a
                // pending answer when it shows itself.
                warning.Message = e.Message;
                warning.ResultIsPending = true;
                WarningViewModel = null;
                WarningViewModel = warning;
            });
        }

        private void ExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
        {
            // Without full UI nobody can close the applications, so the engine's default answer is
            // kept.
            if (_model.Display != Display.Full)
            {
                return;
            }

            // Declared first so the rescan lambda can refer to the view model it belongs to.
            RunningAppsViewModel runningApps = null;
            runningApps = new RunningAppsViewModel(() => AddRunningApps(runningApps, e.Files));
            // The first scan runs on the dispatcher's thread; Wait then blocks the engine until
            // the user is done. Completed answers Retry so the engine checks the files again;
            // anything else cancels.
            OnUiThread(runningApps.ReScan);
            RunningProcessesUserControl.ShowRunningApps(runningApps);
            e.Result = runningApps.Wait() == RunningAppResult.Completed ? Result.Retry : Result.Cancel;
        }

        private static void AddRunningApps(RunningAppsViewModel runningApps, IEnumerable<string> files)
        {
            foreach (string file in files)
            {
                int processId;
                // An entry that parses as an integer is taken as a process id; any other entry is
                // treated as a path, so "C:\App\tool.exe" matches processes named "tool".
                IEnumerable<Process> processes = int.TryParse(file, out processId)
                    ? Process.GetProcesses().Where(p => p.Id == processId)
                    : Process.GetProcessesByName(Path.GetFileNameWithoutExtension(file));
                // Processes already listed by id are skipped, so rescans and repeated entries add
                // each process once.
                foreach (Process process in processes.Where(p => runningApps.Applications.All(app => app.ProcessId != p.Id)))
                {
                    runningApps.Applications.Add(new RunningApp { Name = process.ProcessName, ProcessId = process.Id });
                }
            }
        }

        private void ExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
            OnUiThread(() =>
            {
                foreach (FeatureViewModel feature in FeaturesOfPackage(e.PackageId))
                {
                    // On success every feature of the package reads Installed; on failure it takes
                    // the state planned for it.
                    feature.InstallState = Failed(e.Status) ? feature.RequestedState : InstallState.Installed;
                }
            });
        }

        private void ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            // Recorded for success too, so a later status of 0 or above replaces nothing but still
            // becomes the bundle's result.
            _model.Result = e.Status;
            _restartRequired = e.Restart == ApplyRestart.RestartRequired;
            // Only added packages the user left checked are installed.
            List<FeatureViewModel> addedPackages = _flatenedFeatureList.Where(feature => feature.IsThisAddedPackage && feature.IsChecked).ToList();
            bool installsPackages = PlannedAction == LaunchAction.Install || PlannedAction == LaunchAction.Modify || PlannedAction == LaunchAction.Repair;
            // Runs only after a successful Install, Modify or Repair with at least one such
            // package, and blocks until the installer exits, before EndSetup.
            if (!Failed(e.Status) && installsPackages && addedPackages.Count > 0)
            {
                InstallAddedPackages(addedPackages);
            }

            OnUiThread(() => EndSetup(Failed(e.Status) ? InstallState.Error : InstallState.Applied));
        }

        private void InstallAddedPackages(List<FeatureViewModel> addedPackages)
        {
            string logFolder = Path.GetDirectoryName(_model.LogFilePath);
            // The config and results files go beside the bundle log, or to the temp folder when
            // the log path yields no folder.
            string folder = string.IsNullOrEmpty(logFolder) ? Path.GetTempPath() : logFolder;
            string config = Path.Combine(folder, "UsersAddedPackages.xml");
            string results = Path.Combine(folder, "UsersAddedPackagesResults.xml");
            try
            {
                WriteAddedPackagesConfig(config, addedPackages);
                RunUsersAddedPackageInstaller(config, results);
                ReadAddedPackagesResults(results, addedPackages);
            }
            catch (Exception ex)
            {
                _model.Engine.Log(LogLevel.Error, "Failed to install the added packages: " + ex.Message);
                OnUiThread(() => addedPackages.ForEach(feature => feature.InstallState = feature.RequestedState));
            }
        }

        private static void WriteAddedPackagesConfig(string config, IEnumerable<FeatureViewModel> addedPackages)
        {
            // Writes one MsiPackage element per package, carrying its source path and command-line
            // parameters, under a Packages root.
            new XElement("Packages", addedPackages.Select(feature => new XElement("MsiPackage",
                new XAttribute("SourcePath", feature.AddedPackageSourcePath),
                new XAttribute("Parameters", feature.CommandLineParameters))))
                .Save(config);
        }

        private void RunUsersAddedPackageInstaller(string config, string results)
        {
            string installer = Path.Combine(Path.GetDirectoryName(typeof(SetupViewModel).Assembly.Location), "UsersAddedPackageInstaller.exe");
            // Shell execute is needed for the "runas" verb, which asks for elevation. Each switch
            // is quoted whole, such as "/cfg=C:\Logs\UsersAddedPackages.xml", so paths with spaces
            // stay one argument.
            var startInfo = new ProcessStartInfo(installer)
            {
                UseShellExecute = true,
                Verb = "runas",
                CreateNoWindow = true,
                Arguments = "\"/cfg=" + config + "\" \"/log=" + results + "\"",
            };
            _model.Engine.Log(LogLevel.Standard, "Installing the added packages: " + installer + " " + startInfo.Arguments);
            // Only completion is awaited; the exit code is not read, and the results file carries
            // the outcome.
            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
            }
        }

        private void ReadAddedPackagesResults(string results, List<FeatureViewModel> addedPackages)
        {
            Results installed;
            using (var reader = new StreamReader(results))
            {
                installed = (Results)new XmlSerializer(typeof(Results)).Deserialize(reader);
            }

            // A results file with no Package list counts as empty.
            foreach (ResultsPackage package in installed.Package ?? new List<ResultsPackage>())
            {
                _model.Engine.Log(LogLevel.Standard, string.Format("Added package {0}: InstallStatus={1} {2} Log={3}", package.Source, package.InstallStatus, package.Remarks, package.InstallLogLoc));
                // Results are matched to packages by source path, ignoring case; a result with no
                // match is only logged.
                FeatureViewModel feature = addedPackages.FirstOrDefault(f => string.Equals(f.AddedPackageSourcePath, package.Source, StringComparison.OrdinalIgnoreCase));
                if (feature != null)
                {
                    // The status is compared as the text "0"; any other value leaves the package
                    // at its requested state.
                    OnUiThread(() => feature.InstallState = package.InstallStatus == "0" ? InstallState.Installed : feature.RequestedState);
                }
            }
        }

        private void EndSetup(InstallState state)
        {
            // IsApplying is cleared first, so closing the window now ends the setup instead of
            // cancelling.
            IsApplying = false;
            // The zip path is set before InstallState changes, so a page reacting to the final
            // state can read it.
            ZipLogFiles();
            InstallState = state;
            // Without full UI the setup quits here; with full UI the final page stays until the
            // user closes it.
            if (_model.Display != Display.Full)
            {
                WixInstallBA.WixInstallBADispatcher.InvokeShutdown();
            }
        }

        private void ZipLogFiles()
        {
            try
            {
                string logFile = _model.LogFilePath;
                string folder = Path.GetDirectoryName(logFile);
                string logName = Path.GetFileNameWithoutExtension(logFile);
                // For a log "C:\Logs\Bundle.log" this writes "C:\Logs\Bundle_Logs.zip", holding
                // every file in that folder matching "Bundle*.log".
                string zipPath = Path.Combine(folder, logName + "_Logs.zip");
                using (var zip = new ZipArchive(File.Create(zipPath), ZipArchiveMode.Create))
                {
                    foreach (string file in Directory.GetFiles(folder, logName + "*.log"))
                    {
                        // The share flags let logs that other writers still hold open be read.
                        using (Stream log = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                        using (Stream entry = zip.CreateEntry(Path.GetFileName(file)).Open())
                        {
                            log.CopyTo(entry);
                        }
                    }
                }

                // Published only after the zip is complete; on failure it keeps its earlier value
                // and the error is logged.
                _zipPathAllLogFiles = zipPath;
            }
            catch (Exception ex)
            {
                _model.Engine.Log(LogLevel.Standard, "Failed to zip the log files: " + ex.Message);
            }
        }

        private void WixInstallBADispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            // A restart happens only when the apply asked for one and the bundle variable is
            // exactly "1"; "/r /t 0" restarts at once.
            if (_restartRequired && _model.SafeStringVariable("BeRestartAllowedAtCompletion") == "1")
            {
                _model.Engine.Log(LogLevel.Standard, "Restarting the machine");
                Process.Start(new ProcessStartInfo("shutdown.exe", "/r /t 0") { UseShellExecute = false, CreateNoWindow = true });
            }
        }

        #endregion
    }
}
