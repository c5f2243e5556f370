using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using WixInstallBA;
using SetupPagesLib.Properties;

namespace EllipsePathControl
{
    /// <summary>
    /// TextBox that shows LongText shortened with "…" to fit its width while it has no keyboard
    /// focus. The fitting length is found by a binary search that advances one step per
    /// LayoutUpdated pass, because only a real layout pass reports the width of the current text.
    /// </summary>
    public class TextBoxWithEllipsis : TextBox
    {
        // width of the font is variable-width, so you can't interpolate off them plus there is no right
        // way to keep the ellipsis in the middle.

        // binary search over "last width" that didn't fit, and "fit" that did.
        // We have to keep two numbers and search over values "between" with a div/2 because the ones
        // just above or below may overrun in situations like "iii" vs "www"
        private int _lastFitLen = 0; // maximum length that we know fits
        /// <summary>
        /// The search always keeps _lastFitLen &lt;= _curLen &lt;= _lastLongLen, and it stops once
        /// the midpoint of the two bounds equals _curLen.
        /// </summary>
        private int _lastLongLen; // minimum length that wound not fit (or long length)

        private int _curLen; // current length that we're trying.

        private bool _useLongTextForToolTip;
        private EllipsisPlacement _placement;

        private String _setPathFromWixProp;

        internal bool _isUSerConfiguration;
        internal bool _isDeliveredConfiguration;

        private bool _externalChange = true; // whether the layout system has inputed
        private bool _internalEnabled = true; // whether we're generating our own text because we don't have focus.
        // Length might be dynamic. Use LongText when it's [shortened], unless we have focus.
        private String _longText = String.Empty;
        // enabled by User (hopefully)
        private bool _externalEnabled = true;

        // String which give the name of the property which was set in the previous setup when user configuration is there.
        private String _setOldConfigProperty = string.Empty;
        // String which give the name of the property which is set from blanket, when there no existing user configuration.
        private String _setWixProperty = String.Empty;
        // String which give the name of the property holding a path that must not be chosen as configuration directory.
        private String _blackListedProperties = String.Empty;
        public TextBoxWithEllipsis()
        {
            // The field initialisers run before this body, so PrepareForLayout called from these
            // setters already sees a non-null _longText.
            IsEllipsisEnabled = true;
            UseLongTextForToolTip = true;
            FudgePix = 3; // if we overshoot by less than this, ignore it.
            _placement = EllipsisPlacement.Center;
            _internalEnabled = true;

            LayoutUpdated += TextBoxWithEllipsis_LayoutUpdated;
            SizeChanged += TextBoxWithEllipsis_SizeChanged;
        }
        public String LongText {
            get { return _longText; }
            set
            {
                // Null is stored as empty so Length and Substring in the search never see null.
                _longText = value ?? String.Empty;
                PrepareForLayout();
            }
        }

        public EllipsisPlacement EllipsisPlacement {
            get { return _placement; }
            set {
                if (_placement != value) {
                    _placement = value;
                    if (DoEllipsis) {
                        PrepareForLayout();
                    }
                }
            }
        }
        public bool IsEllipsisEnabled {
            get { return _externalEnabled; }
            set {
                _externalEnabled = value;
                PrepareForLayout();
                if (DoEllipsis) {

                    // Runs the first search step now instead of waiting for the next layout pass.
                    TextBoxWithEllipsis_LayoutUpdated(this, EventArgs.Empty);
                }
            }
        }

        public bool UseLongTextForToolTip {
            get { return _useLongTextForToolTip; }
            set {
                if (_useLongTextForToolTip != value) {
                    _useLongTextForToolTip = value;
                    if (value) {
                        // Sets the tooltip only when the text overflows or is already shortened.
                        if (ExtentWidth > ViewportWidth || Text != _longText) {
                            ToolTip = _longText;
                        }
                    }
                    else {
                        // Clears the tooltip only if it is the one this control set.
                        if (_longText.Equals(ToolTip)) {
                            ToolTip = null;
                        }
                    }
                }
            }
        }
        public double FudgePix { get; set; }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Our own SetText clears _externalChange, so shortened text is never taken as the new
            // long text, never validated and never raises TextChanged to handlers.
            if (_externalChange) {
                _longText = Text ?? String.Empty;
                if (UseLongTextForToolTip) {
                    ToolTip = _longText;
                }

                // Validation runs on the full text before PrepareForLayout may replace the
                // displayed text.
                ValidateDirPath(Text);

                PrepareForLayout();
                base.OnTextChanged(e);
            }
        }

        protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // While focused, the full text is shown for editing and the search is switched off.
            // The flag is cleared before SetText so the layout pass caused by SetText does not
            // shorten the text again.
            _internalEnabled = false;
            SetText(_longText);
            base.OnGotKeyboardFocus(e);
        }
        protected override void OnLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            _internalEnabled = true;
            PrepareForLayout();
            base.OnLostKeyboardFocus(e);
        }

        private void SetText(string text) {
            if (Text != text) {
                _externalChange = false;
                this.Text = text;
                _externalChange = true;

            }
        }
        /// <summary>
        /// Resets the search to the bounds [0, Length] and shows the full text, so the next layout
        /// pass first measures the whole string. If the full text fits, the search ends at once.
        /// </summary>
        private void PrepareForLayout()
        {
            _lastFitLen = 0;
            _lastLongLen = _longText.Length;
            _curLen = _longText.Length;
            SetText(_longText);
        }
        void TextBoxWithEllipsis_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (DoEllipsis) {

                // Only a width change can change how much text fits.
                if (e.NewSize.Width != e.PreviousSize.Width) {
                    PrepareForLayout();
                }
            }
        }

        private bool DoEllipsis
        {
            get { return IsEllipsisEnabled && _internalEnabled; }
        }
        void TextBoxWithEllipsis_LayoutUpdated(object sender, EventArgs e)
        {
            if (DoEllipsis) {
                // An overshoot of up to FudgePix pixels still counts as fitting.
                if (ViewportWidth + FudgePix < ExtentWidth) {
                    _lastLongLen = _curLen; // it didn't fit - try it next time
                } else {
                    _lastFitLen = _curLen; // it did fit - try again to see if it would also fit.                
                }
                // Example with Length 40 when the full text does not fit: long=40, fit=0, next=20.
                // If 20 fits, fit=20 and next=30. Each SetText triggers another layout pass, and
                // the search ends when next repeats _curLen. If the last try overflowed, one more
                // step falls back to _lastFitLen.
                int next = (_lastFitLen + _lastLongLen) / 2;
                if (_curLen == next) {
                    // done
                    if (UseLongTextForToolTip) {
                        if (Text == _longText) {
                            ToolTip = null;
                        }
                        else {
                            ToolTip = _longText;
                        }
                    }
                    return;
                }
                else {
                    _curLen = next;
                    CalcText();
                }
            }
            else if (UseLongTextForToolTip) {
                if (ViewportWidth < ExtentWidth) {
                    ToolTip = _longText;
                }
                else {
                    ToolTip = null;
                }
            }
        }

        private void CalcText()
        {
            switch (_placement) {
                case EllipsisPlacement.Right:
                    SetText(_longText.Substring(0, _curLen)+ "…");
                    break;
                case EllipsisPlacement.Center:
                    // _curLen counts the kept characters without "…". For example, 9 keeps 4 from
                    // the start and 5 from the end.
                    var toleft = _curLen / 2;
                    var toright = _curLen - toleft;
                    SetText(_longText.Substring(0, toleft) + "…" + _longText.Substring(_longText.Length - toright));
                    break;
                case EllipsisPlacement.Left:
                    var start = _longText.Length - _curLen;
                    SetText("…"+_longText.Substring(start));
                    break;
                default:
                    // Only the three placements are handled; any other enum value throws here.
                    throw new Exception("Unexpected switch value: " + _placement);
            }
        }
        /// <summary>
        /// Get/SET property which is used to store the value of the change is required.
        /// </summary>
        public String SetOldConfigProperty { get { return _setOldConfigProperty; } set { _setOldConfigProperty = value; } }
        /// <summary>
        /// Get/SET property which is used to store the value of the change is required.
        /// </summary>
        public String SetWixProperty { get { return _setWixProperty; } set { _setWixProperty = value; } }

        public String SetPathFromWixProp {
            set {
                // The assigned value is not used. The path is read from the bundle variable named
                // by SetOldConfigProperty or SetWixProperty, and assigning Text runs it through
                // OnTextChanged and ValidateDirPath.
                Text = WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable(IsUserConfiguration ? SetOldConfigProperty : SetWixProperty);
                _setPathFromWixProp = Text;
            }
        }
        /// <summary>
        /// Check if the user configuration is loaded.
        /// </summary>
        internal bool IsUserConfiguration { 
            get { 
                return _isUSerConfiguration; 
            } 
            set { 
                _isUSerConfiguration = value; 
            } 
        }
        /// <summary>
        /// Check to verify if the delivered configuration is present.
        /// </summary>
        internal bool IsDeliveredConfiguration { 
            get { 
                return _isDeliveredConfiguration; 
            } 
            set { 
                _isDeliveredConfiguration = value; 
            } 
        }
        /// <summary>
        /// Get / Set the name of the property holding a path that must not be chosen in case of Delivered Configuration Mode.
        /// </summary>
        public String BlackListedProperties { get { return _blackListedProperties; } set { _blackListedProperties = value; } }
        public bool InvalidPath { get; private set; }
        /// <summary>
        /// Sets InvalidPath using one of three rule sets: user configuration, delivered
        /// configuration, or plain install directory. Error text goes to the view model, and a
        /// valid full path is written to the SetWixProperty variable.
        /// </summary>
        public void ValidateDirPath(String text)
        {
            String errorString = String.Empty;
            // This branch sets no error text in the view model.
            if (IsUserConfiguration) {
                if (!CheckIfUserConfigurationPathIsValid(text)) {
                    InvalidPath = true;
                    return;
                }
            }
            else if (IsDeliveredConfiguration)    //validation check for the valid drive letter
            {
                if (!WixInstallBA.WixInstallBA.CheckIfLocalFullPathIsValid(text, ref errorString)) {
                    InvalidPath = true;
                    WixInstallBA.WixInstallBA.SetupViewModel.InvalidConfigDirDirectoryText = errorString;
                    return;
                }
                else if (ComparePaths(text, WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable(BlackListedProperties))) {
                    InvalidPath = true;
                    WixInstallBA.WixInstallBA.SetupViewModel.InvalidConfigDirDirectoryText = SetupPagesLib.Properties.Resources.ErrorText_BlackListedConfigurationDir;
                    return;
                }
            }
            else if (!WixInstallBA.WixInstallBA.CheckIfLocalFullPathIsValid(text, ref errorString)) {
                InvalidPath = true;
                WixInstallBA.WixInstallBA.SetupViewModel.InvalidInstallDirProgramFilesDirectoryText = errorString;
                return;
            }
            
            InvalidPath = false;
            if (!IsUserConfiguration) {
                if (IsDeliveredConfiguration) {
                    WixInstallBA.WixInstallBA.SetupViewModel.InvalidConfigDirDirectoryText = String.Empty;
                }
                else {
                    WixInstallBA.WixInstallBA.SetupViewModel.InvalidInstallDirProgramFilesDirectoryText = String.Empty;
                }
            }

            // Text containing "…" is never stored, and the variable is written only when its value
            // would change.
            if (!text.Contains("…") && !WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable(SetWixProperty).Equals(text)) {
                WixInstallBA.WixInstallBA.SetupModel.SetStringVariable(SetWixProperty, text);
            }
        }

        /// <summary>
        /// Paths are equal after full-path expansion, trailing separators trimmed, ignoring case.
        /// For example, "C:\Data\" and "c:\data" match. Empty input or any exception gives false.
        /// </summary>
        private Boolean ComparePaths(String path1, String path2) {
            try {
                if (String.IsNullOrEmpty(path1) || String.IsNullOrEmpty(path2)) {
                    return false;
                }
                // Unequal lengths cannot compare equal, so the case-insensitive comparison is
                // skipped.
                if (Path.GetFullPath(path1).TrimEnd(Path.DirectorySeparatorChar).Length != Path.GetFullPath(path2).TrimEnd(Path.DirectorySeparatorChar).Length) { //If length of two paths is not equal,there is no point in comparing the string present in paths.
                    return false;
                }
                return String.Compare(Path.GetFullPath(path1).TrimEnd(Path.DirectorySeparatorChar), Path.GetFullPath(path2).TrimEnd(Path.DirectorySeparatorChar), StringComparison.InvariantCultureIgnoreCase) == 0;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Accepted: text starting with "\" and UNC URIs, with no further checks. Otherwise the
        /// path must be rooted, its root must exist, and the rest must not contain &lt;&gt;:"/|?*
        /// or a doubled backslash. Any "%" is rejected, and any exception, including null text,
        /// gives false.
        /// </summary>
        private bool CheckIfUserConfigurationPathIsValid(String text)
        {
            try {
                if (text.Contains("%")) {
                    return false;
                }
                else if (text.StartsWith(@"\")) {
                    return true;
                }
                try {
                    // Relative paths make the Uri constructor throw; that is swallowed so the
                    // rooted-path checks still run.
                    Uri myUri = new Uri(text);
                    if (myUri.IsUnc) {
                        return true;
                    }
                } catch { }
                if (!Path.IsPathRooted(text)) {
                    return false;
                }
                else {
                    String root = Path.GetPathRoot(text);
                    if (String.IsNullOrEmpty(root)) {
                        return false;
                    }
                    else {
                        if (!Directory.Exists(root)) {
                            return false;
                        }
                    }

                    var characterToSkip = new List<string>() { "<", ">", ":", "\"", "/", "|", "?", "*", @"\\" };
                    var pathToValidate = text.ToLower().Substring(root.Length);
                    if (root.Length < 1 || characterToSkip.Any(pathToValidate.Contains)) {
                        return false;
                    }
                }
            } catch {
                return false;
            }
            return true;
        }

    }
}
