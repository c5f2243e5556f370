/*
 * Builds the list of languages offered for the installer UI from the comma-separated
 * BeMultiLanguages bundle variable, chooses an initial language, and stores the choice in the
 * BeSelectedLanguage variable. Changing the selection checks whether the bundle's source
 * executable exists on disk, and only then makes relaunch visible. The relaunch command restarts
 * that executable with the current command line plus the chosen culture, releases the session
 * mutex, and shuts down the running dispatcher. Language wraps a CultureInfo for each listed name
 * and supplies the display name used for sorting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WixInstallBA;

namespace SetupPagesLib
{
    class LanguageSelectionViewModel : WixInstallBA.SetupNotifyPropertyChanged
    {
        #region Public
        public Visibility IsMultiLingual
        {
            get
            {
                // Visible whenever the variable is non-empty, even if it names only one language.
                if (!string.IsNullOrEmpty(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("BeMultiLanguages")))
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public List<Language> Languages
        {
            get
            {
                // The lock on the instance makes the list build only once, even if the property is
                // read concurrently.
                lock (this)
                {
                    if (_languages == null)
                    {
                        _languages = new List<Language>();
                        // Entries are split on commas without trimming. Any name that the Language
                        // constructor throws on is logged and skipped, so the list can be shorter
                        // than the variable.
                        foreach( string lang in WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("BeMultiLanguages").Split(','))
                        {
                            try
                            {
                                _languages.Add(new Language(lang));
                            }
                            catch(Exception ex)
                            {
                                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, String.Format("Failed to add language {0} to the list. Error {1}", lang, ex));
                            }
                        }
                        // Sorted by culture display name, so the UI order follows the shown names
                        // rather than the order in the variable.
                        _languages.Sort(delegate(Language l1, Language l2) { return string.Compare(l1.Name, l2.Name); });
                    }

                    return _languages;
                }
            }
        }

        public Language SelectedLanguage
        {
            get
            {
                // Compared case-insensitively against the stored variable, and recomputed on each
                // read. Returns null when no entry matches.
                return Languages.FirstOrDefault(l => l.BentleyName.ToLower() ==
                                                WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable(BeSelectedLanguage).ToLower());
            }

            set
            {
                // The comparison here is case-sensitive, so assigning an identical language writes
                // nothing and skips the relaunch check.
                if (WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable(BeSelectedLanguage) != value.BentleyName)
                {
                    WixInstallBA.WixInstallBA.SetupModel.SetStringVariable(BeSelectedLanguage, value.BentleyName);
                    CheckRelaunchCapability();
                }
            }
        }

        public LanguageSelectionViewModel()
        {
            // Selection order is: an existing BeSelectedLanguage match, then BeBundleCulture, then
            // "en", then the first sorted entry. For example, with "fr,de", no selection and
            // culture "es", neither earlier step matches and the first entry by display name is
            // chosen.
            if (Languages.Count > 0)
            {
                // Pick user selected language
                if (SelectedLanguage == null)
                {
                    string currentUILanguage = WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("BeBundleCulture");
                    if (!String.IsNullOrEmpty(currentUILanguage))
                    {
                        Language localLanguage = Languages.FirstOrDefault(l => l.BentleyName.ToLower() == currentUILanguage.ToLower());
                        if (null != localLanguage)
                        {
                            // Assigning through the setter writes the variable and runs
                            // CheckRelaunchCapability, so relaunch can already become visible
                            // during construction.
                            SelectedLanguage = localLanguage;
                        }
                    }
                }

                // if we still did not pick a language pick English
                if (SelectedLanguage == null)
                {
                    Language eng = Languages.FirstOrDefault(l => l.BentleyName.ToLower() == "en");
                    if (eng != null)
                    {
                        SelectedLanguage = eng;
                    }
                }

                // Worst case pick the first language in the list.
                if (SelectedLanguage == null)
                {
                    SelectedLanguage = Languages[0];
                }
            }
        }

        public Visibility IsRelaunchAllowed
        {
            get
            {
                return _isRelaunchAllowed;
            }
            private set
            {
                _isRelaunchAllowed = value;
                OnPropertyChanged("IsRelaunchAllowed");
            }
        }

        /// <summary>
        /// Leaves IsRelaunchAllowed unchanged when the check fails. Once set to Visible, nothing in
        /// this class sets it back to Hidden.
        /// </summary>
        private void CheckRelaunchCapability()
        {
            // Kept in a field because RelaunchCommand starts this path as the new process.
            _exeFilePath = WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("WixBundleSourceProcessPath");
            if (String.IsNullOrEmpty(_exeFilePath))
            {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "There is no value for WixBundleSourceProcessPath");
                return;
            }

            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Value for WixBundleSourceProcessPath is " + _exeFilePath);
            if (!File.Exists(_exeFilePath))
            {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "WixBundleSourceProcessPath file do not exist here " + _exeFilePath);
                return;
            }
            IsRelaunchAllowed = Visibility.Visible;
        }

        public RelayCommand RelaunchCommand
        {
            get
            {
                if( _relaunchCommand == null )
                {
                    // Order matters here. The session mutex is released before the new process
                    // starts so the new instance can acquire it, and this instance's dispatcher is
                    // shut down afterwards.
                    _relaunchCommand = new RelayCommand((param) =>
                    {
                        // Get the command line with all of the registered command line params -
                        // we need these for the relaunch.
                        string commandLine = WixInstallBA.CLI.CommandLine.GetCommandWithoutLanguage();

                        // Override the language in the execution.
                        commandLine += " BeBundleCulture=" + SelectedLanguage.BentleyName;
                        // Add the log name if we are logging to a named log.
                        string logName = WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("WixBundleLog");
                        // The log path is quoted so that a path containing spaces stays a single
                        // argument.
                        if( !string.IsNullOrEmpty(logName))
                        {
                            commandLine += " " + "/l \"" + logName + "\"";
                        }

                        Process process = new Process();
                        process.StartInfo.FileName = _exeFilePath;
                        process.StartInfo.Arguments = commandLine;
                        process.StartInfo.UseShellExecute = true;
                        WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Relaunch with " + _exeFilePath + " " + commandLine);
                        SessionMutex.GetSessionMutex().ReleaseMutex();
                        process.Start();
                        WixInstallBA.WixInstallBA.WixInstallBADispatcher.InvokeShutdown();
                    });
                }

                return _relaunchCommand;
            }
        }
        #endregion

        #region Private
        private List<Language> _languages;
        private const string BeSelectedLanguage = "BeSelectedLanguage";
        private RelayCommand _relaunchCommand = null;
        /// <summary>
        /// Hidden until a selection change confirms that the source executable exists.
        /// </summary>
        private Visibility _isRelaunchAllowed = Visibility.Hidden;
        private string _exeFilePath = String.Empty;
        #endregion
    }

    /// <summary>
    /// Pairs a language name taken from the bundle variable with the CultureInfo built from it.
    /// </summary>
    class Language
    {
        public string BentleyName { get; private set; }

        public CultureInfo CultureInfo { get; private set; }

        public Language(string languageName)
        {
            BentleyName = languageName;
            // The CultureInfo constructor throws for names it does not recognize. Languages
            // catches that and skips the entry.
            CultureInfo = new CultureInfo(languageName);
        }

        public string Name
        {
            // Used both as the text shown for the language and as the sort key in Languages.
            get { return CultureInfo.DisplayName; }
        }
    }
}
