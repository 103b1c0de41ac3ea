using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace WelnoTix.Tests
{
    /// <summary>
    /// Runs the programs and the stand-ins from the test output folder under Mono, each
    /// installation in a HOME of its own (registry in HOME/.mono/registry, files in
    /// HOME/.local/share), as the README starts them.
    /// </summary>
    internal static class Installation
    {
        internal static string LayOut(out string home, params string[] args)
        {
            home = Path.Combine(Path.GetTempPath(), "WelnoTix.Tests." + Guid.NewGuid().ToString("N"));
            // Error reports are off in this registry: no run here may reach the report server.
            string appConfig = Path.Combine(home, ".mono", "registry", "CurrentUser", "software", "welnotix", "amazifier", "appconfig");
            // Written straight in Mono's file form, with the path lower-cased, before any process
            // opens the registry.
            Directory.CreateDirectory(appConfig);
            File.WriteAllText(Path.Combine(appConfig, "values.xml"), "<values><value name=\"SendErrors\" type=\"string\">False</value></values>");
            Run(home, "mono", "InstalledLayout.exe " + string.Join(" ", args));
            // Returned with a trailing separator, so callers write installPath + "Download".
            return Path.Combine(home, ".local", "share", "WelnoTix", "Amazifier") + Path.DirectorySeparatorChar;
        }

        internal static void Run(string home, string fileName, string arguments)
        {
            ProcessStartInfo psi = new ProcessStartInfo(fileName, arguments);
            // Must be false for EnvironmentVariables to apply.
            psi.UseShellExecute = false;
            psi.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            psi.EnvironmentVariables["HOME"] = home;
            // Keeps the machine-wide registry inside HOME too.
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(home, "machine");
            // Lets paths that differ in case or separator from the files on disk still match.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Removed so the files land under HOME/.local/share, where the asserts look.
            psi.EnvironmentVariables.Remove("XDG_DATA_HOME");
            using (Process process = Process.Start(psi))
            {
                // Two minutes. A hung run fails the test instead of blocking it, and any exit code
                // but 0 fails it as well.
                Assert.True(process.WaitForExit(120000), fileName + " " + arguments + " did not end");
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>
        /// A value of HKEY_CURRENT_USER\key as Mono's registry under that HOME keeps it, or null.
        /// </summary>
        internal static string RegValue(string home, string key, string name)
        {
            // Mono keeps keys lower-cased with / between parts, so
            // SOFTWARE\WelnoTix\Amazifier\AppConfig is read from
            // software/welnotix/amazifier/appconfig/values.xml.
            string file = Path.Combine(home, ".mono", "registry", "CurrentUser", key.ToLowerInvariant().Replace('\\', '/'), "values.xml");
            if (!File.Exists(file))
                return null;
            // A missing key file or value gives null.
            XElement value = XDocument.Load(file).Root.Elements("value").FirstOrDefault(v => (string)v.Attribute("name") == name);
            return (value == null) ? null : value.Value;
        }
    }

    public class UpdaterTests
    {
        private const string APP_CONFIG = @"SOFTWARE\WelnoTix\Amazifier\AppConfig";
        private const string INSTALLATION = @"SOFTWARE\WelnoTix\Amazifier\Installation";

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Update_SwapsDownloadIn_AndAdvancesVersionOnlyWithItsApprel(bool apprelPresent)
        {
            string home;
            string installPath = Installation.LayOut(out home, "-update", "1.1.0.0", "-dotnet4", "client");
            if (!apprelPresent)
                File.Delete(installPath + "Amazifier_1.1.0.0.apprel");

            Installation.Run(home, "mono", "WelnoTix.Updater.exe -update");

            Assert.Equal("1.1.0.0", File.ReadAllText(Path.Combine(installPath, "Current Version", "version.txt")));
            Assert.True(File.Exists(Path.Combine(installPath, "Current Version", "Amazifier.exe.config")));
            Assert.False(Directory.Exists(installPath + "Download"));
            Assert.False(Directory.Exists(installPath + "Old Version"));
            Assert.Equal("False", Installation.RegValue(home, APP_CONFIG, "UpdatePending"));

            string expected = apprelPresent ? "1.1.0.0" : "1.0.0.0";
            Assert.Equal(expected, Installation.RegValue(home, INSTALLATION, "InstalledVersion"));
            Assert.Equal(expected, Installation.RegValue(home, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Amazifier", "DisplayVersion"));
            Assert.Equal(apprelPresent ? null : "1.1.0.0", Installation.RegValue(home, APP_CONFIG, "PendingVer"));
            Assert.Equal(!apprelPresent, File.Exists(installPath + "Amazifier_1.0.0.0.APPREL"));
        }

        [Fact]
        public void Update_WhoseDownloadCantBeMovedIn_PutsTheCurrentVersionBack()
        {
            string home;
            string installPath = Installation.LayOut(out home, "-update", "1.1.0.0");
            Directory.Delete(installPath + "Download", true);

            Installation.Run(home, "mono", "WelnoTix.Updater.exe -update");

            Assert.Equal("1.0.0.0", File.ReadAllText(Path.Combine(installPath, "Current Version", "version.txt")));
            Assert.False(Directory.Exists(installPath + "Old Version"));
            Assert.Equal("1.0.0.0", Installation.RegValue(home, INSTALLATION, "InstalledVersion"));
        }

        [Theory]
        [InlineData("client", true)]
        [InlineData("full", false)]
        [InlineData(null, false)]
        public void Retarget_WritesAppConfigOnlyWhereClientProfileAloneIsInstalled(string dotNet4, bool configWritten)
        {
            string home;
            // null lays out the installation with no -dotnet4 at all.
            string installPath = (dotNet4 != null) ? Installation.LayOut(out home, "-dotnet4", dotNet4) : Installation.LayOut(out home);

            Installation.Run(home, "mono", "WelnoTix.Updater.exe -retarget");

            string config = Path.Combine(installPath, "Current Version", "Amazifier.exe.config");
            Assert.Equal(configWritten, File.Exists(config));
            if (configWritten)
            {
                string[] runtimes = XDocument.Load(config).Descendants("supportedRuntime").Select(e => (string)e.Attribute("version")).ToArray();
                // Both runtimes, in this order.
                Assert.Equal(new[] { "v2.0.50727", "v4.0" }, runtimes);
            }
            // The flag is reset whether or not a config was written.
            Assert.Equal("False", Installation.RegValue(home, APP_CONFIG, "ReTargetDotNet"));
        }
    }
}
