/*
 * Tracks whether an external payload download needs proxy credentials. The constructor logs the
 * registration and subscribes to the ResolveExternalPayload singleton's event. The first time that
 * event fires, the flag is set and change notification is raised so the page can react.
 */
using System;
using System.Threading;
using WixInstallBA;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace SetupPagesLib
{
    public class ProxyAuthenticationViewModel : SetupNotifyPropertyChanged
    {
        private bool _isProxyAuthenticationNeeded;

        public static AutoResetEvent Are = new AutoResetEvent(false);

        public ProxyAuthenticationViewModel()
        {
            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Register callback=ProxyPage");
            ResolveExternalPayload.Instance.ProxyAuthenticationNeeded += ProxyAuthenticationNeededCallBack;
        }

        public bool IsProxyAuthenticationNeeded
        {
            get { return _isProxyAuthenticationNeeded; }
            set
            {
                _isProxyAuthenticationNeeded = value;
            }
        }

        /// <summary>
        /// Later events are ignored while the flag is already set, so the notification fires once
        /// per change from false to true. Clearing the flag through the property setter raises no
        /// notification.
        /// </summary>
        private void ProxyAuthenticationNeededCallBack(object sender, EventArgs e)
        {
            if (IsProxyAuthenticationNeeded)
            {
                return;
            }
            _isProxyAuthenticationNeeded = true;
            OnPropertyChanged("IsProxyAuthenticationNeeded");
        }
    }
}
