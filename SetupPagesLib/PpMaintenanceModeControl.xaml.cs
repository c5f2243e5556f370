using System;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows;
using System.Windows.Controls;

namespace SetupPagesLib
{
    /// <summary>
    /// Interaction logic once the user has completed installation
    /// </summary>
    public partial class MaintenanceUserControl : WixInstallBA.UserControlBase
    {
        #region MaintenanceActions
        /// <summary>
        /// Actions that already name a maintenance operation. Both the page routing and the
        /// planned-action callbacks test against this set.
        /// </summary>
        static readonly LaunchAction[] s_maintenanceActions = {
            LaunchAction.Repair,
            LaunchAction.Uninstall,
            LaunchAction.Modify
            };
        #endregion
        #region Dependancy Properties
        /// <summary>
        /// These fields are static because DependencyProperty.Register throws if the same name is
        /// registered twice for one owner type.
        /// </summary>
        private static DependencyProperty s_maintenanceUserControlInstallStateProperty = null;
        private static DependencyProperty s_maintenanceUserControlPlannedActionProperty = null;
        private static DependencyProperty s_maintenanceUserControlActionModifiedProperty = null;
        #endregion
        /// <summary>
        /// Constructor, initialize component and register dependancy properties to observe
        /// </summary>
        public MaintenanceUserControl()
        {
            InitializeComponent();

            // Uses ??= because every instance runs this constructor. Without it, a second control
            // would register the same names again and throw.
            s_maintenanceUserControlInstallStateProperty ??= DependencyProperty.Register("InstallState",
                typeof(WixInstallBA.InstallState), typeof(MaintenanceUserControl),
                new PropertyMetadata(WixInstallBA.InstallState.Initializing, new PropertyChangedCallback(IsMaintenanceModeOccurredCallback)));

            s_maintenanceUserControlPlannedActionProperty ??= DependencyProperty.Register("PlannedAction",
                typeof(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction), typeof(MaintenanceUserControl),
                new PropertyMetadata(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Unknown,new PropertyChangedCallback(IsPlannedActionChangeOccurredCallBack)));

            s_maintenanceUserControlActionModifiedProperty ??= DependencyProperty.Register("MaintenanceModeAction", 
                typeof(String),typeof(MaintenanceUserControl),new PropertyMetadata(String.Empty,new PropertyChangedCallback(IsActionModifiedChangeOccurredCallBack)));
        }

        /// <summary>
        /// Invoked when the data context of the Maintenance Page user control is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MaintenancePage_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Set the attached property to observe to the new view's name
            var binding = new System.Windows.Data.Binding() { Path = new PropertyPath("InstallState"), Source = this.DataContext };
            // Only InstallState is bound up front. The other two bindings are added once
            // InstallState reaches Installed.
            this.SetBinding(s_maintenanceUserControlInstallStateProperty, binding);
        }

        /// <summary>
        /// Invoked when a property changed of maintenance setup page view model
        /// </summary>
        /// <param name="d">The Maintenance Page User Control</param>
        /// <param name="e">The event arguments of dependancy property changes within the Maintenance Page View Model</param>
        private static void IsMaintenanceModeOccurredCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MaintenanceUserControl userControl = d as MaintenanceUserControl;
            WixInstallBA.SetupViewModel viewModel = null;
            // The view model is assigned inside the condition. Any other data context type ends
            // the callback.
            if (userControl == null || (viewModel = userControl.DataContext as WixInstallBA.SetupViewModel) == null)
            {
                return;
            }

            // Acts only after installation has completed and the main view exists.
            if (WixInstallBA.WixInstallBA.SetupView == null || (viewModel.InstallState != WixInstallBA.InstallState.Installed))
            {
                return;
            }

            // Routes to the Maintenance sequence only when the launch command did not already ask
            // for repair, uninstall or modify.
            if (!s_maintenanceActions.Contains<LaunchAction>(WixInstallBA.WixInstallBA.SetupModel.Command.Action))
            {
                WixInstallBA.WixInstallBA.SetupView.UpdateCurrentPageAndUISequence("Maintenance");
            }

            // These bindings are created here so that their callbacks cannot fire before the
            // product is installed. Each later change to Installed rebinds them.
            var plannedActionBinding = new System.Windows.Data.Binding() { Path = new PropertyPath("PlannedAction"), Source = userControl.DataContext };
            userControl.SetBinding(s_maintenanceUserControlPlannedActionProperty, plannedActionBinding);

            var actionChangeStatusBinding = new System.Windows.Data.Binding() { Path = new PropertyPath("MaintenanceModeAction"), Source = userControl.DataContext };
            userControl.SetBinding(s_maintenanceUserControlActionModifiedProperty, actionChangeStatusBinding);
        }

        /// <summary>
        /// Invoked when a property changed of maintenance setup page view model
        /// </summary>
        /// <param name="d">The Maintenance Page User Control</param>
        /// <param name="e">The event arguments of dependancy property changes within the Maintenance Page View Model</param>
        private static void IsPlannedActionChangeOccurredCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MaintenanceUserControl userControl = d as MaintenanceUserControl;
            LaunchAction currentPlannedAction;
            if (userControl == null || !(e.NewValue is LaunchAction))
            {
                return;
            }
            currentPlannedAction = (LaunchAction)e.NewValue;

            // Other actions, such as the Unknown default, are ignored.
            if (!s_maintenanceActions.Contains<LaunchAction>(currentPlannedAction))
            {
                return;
            }

            // If the maintenance page is showing, a chosen action acts like a Next click.
            // Otherwise, only above Passive display does it jump to the sequence named after the
            // action, e.g. "Repair".
            if (userControl.MaintenancePage.Visibility == System.Windows.Visibility.Visible)
            {
                userControl.ButtonClick_PageChangeNext(userControl, new RoutedEventArgs());
            }
            else if (WixInstallBA.WixInstallBA.SetupModel.Display > Display.Passive)
            {
                WixInstallBA.WixInstallBA.SetupView.UpdateCurrentPageAndUISequence(currentPlannedAction.ToString());
            }
        }

        /// <summary>
        /// Invoked when a property changed of maintenance setup page view model
        /// </summary>
        /// <param name="d">The Maintenance Page User Control</param>
        /// <param name="e">The event arguments of dependancy property changes within the Maintenance Page View Model</param>
        private static void IsActionModifiedChangeOccurredCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Reads the model's planned action, because e.NewValue here is the
            // MaintenanceModeAction string, not a LaunchAction.
            LaunchAction currentPlannedAction = WixInstallBA.WixInstallBA.SetupModel.PlannedAction;
            MaintenanceUserControl userControl = d as MaintenanceUserControl;
            if (userControl == null)
            {
                return;
            }

            if (!s_maintenanceActions.Contains<LaunchAction>(currentPlannedAction))
            {
                return;
            }

            if (userControl.MaintenancePage.Visibility == System.Windows.Visibility.Visible)
            {
                // Unlike the planned-action callback, this one clears the UI sequence before
                // moving to the next page.
                WixInstallBA.WixInstallBA.SetupView.ClearUISequence();
                userControl.ButtonClick_PageChangeNext(userControl, new RoutedEventArgs());
            }
            else if (WixInstallBA.WixInstallBA.SetupModel.Display > Display.Passive)
            {
                WixInstallBA.WixInstallBA.SetupView.UpdateCurrentPageAndUISequence(currentPlannedAction.ToString());
            }
        }
    }
}
