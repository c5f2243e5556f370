using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WixInstallBAControls
{
    /// <summary>
    /// Base class of the newer setup pages.
    /// </summary>
    public class UserControlBase : WixInstallBA.UserControlBase
    {
        /// <summary>
        /// Asks whether to cancel the setup.
        /// </summary>
        protected void ButtonClick_PageChange_CancelPage(object sender, RoutedEventArgs e)
        {
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Cancel(sender, e);
        }

        /// <summary>
        /// Shows the previous page.
        /// </summary>
        protected void ButtonClick_PageChange_Back(object sender, RoutedEventArgs e)
        {
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChangeBack(sender, e);
        }

        /// <summary>
        /// Shows the next page.
        /// </summary>
        protected void ButtonClick_PageChange_Next(object sender, RoutedEventArgs e)
        {
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChangeNext(sender, e);
        }
    }

    /// <summary>
    /// A button with rounded corners.
    /// </summary>
    public class RoundedButton : Button
    {
    }

    /// <summary>
    /// A check box with rounded corners.
    /// </summary>
    public class RoundedCheckBox : CheckBox
    {
    }

    /// <summary>
    /// A path in a text box and a browse button that raises <see cref="Click"/>.
    /// </summary>
    public class PathSelection : UserControl
    {
        /// <summary>
        /// The path shown and edited.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(PathSelection),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Initializes a new instance of the <see cref="PathSelection"/> class.
        /// </summary>
        public PathSelection()
        {
            var textBox = new TextBox();
            textBox.SetBinding(TextBox.TextProperty, new Binding(nameof(Text)) { Source = this, Mode = BindingMode.TwoWay });
            var button = new Button { Content = "...", MinWidth = 30 };
            button.Click += (sender, e) => Click?.Invoke(sender, e);
            var panel = new Grid();
            panel.ColumnDefinitions.Add(new ColumnDefinition());
            panel.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetColumn(button, 1);
            panel.Children.Add(textBox);
            panel.Children.Add(button);
            Content = panel;
        }

        /// <summary>
        /// Raised when the browse button is clicked; the sender is the button, placed after the text box.
        /// </summary>
        public event RoutedEventHandler Click;

        /// <summary>
        /// Gets or sets the path shown and edited.
        /// </summary>
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }

            set
            {
                SetValue(TextProperty, value);
            }
        }
    }
}
