using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace WixInstallBA
{
    /// <summary>
    /// The setup window: it holds every page of the layout and shows one at a time, along the UI sequence of the action.
    /// </summary>
    public partial class SetupView : Window
    {
        #region Fields

        private readonly SetupViewModel _viewModel;
        private readonly Dictionary<string, Grid> _pages = new Dictionary<string, Grid>();
        private readonly Stack<Grid> _modalStack = new Stack<Grid>();
        private List<string> _sequence = new List<string>();
        private string _sequenceName;
        private int _position;
        private Grid _basePage;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SetupView"/> class.
        /// </summary>
        /// <param name="viewModel">The view model of the pages.</param>
        public SetupView(SetupViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = viewModel;
        }

        #endregion

        #region Enums

        /// <summary>
        /// The kinds of modal dialog.
        /// </summary>
        public enum DialogType
        {
            /// <summary>
            /// An information.
            /// </summary>
            Info,
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the page shown now.
        /// </summary>
        public Grid CurrentPage { get; private set; }

        /// <summary>
        /// Gets the page that shows the progress of the apply.
        /// </summary>
        public Grid ProgressPage => GetPageByName("ProgressPage");

        /// <summary>
        /// Gets whether the UI sequence has a page before the current one.
        /// </summary>
        public bool IsUISequenceContainsBackPage => _position > 0;

        /// <summary>
        /// Gets whether the UI sequence has a page after the current one.
        /// </summary>
        public bool IsUISequenceContainsForwardPage => _position + 1 < _sequence.Count;

        #endregion

        #region Methods

        /// <summary>
        /// Finds a loaded page.
        /// </summary>
        /// <param name="pageName">The name of the page's root grid.</param>
        /// <returns>The page's root grid; null when no such page is loaded.</returns>
        public Grid GetPageByName(string pageName)
        {
            Grid page;
            return pageName != null && _pages.TryGetValue(pageName, out page) ? page : null;
        }

        /// <summary>
        /// Shows the next page of the UI sequence; at its end, the sequence of the planned action, else the progress page.
        /// </summary>
        public void ButtonClick_PageChangeNext(object sender, RoutedEventArgs e)
        {
            if (IsUISequenceContainsForwardPage)
            {
                _position++;
                ShowSequencePage();
                return;
            }

            string plannedAction = WixInstallBA.SetupModel.PlannedAction.ToString();
            if (plannedAction != _sequenceName && SequenceOf(plannedAction).Count > 0)
            {
                UpdateCurrentPageAndUISequence(plannedAction);
                return;
            }

            ButtonClick_PageChange_ProgressPage(sender, e);
        }

        /// <summary>
        /// Shows the previous page of the UI sequence.
        /// </summary>
        public void ButtonClick_PageChangeBack(object sender, RoutedEventArgs e)
        {
            if (IsUISequenceContainsBackPage)
            {
                _position--;
                ShowSequencePage();
            }
        }

        /// <summary>
        /// Shows a page out of the UI sequence; showing the page of the UI sequence (or the progress page) again returns to it.
        /// </summary>
        /// <param name="page">The page to show.</param>
        /// <param name="rememberCurrentPage">True to come back to the page shown now when the modal page is left.</param>
        public void ButtonClick_PageChange_Modal(object sender, RoutedEventArgs e, Grid page, bool rememberCurrentPage)
        {
            if (page == _basePage)
            {
                _modalStack.Clear();
            }
            else if (rememberCurrentPage && CurrentPage != null)
            {
                _modalStack.Push(CurrentPage);
            }

            ShowPage(page);
        }

        /// <summary>
        /// Leaves a modal page for the page remembered last, else for the page of the UI sequence (or the progress page while applying).
        /// </summary>
        /// <param name="page">The modal page left.</param>
        /// <param name="flag">Not used.</param>
        public void ButtonClick_PageChange_ModalBack(object sender, RoutedEventArgs e, Grid page, bool flag)
        {
            ShowPage(_modalStack.Count > 0 ? _modalStack.Pop() : _basePage);
        }

        /// <summary>
        /// Shows the progress page and applies the planned action.
        /// </summary>
        public void ButtonClick_PageChange_ProgressPage(object sender, RoutedEventArgs e)
        {
            _modalStack.Clear();
            if (ProgressPage != null)
            {
                _basePage = ProgressPage;
                ShowPage(_basePage);
            }

            _viewModel.ApplyCommand.Execute(null);
        }

        /// <summary>
        /// Asks whether to cancel: while applying, the apply is cancelled; else the setup ends.
        /// </summary>
        public void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            MessageBoxResult answer = MessageBox.Show(SetupPagesLib.Properties.Resources.CancelConfirmation_Msg, Title,
                MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (answer != MessageBoxResult.Yes)
            {
                return;
            }

            if (_viewModel.IsApplying)
            {
                _viewModel.IsCancelled = true;
                if (CurrentPage == GetPageByName("WarningPage"))
                {
                    _viewModel.CancelWarning();
                }
            }
            else
            {
                WixInstallBA.WixInstallBADispatcher.InvokeShutdown();
            }
        }

        /// <summary>
        /// Makes the UI sequence that of an action and shows its first page.
        /// </summary>
        /// <param name="sequenceName">The action: Install, Modify, Repair, Uninstall, Layout or Maintenance.</param>
        public void UpdateCurrentPageAndUISequence(string sequenceName)
        {
            _sequenceName = sequenceName;
            _sequence = SequenceOf(sequenceName);
            _position = 0;
            if (_sequence.Count > 0)
            {
                ShowSequencePage();
            }
        }

        /// <summary>
        /// Makes the pages after the current one the UI sequence of an action, so that Next continues into it.
        /// </summary>
        /// <param name="plannedAction">The action.</param>
        public void UpdatePrimaryUISequence(string plannedAction)
        {
            List<string> pages = SequenceOf(plannedAction);
            string current = _sequence.ElementAtOrDefault(_position);
            pages = pages.Skip(pages.IndexOf(current) + 1).ToList();
            _sequence = _sequence.Take(_position + 1).Concat(pages).ToList();
            _sequenceName = plannedAction;
        }

        /// <summary>
        /// Inserts the pages of a companion product's sequence after the current page.
        /// </summary>
        /// <param name="secondarySequence">The companion product's sequence.</param>
        public void UpdateSecondaryProductUISequenceItems(SecondarySequence secondarySequence)
        {
            _sequence.InsertRange(Math.Min(_position + 1, _sequence.Count), secondarySequence.Pages.Where(_pages.ContainsKey));
        }

        /// <summary>
        /// Empties the UI sequence.
        /// </summary>
        public void ClearUISequence()
        {
            _sequence = new List<string>();
            _sequenceName = null;
            _position = 0;
        }

        /// <summary>
        /// Collapses or shows a pane of buttons.
        /// </summary>
        /// <param name="collapse">True to collapse it.</param>
        /// <param name="buttonPane">The pane.</param>
        /// <param name="animate">True to fade it in.</param>
        public void CollapseButtonPane(bool collapse, Grid buttonPane, bool animate)
        {
            buttonPane.Visibility = collapse ? Visibility.Collapsed : Visibility.Visible;
            if (!collapse && animate)
            {
                buttonPane.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(300)));
            }
        }

        /// <summary>
        /// Shows a message; on OK runs an action and shows its error, if any.
        /// </summary>
        /// <param name="title">The dialog's title.</param>
        /// <param name="message">The message.</param>
        /// <param name="details">More text under the message.</param>
        /// <param name="onOk">Run on OK; returns false and an error text when it failed.</param>
        /// <param name="type">The kind of dialog.</param>
        public void ShowModalDialog(string title, string message, string details, Func<(bool, string)> onOk, DialogType type)
        {
            string text = string.IsNullOrEmpty(details) ? message : message + Environment.NewLine + details;
            if (MessageBox.Show(this, text, title, MessageBoxButton.OK, MessageBoxImage.Information) != MessageBoxResult.OK || onOk == null)
            {
                return;
            }

            (bool succeeded, string error) = onOk();
            if (!succeeded)
            {
                MessageBox.Show(this, error, title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Loads every page of the layout, hidden, and shows the initializing page. The pages find this view
        /// through <see cref="WixInstallBA.SetupView"/> while they load.
        /// </summary>
        internal void LoadPages()
        {
            foreach (string typeName in WixInstallBA.SetupModel.LayoutSettings.Pages)
            {
                LoadPage(typeName);
            }

            _basePage = GetPageByName("InitializingPage");
            ShowPage(_basePage);
        }

        private void LoadPage(string typeName)
        {
            try
            {
                var control = (UserControlBase)Activator.CreateInstance(typeof(SetupView).Assembly.GetType(typeName, true));
                var page = (Grid)control.Content;
                page.Visibility = Visibility.Hidden;
                PagesGrid.Children.Add(control);
                _pages[page.Name] = page;
            }
            catch (Exception ex)
            {
                WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "Failed to load page " + typeName + ": " + ex);
            }
        }

        /// <summary>
        /// Closing the window ends the setup; during an apply, the window stays and the apply is cancelled, as Cancel does.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (_viewModel.IsApplying)
            {
                e.Cancel = true;
                ButtonClick_PageChange_Cancel(this, null);
            }
            else
            {
                WixInstallBA.WixInstallBADispatcher.InvokeShutdown();
            }
        }

        private List<string> SequenceOf(string sequenceName)
        {
            List<string> pages;
            return sequenceName != null && WixInstallBA.SetupModel.LayoutSettings.UISequences.TryGetValue(sequenceName, out pages)
                ? pages.Where(_pages.ContainsKey).ToList()
                : new List<string>();
        }

        private void ShowSequencePage()
        {
            _modalStack.Clear();
            _basePage = GetPageByName(_sequence[_position]);
            ShowPage(_basePage);
        }

        private void ShowPage(Grid page)
        {
            if (page == null || page == CurrentPage)
            {
                return;
            }

            if (CurrentPage != null)
            {
                (CurrentPage.Parent as UserControlBase)?.PageAnimatingToHide();
                CurrentPage.Visibility = Visibility.Hidden;
            }

            CurrentPage = page;
            page.Visibility = Visibility.Visible;
            (page.Parent as UserControlBase)?.PageAnimatingToVisible();
        }

        #endregion
    }
}
