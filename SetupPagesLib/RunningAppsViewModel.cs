/*
 * Holds the list of running applications filled by a scan that the caller supplies, and lets
 * another thread block until the user finishes or cancels. Complete and Cancel store a result and
 * then signal the event that Wait blocks on, so Wait always reads the result set just before the
 * signal.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WixInstallBA;

namespace SetupPagesLib
{
    public class RunningAppsViewModel
    {
        private readonly Action _rescanAction;
        private RunningAppResult _result;
        private ObservableCollection<RunningApp> _runningApps;

        public RunningAppsViewModel(Action rescanAction)
        {
            // Each new instance replaces the static event with an unsignalled one, so a Wait
            // started afterwards blocks until Complete or Cancel is called.
            s_resetEvent = new ManualResetEvent(false);
            _rescanAction = rescanAction;
        }

        public ObservableCollection<RunningApp> Applications
        {
            get
            {
                if (_runningApps == null)
                {
                    _runningApps = new ObservableCollection<RunningApp>();
                }
                return _runningApps;
            }
        }

        public void ReScan()
        {
            try
            {
                // The list is emptied first so the rescan action can fill it from scratch;
                // exceptions from the action are logged, not rethrown.
                Applications.Clear();
                _rescanAction.Invoke();
            }
            catch (Exception ex)
            {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, $"Failed rescan with error {ex}");
            }
        }

        public void Complete()
        {
            _result = RunningAppResult.Completed;
            s_resetEvent.Set();
        }

        public void Cancel()
        {
            _result = RunningAppResult.Cancelled;
            s_resetEvent.Set();
        }

        /// <summary>
        /// The event is manual-reset, so once it is set it stays set, and later calls return the
        /// last stored result at once.
        /// </summary>
        public RunningAppResult Wait()
        {
            s_resetEvent.WaitOne();
            return _result;
        }

        private static ManualResetEvent s_resetEvent = new ManualResetEvent(false);
    }

    public class RunningApp
    {
        public string Name { get; set; }

        public int ProcessId { get; set; }
    }
}
