using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(WixInstallBA.WixInstallBA))]

namespace WixInstallBA
{
    /// <summary>
    /// The bootstrapper application that Burn loads: it holds the model, the view and the view model of the setup.
    /// </summary>
    public class WixInstallBA : BootstrapperApplication
    {
        #region Fields

        private static readonly string[] s_sizeSuffixes = { "bytes", "KB", "MB", "GB", "TB" };

        // Held as an object, so that this class also loads where WPF does not exist (the tests run on Mono).
        private static object s_setupView;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the engine side of the setup.
        /// </summary>
        public static SetupModel SetupModel { get; internal set; }

        /// <summary>
        /// Gets the window that shows the setup pages.
        /// </summary>
        public static SetupView SetupView => (SetupView)s_setupView;

        /// <summary>
        /// Gets the view model of the setup pages.
        /// </summary>
        public static SetupViewModel SetupViewModel { get; internal set; }

        /// <summary>
        /// Gets the dispatcher of the bootstrapper application's UI thread.
        /// </summary>
        public static Dispatcher WixInstallBADispatcher { get; internal set; }

        #endregion

        #region Methods

        /// <summary>
        /// Checks that a path is a full path on a local drive.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <param name="errorMessage">Why the path is not valid; empty when it is.</param>
        /// <returns>True when the path is valid.</returns>
        public static bool CheckIfLocalFullPathIsValid(string path, ref string errorMessage)
        {
            errorMessage = string.Empty;
            if (string.IsNullOrWhiteSpace(path))
            {
                errorMessage = SetupPagesLib.Properties.Resources.ErrorText_InvalidPathEmpty;
            }
            else if (path.StartsWith(@"\\"))
            {
                errorMessage = SetupPagesLib.Properties.Resources.ErrorText_InvalidPath_UNC;
            }
            else if (!Regex.IsMatch(path, @"^[A-Za-z]:\\"))
            {
                errorMessage = SetupPagesLib.Properties.Resources.ErrorText_InvalidPathNoRoot;
            }
            else if (path.IndexOf(':', 2) >= 0 || path.Any(c => c < ' ' || "<>\"/|?*".IndexOf(c) >= 0))
            {
                errorMessage = SetupPagesLib.Properties.Resources.ErrorText_InvalidPathSpecialSymbols;
            }
            else if (IsNetworkDrive(path.Substring(0, 3)))
            {
                errorMessage = SetupPagesLib.Properties.Resources.ErrorText_InvalidPathmapDrive;
            }
            else
            {
                try
                {
                    Path.GetFullPath(path);
                }
                catch
                {
                    errorMessage = SetupPagesLib.Properties.Resources.ErrorText_InvalidPath;
                }
            }

            return string.IsNullOrEmpty(errorMessage);
        }

        /// <summary>
        /// Formats a size in bytes with the largest fitting unit.
        /// </summary>
        /// <param name="bytes">The size in bytes.</param>
        /// <returns>The size, such as "1.5 MB".</returns>
        public static string SizeSuffix(long bytes)
        {
            if (bytes == 0)
            {
                return "0 bytes";
            }

            int unit = 0;
            decimal value = bytes;
            while (Math.Abs(value) >= 1024 && unit < s_sizeSuffixes.Length - 1)
            {
                value /= 1024;
                unit++;
            }

            return string.Format("{0:0.0} {1}", value, s_sizeSuffixes[unit]);
        }

        /// <summary>
        /// Entry point that Burn calls: detects, shows the pages and runs until the setup ends.
        /// </summary>
        protected override void Run()
        {
            WixInstallBADispatcher = Dispatcher.CurrentDispatcher;
            SetupModel = new SetupModel(this);
            SessionMutex.GetSessionMutex();
            RegisterExtensions(this);

            SetupViewModel = new SetupViewModel();
            s_setupView = new SetupView(SetupViewModel);
            SetupView.LoadPages();
            SetupModel.AnnounceBundleVariables();
            if (SetupModel.Display == Display.Full || SetupModel.Display == Display.Passive)
            {
                SetupView.Show();
            }

            Engine.Detect();
            Dispatcher.Run();
            Engine.Quit(SetupModel.Result);
        }

        /// <summary>
        /// Creates every extension of this assembly and registers it with the bootstrapper application.
        /// </summary>
        /// <param name="application">The running bootstrapper application.</param>
        internal static void RegisterExtensions(BootstrapperApplication application)
        {
            Type[] types;
            try
            {
                types = typeof(WixInstallBA).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Types whose dependencies cannot be loaded here are no extensions.
                types = ex.Types.Where(t => t != null).ToArray();
            }

            foreach (Type extensionType in types.Where(IsExtension))
            {
                SetupModel.Engine.Log(LogLevel.Standard, "Registering extension " + extensionType.FullName);
                ((IBeBootstrapperApplication)Activator.CreateInstance(extensionType)).Register(application);
            }
        }

        private static bool IsExtension(Type type)
        {
            try
            {
                return type.IsClass && !type.IsAbstract && typeof(IBeBootstrapperApplication).IsAssignableFrom(type);
            }
            catch (TypeLoadException)
            {
                // A type whose base cannot be loaded here is no extension.
                return false;
            }
        }

        private static bool IsNetworkDrive(string root)
        {
            try
            {
                return new DriveInfo(root).DriveType == DriveType.Network;
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }
}
