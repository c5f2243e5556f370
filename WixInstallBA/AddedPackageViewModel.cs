using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Deployment.WindowsInstaller;

namespace WixInstallBA
{
    /// <summary>
    /// The package that the user adds or edits on the added-package page.
    /// </summary>
    public class AddedPackageViewModel : SetupNotifyPropertyChanged
    {
        #region Fields

        private string _addedPackagePath = string.Empty;
        private string _commandLineParameters = string.Empty;
        private Visibility _isPathValueList = Visibility.Hidden;
        private Visibility _isMsiPropertyNameValueList = Visibility.Hidden;
        private List<string> _msiPropertyNames;
        private bool _isAddedPackageControlInEditMode;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the package's path; setting it lists the matching folders and packages.
        /// </summary>
        public string AddedPackagePath
        {
            get
            {
                return _addedPackagePath;
            }

            set
            {
                // A null value is stored as empty, so the string calls below never see null.
                _addedPackagePath = value ?? string.Empty;
                // The cached property names belong to the previous path, so they are dropped and
                // read again from the new package on next use.
                _msiPropertyNames = null;
                OnPropertyChanged("AddedPackagePath");
                // Suggestions are rebuilt on every change, and the list is shown only when it
                // holds entries.
                PackagePathOptionsList.Clear();
                foreach (string option in PathOptions(_addedPackagePath))
                {
                    PackagePathOptionsList.Add(option);
                }

                IsPathValueList = PackagePathOptionsList.Count > 0 ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Gets or sets the package's parameters; setting them lists the MSI properties that the last word starts.
        /// </summary>
        public string CommandLineParameters
        {
            get
            {
                return _commandLineParameters;
            }

            set
            {
                _commandLineParameters = value ?? string.Empty;
                OnPropertyChanged("CommandLineParameters");
                CommandLineParameterHelperList.Clear();
                string lastWord = LastWord(_commandLineParameters);
                // Suggestions are offered only while the last word has no '='. Example: "A=1 INST"
                // lists names starting "INST", while "INSTALLDIR=" lists none.
                if (lastWord.Length > 0 && !lastWord.Contains("="))
                {
                    foreach (string name in MsiPropertyNames().Where(n => n.StartsWith(lastWord, StringComparison.OrdinalIgnoreCase)))
                    {
                        CommandLineParameterHelperList.Add(name);
                    }
                }

                IsMsiPropertyNameValueList = CommandLineParameterHelperList.Count > 0 ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Gets or sets whether the page edits a package added before.
        /// </summary>
        public bool IsAddedPackageControlInEditMode
        {
            get
            {
                return _isAddedPackageControlInEditMode;
            }

            set
            {
                _isAddedPackageControlInEditMode = value;
                OnPropertyChanged("IsAddedPackageControlInEditMode");
            }
        }

        /// <summary>
        /// Gets the folders and packages that match the path typed.
        /// </summary>
        public ObservableCollection<string> PackagePathOptionsList { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Gets the MSI properties that match the last word typed.
        /// </summary>
        public ObservableCollection<string> CommandLineParameterHelperList { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Gets or sets whether the path options are shown.
        /// </summary>
        public Visibility IsPathValueList
        {
            get
            {
                return _isPathValueList;
            }

            set
            {
                _isPathValueList = value;
                OnPropertyChanged("IsPathValueList");
            }
        }

        /// <summary>
        /// Gets or sets whether the MSI property names are shown.
        /// </summary>
        public Visibility IsMsiPropertyNameValueList
        {
            get
            {
                return _isMsiPropertyNameValueList;
            }

            set
            {
                _isMsiPropertyNameValueList = value;
                OnPropertyChanged("IsMsiPropertyNameValueList");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Forgets the MSI properties read, so that they are read again from the next package.
        /// </summary>
        public void ClearMsiPropertiesList()
        {
            _msiPropertyNames = null;
        }

        /// <summary>
        /// Replaces the last word of the parameters by a property assignment.
        /// </summary>
        /// <param name="text">The property's name.</param>
        public void CompleteCommandText(string text)
        {
            // Without a space, LastIndexOf gives -1, so start is 0 and the whole text is replaced.
            // Example: "A=1 INS" with "INSTALLDIR" becomes "A=1 INSTALLDIR=". The trailing '='
            // hides the suggestions again through the setter.
            int start = _commandLineParameters.LastIndexOf(' ') + 1;
            CommandLineParameters = _commandLineParameters.Substring(0, start) + text + "=";
        }

        /// <summary>
        /// Adds the package to the feature tree; in edit mode, updates the selected one.
        /// </summary>
        public void SavePackageDetails()
        {
            if (string.IsNullOrEmpty(AddedPackagePath))
            {
                return;
            }

            SetupViewModel setupViewModel = WixInstallBA.SetupViewModel;
            // In edit mode the selected feature is updated. With no selection, a new feature is
            // added, even in edit mode.
            FeatureViewModel feature = IsAddedPackageControlInEditMode ? setupViewModel.SelectedFeatureViewModel : null;
            if (feature == null)
            {
                var node = new FeatureNode
                {
                    Id = "AddedPackage" + Guid.NewGuid().ToString("N"),
                    Package = string.Empty,
                    Title = Path.GetFileName(AddedPackagePath),
                    Description = AddedPackagePath,
                    Parent = string.Empty,
                    IsCompanionProduct = "no",
                    IsCompanionFeature = "no",
                    IsDataset = "no",
                    SecondarySequence = string.Empty,
                };
                feature = new FeatureViewModel(node, null) { IsThisAddedPackage = true, IsChecked = true };
                setupViewModel.FlatenedFeatureList.Add(feature);
            }

            feature.AddedPackageSourcePath = AddedPackagePath;
            feature.CommandLineParameters = CommandLineParameters;
        }

        /// <summary>
        /// Removes the selected package from the feature tree.
        /// </summary>
        public void RemovePackageDetails()
        {
            FeatureViewModel feature = WixInstallBA.SetupViewModel.SelectedFeatureViewModel;
            // Only user-added packages are removed; product features stay in the tree.
            if (feature != null && feature.IsThisAddedPackage)
            {
                WixInstallBA.SetupViewModel.FlatenedFeatureList.Remove(feature);
            }
        }

        private static IEnumerable<string> PathOptions(string path)
        {
            try
            {
                string folder = Path.GetDirectoryName(path);
                // A root such as "C:\" has no directory name, so it lists nothing. Example:
                // "C:\Pro" lists entries in "C:\" whose names start with "Pro", and a trailing
                // separator lists every entry in that folder.
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                {
                    return Enumerable.Empty<string>();
                }

                string name = Path.GetFileName(path);
                return Directory.EnumerateFileSystemEntries(folder)
                    .Where(entry => Path.GetFileName(entry).StartsWith(name, StringComparison.OrdinalIgnoreCase))
                    .Where(entry => Directory.Exists(entry)
                        || entry.EndsWith(".msi", StringComparison.OrdinalIgnoreCase)
                        || entry.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                    .ToList();
            }
            catch
            {
                return Enumerable.Empty<string>();
            }
        }

        private static string LastWord(string text)
        {
            // With no space, the whole text is the last word.
            return text.Substring(text.LastIndexOf(' ') + 1);
        }

        private List<string> MsiPropertyNames()
        {
            // Names are read once per package. An empty result is cached too, so a failed read is
            // not retried until the path changes or ClearMsiPropertiesList runs.
            if (_msiPropertyNames != null)
            {
                return _msiPropertyNames;
            }

            _msiPropertyNames = new List<string>();
            // Only .msi paths are read; EXE packages get no suggestions.
            if (!AddedPackagePath.EndsWith(".msi", StringComparison.OrdinalIgnoreCase))
            {
                return _msiPropertyNames;
            }

            try
            {
                using (var database = new Database(AddedPackagePath, DatabaseOpenMode.ReadOnly))
                {
                    System.Collections.IList records = database.ExecuteQuery("SELECT * FROM Property");
                    // The query returns Property and Value fields flattened into one list, so
                    // names sit at even indexes.
                    for (int i = 0; i < records.Count - 1; i += 2)
                    {
                        string name = records[i].ToString();
                        // Only all-uppercase names are offered, since Windows Installer lets only
                        // public, uppercase properties be set on the command line.
                        if (name == name.ToUpperInvariant())
                        {
                            _msiPropertyNames.Add(name);
                        }
                    }
                }
            }
            catch
            {
                // Not an MSI that can be read: no property names to offer.
            }

            return _msiPropertyNames;
        }

        #endregion
    }
}
