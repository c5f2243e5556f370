namespace WixInstallBA
{
    /// <summary>
    /// A warning of a package that waits for the user on the warning page.
    /// </summary>
    public class WarningViewModel : SetupNotifyPropertyChanged
    {
        private bool _resultIsPending = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="WarningViewModel"/> class.
        /// </summary>
        /// <param name="message">The warning's text.</param>
        public WarningViewModel(string message)
        {
            Message = message;
        }

        /// <summary>Gets the warning's text.</summary>
        public string Message { get; }

        /// <summary>Gets or sets whether the engine still waits for the user.</summary>
        public bool ResultIsPending
        {
            get { return _resultIsPending; }
            set { _resultIsPending = value; OnPropertyChanged(nameof(ResultIsPending)); }
        }
    }
}
