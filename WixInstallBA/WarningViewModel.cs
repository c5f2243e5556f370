namespace WixInstallBA
{
    /// <summary>
    /// The warning of a package that waits for the user on the warning page; one for the whole run.
    /// </summary>
    public class WarningViewModel : SetupNotifyPropertyChanged
    {
        #region Fields

        private string _message = string.Empty;
        private bool _resultIsPending;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the warning's text.
        /// </summary>
        public string Message
        {
            get
            {
                return _message;
            }

            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        /// <summary>
        /// Gets or sets whether the engine still waits for the user.
        /// </summary>
        public bool ResultIsPending
        {
            get
            {
                return _resultIsPending;
            }

            set
            {
                _resultIsPending = value;
                OnPropertyChanged("ResultIsPending");
            }
        }

        #endregion
    }
}
