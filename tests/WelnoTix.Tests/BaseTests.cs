using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using WelnoTix.Base;
using Xunit;

namespace WelnoTix.Tests
{
    public class BaseTests
    {
        private const string APP_CONFIG = @"SOFTWARE\WelnoTix\Amazifier\AppConfig";

        private readonly WelnoTixConfig m_Config = WelnoTixConfig.Instance;

        /// <summary>
        /// Gives this process a registry and key store of its own before their first use, with
        /// error sending turned off. Mono reads HOME once per process, so its registry folder is
        /// set directly.
        /// </summary>
        static BaseTests()
        {
            string home = Path.Combine(Path.GetTempPath(), "WelnoTix.Tests." + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
            FieldInfo userStore = typeof(RegistryKey).Assembly.GetType("Microsoft.Win32.KeyHandler").GetField("user_store", BindingFlags.NonPublic | BindingFlags.Static);
            userStore.SetValue(null, Path.Combine(home, ".mono", "registry"));

            RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey(APP_CONFIG);
            cfgKey.SetValue("SendErrors", "False");
            cfgKey.Close();
        }

        private static object GetValue(string name)
        {
            RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey(APP_CONFIG);
            object value = cfgKey.GetValue(name);
            cfgKey.Close();
            return value;
        }

        [Fact]
        public void UnsetSettings_ReadTheirDefaults()
        {
            Assert.False(m_Config.UpdatePending);
            Assert.True(m_Config.RetargetDotNet);
            Assert.Equal(DateTime.MinValue, m_Config.LastUpdateAt);
            Assert.Equal(10, m_Config.MaxRecentFiles);
            Assert.Equal("", m_Config.PendingErrorReport);
        }

        [Theory]
        [InlineData("2.1", "2.1.0.0")]
        [InlineData("2.1.5", "2.1.5.0")]
        [InlineData("2.1.5.7", "2.1.5.7")]
        public void PendingVersion_IsKeptWithFourParts_SoItCanBecomeTheInstalledVersion(string fromServer, string stored)
        {
            m_Config.PendingVersion = new Version(fromServer);

            Assert.Equal(stored, GetValue("PendingVer"));
            m_Config.InstalledVersion = m_Config.PendingVersion;
            Assert.Equal(new Version(stored), m_Config.InstalledVersion);

            m_Config.PendingVersion = null;
            Assert.Null(GetValue("PendingVer"));
            Assert.Null(m_Config.PendingVersion);
        }

        [Fact]
        public void Settings_RoundTripThroughTheirRegistryForm()
        {
            DateTime at = new DateTime(2020, 5, 6, 7, 8, 9);
            m_Config.AutoUpdate = false;
            m_Config.LastAssetUpdateCheckAt = at;
            m_Config.RecentFiles = new List<string> { @"C:\a.jpg", @"C:\b.png" };

            Assert.Equal("False", GetValue("AutoUpdateSet"));
            Assert.False(m_Config.AutoUpdate);
            Assert.Equal(at.Ticks.ToString(), GetValue("LastAssetUpdate"));
            Assert.Equal(at, m_Config.LastAssetUpdateCheckAt);
            Assert.Equal(@"C:\a.jpg|C:\b.png|", GetValue("RecentFiles"));
            Assert.Equal(new[] { @"C:\a.jpg", @"C:\b.png" }, m_Config.RecentFiles);
        }

        [Fact]
        public void FeatureTopicId_IsPackedAsFourBytesWithCountAndReadFlag()
        {
            m_Config.IncrementFeatureUsageCount("10.20.30.40");
            m_Config.IncrementFeatureUsageCount("10.20.30.40");
            m_Config.SetFeatureHelpReadState("10.20.30.40");

            byte[] block = (byte[])GetValue("FeatureBlock");
            byte[] record = { 10, 20, 30, 40, 2, 0, 0, 0, 1 };
            Assert.Contains(Enumerable.Range(0, block.Length / 9), i => block.Skip(i * 9).Take(9).SequenceEqual(record));
            Assert.True(m_Config.GetFeatureHelpReadState("10.20.30.40"));
        }

        [Theory]
        [InlineData("", typeof(ArgumentNullException))]
        [InlineData("1.2.3", typeof(ArgumentException))]
        [InlineData("1.2.3.256", typeof(OverflowException))]
        [InlineData("1.2.x.4", typeof(FormatException))]
        public void FeatureTopicId_NotFourBytes_IsRefused(string topicID, Type error)
        {
            Assert.Throws(error, () => m_Config.IncrementFeatureUsageCount(topicID));
        }

        [Fact]
        public void RSAKeyPair_DecryptsWhatItsPublicKeyEncrypted_AcrossInstancesOfTheContainer()
        {
            byte[] clear = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();

            byte[] enc = new RSAKeyPair("WelnoTix.Tests").PublicKey.Encrypt(clear, 0, clear.Length);

            Assert.Equal(3 * GlobalDefs.ASYMMETRIC_BLOCK_SIZE, enc.Length);
            Assert.Equal(clear, new RSAKeyPair("WelnoTix.Tests").Decrypt(enc, 0, enc.Length));
        }

        [Theory]
        [InlineData(@"C:\Photos\a.JPG", "JPEG", ".jpg")]
        [InlineData("b.png", "PNG", ".png")]
        [InlineData("c.tiff", "TIF", ".tiff")]
        [InlineData("d.tif", null, "")]
        [InlineData("e.bmp", null, "")]
        public void MediaFileType_IsChosenByExtension(string path, string name, string extensions)
        {
            MediaFileType type = MediaFileType.GetMediaFileTypeForFile(path);

            Assert.Equal(name, type.Name);
            Assert.Equal(extensions, type.Extensions);
        }

        [Theory]
        [InlineData(new double[] { 3, 1, 2 }, 2)]
        [InlineData(new double[] { 4, 1, 3, 2 }, 2.5)]
        public void GetMedian_TakesTheMiddleOrTheMeanOfTheTwoMiddleValues(double[] values, double median)
        {
            List<double> list = new List<double>(values);

            Assert.Equal(median, Utils.GetMedian(list));
            Assert.Equal(values, list);
        }
    }
}
