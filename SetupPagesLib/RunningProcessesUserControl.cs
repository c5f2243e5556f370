/*
 * Code-behind for the modal page that lists running applications. ShowRunningApps can be called
 * from any thread: it attaches a view model to the most recently constructed control on that
 * control's UI dispatcher and opens the page modally. Retry rescans and, when nothing is left
 * running, completes the view model and closes the modal page. Cancel signals cancellation to any
 * waiter before cancelling the application.
 */
using System;
using System.Windows;
using WixInstallBA;
using System.Windows.Threading;

namespace SetupPagesLib
{
    public partial class RunningProcessesUserControl : UserControlBase
    {
        private RunningAppsViewModel _runningAppsViewModel;
        /// <summary>
        /// Both statics are set by each constructor, so ShowRunningApps targets the last control
        /// created and the dispatcher of the thread that created it.
        /// </summary>
        private static RunningProcessesUserControl s_runningAppView;
        private static Dispatcher s_uiDispatcher;

        public RunningProcessesUserControl()
        {
            InitializeComponent();
            s_uiDispatcher = Dispatcher.CurrentDispatcher;
            s_runningAppView = this;
        }

        private void Retry_Click(object sender, RoutedEventArgs e)
        {
            if (_runningAppsViewModel != null)
            {
                _runningAppsViewModel.ReScan();
                if (_runningAppsViewModel.Applications.Count == 0)
                {
                    _runningAppsViewModel.Complete();
                    ButtonClick_PageChange_ModalBack(this, null, this.RunningProcessesPage);
                }
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (_runningAppsViewModel != null)
            {
                _runningAppsViewModel.Cancel();
            }
            ButtonClick_CancelApplication(sender, e);
        }

        public static void ShowRunningApps(RunningAppsViewModel runningApps)
        {
            // Before any control has been constructed, the call does nothing.
            if (s_runningAppView != null)
            {
                // BeginInvoke queues the work on the UI thread and returns at once, so a
                // background caller is free to go on and call Wait.
                s_uiDispatcher.BeginInvoke((System.Action)(() =>
                    {
                        s_runningAppView._runningAppsViewModel = runningApps;
                        s_runningAppView.DataContext = runningApps;
                        WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(s_runningAppView, null, s_runningAppView.RunningProcessesPage, true);
                    }));
            }
        }
    }
}
