using System.Collections.Generic;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace WixInstallBA
{
    /// <summary>
    /// A feature of the feature tree: a layout feature or a package the user added.
    /// </summary>
    public class FeatureViewModel : SetupNotifyPropertyChanged
    {
        #region Fields

        private readonly List<FeatureViewModel> _children = new List<FeatureViewModel>();
        private bool _isSelected;
        private bool _isChecked;
        private bool _isPackageMajorUpgradeDetected;
        private string _comments = string.Empty;
        private string _addedPackageSourcePath = string.Empty;
        private string _commandLineParameters = string.Empty;
        private InstallState _installState = InstallState.NotPresent;
        private string _visibilityOnInstallStatus = "Visible";

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureViewModel"/> class.
        /// </summary>
        /// <param name="featureNode">The feature's node in the layout.</param>
        /// <param name="parent">The parent feature; null at the root.</param>
        public FeatureViewModel(FeatureNode featureNode, FeatureViewModel parent)
        {
            FeatureNodeFromLayout = featureNode;
            Parent = parent;
            parent?._children.Add(this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the feature's node in the layout.
        /// </summary>
        public FeatureNode FeatureNodeFromLayout { get; }

        /// <summary>
        /// Gets what detection found on the machine.
        /// </summary>
        public FeatureNodeMachineState FeatureNodeMachineState { get; } = new FeatureNodeMachineState();

        /// <summary>
        /// Gets the parent feature; null at the root.
        /// </summary>
        internal FeatureViewModel Parent { get; }

        /// <summary>
        /// Gets the title shown.
        /// </summary>
        public string Title => FeatureNodeFromLayout.Title;

        /// <summary>
        /// Gets the description shown.
        /// </summary>
        public string Description => FeatureNodeFromLayout.Description;

        /// <summary>
        /// Gets or sets the detected state, shown beside the description.
        /// </summary>
        public string Comments
        {
            get
            {
                return _comments;
            }

            set
            {
                _comments = value;
                OnPropertyChanged("Comments");
            }
        }

        /// <summary>
        /// Gets the installed size of the feature's package.
        /// </summary>
        public long Size { get; internal set; }

        /// <summary>
        /// Gets the size to download for the feature's package.
        /// </summary>
        public long DownloadSize { get; internal set; }

        /// <summary>
        /// Gets whether the feature is shown.
        /// </summary>
        public bool IsVisible { get; } = true;

        /// <summary>
        /// Gets or sets whether the feature is selected in the tree.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Gets or sets whether the feature is chosen; its children follow it.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }

            set
            {
                SetIsChecked(value, true);
            }
        }

        /// <summary>
        /// Gets or sets whether the feature was chosen when detection ended.
        /// </summary>
        public bool CheckedAtStart { get; internal set; }

        /// <summary>
        /// Gets whether the feature can be chosen: a child only while its parent is chosen.
        /// </summary>
        public bool IsSelectionEnabled => Parent == null || Parent.IsChecked;

        /// <summary>
        /// Gets or sets the check state of the feature and its children.
        /// </summary>
        public FeatureTreeNodeState IsCheckedInFeatureTree
        {
            get
            {
                if (!IsChecked)
                {
                    return FeatureTreeNodeState.Unchecked;
                }

                return _children.All(child => child.IsCheckedInFeatureTree == FeatureTreeNodeState.Checked)
                    ? FeatureTreeNodeState.Checked
                    : FeatureTreeNodeState.Mix;
            }

            set
            {
                IsChecked = value != FeatureTreeNodeState.Unchecked;
            }
        }

        /// <summary>
        /// Gets or sets whether a major upgrade of the feature's package was detected.
        /// </summary>
        public bool IsPackageMajorUpgradeDetected
        {
            get
            {
                return _isPackageMajorUpgradeDetected;
            }

            set
            {
                _isPackageMajorUpgradeDetected = value;
                OnPropertyChanged("IsPackageMajorUpgradeDetected");
            }
        }

        /// <summary>
        /// Gets whether the feature is a package the user added.
        /// </summary>
        public bool IsThisAddedPackage { get; internal set; }

        /// <summary>
        /// Gets or sets the path of the package the user added.
        /// </summary>
        public string AddedPackageSourcePath
        {
            get
            {
                return _addedPackageSourcePath;
            }

            internal set
            {
                _addedPackageSourcePath = value;
                OnPropertyChanged("AddedPackageSourcePath");
            }
        }

        /// <summary>
        /// Gets or sets the parameters of the package the user added.
        /// </summary>
        public string CommandLineParameters
        {
            get
            {
                return _commandLineParameters;
            }

            internal set
            {
                _commandLineParameters = value;
                OnPropertyChanged("CommandLineParameters");
            }
        }

        /// <summary>
        /// Gets or sets the state the feature ended in: its requested state when it failed.
        /// </summary>
        public InstallState InstallState
        {
            get
            {
                return _installState;
            }

            set
            {
                _installState = value;
                OnPropertyChanged("InstallState");
            }
        }

        /// <summary>
        /// Gets or sets whether the finish page lists the feature.
        /// </summary>
        public string VisibilityOnInstallStatus
        {
            get
            {
                return _visibilityOnInstallStatus;
            }

            set
            {
                _visibilityOnInstallStatus = value;
                OnPropertyChanged("VisibilityOnInstallStatus");
            }
        }

        /// <summary>
        /// Gets or sets the state requested for the feature by the plan.
        /// </summary>
        internal InstallState RequestedState { get; set; } = InstallState.Local;

        #endregion

        #region Methods

        /// <summary>
        /// Chooses the feature or not.
        /// </summary>
        /// <param name="isChecked">True to choose it.</param>
        /// <param name="withChildren">True when its children follow it, as on the user's click in the tree.</param>
        internal void SetIsChecked(bool isChecked, bool withChildren)
        {
            _isChecked = isChecked;
            if (withChildren)
            {
                foreach (FeatureViewModel child in _children)
                {
                    child.IsChecked = isChecked;
                }
            }

            OnPropertyChanged("IsChecked");
            for (FeatureViewModel feature = this; feature != null; feature = feature.Parent)
            {
                feature.OnPropertyChanged("IsCheckedInFeatureTree");
            }

            foreach (FeatureViewModel child in _children)
            {
                child.OnPropertyChanged("IsSelectionEnabled");
            }
        }

        #endregion
    }

    /// <summary>
    /// What detection found on the machine for a feature.
    /// </summary>
    public class FeatureNodeMachineState
    {
        /// <summary>
        /// Gets or sets whether the feature is present.
        /// </summary>
        public bool Present { get; set; }

        /// <summary>
        /// Gets or sets the state of the feature's package.
        /// </summary>
        public PackageState PackageState { get; set; } = PackageState.Unknown;
    }
}
