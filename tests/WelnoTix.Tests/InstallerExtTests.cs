using System;
using System.IO;
using Xunit;

namespace WelnoTix.Tests
{
    public class InstallerExtTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Im_RunsInstallMonWithTheGuid_AndRecordsInstMon(bool installMonPresent)
        {
            string home;
            Installation.LayOut(out home);
            string tempPath = Path.Combine(home, ".local", "share", "Temp");
            // Made in both cases, so only the presence of installmon.exe differs between them.
            Directory.CreateDirectory(tempPath);
            if (installMonPresent)
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "installmon.exe"), Path.Combine(tempPath, "installmon.exe"));

            // xvfb-run -a gives the program a virtual display on a free server number.
            Installation.Run(home, "xvfb-run", "-a mono WelnoTix.Installer.Ext.exe -im");

            string guid = Installation.RegValue(home, @"SOFTWARE\WelnoTix\Amazifier\Installation", "InstallationGuid");
            string log = Path.Combine(tempPath, "installmon.log");
            Assert.Equal(installMonPresent, File.Exists(log));
            if (installMonPresent)
                Assert.Equal(guid, File.ReadAllText(log).Trim());
            // InstMon is "1" only when installmon.exe ran. Otherwise the value stays absent.
            Assert.Equal(installMonPresent ? "1" : null, Installation.RegValue(home, @"SOFTWARE\WelnoTix\Amazifier\AppConfig", "InstMon"));
        }
    }
}
