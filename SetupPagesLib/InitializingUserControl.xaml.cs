/*
 * Code-behind for a page with no logic of its own: the constructor only loads the XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Controls;
using WixInstallBA;

namespace SetupPagesLib
{
    /// <summary>
    /// Interaction logic for InitializingUserControl.xaml
    /// </summary>
    public partial class InitializingUserControl : UserControlBase
    {
        public InitializingUserControl()
        {
            InitializeComponent();
        }
    }
}
