/*
 * Shows a modal warning page when a warning view model with a pending result is bound, and holds
 * the bootstrapper's progress callbacks while that page is visible. A DataContext change binds two
 * dependency properties to the setup view model's warning data; their change callbacks navigate
 * into the modal page and back out again, but only in full display mode. Showing or hiding the
 * page resets or sets a static ManualResetEvent, and the Progress, ExecuteProgress and
 * ExecuteMsiMessage handlers wait on it until the page is hidden. Because the event is static,
 * every instance shares one gate.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WixInstallBA;


namespace SetupPagesLib
{
    public partial class WarningUserControl
    {
        #region Fields

        /// <summary>
        /// Created signaled, so callbacks pass straight through until the warning page first
        /// becomes visible.
        /// </summary>
        private static readonly ManualResetEvent s_resetWarningHoldProgressEvent = new ManualResetEvent(true);
        #endregion
        /// <summary>
        /// Page that was current when the warning opened; the Done button navigates back to it, and
        /// it stays null if the warning was never opened through the view model callback.
        /// </summary>
        private Grid _parentPage;
        public static readonly DependencyProperty WarningUserControlProperty = DependencyProperty.Register(
            "WarningViewModel",
            typeof(WarningViewModel),
            typeof(WarningUserControl),
            new PropertyMetadata(null, IsWarningViewModelSetCallBack));

        /// <summary>
        /// Defaults to true, so the closing callback does nothing until the bound value actually
        /// becomes false.
        /// </summary>
        public static readonly DependencyProperty WarningUserControlResultProperty = DependencyProperty.Register(
            "ResultIsPending",
            typeof(bool),
            typeof(WarningUserControl),
            new PropertyMetadata(true, IsResultValueChanged));

        #region Constructors
        /// <summary>
        /// Each engine callback stops here while the warning is shown, which pauses installation
        /// progress until the user answers.
        /// </summary>
        private void BootstrapperApplication_Progress(object sender, ProgressEventArgs e)
        {
            WaitForCancelPageSelection();
        }

        private void BootstrapperApplication_ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            WaitForCancelPageSelection();
        }

        private void BootstrapperApplication_ExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            WaitForCancelPageSelection();
        }

        public WarningUserControl()
        {
            InitializeComponent();
            // The subscriptions are made once per instance at construction, so each live instance
            // adds its own wait to every callback.
            WixInstallBA.WixInstallBA.SetupModel.BootstrapperApplication.Progress += BootstrapperApplication_Progress;
            WixInstallBA.WixInstallBA.SetupModel.BootstrapperApplication.ExecuteProgress += BootstrapperApplication_ExecuteProgress;
            WixInstallBA.WixInstallBA.SetupModel.BootstrapperApplication.ExecuteMsiMessage += BootstrapperApplication_ExecuteMsiMessage;
        }

        #endregion

        #region Methods

        private void WarningPage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The first binding reads WarningViewModel from whatever object is the DataContext, so
            // it works with any type that exposes that property.
            var pathWarning = new PropertyPath("WarningViewModel");
            var bindingWarning = new Binding
            {
                Path = pathWarning,
                Source = DataContext
            };

            SetBinding(WarningUserControlProperty, bindingWarning);

            var pathResultPending = new PropertyPath("ResultIsPending");
            var viewModelDataContext = DataContext as SetupViewModel;
            if (viewModelDataContext == null)
            {
                return;
            }

            // Source is the WarningViewModel object present right now, so ResultIsPending keeps
            // tracking that instance even if the property is later given a new object.
            var bindingResultPending = new Binding
            {
                Path = pathResultPending,
                Source = viewModelDataContext.WarningViewModel,
            };

            SetBinding(WarningUserControlResultProperty, bindingResultPending);
        }

        /// <summary>
        /// Opens the warning only when the new value is a non-null view model whose result is still
        /// pending and the UI runs in full display; the current page is recorded first so it can be
        /// returned to.
        /// </summary>
        private static void IsWarningViewModelSetCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = e.NewValue as WarningViewModel;
            if (viewModel == null || !viewModel.ResultIsPending)
            {
                return;
            }

            if (WixInstallBA.WixInstallBA.SetupModel.Display != Display.Full)
                return;

            if (d is WarningUserControl warning)
            {
                warning._parentPage = WixInstallBA.WixInstallBA.SetupView.CurrentPage;
                WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(warning, new RoutedEventArgs(), warning.WarningPage, false);
            }
        }
        private static void IsResultValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null new value is treated as still pending; only an actual change to false closes
            // the page.
            if ((bool)(e.NewValue ?? true))
            {
                return;
            }

            if (WixInstallBA.WixInstallBA.SetupModel.Display != Display.Full)
                return;

            // Navigating back is skipped when the control is not on screen, which avoids leaving a
            // page that was never shown.
            if (d is WarningUserControl warning && warning.IsVisible)
            {
                WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_ModalBack(warning, new RoutedEventArgs(), warning.WarningPage, true);
            }
        }

        private void Button_Click_WarningPageDone(object sender, RoutedEventArgs e)
        {
            if (WarningPage.IsVisible)
            {
                WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(sender, e, this._parentPage, true);
            }
        }

        private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Cancel(sender, e);
        }

        /// <summary>
        /// Visibility drives the gate: showing the page resets the event so callbacks block, and
        /// hiding it sets the event to release them.
        /// </summary>
        private void WarningPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if ((bool)e.NewValue)
                {
                    WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Set WaitWarningStart for User to select Warning Option");
                    s_resetWarningHoldProgressEvent.Reset();
                }
                else
                {
                    WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Set WaitWarningComplete for User to select Warning Option");
                    s_resetWarningHoldProgressEvent.Set();
                }
            }
            catch
            {
                // On any failure the gate is opened so engine callbacks are not left blocked
                // forever.
                s_resetWarningHoldProgressEvent.Set();
            }
        }

        private void WaitForCancelPageSelection()
        {
            var sw = new Stopwatch();
            sw.Reset();
            if (sw.IsRunning)
            {
                sw.Stop();
            }

            // Visibility is read through the page's dispatcher because the control belongs to the
            // UI thread; if it is Visible but the gate is already set, WaitOne returns at once.
            if (WarningPage.Dispatcher.Invoke(() => WarningPage.Visibility) == Visibility.Visible)
            {
                sw.Start();
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "WaitWarningStarted");
                // Waits with no timeout; only hiding the page, or a failure in the visibility
                // handler, releases it.
                s_resetWarningHoldProgressEvent.WaitOne();
            }

            // The stopwatch runs only when a wait happened, so the elapsed time is logged just for
            // real waits.
            if (sw.IsRunning)
            {
                sw.Stop();
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, $"WaitWarningCompleted : {sw.ElapsedMilliseconds}ms");
            }
        }
        #endregion
    }
}
