using System;
using System.Net;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace WixInstallBA
{
    /// <summary>
    /// Downloads of the bundle's external payloads through the system proxy, asking for the proxy's credentials when it wants them.
    /// </summary>
    public class ResolveExternalPayload
    {
        #region Fields

        private string _downloadSource;
        private NetworkCredential _credential;

        #endregion

        #region Constructors

        private ResolveExternalPayload()
        {
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when the proxy refuses the download until it gets credentials.
        /// </summary>
        public event EventHandler ProxyAuthenticationNeeded;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the one instance that resolves the bundle's external payloads.
        /// </summary>
        public static ResolveExternalPayload Instance { get; } = new ResolveExternalPayload();

        /// <summary>
        /// Gets whether the last request was answered.
        /// </summary>
        public bool IsInternet { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Requests the download source again, with the user's credential for the proxy.
        /// </summary>
        /// <param name="credential">The user's credential.</param>
        /// <exception cref="WebException">The request was refused.</exception>
        public void TryBuddiConnection(NetworkCredential credential)
        {
            // Request throws on a refusal before the credential is stored, so a refused credential
            // is never reused for later payloads.
            Request(_downloadSource, credential);
            _credential = credential;
        }

        /// <summary>
        /// Handles the engine's ResolveSource: when the proxy wants credentials, asks for them and downloads with them.
        /// </summary>
        internal void ResolveSource(object sender, ResolveSourceEventArgs e)
        {
            // With no download source, this returns and leaves e.Result as the engine set it.
            if (string.IsNullOrEmpty(e.DownloadSource))
            {
                return;
            }

            // This is kept so that TryBuddiConnection can retry the same address once the user
            // gives a credential.
            _downloadSource = e.DownloadSource;
            try
            {
                Request(_downloadSource, _credential);
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
            {
                ex.Response.Dispose();
                WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "The proxy wants credentials for " + _downloadSource);
                // With no handler there is nobody to ask. The method returns without setting
                // Result.Download.
                if (ProxyAuthenticationNeeded == null)
                {
                    return;
                }

                ProxyAuthenticationNeeded(this, EventArgs.Empty);
                // This blocks the engine's thread until the credential page signals. Afterwards
                // e.Result becomes Download whether or not a credential was stored.
                SetupPagesLib.ProxyAuthenticationNeeded.Are.WaitOne();
            }
            catch (WebException ex)
            {
                // Any other failure, including one with no response, leaves e.Result as the engine
                // set it.
                WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Failed to reach " + _downloadSource + ": " + ex.Message);
                return;
            }

            // Without a credential, the engine's download source is not changed.
            if (_credential != null)
            {
                WixInstallBA.SetupModel.Engine.SetDownloadSource(e.PackageOrContainerId, e.PayloadId, e.DownloadSource, _credential.UserName, _credential.Password);
            }

            e.Result = Result.Download;
        }

        private void Request(string address, NetworkCredential credential)
        {
            // This is reset first, so any exception thrown below leaves it false.
            IsInternet = false;
            var request = (HttpWebRequest)WebRequest.Create(address);
            // HEAD only tests that the address answers; no payload body is fetched.
            request.Method = "HEAD";
            request.Proxy = WebRequest.GetSystemWebProxy();
            // With no credential yet, the proxy gets the process's default credentials.
            request.Proxy.Credentials = credential ?? CredentialCache.DefaultCredentials;
            try
            {
                request.GetResponse().Dispose();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response && response.StatusCode != HttpStatusCode.ProxyAuthenticationRequired)
            {
                // The server answered, with an error of its own.
                response.Dispose();
            }

            // This is reached on a success, or on any HTTP answer other than 407. A 407, or a
            // failure without a response, throws before it.
            IsInternet = true;
        }

        #endregion
    }
}
