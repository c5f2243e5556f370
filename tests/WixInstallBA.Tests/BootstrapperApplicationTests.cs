/*
 * Drives the bootstrapper application's event handlers, page data contexts and export helpers
 * directly, with an EngineStandIn answering its engine calls, then checks the engine variables,
 * view-model states, files and Result values that follow. Each test first calls _engine.Start,
 * which replaces the static dispatcher, SetupModel and SetupViewModel on WixInstallBA. The
 * Collection attribute keeps every test that touches those statics in one xunit collection. Each
 * instance gets its own temporary folder, created in the constructor and deleted with its contents
 * in Dispose; packages, logs and exports go there.
 */
namespace WixInstallBA.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Xml.Linq;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
    using SetupPagesLib;
    using global::WixInstallBA.CLI;
    using Xunit;
    using Resources = SetupPagesLib.Properties.Resources;

    /// <summary>
    /// Follows the bootstrapper application's jobs through its code and its pages', with EngineStandIn playing Burn.
    /// The model is static, as in the running setup: the tests run one after another.
    /// </summary>
    [Collection("bootstrapper application")]
    public sealed class BootstrapperApplicationTests : IDisposable
    {
        /// <summary>
        /// A GUID-named folder per test instance, so two instances never write to the same files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "WixInstallBATests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A new engine per instance, so variables set by one test don't reach the next.
        /// </summary>
        private readonly EngineStandIn _engine = new EngineStandIn();

        public BootstrapperApplicationTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // The recursive delete also removes the scripts, .args files, logs and exports a test
            // wrote.
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// With Display.None the extension is expected to set NoCCStartPostInstall to "1". With
        /// Display.Full the variable stays unset, so TryGetValue leaves value null and null is
        /// compared with null.
        /// </summary>
        [Theory]
        [InlineData(Display.None, "NoStartPostInstall=1")]
        [InlineData(Display.Full, null)]
        public void Start_RegistersTheUILevelExtension(Display display, string noStartPostInstall)
        {
            // withViewModel: false means RegisterExtensions runs with SetupViewModel null.
            WixInstallBA application = _engine.Start(display, LaunchAction.Install, withViewModel: false);

            WixInstallBA.RegisterExtensions(application);

            _engine.Strings.TryGetValue("NoCCStartPostInstall", out string value);
            Assert.Equal(noStartPostInstall, value);
        }

        [Fact]
        public void LayoutDirectory_ALocalFullPathIsSet()
        {
            _engine.Start(Display.Full, LaunchAction.Layout, withViewModel: false);
            var page = new LayoutSettingsPageDataContext();

            // An accepted path is expected to reach the engine, where SetVariableString stores it
            // in EngineStandIn.Strings.
            page.LayoutDirectory = @"D:\Layouts\Product";

            Assert.Equal(@"D:\Layouts\Product", _engine.Strings["WixBundleLayoutDirectory"]);
            // Acceptance is shown by an empty string, not by null.
            Assert.Equal(string.Empty, page.InvalidDeploymentPathErrorText);
        }

        /// <summary>
        /// Each row pairs a refused path with the resource naming its reason: empty, a UNC share, a
        /// path without a root, and a path holding '|'. nameof yields the resource key, and the
        /// text is read through ResourceManager so the check follows the current culture.
        /// </summary>
        [Theory]
        [InlineData("", nameof(Resources.ErrorText_InvalidPathEmpty))]
        [InlineData(@"\\server\share\Layouts", nameof(Resources.ErrorText_InvalidPath_UNC))]
        [InlineData(@"Layouts\Product", nameof(Resources.ErrorText_InvalidPathNoRoot))]
        [InlineData(@"D:\Layouts|Product", nameof(Resources.ErrorText_InvalidPathSpecialSymbols))]
        public void LayoutDirectory_AnyOtherPathIsRefusedWithItsReason(string path, string reason)
        {
            _engine.Start(Display.Full, LaunchAction.Layout, withViewModel: false);
            var page = new LayoutSettingsPageDataContext();

            page.LayoutDirectory = path;

            // A refused path must not reach the engine at all.
            Assert.False(_engine.Strings.ContainsKey("WixBundleLayoutDirectory"));
            Assert.Equal(Resources.ResourceManager.GetString(reason), page.InvalidDeploymentPathErrorText);
        }

        [Fact]
        public void Modify_PlansTheFeaturesAsChosen_AndAFailedPackageKeepsItsRequestedState()
        {
            // Marks the bundle as installed for the model's numeric variable lookups.
            _engine.Numerics["WixBundleInstalled"] = 1;
            IBootstrapperApplication burn = _engine.Start(Display.Full, LaunchAction.Modify);
            SetupViewModel viewModel = WixInstallBA.SetupViewModel;
            // These detect callbacks replay what the engine reports: in MainPackage, Help is
            // absent and Main is local; the companion product is absent; the dataset package is
            // present.
            burn.OnDetectMsiFeature("MainPackage", "Help", FeatureState.Absent);
            burn.OnDetectMsiFeature("MainPackage", "Main", FeatureState.Local);
            burn.OnDetectPackageComplete("MainPackage", 0, PackageState.Present);
            burn.OnDetectPackageComplete("CompanionProductPackage", 0, PackageState.Absent);
            burn.OnDetectPackageComplete("SampleDatasetPackage", 0, PackageState.Present);
            // PlannedAction is set directly before planning, and the plan results below depend on
            // it.
            WixInstallBA.SetupModel.PlannedAction = LaunchAction.Modify;

            CompanionProductViewModel companion = viewModel.CompanionProductsList.Single();
            // The companion was detected absent, so it starts unselected; the user then selects it
            // and clears the dataset package.
            Assert.False(companion.IsSelected);
            companion.IsSelected = true;
            viewModel.BeDatasetPackagesList.Single().IsChecked = false;

            // Expected plan: the present main package stays Present, the newly selected companion
            // becomes Present, and the cleared dataset package becomes Absent. An id the model
            // doesn't handle keeps the Cache that Plan seeds.
            Assert.Equal(RequestState.Present, Plan(burn, "MainPackage"));
            Assert.Equal(RequestState.Present, Plan(burn, "CompanionProductPackage"));
            Assert.Equal(RequestState.Absent, Plan(burn, "SampleDatasetPackage"));
            Assert.Equal(RequestState.Cache, Plan(burn, "PackageNotInTheLayout"));
            FeatureState help = FeatureState.Unknown;
            // Help was detected absent and was not chosen, so it is planned Absent.
            burn.OnPlanMsiFeature("MainPackage", "Help", ref help);
            Assert.Equal(FeatureState.Absent, help);

            // Main's package succeeds and its feature becomes Installed. The companion's package
            // ends with a nonzero error status, so its feature stays at Local, the requested
            // state, rather than Installed.
            burn.OnExecutePackageComplete("MainPackage", 0, ApplyRestart.None, 0);
            burn.OnExecutePackageComplete("CompanionProductPackage", unchecked((int)0x80070643), ApplyRestart.None, 0);
            Assert.Equal(InstallState.Installed, viewModel.FeatureIdToFeatureViewModelMap["Main"].InstallState);
            Assert.Equal(InstallState.Local, companion.FeatureViewModel.InstallState);
        }

        [Fact]
        public void Progress_IsShown_AndCancelsOnceTheUserCancelled()
        {
            IBootstrapperApplication burn = _engine.Start(Display.Full, LaunchAction.Install);

            // The second argument, the overall percentage, is what the view model shows: 40 here,
            // not 10.
            Assert.NotEqual(Result.Cancel, burn.OnProgress(10, 40));
            Assert.Equal(40, WixInstallBA.SetupViewModel.Progress);

            // Once IsCancelled is set, the next progress callback must answer Cancel.
            WixInstallBA.SetupViewModel.IsCancelled = true;
            Assert.Equal(Result.Cancel, burn.OnProgress(20, 50));
        }

        [Fact]
        public void AddedPackages_AreInstalledAfterTheApply_AndAFailedOneIsListed()
        {
            string bundleLog = Path.Combine(_dir, "Bundle.log");
            // A real file behind WixBundleLog gives the log collection something to zip; the last
            // assertion checks the zip exists.
            File.WriteAllText(bundleLog, "bundle log");
            _engine.Strings["WixBundleLog"] = bundleLog;
            IBootstrapperApplication burn = _engine.Start(Display.Full, LaunchAction.Install);
            WixInstallBA.SetupModel.PlannedAction = LaunchAction.Install;
            // Three scripts: one exits 0, one exits 5, and one is unchecked and must never run.
            FeatureViewModel succeeding = AddPackage("good.exe", 0, "/quiet");
            FeatureViewModel failing = AddPackage("bad.exe", 5, "/log x");
            FeatureViewModel leftOut = AddPackage("leftOut.exe", 0, "/quiet");
            leftOut.IsChecked = false;

            // The added packages run on this callback, after the bundle's own apply.
            burn.OnApplyComplete(0, ApplyRestart.None);

            // Each script writes its arguments to <name>.args, so this file shows that good.exe
            // ran with "/quiet".
            Assert.Equal("/quiet", File.ReadAllText(Path.Combine(_dir, "good.exe.args")).Trim());
            Assert.Equal(InstallState.Installed, succeeding.InstallState);
            // Exit code 5 leaves the feature at Local instead of Installed.
            Assert.Equal(InstallState.Local, failing.InstallState);
            Assert.False(File.Exists(Path.Combine(_dir, "leftOut.exe.args")));
            Assert.Equal(InstallState.NotPresent, leftOut.InstallState);
            Assert.Equal(InstallState.Applied, WixInstallBA.SetupViewModel.InstallState);
            Assert.True(File.Exists(WixInstallBA.SetupViewModel.ZipPathAllLogFiles));
        }

        [Fact]
        public void Export_WritesTheChosenFeaturesAndTheVariablesSet()
        {
            _engine.Start(Display.Full, LaunchAction.Install);
            WixInstallBA.SetupModel.SetStringVariable("InstallDirectory", @"C:\Program Files\Product");
            WixInstallBA.SetupViewModel.BeDatasetPackagesList.Single().IsChecked = false;
            CliConfigFile.ExportPath = _dir;

            CliConfigFile.PopulateExportDictionary(WixInstallBA.SetupViewModel);
            string message = CliConfigFile.ExportFeaturesProperties();

            // Single asserts that the export wrote exactly one file in the test folder, and its
            // path must appear in the returned message.
            string file = Directory.GetFiles(_dir).Single();
            Assert.Contains(file, message);
            XElement export = XDocument.Load(file).Root;
            // The cleared dataset package is exported with Selected="no"; Main keeps "yes"; the
            // string variable set above appears as a Property.
            Assert.Equal("no", (string)export.Descendants("Feature").Single(f => (string)f.Attribute("Id") == "SampleDatasetPackage").Attribute("Selected"));
            Assert.Equal("yes", (string)export.Descendants("Feature").Single(f => (string)f.Attribute("Id") == "Main").Attribute("Selected"));
            Assert.Equal(@"C:\Program Files\Product", (string)export.Descendants("Property").Single(p => (string)p.Attribute("Name") == "InstallDirectory").Attribute("Value"));

            // Exporting into a folder that doesn't exist must return an error message, and no
            // second file may appear anywhere under the test folder.
            CliConfigFile.ExportPath = Path.Combine(_dir, "missing");
            Assert.StartsWith("The configuration could not be exported", CliConfigFile.ExportFeaturesProperties());
            Assert.Single(Directory.GetFiles(_dir, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void BundleVariables_ReachThePagesThatFollowThem()
        {
            // ProgramDataFolder ends with a backslash, so "[ProgramDataFolder]Organization"
            // expands through FormatString to C:\ProgramData\Organization.
            _engine.Strings["ProgramDataFolder"] = @"C:\ProgramData\";
            _engine.Strings["OrganizationDirectory"] = "[ProgramDataFolder]Organization";
            _engine.Start(Display.Full, LaunchAction.Install);
            var workSpaces = new CustomWorkSpacesViewModel();

            WixInstallBA.SetupModel.AnnounceBundleVariables();

            Assert.Equal(@"C:\ProgramData\Organization", workSpaces.OrganizationDirectory);
            // Only the two folder variables were set, and the label is expected to stay null.
            Assert.Null(workSpaces.WorkSpacesLabel);
        }

        [Fact]
        public void Download_IsLeftToBurnWhenTheSourceAnswers_WithoutAProxyLogin()
        {
            IBootstrapperApplication burn = _engine.Start(Display.Full, LaunchAction.Install);
            // Binding port 0 lets the OS pick a free port. It is stopped at once so HttpListener
            // can take the same port.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string source = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/Product.msi";
            port.Stop();

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(source.Replace("Product.msi", string.Empty));
                listener.Start();
                // Answers a single request with an empty response; any later request gets no
                // answer.
                listener.BeginGetContext(request => listener.EndGetContext(request).Response.Close(), null);

                // While the source answers, OnResolveSource returns Download.
                Assert.Equal(Result.Download, burn.OnResolveSource("MainPackage", "Product.msi", @"C:\Cache\Product.msi", source));
            }

            // After the listener is disposed, nothing answers at that address and the result must
            // be None.
            Assert.Equal(Result.None, burn.OnResolveSource("MainPackage", "Product.msi", @"C:\Cache\Product.msi", source));
        }

        private static RequestState Plan(IBootstrapperApplication burn, string packageId)
        {
            // Seeds the request state with Cache and returns whatever OnPlanPackageBegin leaves
            // there, so a Cache result means the handler left the package alone.
            RequestState state = RequestState.Cache;
            burn.OnPlanPackageBegin(packageId, ref state);
            return state;
        }

        /// <summary>
        /// Adds a package to the feature tree as the added-package page does; the package is a script that
        /// records its arguments and exits with the code given.
        /// </summary>
        private FeatureViewModel AddPackage(string name, int exitCode, string parameters)
        {
            string path = Path.Combine(_dir, name);
            // $0 is the script's own path, so the arguments land in <path>.args. chmod makes the
            // file executable, which needs a Unix shell and chmod.
            File.WriteAllText(path, $"#!/bin/sh\necho \"$@\" > \"$0.args\"\nexit {exitCode}\n");
            Process.Start("chmod", $"+x \"{path}\"").WaitForExit();
            // Package and Parent are empty, and both companion flags are "no".
            var node = new FeatureNode { Id = name, Package = string.Empty, Title = name, Parent = string.Empty, IsCompanionFeature = "no", IsCompanionProduct = "no" };
            var feature = new FeatureViewModel(node, null) { IsThisAddedPackage = true, IsChecked = true, AddedPackageSourcePath = path, CommandLineParameters = parameters };
            // Added to the view model's flat feature list, next to the detected features.
            WixInstallBA.SetupViewModel.FlatenedFeatureList.Add(feature);
            return feature;
        }
    }
}
