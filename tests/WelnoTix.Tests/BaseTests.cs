using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using WelnoTix.Base;
using Xunit;

namespace WelnoTix.Tests
{
    /// <summary>
    /// WelnoTixConfig in a registry, key store and installation of this process's own, with error
    /// sending turned off, set up before their first use. Mono reads HOME once per process, so its
    /// registry folder is set directly.
    /// </summary>
    internal static class IsolatedConfig
    {
        internal const string APP_CONFIG = @"SOFTWARE\WelnoTix\Amazifier\AppConfig";

        /// <summary>
        /// A fresh folder for each test run, so no run sees another run's registry or log.
        /// </summary>
        internal static readonly string Home = Path.Combine(Path.GetTempPath(), "WelnoTix.Tests." + Guid.NewGuid().ToString("N"));
        internal static readonly WelnoTixConfig Instance;

        static IsolatedConfig()
        {
            // This must come before anything touches the registry. The paths are fixed at first
            // use, so setting them later would leave the tests on the user's own registry.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
            // Reaches Mono's private registry store by reflection. Where that type is missing this
            // throws, so these tests need Mono.
            FieldInfo userStore = typeof(RegistryKey).Assembly.GetType("Microsoft.Win32.KeyHandler").GetField("user_store", BindingFlags.NonPublic | BindingFlags.Static);
            userStore.SetValue(null, Path.Combine(Home, ".mono", "registry"));

            RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey(APP_CONFIG);
            cfgKey.SetValue("SendErrors", "False");
            cfgKey.Close();
            // The installation the program's log is kept in
            RegistryKey instKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\WelnoTix\Amazifier\Installation");
            // Ends with a separator, so file names can be appended to it directly.
            instKey.SetValue("InstallationPath", Home + Path.DirectorySeparatorChar);
            instKey.SetValue("InstallationGuid", Guid.NewGuid().ToString());
            instKey.SetValue("InstalledVersion", "1.0.0.0");
            instKey.Close();

            // Read only after the keys exist, so the config's first load sees them.
            Instance = WelnoTixConfig.Instance;
        }

        internal static object GetValue(string name)
        {
            // CreateSubKey opens the key or makes it, so a lookup before any write still works. A
            // missing value gives null.
            RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey(APP_CONFIG);
            object value = cfgKey.GetValue(name);
            cfgKey.Close();
            return value;
        }

        /// <summary>
        /// What the program has logged so far.
        /// </summary>
        internal static string Log()
        {
            string log = "";
            // Searches every subfolder of Home. With no log yet, the result is "".
            foreach (string file in Directory.GetFiles(Home, "*.log", SearchOption.AllDirectories))
            {
                // ReadWrite sharing lets this read a log the program still holds open.
                using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    log += reader.ReadToEnd();
            }
            return log;
        }
    }

    public class BaseTests
    {
        /// <summary>
        /// One config and one registry serve all tests, so each check looks for its own values
        /// rather than exact contents.
        /// </summary>
        private readonly WelnoTixConfig m_Config = IsolatedConfig.Instance;

        [Fact]
        public void PendingVersion_IsKeptWithFourParts_SoItCanBecomeTheInstalledVersion()
        {
            // A two-part version must be stored padded to four parts.
            m_Config.PendingVersion = new Version("2.1");

            Assert.Equal("2.1.0.0", IsolatedConfig.GetValue("PendingVer"));
            m_Config.InstalledVersion = m_Config.PendingVersion;
            Assert.Equal(new Version("2.1.0.0"), m_Config.InstalledVersion);

            // Null removes the value rather than storing an empty one.
            m_Config.PendingVersion = null;
            Assert.Null(IsolatedConfig.GetValue("PendingVer"));
            Assert.Null(m_Config.PendingVersion);
        }

        [Fact]
        public void FeatureTopicId_IsPackedAsFourBytesWithCountAndReadFlag()
        {
            m_Config.IncrementFeatureUsageCount("10.20.30.40");
            m_Config.IncrementFeatureUsageCount("10.20.30.40");
            m_Config.SetFeatureHelpReadState("10.20.30.40");

            byte[] block = (byte[])IsolatedConfig.GetValue("FeatureBlock");
            // 9 bytes per topic: the four id bytes, then the count 2 as a little-endian int, then
            // 1 for read.
            byte[] record = { 10, 20, 30, 40, 2, 0, 0, 0, 1 };
            // Checks every record at a multiple of 9, since other tests' topics may share the
            // block.
            Assert.Contains(Enumerable.Range(0, block.Length / 9), i => block.Skip(i * 9).Take(9).SequenceEqual(record));
            Assert.True(m_Config.GetFeatureHelpReadState("10.20.30.40"));
        }

        [Theory]
        [InlineData("", typeof(ArgumentNullException))]
        [InlineData("1.2.3", typeof(ArgumentException))]
        public void FeatureTopicId_NotFourBytes_IsRefused(string topicID, Type error)
        {
            Assert.Throws(error, () => m_Config.IncrementFeatureUsageCount(topicID));
        }

        [Fact]
        public void AutoLogin_ReadsBackWhatSetAutoLoginStoredEncrypted()
        {
            m_Config.SetAutoLogin("ann", "secret", null);

            byte[] stored = (byte[])IsolatedConfig.GetValue("ALData");
            Assert.DoesNotContain("secret", Encoding.ASCII.GetString(stored));
            Assert.True(m_Config.AutoLogin);
            Assert.Equal("ann", m_Config.AutoLoginUser);
            // The password comes back as the MD5 hash of its ASCII bytes, not as text.
            Assert.Equal(MD5.Create().ComputeHash(Encoding.ASCII.GetBytes("secret")), m_Config.AutoLoginPwd);

            // A social login alone is kept as its ID
            m_Config.SetAutoLogin(null, null, "fb-77");
            Assert.True(m_Config.AutoLogin);
            Assert.Equal("fb-77", m_Config.AutoLoginFBUser);

            m_Config.ClearAutoLogin();
            Assert.False(m_Config.AutoLogin);
            // Clearing deletes the stored value altogether.
            Assert.Null(IsolatedConfig.GetValue("ALData"));
        }
    }
}
