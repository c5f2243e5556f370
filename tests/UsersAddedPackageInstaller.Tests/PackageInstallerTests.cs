namespace UsersAddedPackageInstaller.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Xunit;

    /// <summary>
    /// Runs the built UsersAddedPackageInstaller.exe as users do (mono on non-Windows) and reads its results XML.
    /// </summary>
    public sealed class PackageInstallerTests : IDisposable
    {
        /// <summary>
        /// Whether this runs on Windows.
        /// </summary>
        private static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// This test's own folder: inputs, results, the child's TEMP and the Windows Installer stand-in's store.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "UsersAddedPackageInstallerTests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageInstallerTests"/> class.
        /// </summary>
        public PackageInstallerTests()
        {
            // The GUID gives each test instance its own folder. xUnit makes a new instance per
            // test, so tests share no files or installed products.
            Directory.CreateDirectory(_dir);
        }

        /// <summary>
        /// Deletes the test's folder.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [UnixFact]
        public void Msi_IsInstalledWithALog_ThenSkippedAsAlreadyInstalled()
        {
            string msi = Path.Combine(_dir, "Product.msi");
            // wixl must build the MSI from TestData/Product.wxs with exit code 0 before anything
            // is installed.
            Assert.Equal(0, Run("wixl", $"-o \"{msi}\" \"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData", "Product.wxs")}\""));

            XElement first = Install(Package(msi, "ALLUSERS=1")).Single();
            Assert.Equal("0", (string)first.Element("InstallStatus"));
            Assert.EndsWith(".log", (string)first.Element("InstallLogLoc"));

            // The same MSI is installed again in the same product store, which is under _dir. It
            // must be reported as already installed, still with status 0.
            XElement second = Install(Package(msi, "ALLUSERS=1")).Single();
            Assert.Equal("0", (string)second.Element("InstallStatus"));
            Assert.Contains("is already installed", (string)second.Element("Remarks"));
        }

        [UnixFact]
        public void Exe_IsStartedWithItsParameters_AndItsExitCodeIsTheInstallStatus()
        {
            string exe = Path.Combine(_dir, "setup.exe");
            // The script writes each argument on its own line, so the check below sees whether the
            // quoted INSTALLDIR value arrived as one argument. Exit 3 shows that the exit code is
            // passed through.
            File.WriteAllText(exe, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$(dirname \"$0\")/args.txt\"\nexit 3\n");
            Assert.Equal(0, Run("chmod", $"+x \"{exe}\""));

            XElement result = Install(Package(exe, "/quiet \"INSTALLDIR=/opt/some dir\"")).Single();

            Assert.Equal("3", (string)result.Element("InstallStatus"));
            Assert.Equal(new[] { "/quiet", "INSTALLDIR=/opt/some dir" }, File.ReadAllLines(Path.Combine(_dir, "args.txt")));
        }

        [Fact]
        public void PackageOfAnotherKind_IsSkipped()
        {
            string txt = Path.Combine(_dir, "notes.txt");
            File.WriteAllText(txt, "not a package");

            // A .txt file must not make the run fail: the status is 0 and the remark gives the
            // reason.
            XElement result = Install(Package(txt, string.Empty)).Single();

            Assert.Equal("0", (string)result.Element("InstallStatus"));
            Assert.Contains("no supporting installer", (string)result.Element("Remarks"));
        }

        [Theory]
        [InlineData("missing config")]
        [InlineData("missing log folder")]
        [InlineData("malformed config")]
        public void BadArguments_EndWithExitCodeMinusOne(string what)
        {
            string config = Path.Combine(_dir, "config.xml");
            // Path.Combine skips the empty part, so only the "missing log folder" case points into
            // a folder that does not exist.
            string log = Path.Combine(_dir, what == "missing log folder" ? "no-such-folder" : string.Empty, "results.xml");
            // "missing config" writes no file. "missing log folder" writes a valid empty config,
            // so that only the log path is wrong.
            if (what == "malformed config")
            {
                File.WriteAllText(config, "<Packages>");
            }
            else if (what != "missing config")
            {
                new XElement("Packages").Save(config);
            }

            // Off Windows, an exit code of -1 is seen as 255, because a Unix exit status keeps
            // only the low byte.
            Assert.Equal(IsWindows ? -1 : 255, RunInstaller(config, log));
            // Bad arguments must not leave a results file behind.
            Assert.False(File.Exists(log));
        }

        /// <summary>
        /// Makes a package entry of the config.
        /// </summary>
        private static XElement Package(string sourcePath, string parameters)
        {
            return new XElement("MsiPackage", new XAttribute("SourcePath", sourcePath), new XAttribute("Parameters", parameters));
        }

        /// <summary>
        /// Writes a config of these packages, runs the installer on it and returns the results' Package elements.
        /// </summary>
        private XElement[] Install(params XElement[] packages)
        {
            string config = Path.Combine(_dir, "config.xml");
            string results = Path.Combine(_dir, "results.xml");
            new XElement("Packages", packages).Save(config);
            Assert.Equal(0, RunInstaller(config, results));
            return XDocument.Load(results).Root.Elements("Package").ToArray();
        }

        /// <summary>
        /// Runs UsersAddedPackageInstaller.exe /cfg=config /log=results and returns its exit code.
        /// </summary>
        private int RunInstaller(string config, string results)
        {
            // This is fixed to the Debug net48 build, so the installer must be built in that
            // configuration first.
            string exe = Path.Combine(RepoRoot(), "UsersAddedPackageInstaller", "bin", "Debug", "net48", "UsersAddedPackageInstaller.exe");
            // Each switch is quoted whole, so a path with spaces stays one argument.
            string arguments = $"\"/cfg={config}\" \"/log={results}\"";
            return IsWindows ? Run(exe, arguments) : Run("mono", $"\"{exe}\" {arguments}");
        }

        /// <summary>
        /// Runs a program with the test's folder as TEMP and as the Windows Installer stand-in's store.
        /// </summary>
        private int Run(string fileName, string arguments)
        {
            var info = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, WorkingDirectory = _dir };
            // Installed products are kept inside the test's folder, so the "already installed"
            // state goes away with it in Dispose.
            info.EnvironmentVariables["WINDOWS_INSTALLER_STANDIN_DIR"] = Path.Combine(_dir, "products");
            // All three temp variables are set, so whichever one the child reads puts its files in
            // _dir.
            info.EnvironmentVariables["TMPDIR"] = info.EnvironmentVariables["TEMP"] = info.EnvironmentVariables["TMP"] = _dir;
            using (Process process = Process.Start(info))
            {
                // 120000 ms is two minutes. A hung child fails the test instead of stalling the
                // run.
                Assert.True(process.WaitForExit(120000), fileName + " did not end");
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Finds the repository root: the first folder up from the test assembly holding WixInstallBA.sln or .git.
        /// </summary>
        private static string RepoRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // .git can be a file as well as a folder, so both are checked.
            while (!File.Exists(Path.Combine(dir.FullName, "WixInstallBA.sln")) && !Directory.Exists(Path.Combine(dir.FullName, ".git")) && !File.Exists(Path.Combine(dir.FullName, ".git")))
            {
                // Above the file system root Parent is null; throwing here stops an endless loop.
                dir = dir.Parent ?? throw new DirectoryNotFoundException("No WixInstallBA.sln or .git above " + AppDomain.CurrentDomain.BaseDirectory);
            }

            return dir.FullName;
        }
    }

    /// <summary>
    /// A fact that runs only off Windows: there the installer would install for real and wixl/sh are not at hand.
    /// </summary>
    public sealed class UnixFactAttribute : FactAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnixFactAttribute"/> class.
        /// </summary>
        public UnixFactAttribute()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Setting Skip in the constructor makes xUnit report the test as skipped instead
                // of running it.
                Skip = "Runs off Windows only (uses wixl, sh and the Windows Installer stand-in).";
            }
        }
    }
}
