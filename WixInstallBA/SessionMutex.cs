using System.Threading;

namespace WixInstallBA
{
    /// <summary>
    /// The mutex that lets one instance of the bundle run in the user's session.
    /// </summary>
    public static class SessionMutex
    {
        private static Mutex s_sessionMutex;

        /// <summary>
        /// Gets the bundle's mutex: the first call creates it, owned by the calling thread, and waits while another instance holds it.
        /// </summary>
        /// <returns>The mutex.</returns>
        public static Mutex GetSessionMutex()
        {
            if (s_sessionMutex == null)
            {
                string bundle = WixInstallBA.SetupModel.SafeStringVariable("WixBundleProviderKey").Replace('\\', '_');
                s_sessionMutex = new Mutex(false, @"Local\WixInstallBA_" + bundle);
                try
                {
                    s_sessionMutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                    // The other instance ended without releasing it: the mutex is ours now.
                }
            }

            return s_sessionMutex;
        }
    }
}
