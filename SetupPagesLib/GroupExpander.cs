using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SetupPagesLib
{
    /// <summary>
    /// Templated control whose look comes from a default style keyed on this type. The header,
    /// helper and Configure button settings are dependency properties so that style and page
    /// bindings can reach them.
    /// </summary>
    public class GroupExpander : ContentControl
    {
        static GroupExpander()
        {
            // Without this override, the control would pick up the ContentControl style, and none
            // of the properties below would be shown.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GroupExpander), new FrameworkPropertyMetadata(typeof(GroupExpander)));
        }
        /// <summary>
        /// Contains the text that displayed in the Header control.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
        /// <summary>
        /// The CLR wrapper only forwards to GetValue/SetValue. Bindings and styles set the
        /// dependency property directly, so logic added to these accessors would be bypassed.
        /// </summary>
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        /// <summary>
        /// Contains the text that displayed in the Sub-Header control.
        /// </summary>
        public static readonly DependencyProperty SubHeaderProperty =
            DependencyProperty.Register("SubHeader", typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
        public string SubHeader
        {
            get { return (string)GetValue(SubHeaderProperty); }
            set { SetValue(SubHeaderProperty, value); }
        }
        /// <summary>
        /// Contains the text that displayed in when the control is collapsed.
        /// </summary>
        public static readonly DependencyProperty MoreProperty =
            DependencyProperty.Register("More", typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
        /// <summary>
        /// More and Less form a pair: one text is meant for the collapsed state and the other for
        /// the expanded state.
        /// </summary>
        public string More
        {
            get { return (string)GetValue(MoreProperty); }
            set { SetValue(MoreProperty, value); }
        }
        /// <summary>
        /// Contains the text that displayed in when the control is expanded.
        /// </summary>
        public static readonly DependencyProperty LessProperty =
            DependencyProperty.Register("Less", typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
        public string Less
        {
            get { return (string)GetValue(LessProperty); }
            set { SetValue(LessProperty, value); }
        }
        /// <summary>
        /// Contains the text that displayed in the Helper1TextBlock control.
        /// </summary>
        public static readonly DependencyProperty Helper1Property =
            DependencyProperty.Register("Helper1", typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
        public string Helper1
        {
            get { return (string)GetValue(Helper1Property); }
            set { SetValue(Helper1Property, value); }
        }
        /// <summary>
        /// Specifies whether or not the Helper1TextBlock is visible
        /// </summary>
        public static readonly DependencyProperty Helper1VisibilityProperty =
            DependencyProperty.Register("Helper1Visibility", typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
        /// <summary>
        /// This is typed as string rather than Visibility, with an empty-string default. Callers
        /// must set the text form of a visibility value, and an unset property holds no visibility
        /// value at all.
        /// </summary>
        public string Helper1Visibility
        {
            get { return (string)GetValue(Helper1VisibilityProperty); }
            set { SetValue(Helper1VisibilityProperty, value); }
        }
        /// <summary>
        /// Contains the text that displayed in the Helper2TextBlock control.
        /// </summary>
        public static readonly DependencyProperty Helper2Property =
            DependencyProperty.Register("Helper2", typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
        public string Helper2
        {
            get { return (string)GetValue(Helper2Property); }
            set { SetValue(Helper2Property, value); }
        }
        /// <summary>
        /// Specifies whether or not the Helper2TextBlock is visible
        /// </summary>
        public static readonly DependencyProperty Helper2VisibilityProperty =
            DependencyProperty.Register("Helper2Visibility", typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
        public string Helper2Visibility
        {
            get { return (string)GetValue(Helper2VisibilityProperty); }
            set { SetValue(Helper2VisibilityProperty, value); }
        }
        /// <summary>
        /// Contains the text that displayed in the Configure Button
        /// </summary>
        public static readonly DependencyProperty ConfigureContentProperty =
            DependencyProperty.Register("ConfigureContent", typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
        public string ConfigureContent
        {
            get { return (string)GetValue(ConfigureContentProperty); }
            set { SetValue(ConfigureContentProperty, value); }
        }
        /// <summary>
        /// Contains the text that displayed in the ToolTip of the Configure Button
        /// </summary>
        public static readonly DependencyProperty ConfigureToolTipProperty =
           DependencyProperty.Register("ConfigureToolTip", typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
        public string ConfigureToolTip
        {
            get { return (string)GetValue(ConfigureToolTipProperty); }
            set { SetValue(ConfigureToolTipProperty, value); }
        }
        /// <summary>
        /// Specifies whether or not the Configure Button should be Enabled
        /// </summary>
        public static readonly DependencyProperty ConfigureIsEnabledProperty =
           DependencyProperty.Register("ConfigureIsEnabled", typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
        /// <summary>
        /// This is a string, not a bool, and it defaults to an empty string, so an unset value is
        /// neither true nor false.
        /// </summary>
        public string ConfigureIsEnabled
        {
            get { return (string)GetValue(ConfigureIsEnabledProperty); }
            set { SetValue(ConfigureIsEnabledProperty, value); }
        }
        /// <summary>
        /// Specifies the mouse Cursor when over the Configure Button
        /// </summary>
        public static readonly DependencyProperty ConfigureCursorProperty =
          DependencyProperty.Register("ConfigureCursor", typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
        /// <summary>
        /// This is held as cursor text rather than a Cursor object, with an empty default.
        /// </summary>
        public string ConfigureCursor
        {
            get { return (string)GetValue(ConfigureCursorProperty); }
            set { SetValue(ConfigureCursorProperty, value); }
        }
        /// <summary>
        /// Specifies whether or not the Configure Button is visible
        /// </summary>
        public static readonly DependencyProperty ConfigureVisibilityProperty =
          DependencyProperty.Register("ConfigureVisibility", typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
        public string ConfigureVisibility
        {
            get { return (string)GetValue(ConfigureVisibilityProperty); }
            set { SetValue(ConfigureVisibilityProperty, value); }
        }
    }
}
