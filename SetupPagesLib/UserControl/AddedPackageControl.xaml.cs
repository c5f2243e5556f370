/*
 * Backs a modal page for adding, editing or removing an extra package, using a view model built
 * from the feature selected in the shared setup view model and bound as this control's
 * DataContext. Two suggestion lists, one for package paths and one for command-line parameters,
 * share a pattern: a new entry pre-selects the first item, and picking one by mouse-up or Enter
 * writes it into the view model, clears and hides the list, and puts the caret at the end of the
 * text box. OK, Cancel and Remove all clear the page's values, then return through
 * ButtonClick_PageChange_ModalBack to the page named by the AddedPackagePageName variable. The
 * Browse handler checks the path with VerifyPackageName and enables OK only when that check
 * succeeds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using EllipsePathControl;
using WixInstallBA; 

namespace SetupPagesLib
{
    /// <summary>
    /// Interaction logic for AddedPackageControl
    /// </summary>
    public partial class AddedPackageControl : UserControlBase
    {
        /// <summary>
        /// View model bound as DataContext; each call to SetSelectedAddedPackage replaces it with a
        /// new instance.
        /// </summary>
        AddedPackageViewModel _addedPackageViewModel;

        public AddedPackageControl()
        {
            InitializeComponent();
            // Runs before the Browse handler is attached, so the DataContext and list
            // subscriptions exist as soon as the control is built.
            SetSelectedAddedPackage();
            AddedPackagePage_BrowseButton.Click += AddedPackagePage_BrowseButton_Click;
        }

        /// <summary>
        /// Each call builds a fresh view model and rebinds it, so IsVisibleChanged calls this again
        /// to load whichever feature is selected at that moment.
        /// </summary>
        public void SetSelectedAddedPackage()
        {
            _addedPackageViewModel = GetSelectedViewModel();
            this.DataContext = _addedPackageViewModel;
            _addedPackageViewModel.PackagePathOptionsList.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(PackagePathOptionsList_CollectionChanged);
            _addedPackageViewModel.CommandLineParameterHelperList.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(CommandLineParameterHelperList_CollectionChanged);
        }
        /// <summary>
        /// With no selected feature an empty view model is returned; otherwise path and parameters
        /// are copied, and edit mode is true only when the feature is an added package.
        /// </summary>
        AddedPackageViewModel GetSelectedViewModel()
        {
            if (WixInstallBA.WixInstallBA.SetupViewModel.SelectedFeatureViewModel == null) {
                return new AddedPackageViewModel();
            }
            FeatureViewModel selectedFeatureViewModel = WixInstallBA.WixInstallBA.SetupViewModel.SelectedFeatureViewModel;
            return new AddedPackageViewModel()
            {
                AddedPackagePath = selectedFeatureViewModel.AddedPackageSourcePath,
                CommandLineParameters = selectedFeatureViewModel.CommandLineParameters,
                IsAddedPackageControlInEditMode = selectedFeatureViewModel.IsThisAddedPackage
            };
        }

        /// <summary>
        /// Focusing the list before setting SelectedIndex to 0 pre-selects the first suggestion, so
        /// Enter in the text box can accept it; focus then returns to the text box so typing
        /// continues. An empty list leaves focus alone.
        /// </summary>
        void CommandLineParameterHelperList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (CommandParamHelperListBox.Items.Count > 0) {
                CommandParamHelperListBox.Focus();
                CommandParamHelperListBox.SelectedIndex = 0;
                CommandLineParametersTextBox.Focus();
            }
        }

        void PackagePathOptionsList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (PackagePathOptions_ListBox.Items.Count > 0) {
                PackagePathOptions_ListBox.Focus();
                PackagePathOptions_ListBox.SelectedIndex = 0;
                PackagePathTextBox.Focus();
            }
        }

        /// <summary>
        /// Resets both inputs and both suggestion lists and hides the MSI property list; every page
        /// exit goes through this, as does showing the page for a feature that is not an added
        /// package.
        /// </summary>
        void ClearPackageValues() {
            _addedPackageViewModel.AddedPackagePath = String.Empty;
            _addedPackageViewModel.PackagePathOptionsList.Clear();
            _addedPackageViewModel.CommandLineParameters = String.Empty;
            _addedPackageViewModel.CommandLineParameterHelperList.Clear();
            _addedPackageViewModel.IsMsiPropertyNameValueList = Visibility.Hidden;
            _addedPackageViewModel.ClearMsiPropertiesList();
        }

        void ButtonClick_PageOk(object sender, RoutedEventArgs e)
        {
            //AddedPackage
            _addedPackageViewModel.SavePackageDetails();
            // The file ID comes from VerifyPackageName.AddedPackPath, last set by the Browse
            // handler or by Remove, not from the view model; this runs before ClearPackageValues.
            VerifyPackageName.AddPackage(VerifyPackageName.GetFileID(VerifyPackageName.AddedPackPath));
            

            ClearPackageValues();
            Grid addedPackagePage = WixInstallBA.WixInstallBA.SetupView.GetPageByName(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("AddedPackagePageName"));
            // If no page has that name, the values are already cleared but the modal stays where
            // it is.
            if (addedPackagePage == null) {
                return;
            }
            ButtonClick_PageChange_ModalBack(sender, e, addedPackagePage, false);
        }

        void ButtonClick_PageCancel(object sender, RoutedEventArgs e)
        {
            ClearPackageValues();

            Grid addedPackagePage = WixInstallBA.WixInstallBA.SetupView.GetPageByName(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("AddedPackagePageName"));
            if (addedPackagePage == null) {
                return;
            }
            ButtonClick_PageChange_ModalBack(sender, e, addedPackagePage, false);
        }

        /// <summary>
        /// Item content that is not a string becomes a null path.
        /// </summary>
        void PackagePathOptions_ListBoxItem_MouseUp(object sender, MouseEventArgs e)
        {
            ListBoxItem selectedListBoxItem = sender as ListBoxItem;
            if (selectedListBoxItem == null) {
                return;
            }
            _addedPackageViewModel.AddedPackagePath = selectedListBoxItem.Content as string;
            _addedPackageViewModel.PackagePathOptionsList.Clear();
            _addedPackageViewModel.IsPathValueList = Visibility.Hidden;
            PackagePathTextBox.Focus();
            PackagePathTextBox.Select(PackagePathTextBox.Text.Length, 0);
        }

        /// <summary>
        /// Enter with nothing highlighted (SelectedIndex -1) falls through unhandled; only an
        /// accepted item marks the key handled.
        /// </summary>
        void PackagePathOptions_ListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) {
                ListBox listBox = sender as ListBox;
                if (listBox == null) {
                    return;
                }
                if (listBox.SelectedIndex == -1) {
                    return;
                }
                Object selectedItem = listBox.Items[listBox.SelectedIndex];
                if (selectedItem == null) {
                    return;
                }
                _addedPackageViewModel.AddedPackagePath = selectedItem as string;
                _addedPackageViewModel.PackagePathOptionsList.Clear();
                _addedPackageViewModel.IsPathValueList = Visibility.Hidden;
                PackagePathTextBox.Focus();
                PackagePathTextBox.Select(PackagePathTextBox.Text.Length, 0);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Enter always moves focus to the list; if an item is already selected it is accepted and
        /// focus comes back, otherwise focus stays on the list so the arrow keys can choose one.
        /// Enter is marked handled in both cases.
        /// </summary>
        void PackagePathTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) {
                PackagePathOptions_ListBox.Focus();
                if (PackagePathOptions_ListBox.SelectedIndex != -1) {
                    Object selectedItem = PackagePathOptions_ListBox.Items[PackagePathOptions_ListBox.SelectedIndex];
                    if (selectedItem != null) {
                        _addedPackageViewModel.AddedPackagePath = selectedItem as string;
                        _addedPackageViewModel.PackagePathOptionsList.Clear();
                        _addedPackageViewModel.IsPathValueList = Visibility.Hidden;
                        PackagePathTextBox.Focus();
                        PackagePathTextBox.Select(PackagePathTextBox.Text.Length, 0);
                    }
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same pattern as the path list, but the item goes through CompleteCommandText instead of
        /// being assigned, and the MSI property list is the one hidden.
        /// </summary>
        void CommandParamHelper_ListBoxItem_MouseUp(object sender, MouseEventArgs e)
        {
            ListBoxItem selectedListBoxItem = sender as ListBoxItem;
            if (selectedListBoxItem == null) {
                return;
            }
            _addedPackageViewModel.CompleteCommandText(selectedListBoxItem.Content as string);
            _addedPackageViewModel.CommandLineParameterHelperList.Clear();
            _addedPackageViewModel.IsMsiPropertyNameValueList = Visibility.Hidden;
            CommandLineParametersTextBox.Focus();
            CommandLineParametersTextBox.Select(CommandLineParametersTextBox.Text.Length, 0);
        }

        void CommandParamHelperListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) {
                ListBox listBox = sender as ListBox;
                if (listBox == null) {
                    return;
                }
                if (listBox.SelectedIndex == -1) {
                    return;
                }
                Object selectedItem = listBox.Items[listBox.SelectedIndex];
                if (selectedItem == null) {
                    return;
                }
                _addedPackageViewModel.CompleteCommandText(selectedItem as string);
                _addedPackageViewModel.CommandLineParameterHelperList.Clear();
                _addedPackageViewModel.IsMsiPropertyNameValueList = Visibility.Hidden;
                CommandLineParametersTextBox.Focus();
                CommandLineParametersTextBox.Select(CommandLineParametersTextBox.Text.Length, 0);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Mirrors PackagePathTextBox_KeyDown for the parameter list.
        /// </summary>
        void CommandLineParametersTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) {
                CommandParamHelperListBox.Focus();
                if (CommandParamHelperListBox.SelectedIndex != -1) {
                    Object selectedItem = CommandParamHelperListBox.Items[CommandParamHelperListBox.SelectedIndex];
                    if (selectedItem != null) {
                        _addedPackageViewModel.CompleteCommandText(selectedItem as string);
                        _addedPackageViewModel.CommandLineParameterHelperList.Clear();
                        _addedPackageViewModel.IsMsiPropertyNameValueList = Visibility.Hidden;
                        CommandLineParametersTextBox.Focus();
                        CommandLineParametersTextBox.Select(CommandLineParametersTextBox.Text.Length, 0);
                    }
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Acts only when the selected feature is an added package; otherwise the page stays open
        /// and nothing is cleared.
        /// </summary>
        void ButtonClick_PageRemove(object sender, RoutedEventArgs e)
        {
            if (WixInstallBA.WixInstallBA.SetupViewModel.SelectedFeatureViewModel == null) {
                return;
            }
            if (!WixInstallBA.WixInstallBA.SetupViewModel.SelectedFeatureViewModel.IsThisAddedPackage) {
                return;
            }


            
            //AddedPackage
            VerifyPackageName.AddedPackPath = _addedPackageViewModel.AddedPackagePath;

            ClearPackageValues();

            Grid addedPackagePage = WixInstallBA.WixInstallBA.SetupView.GetPageByName(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("AddedPackagePageName"));
            // Returning here leaves the values cleared but skips RemovePackageDetails and
            // RemovePackage.
            if (addedPackagePage == null) {
                return;
            }

            _addedPackageViewModel.RemovePackageDetails();
            VerifyPackageName.RemovePackage(VerifyPackageName.GetFileID(VerifyPackageName.AddedPackPath));

            ButtonClick_PageChange_ModalBack(sender, e, addedPackagePage, false);
        }

        /// <summary>
        /// Fires on both show and hide. For an added package the view model is reloaded; in edit
        /// mode OK is shown but disabled until the parameters change or Browse succeeds, otherwise
        /// it is enabled.
        /// </summary>
        void AddedPackagePage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SuggestionTextBlock.Text = string.Empty;
            FeatureViewModel selectedItem = WixInstallBA.WixInstallBA.SetupViewModel.SelectedFeatureViewModel;
            if (selectedItem == null) {
                ClearPackageValues();
                return;
            }
            if (!selectedItem.IsThisAddedPackage) {
                _addedPackageViewModel.IsAddedPackageControlInEditMode = false;
                ClearPackageValues();
                return;
            }
            SetSelectedAddedPackage();
            
            if (_addedPackageViewModel.IsAddedPackageControlInEditMode) {
                AddedPackagePageOkButtom.Visibility = Visibility.Visible;
                AddedPackagePageOkButtom.IsEnabled = false;
            }
            else {
                AddedPackagePageOkButtom.IsEnabled = true;
            }
        }

        /// <summary>
        /// In edit mode, text equal to the saved parameters disables OK and any other non-empty
        /// text enables it. Example: saved "/q", typing "/q" disables, "/qn" enables, and clearing
        /// the box returns early, leaving OK as it was.
        /// </summary>
        void CommandLineParametersTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            FeatureViewModel selectedItem = WixInstallBA.WixInstallBA.SetupViewModel.SelectedFeatureViewModel;
            if (selectedItem == null) {
                return;
            }
            // This comparison disables OK in any mode, not only in edit mode.
            if (selectedItem.CommandLineParameters == CommandLineParametersTextBox.Text) {
                AddedPackagePageOkButtom.IsEnabled = false;
                return;
            }
            if (String.IsNullOrEmpty(CommandLineParametersTextBox.Text)) {
                return;
            }
            if (_addedPackageViewModel.IsAddedPackageControlInEditMode) {
                AddedPackagePageOkButtom.IsEnabled = true;
            }
        }

        /// <summary>
        /// The button's Tag carries the text box whose path is checked; a missing or wrong-typed
        /// sender or Tag returns without touching OK.
        /// </summary>
        void AddedPackagePage_BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            try {
                SuggestionTextBlock.Text = string.Empty;

                Button Button = sender as Button;
                if (Button == null) {
                    return;
                }
                TextBox pathTextBox = Button.Tag as TextBox;

                if (pathTextBox == null) {
                    return;
                }

                // The ignore pattern and path are stored on VerifyPackageName before VerifyExe
                // runs, and the path stays there for the OK and Remove handlers.
                VerifyPackageName.AddedPackRegex = WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("RegExToIgnoreAddedpackage");
                VerifyPackageName.AddedPackPath = pathTextBox.Text;

                var Result = VerifyPackageName.VerifyExe();
                // On failure the message is shown and the path cleared, and OK follows the result
                // either way.
                if (!Result.Result)
                {
                    UpdateSuggestionText(string.Format(Result.Message),System.Windows.Visibility.Visible);
                    pathTextBox.Clear();
                }
                AddedPackagePageOkButtom.IsEnabled = Result.Result;
            }
            catch (Exception ex)
            {
                // An exception is only logged at Error level through the engine; OK keeps its
                // previous state.
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "AddedPackageFailed: Failed to Analyse the Added Package with Exception=" + ex.Message);
            }
        }

        /// <summary>
        /// Sets text and visibility together so a message is never left hidden.
        /// </summary>
        private void UpdateSuggestionText(string message,Visibility vis)
        {
                SuggestionTextBlock.Text = message;
                SuggestionTextBlock.Visibility = vis;
        }

    }
}
