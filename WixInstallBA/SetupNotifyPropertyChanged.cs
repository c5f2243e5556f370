using System.ComponentModel;

namespace WixInstallBA
{
    /// <summary>
    /// Base class of the view models: tells the views when a property changed.
    /// </summary>
    public abstract class SetupNotifyPropertyChanged : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when a property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises <see cref="PropertyChanged"/>.
        /// </summary>
        /// <param name="propertyName">The property that changed.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
