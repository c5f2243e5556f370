using System;
using System.Windows;
using WixInstallBA;
using System.Windows.Threading;

namespace SetupPagesLib
{
    public partial class RunningProcessesUserControl : UserControlBase
    {
        private RunningAppsViewModel _runningAppsViewModel;
        private static RunningProcessesUserControl s_sRunningAppView;
        private static Dispatcher s_sUIThread;

        public RunningProcessesUserControl()
        {
            InitializeComponent();
            s_sUIThread = Dispatcher.CurrentDispatcher;
            s_sRunningAppView = this;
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
            if (s_sRunningAppView != null)
            {
                s_sUIThread.BeginInvoke((System.Action)(() =>
                    {
                        s_sRunningAppView._runningAppsViewModel = runningApps;
                        s_sRunningAppView.DataContext = runningApps;
                        WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(s_sRunningAppView, null, s_sRunningAppView.RunningProcessesPage, true);
                    }));
            }
        }
    }
}
