using System.ComponentModel;

namespace WixInstallBA
{
    /// <summary>
    /// A companion product or companion feature offered with the main product.
    /// </summary>
    public class CompanionProductViewModel : SetupNotifyPropertyChanged
    {
        #region Fields

        private string _errorMessage = string.Empty;
        private bool _errorMessageVisibility;
        private string _companionUpgradeMessage = string.Empty;
        private bool _companionUpgradeMessageVisibility;
        private bool _isSelecatable = true;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CompanionProductViewModel"/> class.
        /// </summary>
        /// <param name="featureViewModel">The companion's feature.</param>
        public CompanionProductViewModel(FeatureViewModel featureViewModel)
        {
            FeatureViewModel = featureViewModel;
            featureViewModel.PropertyChanged += FeatureViewModel_PropertyChanged;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the companion's feature.
        /// </summary>
        public FeatureViewModel FeatureViewModel { get; }

        /// <summary>
        /// Gets the text of the companion's check box.
        /// </summary>
        public string CheckBoxContent => FeatureViewModel.Title;

        /// <summary>
        /// Gets the name of the secondary sequence that configures the companion.
        /// </summary>
        public string SecSeqName => FeatureViewModel.FeatureNodeFromLayout.SecondarySequence;

        /// <summary>
        /// Gets the id of the companion's package.
        /// </summary>
        public string PackageID => FeatureViewModel.FeatureNodeFromLayout.Package;

        /// <summary>
        /// Gets or sets whether the companion is chosen: its feature is checked.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return FeatureViewModel.IsChecked;
            }

            set
            {
                FeatureViewModel.IsChecked = value;
            }
        }

        /// <summary>
        /// Gets or sets the message shown under the companion.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }

            set
            {
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// Gets or sets whether the message is shown.
        /// </summary>
        public bool ErrorMessageVisibility
        {
            get
            {
                return _errorMessageVisibility;
            }

            set
            {
                _errorMessageVisibility = value;
                OnPropertyChanged("ErrorMessageVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the upgrade message shown under the companion.
        /// </summary>
        public string CompanionUpgradeMessage
        {
            get
            {
                return _companionUpgradeMessage;
            }

            set
            {
                _companionUpgradeMessage = value;
                OnPropertyChanged("CompanionUpgradeMessage");
            }
        }

        /// <summary>
        /// Gets or sets whether the upgrade message is shown.
        /// </summary>
        public bool CompanionUpgradeMessageVisibility
        {
            get
            {
                return _companionUpgradeMessageVisibility;
            }

            set
            {
                _companionUpgradeMessageVisibility = value;
                OnPropertyChanged("CompanionUpgradeMessageVisibility");
            }
        }

        /// <summary>
        /// Gets or sets whether the companion feature can be chosen (one flag with <see cref="IsCompanionProductSelecatable"/>).
        /// </summary>
        public bool IsCompanionFeatureSelecatable
        {
            get
            {
                return _isSelecatable;
            }

            set
            {
                _isSelecatable = value;
                OnPropertyChanged("IsCompanionFeatureSelecatable");
                OnPropertyChanged("IsCompanionProductSelecatable");
            }
        }

        /// <summary>
        /// Gets or sets whether the companion product can be chosen (one flag with <see cref="IsCompanionFeatureSelecatable"/>).
        /// </summary>
        public bool IsCompanionProductSelecatable
        {
            get
            {
                return IsCompanionFeatureSelecatable;
            }

            set
            {
                IsCompanionFeatureSelecatable = value;
            }
        }

        #endregion

        #region Methods

        private void FeatureViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FeatureViewModel.IsChecked))
            {
                OnPropertyChanged("IsSelected");
            }
        }

        #endregion
    }
}
