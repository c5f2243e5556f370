using System.ComponentModel;

namespace WixInstallBA
{
    /// <summary>
    /// A dataset offered with the product.
    /// </summary>
    public class DatasetViewModel : SetupNotifyPropertyChanged
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DatasetViewModel"/> class.
        /// </summary>
        /// <param name="featureViewModel">The dataset's feature.</param>
        public DatasetViewModel(FeatureViewModel featureViewModel)
        {
            FeatureViewModel = featureViewModel;
            featureViewModel.PropertyChanged += FeatureViewModel_PropertyChanged;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the dataset's feature.
        /// </summary>
        public FeatureViewModel FeatureViewModel { get; }

        /// <summary>
        /// Gets or sets whether the dataset is chosen: its feature is checked.
        /// </summary>
        public bool IsChecked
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

        #endregion

        #region Methods

        private void FeatureViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FeatureViewModel.IsChecked))
            {
                OnPropertyChanged("IsChecked");
            }
        }

        #endregion
    }
}
