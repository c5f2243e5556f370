/*
 * Shows a modal proxy-credentials page when payload resolution reports that proxy authentication
 * is needed, and retries the connection with the entered credentials. ProxyAuthenticationNeeded,
 * used as the DataContext, listens to ResolveExternalPayload.Instance and raises a change on its
 * flag. A binding carries that change into ProxySettingsNeededProperty, whose changed callback
 * waits for the progress page and then opens the modal. A successful retry signals the static
 * AutoResetEvent and closes the modal.
 */
using System;
using System.Net;
using System.Threading;
using System.Windows;
using WixInstallBA;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows.Data;

namespace SetupPagesLib
{
    /// <summary>
    /// Interaction logic for ProxySettingsUserControl.xaml
    /// </summary>
    public partial class ProxySettingsUserControl : UserControlBase
    {
        /// <summary>
        /// The changed callback matters here, not the stored value: any value change on this
        /// property displays the proxy page.
        /// </summary>
        public static readonly DependencyProperty ProxySettingsNeededProperty =
            DependencyProperty.Register(nameof(IsProxyAuthenticationNeededProperty), typeof(object),
                typeof(ProxySettingsUserControl), new PropertyMetadata(null, IsProxyAuthenticationNeededChangedCallBack));
        
        public new object IsProxyAuthenticationNeededProperty
        {
            get => GetValue(ProxySettingsNeededProperty);
            set => SetValue(ProxySettingsNeededProperty, value);
        }

        public ProxySettingsUserControl()
        {
            InitializeComponent();
            DataContext = new ProxyAuthenticationNeeded();
            var path = new PropertyPath(nameof(ProxyAuthenticationNeeded.IsProxyAuthenticationNeeded));
            // Binding to the DataContext instance connects the flag's change notification to the
            // dependency property, so ProxyAuthenticationNeededCallBack ends in
            // IsProxyAuthenticationNeededChangedCallBack.
            var binding = new Binding {Path = path, Source = DataContext};
            SetBinding(ProxySettingsNeededProperty, binding);
        }

        private void ResolveSourceFailed(object sender, EventArgs e)
        {
            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "ProxySettingsPage::ResolveSourceFailed Failed to resolve source");
            // Returns early when the page is already showing, so the modal is not opened a second
            // time.
            if (ProxySettingsPage.Visibility == Visibility.Visible)
                return;
            
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(null, null, ProxySettingsPage, false);
        }

        private void ButtonClick_RetryConnection(object sender, RoutedEventArgs e)
        {
            try
            {
                var credential = new NetworkCredential(ProxyUserName.Text, ProxyPassword.Password);
                ResolveExternalPayload.Instance.TryBuddiConnection(credential);
                // When the retry returns without throwing but IsInternet is false, the page stays
                // as it is and shows no message.
                if (ResolveExternalPayload.Instance.IsInternet)
                {
                    ProxyAuthenticationNeeded.Are.Set();
                    WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_ModalBack(sender, e, ProxySettingsPage,true);
                }
            }
            catch (Exception ex)
            {
                (ex as WebException)?.Response?.Dispose();
                // After a failure the password is cleared and the retry message is shown, so the
                // user enters the credentials again.
                ProxyPassword.Password = string.Empty;
                ProxyCredentialsRetryMessage.Visibility = Visibility.Visible;
            }
        }
        
        private static void CheckAndWaitForProgressPageAsLastPage()
        {
            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Wait for CheckAndWaitForProgressPageAsLastPage");
            // Polls up to 5000 times with a sleep of at least 1 ms on each pass, so the wait is
            // capped at roughly five seconds or more, and it blocks the calling thread throughout.
            var limit = 5000u;
            var counter = 0u;
            while (true)
            {
                counter++;
                // If either page is null the method returns at once, skipping the completion log.
                if (WixInstallBA.WixInstallBA.SetupView.ProgressPage == null || WixInstallBA.WixInstallBA.SetupView.CurrentPage == null)
                    return;
                if ((WixInstallBA.WixInstallBA.SetupView.CurrentPage.Name == WixInstallBA.WixInstallBA.SetupView.ProgressPage.Name) || counter > limit)
                    break;
                Thread.Sleep(1);
            }
            
            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Wait Completed for CheckAndWaitForProgressPageAsLastPage");
        }

        private static void IsProxyAuthenticationNeededChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var proxySettingsUserControl = d as ProxySettingsUserControl;
            
            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Display Page="+nameof(ProxySettingsPage));
            if (WixInstallBA.WixInstallBA.SetupView != null && proxySettingsUserControl != null)
            {
                // The wait ends when the progress page is current, on timeout, or when either page
                // is null; the modal is opened in every one of these cases.
                CheckAndWaitForProgressPageAsLastPage();
                WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(null,null, proxySettingsUserControl.ProxySettingsPage, false);
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Display called Page="+nameof(ProxySettingsPage));
            }
            else
            {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Cannot Display Page="+nameof(ProxySettingsPage));
            }
        }

    }

    class ProxyAuthenticationNeeded : SetupNotifyPropertyChanged
    {
        private bool _isProxyAuthenticationNeeded;

        public bool IsProxyAuthenticationNeeded
        {
            get => _isProxyAuthenticationNeeded; 
            set => _isProxyAuthenticationNeeded = value;
        }
        
        /// <summary>
        /// Shared by all instances; a successful retry sets it, releasing one thread waiting on it
        /// if there is one.
        /// </summary>
        public static AutoResetEvent Are = new AutoResetEvent(false);

        /// <summary>
        /// Registers the proxy authentication needed    
        /// </summary>
        public ProxyAuthenticationNeeded()
        {
            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Register callbak=ProxySettingsPage");
            ResolveExternalPayload.Instance.ProxyAuthenticationNeeded += ProxyAuthenticationNeededCallBack;
        }
        
        /// <summary>
        /// When proxy authentiation is required this method updates the UI
        /// </summary>
        private  void ProxyAuthenticationNeededCallBack(object sender, EventArgs e)
        {
            // Only the first notification raises the change; later ones return while the flag is
            // still true.
            if (IsProxyAuthenticationNeeded)
                return;
            _isProxyAuthenticationNeeded = true;
            OnPropertyChanged(nameof(IsProxyAuthenticationNeeded));
        }

    }
}
