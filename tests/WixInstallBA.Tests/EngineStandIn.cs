/*
 * Implements IBootstrapperEngine in memory. String and numeric variables live in two dictionaries
 * that tests fill and read directly. FormatString expands [Name] references from the string
 * variables, and Log appends to LogLines. Start builds a WixInstallBA around this object by
 * reflection: it creates the WiX Engine wrapper and a Command carrying the requested display and
 * action, then sets the static dispatcher, model and view model the application reads. Calls the
 * tests don't need throw NotSupportedException, so any use of them fails the test.
 */
namespace WixInstallBA.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Threading;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    /// <summary>
    /// Plays Burn's engine for the tests: keeps the bundle variables, expands [Variable] references and records the log.
    /// </summary>
    public sealed class EngineStandIn : IBootstrapperEngine
    {
        /// <summary>
        /// HRESULTs kept as int; unchecked keeps the high bit set, which makes the values negative.
        /// </summary>
        private const int NotFound = unchecked((int)0x80070490);
        private const int MoreData = unchecked((int)0x800700EA);

        public Dictionary<string, string> Strings { get; } = new Dictionary<string, string>();

        public Dictionary<string, long> Numerics { get; } = new Dictionary<string, long>();

        public List<string> LogLines { get; } = new List<string>();

        /// <summary>
        /// Starts the bootstrapper application on this engine, with the command line's display and action, as Burn does
        /// before it calls Run: the model, the dispatcher of this thread and, when asked, the view model.
        /// </summary>
        public WixInstallBA Start(Display display, LaunchAction action, bool withViewModel = true)
        {
            var application = new WixInstallBA();
            // Engine's constructor is not public, so reflection creates it and wraps this object.
            var engine = Activator.CreateInstance(typeof(Engine), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { this }, null);
            object command = new Command();
            // Command's display and action are private fields, so reflection sets them.
            typeof(Command).GetField("display", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(command, display);
            typeof(Command).GetField("action", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(command, action);
            // Engine and Command have non-public setters on BootstrapperApplication;
            // GetSetMethod(true) reaches them.
            typeof(BootstrapperApplication).GetProperty("Engine").GetSetMethod(true).Invoke(application, new[] { engine });
            typeof(BootstrapperApplication).GetProperty("Command").GetSetMethod(true).Invoke(application, new[] { command });
            // The application's dispatcher becomes the test thread's own dispatcher.
            WixInstallBA.WixInstallBADispatcher = Dispatcher.CurrentDispatcher;
            WixInstallBA.SetupModel = new SetupModel(application);
            // With withViewModel false, SetupViewModel is null.
            WixInstallBA.SetupViewModel = withViewModel ? new SetupViewModel() : null;
            return application;
        }

        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            string value;
            if (!Strings.TryGetValue(wzVariable, out value))
            {
                return NotFound;
            }

            // Follows the native buffer protocol. With no buffer, or a count not above the length,
            // it reports the length plus the terminator and returns MoreData. Example: "abc" with
            // pcchValue 3 returns MoreData and sets 4; with 4 it copies 'a','b','c','\0' and sets
            // pcchValue to 3, the length without the terminator.
            if (wzValue == IntPtr.Zero || pcchValue <= value.Length)
            {
                pcchValue = value.Length + 1;
                return MoreData;
            }

            Marshal.Copy((value + "\0").ToCharArray(), 0, wzValue, value.Length + 1);
            pcchValue = value.Length;
            return 0;
        }

        public void SetVariableString(string wzVariable, IntPtr wzValue)
        {
            // PtrToStringUni reads UTF-16 up to the terminator; a zero pointer stores null.
            Strings[wzVariable] = Marshal.PtrToStringUni(wzValue);
        }

        public int GetVariableNumeric(string wzVariable, out long pllValue)
        {
            // An unknown name returns NotFound with pllValue left at 0.
            return Numerics.TryGetValue(wzVariable, out pllValue) ? 0 : NotFound;
        }

        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            // Each [Name] made of word characters becomes its string variable, or nothing when
            // unset. Expansion is one pass, so a value that itself holds [Other] is copied as it
            // is. Example: C:\ProgramData\ plus "Organization" gives 27 characters, so a pcchOut
            // of 27 or less gets MoreData and 28.
            string value = Regex.Replace(wzIn, @"\[(\w+)\]", m => Strings.TryGetValue(m.Groups[1].Value, out string v) ? v : string.Empty);
            if (pcchOut <= value.Length)
            {
                pcchOut = value.Length + 1;
                return MoreData;
            }

            // Unlike GetVariableString, no terminator is written; the builder is cleared first, so
            // nothing from an earlier call remains.
            wzOut.Clear().Append(value);
            pcchOut = value.Length;
            return 0;
        }

        public void Log(LogLevel level, string wzMessage) => LogLines.Add(wzMessage);

        /// <summary>
        /// Reports zero packages.
        /// </summary>
        public void GetPackageCount(out int pcPackages) => pcPackages = 0;

        public int GetVariableVersion(string wzVariable, out long pqwValue)
        {
            // No version variables exist: every lookup returns NotFound with 0.
            pqwValue = 0;
            return NotFound;
        }

        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut) => throw new NotSupportedException();

        public void EvaluateCondition(string wzCondition, out bool pf) => throw new NotSupportedException();

        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) => throw new NotSupportedException();

        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) => throw new NotSupportedException();

        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) => throw new NotSupportedException();

        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) => throw new NotSupportedException();

        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) => throw new NotSupportedException();

        /// <summary>
        /// Numeric writes land in Numerics, where tests read them back.
        /// </summary>
        public void SetVariableNumeric(string wzVariable, long llValue) => Numerics[wzVariable] = llValue;

        public void SetVariableVersion(string wzVariable, long qwValue) => throw new NotSupportedException();

        public void CloseSplashScreen()
        {
        }

        public void Detect(IntPtr hwndParent) => throw new NotSupportedException();

        public void Plan(LaunchAction action) => throw new NotSupportedException();

        public int Elevate(IntPtr hwndParent) => throw new NotSupportedException();

        public void Apply(IntPtr hwndParent) => throw new NotSupportedException();

        public void Quit(int dwExitCode) => throw new NotSupportedException();

        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) => throw new NotSupportedException();
    }
}
