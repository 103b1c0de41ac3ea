/*
 * Keeps the application's per-user settings and runtime state behind one lazily created,
 * lock-guarded shared instance. Settings are read from and written to registry keys under
 * HKEY_CURRENT_USER on each access, with setters taking the static lock and several raising
 * PropertyChanged for bound views; a few values are cached in fields after their first read. The
 * private constructor loads installation data, opens a fresh log file after pruning old ones, and
 * restores the persisted list of already-reported errors and the feature usage block, so that
 * state exists before LogError, SendError or the feature-stat methods use it. Errors flow from
 * LogError into the log through WriteLog and, unless they are network errors, on to SendError,
 * which posts each distinct short message once and persists what it sent. Auto-login and
 * linked-account data are stored only in the encrypted form produced by Encrypt and read back
 * through Decrypt.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;
using System.IO;
using System.ComponentModel;
using System.Windows.Media;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Xml.Serialization;

namespace WelnoTix.Base
{
    /// <summary>
    /// Implements INotifyPropertyChanged so views can bind to settings; only setters that call
    /// OnPropertyChanged notify, and registry values changed by other code raise nothing.
    /// </summary>
    public class WelnoTixConfig : INotifyPropertyChanged
    {
        #region Constructors

        /// <summary>
        /// Created on first access to Instance and never replaced; the constructor is private, so
        /// Instance is the only way to obtain an object.
        /// </summary>
        private static WelnoTixConfig m_Singleton = null;
        /// <summary>
        /// Shared by Instance, the registry-writing setters, and the error and feature-stat
        /// persistence methods. Monitor locks are reentrant, so a PropertyChanged handler raised
        /// inside a setter can read Instance on the same thread without deadlocking.
        /// </summary>
        private static object m_Lock = new object();

        public static WelnoTixConfig Instance
        {
            get
            {
                // The null check and the creation happen under the lock, so two threads racing on
                // first use still get one instance; every later read also takes the lock.
                lock (m_Lock)
                {
                    if (m_Singleton == null)
                    {
                        m_Singleton = new WelnoTixConfig();
                    }

                    return m_Singleton;
                }
            }
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        /// <summary>
        /// The session and premium fields live only in memory; this class never writes them to the
        /// registry.
        /// </summary>
        private string s_SessionID;
        private int i_DaysRemaining;
        private string s_PremiumUser;
        private string s_PremiumFBUser;
        /// <summary>
        /// Filled only as a side effect of reading AutoLogin; until that getter has run with stored
        /// data, AutoLoginUser, AutoLoginFBUser and AutoLoginPwd stay null.
        /// </summary>
        private string s_LoginUser;
        private string s_LoginFBUser;
        private byte[] m_LoginPwd;
        /// <summary>
        /// The open log writer created by the constructor; WriteLog and CloseLog both lock on this
        /// object.
        /// </summary>
        private StreamWriter m_Log;
        /// <summary>
        /// Loaded once by the constructor from the Installation key; InstalledVersion's setter is
        /// the only code here that changes m_AppVersion afterwards.
        /// </summary>
        private string s_InstallPath;
        private Guid m_Guid;
        private Version m_AppVersion;

        public string PremiumSessionID
        {
            get
            {
                return this.s_SessionID;
            }

            set
            {
                // Raises only PremiumSessionID; IsPremium is announced from PremiumDaysRemaining's
                // setter.
                this.s_SessionID = value;
                this.OnPropertyChanged("PremiumSessionID");
            }
        }

        public int PremiumDaysRemaining
        {
            get
            {
                return this.i_DaysRemaining;
            }

            set
            {
                this.i_DaysRemaining = value;
                this.OnPropertyChanged("PremiumDaysRemaining");
                // IsPremium is computed from this field, so it is announced here as well and
                // bindings re-evaluate it.
                this.OnPropertyChanged("IsPremium");
            }
        }

        public string PremiumUser
        {
            get
            {
                return this.s_PremiumUser;
            }

            // Neither premium user setter raises PropertyChanged, so bound views see new values
            // only when they read again.
            set
            {
                this.s_PremiumUser = value;
            }
        }

        public string PremiumFBUser
        {
            get
            {
                return this.s_PremiumFBUser;
            }

            set
            {
                this.s_PremiumFBUser = value;
            }
        }

        public bool IsPremium
        {
            get
            {
                // Both conditions must hold: 5 days with an empty session ID gives false, and a
                // session ID with 0 days gives false.
                return ((this.i_DaysRemaining > 0) && (!string.IsNullOrEmpty(this.s_SessionID)));
            }
        }

        public string AutoLoginUser
        {
            get
            {
                return this.s_LoginUser;
            }
        }


        public string AutoLoginFBUser
        {
            get
            {
                return this.s_LoginFBUser;
            }
        }

        /// <summary>
        /// Holds the 16-byte MD5 hash of the stored password's ASCII bytes, not the password
        /// itself; see AutoLogin.
        /// </summary>
        public byte[] AutoLoginPwd
        {
            get
            {
                return this.m_LoginPwd;
            }
        }

        #endregion

        #region Methods

        protected void OnPropertyChanged(string propName)
        {
            // Copying the delegate to a local keeps the null check and the call on the same value
            // even if a handler unsubscribes between them.
            PropertyChangedEventHandler eh = this.PropertyChanged;

            if (eh != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propName);

                // A throwing handler is swallowed so a setter still completes; handlers after it
                // in the invocation list are not run for that change.
                try
                {
                    eh(this, e);
                }
                catch { }
            }
        }

        #region Error Reporting

        /// <summary>
        /// Formats the exception as 'ERROR: type - message - source' followed by '\r\nStack:' and
        /// the trace; SendError relies on that marker to split the short dedup key from the rest.
        /// </summary>
        public void LogError(Exception e)
        {
            if (e == null)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("ERROR: " + e.GetType().Name).Append(" - " + e.Message).Append(" - " + e.Source).Append("\r\nStack: " + e.StackTrace);

            try
            {
                // Log inner exceptions as well.
                for (Exception inE = e.InnerException; inE != null; inE = inE.InnerException)
                {
                    // AppendLine puts its newline after each inner entry, so the first inner
                    // message follows the outer stack trace on the same line; the walk ends at the
                    // innermost exception.
                    sb.AppendLine("INNER EXCEPTION: " + inE.Message + inE.StackTrace);
                }
            }
            catch
            { }

            string logLine = sb.ToString();

            // Every error reaches the local log, including the network errors that are never sent.
            this.WriteLog(logLine);

            // Don't send network errors
            if (e is WebException)
            {
                return;
            }

            // Runs synchronously on the calling thread; SendError's object parameter matches the
            // WaitCallback shape, but it is not queued here.
            SendError(logLine);
        }

        /// <summary>
        /// Same as LogError(Exception), with the asset list version added to the logged and sent
        /// text.
        /// </summary>
        public void LogError(Exception e, string assetListVersion)
        {
            if (e == null)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("ERROR: " + e.GetType().Name).Append(" - " + e.Message).Append(" - " + e.Source).Append("\r\nStack: " + e.StackTrace);

            if (!string.IsNullOrEmpty(assetListVersion))
            {
                // Appended after the stack trace with no separator, so it lands past the
                // '\r\nStack:' marker; SendError's dedup key leaves it out, and errors that differ
                // only by asset list version are sent once.
                sb.Append("ASSET_LIST_VERSION" + assetListVersion);
            }

            try
            {
                // Log inner exceptions as well.
                for (Exception inE = e.InnerException; inE != null; inE = inE.InnerException)
                {
                    sb.AppendLine("INNER EXCEPTION: " + inE.Message + inE.StackTrace);
                }
            }
            catch
            { }

            string logLine = sb.ToString();

            this.WriteLog(logLine);

            // Don't send network errors
            if (e is WebException)
            {
                return;
            }

            SendError(logLine);
        }

        /// <summary>
        /// Posts an error line with process context to the error endpoint at most once per distinct
        /// short message, across runs as well, because sent keys are persisted in the registry.
        /// </summary>
        public void SendError(Object  state)
        {
            try
            {
                bool critical = false;

                // SendErrorReports is re-read from the registry on every call; a state that is not
                // a string is ignored.
                if (this.SendErrorReports && (state is string))
                {
                    string err = (string)state;

                    // The dedup key is everything before '\r\nStack:'. Example: 'ERROR:
                    // IOException - Disk full - mscorlib\r\nStack: ...' gives 'ERROR: IOException
                    // - Disk full - mscorlib'. Without the marker IndexOf returns -1, Substring
                    // throws, and the outer catch drops the report unsent.
                    string shortErr = err.Substring(0, err.IndexOf("\r\nStack:"));

                    // Lines from LogAppTerminating start with this prefix; such reports get the
                    // CRITICAL header.
                    if (err.StartsWith("CRITICAL_ERROR"))
                    {
                        critical = true;
                    }

                    if (this.m_SentErrorList.ContainsKey(shortErr))
                    {
                        return;
                    }

                    // Build a context for this error
                    Process procData = Process.GetCurrentProcess();
                    TimeSpan ts = DateTime.Now - procData.StartTime; ;
                    // Uptime in whole seconds since process start, truncated: 90.7 seconds becomes
                    // 90.
                    int procTime = (int)ts.TotalSeconds;

                    string appContext = "[Amazifier - " + this.InstalledVersion + "]\r\n[App Context: OS=" + Environment.OSVersion.VersionString + " WORKINGSET=" +
                        procData.WorkingSet64 + " VIRTUAL=" + procData.VirtualMemorySize64 + " PROCTIME=" + procData.TotalProcessorTime + " UPTIME=" +
                        procTime + "]\r\n";

                    string ctxErr = appContext + err;
                    // ASCII encoding turns any non-ASCII character into '?'; ContentLength must
                    // equal this byte count, which is why it is taken from bufErr and not from the
                    // string.
                    byte[] bufErr = Encoding.ASCII.GetBytes(ctxErr);

                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://dyn.welnotix.example/AppScripts/SendError.aspx");

                    req.Method = "POST";
                    req.ContentLength = bufErr.Length;
                    req.ContentType = "application/x-www-form-urlencoded";
                    req.Headers.Add("INST_ID", this.InstallationGuid.ToString());
                    req.Headers.Add("APP_VERSION", this.InstalledVersion.ToString());

                    if (critical)
                    {
                        req.Headers.Add("CRITICAL", "TRUE");
                    }

                    // Any network failure here or in Write jumps to the catch before the key is
                    // recorded, so the same error can be tried again on a later call.
                    Stream reqStream = req.GetRequestStream();

                    reqStream.Write(bufErr, 0, bufErr.Length);
                    reqStream.Close(); // ignore response!!!

                    lock (this.m_SentErrorList)
                    {
                        // Recorded only after the body was written, so failed sends leave no
                        // entry.
                        this.m_SentErrorList[shortErr] = err;
                    }

                    // Rewrites the full list to the SentErrorLog registry value each time a new
                    // error is sent.
                    this.SaveSentErrorLog();
                }
            }
            catch
            { }
        }

        #endregion

        #region Non-Volatile Settings

        /// <summary>
        /// Feature usage records keyed by topic ID; filled by UnpackFeatureStats at startup and
        /// written back by PackFeatureStats after each change.
        /// </summary>
        Dictionary<string, FeatureStatInfo> m_FeatureStatInfo = new Dictionary<string, FeatureStatInfo>();

        /// <summary>
        /// Maps each sent error's short key to its full text; reloaded from the registry at startup
        /// so deduplication holds across restarts.
        /// </summary>
        Dictionary<string, string> m_SentErrorList = new Dictionary<string, string>();

        /// <summary>
        /// Runs once, from Instance. The whole body sits in one try, so the first failure skips
        /// every later step: fields keep their defaults, m_Log may stay null, and WriteLog then
        /// silently drops lines.
        /// </summary>
        private WelnoTixConfig()
        {
            try
            {
                RegistryKey instKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\Installation");
                this.s_InstallPath = (string)instKey.GetValue("InstallationPath");
                // Throws if the value is missing or not a GUID, which ends construction here
                // before logging is set up.
                this.m_Guid= new Guid((string)instKey.GetValue("InstallationGuid"));
                // A missing value throws; a version with fewer than four parts loads here but
                // makes ToString(4) in the log header throw.
                this.m_AppVersion = new Version((string)instKey.GetValue("InstalledVersion"));
                instKey.Close();

                // Make sure that logging is enabled
                string logFolder = this.s_InstallPath + "Logs\\";

                // The install path must end with a backslash, since folder and file names are
                // joined to it by plain concatenation.
                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }

                // Force cleanup of old logs - keep the past week and throw away everything else
                DateTime today = DateTime.Now.Date;

                // Log file names are tick counts, as created below; a name that doesn't parse
                // keeps MinValue and is never deleted.
                string[] existingLogs = Directory.GetFiles(logFolder, "*.log");

                foreach (string existingLog in existingLogs)
                {
                    DateTime logDate = DateTime.MinValue;
                    string logDateStr = Path.GetFileNameWithoutExtension(existingLog);

                    try
                    {
                        logDate = new DateTime(long.Parse(logDateStr));
                    }
                    catch
                    { }

                    // Only delete legit logs
                    if (logDate != DateTime.MinValue)
                    {
                        // today is midnight of the current day and Days counts whole days.
                        // Example: a log made 6 days 23 hours before that midnight gives Days 6
                        // and is kept; one made 7 days 1 hour before gives 7 and is deleted.
                        TimeSpan ts = today - logDate;

                        // only leave logs for the past week
                        if (ts.Days >= 7)
                        {
                            try
                            {
                                // A file that cannot be deleted, for example one still open
                                // elsewhere, is skipped and the loop goes on.
                                File.Delete(existingLog);
                            }
                            catch
                            { }
                        }
                    }
                }

                // Create a new log file
                string logFile = logFolder + DateTime.Now.Ticks.ToString() + ".log";

                // The name is the current tick count, which the cleanup above can parse on later
                // runs; CreateText overwrites a file of the same name.
                this.m_Log = File.CreateText(logFile);
                this.m_Log.WriteLine("Amazifier (Version " + this.m_AppVersion.ToString(4) + ") - Created " + DateTime.Now.ToString("F"));
                // Flushed at once so the header is on disk even if the process dies before the
                // next write.
                this.m_Log.Flush();

                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                object temp = cfgKey.GetValue("SentErrorLog");

                cfgKey.Close();

                // A missing or non-binary value leaves the empty list from the field initializer;
                // a damaged blob yields an empty list from DeserializeErrorList.
                if (temp is byte[])
                {
                    byte[] buf = (byte[])temp;

                    this.m_SentErrorList = DeserializeErrorList(buf);
                }

                // Loaded last; a malformed feature block throws into the catch, keeping whatever
                // records were added before the failure.
                this.UnpackFeatureStats();
            }
            catch
            { }
        }

        public string InstallationPath
        {
            get
            {
                return this.s_InstallPath;
            }
        }

        public Guid InstallationGuid
        {
            get
            {
                return this.m_Guid;
            }
        }

        public Version InstalledVersion
        {
            get
            {
                return this.m_AppVersion;
            }
            set
            {
                // The value must have all four parts, because ToString(4) throws otherwise and
                // that exception is not caught here.
                lock (m_Lock)
                {
                    this.m_AppVersion = value;

                    RegistryKey instKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\Installation");
                    instKey.SetValue("InstalledVersion", m_AppVersion.ToString(4));
                    instKey.Close();

                    this.OnPropertyChanged("InstalledVersion");
                }
            }
        }

        public Version SystemDisplayVersion
        {
            get
            {
                // OpenSubKey returns null when the uninstall key is absent, and the GetValue call
                // then throws; this getter never creates the key.
                RegistryKey sysKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Amazifier");

                string str = (string)sysKey.GetValue("DisplayVersion", "");

                sysKey.Close();

                // An empty or missing DisplayVersion returns null rather than a Version.
                return ((!string.IsNullOrEmpty(str)) ? new Version (str) : null);
            }
            set
            {
                if (value == null)
                {
                    return;
                }

                lock (m_Lock)
                {
                    // Opened writable; unlike the settings keys, this key is never created here,
                    // so it must already exist.
                    RegistryKey sysKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Amazifier", true);

                    sysKey.SetValue("DisplayVersion", value.ToString(4));

                    sysKey.Close();
                }
            }
        }

        public bool SendErrorReports
        {
            get
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                // Stored as 'True' or 'False' text; bool.Parse accepts either case, and a missing
                // value means reports are sent.
                bool bRet = bool.Parse((string)cfgKey.GetValue("SendErrors", "true"));

                cfgKey.Close();

                return bRet;
            }
            set
            {
                lock (m_Lock)
                {
                    bool bVal = value;

                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    cfgKey.SetValue("SendErrors", bVal.ToString());

                    cfgKey.Close();

                    OnPropertyChanged("SendErrorReports");
                }
            }
        }

        public string PendingErrorReport
        {
            get
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");
                string retVal = (string)cfgKey.GetValue("PendingErrRep", "");
                cfgKey.Close();
                return retVal;
            }
            set
            {
                lock(m_Lock)
                {
                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");
                    // Setting null removes the value; reading it afterwards yields the
                    // empty-string default, not null.
                    if (value == null)
                    {
                        cfgKey.DeleteValue("PendingErrRep", false);
                    }
                    else
                    {
                        // Registry is not great with gigantic values, truncate to 32k
                        if(value.Length > 32768)
                        {
                            // Example: a 40,000-character report is stored as its first 32,768
                            // characters.
                            value = value.Substring(0,32768);
                        }

                        cfgKey.SetValue("PendingErrRep", value);
                    }
                    cfgKey.Close();
                }
            }
        }

        public bool AutoUpdate
        {
            get
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                bool bRet = bool.Parse((string)cfgKey.GetValue("AutoUpdateSet", "true"));

                cfgKey.Close();

                return bRet;
            }
            set
            {
                lock (m_Lock)
                {
                    bool bVal = value;

                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    cfgKey.SetValue("AutoUpdateSet", bVal.ToString());

                    cfgKey.Close();

                    OnPropertyChanged("AutoUpdate");
                }
            }
        }

        public DateTime LastUpdateAt
        {
            get
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                string strVal = (string)cfgKey.GetValue("LastUpdateAt", "");

                cfgKey.Close();

                // Stored as a tick-count string; a missing value reads as DateTime.MinValue.
                // Neither this setter nor LastAssetUpdateCheckAt's raises PropertyChanged.
                return ((strVal != "" ? new DateTime(long.Parse(strVal)) : DateTime.MinValue));
            }
            set
            {
                lock (m_Lock)
                {
                    DateTime dtVal = value;

                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    cfgKey.SetValue("LastUpdateAt", dtVal.Ticks.ToString());

                    cfgKey.Close();
                }
            }
        }

        public DateTime LastAssetUpdateCheckAt
        {
            get
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                string strVal = (string)cfgKey.GetValue("LastAssetUpdate", "");

                cfgKey.Close();

                // Same tick-string scheme as LastUpdateAt, under its own value name.
                return ((strVal != "" ? new DateTime(long.Parse(strVal)) : DateTime.MinValue));
            }
            set
            {
                lock (m_Lock)
                {
                    DateTime dtVal = value;

                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    cfgKey.SetValue("LastAssetUpdate", dtVal.Ticks.ToString());

                    cfgKey.Close();
                }
            }
        }

        public bool UpdatePending
        {
            get
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                // Unlike most flags here, a missing value means false.
                bool bRet = bool.Parse((string)cfgKey.GetValue("UpdatePending", "false"));

                cfgKey.Close();

                return bRet;
            }
            set
            {
                lock (m_Lock)
                {
                    bool bVal = value;

                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    cfgKey.SetValue("UpdatePending", bVal.ToString());

                    cfgKey.Close();

                    this.OnPropertyChanged("UpdatePending");
                }
            }
        }

        public Version PendingVersion
        {
            get
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                string strVer = (string)cfgKey.GetValue("PendingVer", "");

                cfgKey.Close();

                // An empty or missing value returns null.
                return ((strVer != "" ? new Version(strVer) : null));
            }
            set
            {
                lock (m_Lock)
                {
                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    if (value != null)
                    {
                        // Kept with all four parts, the form InstalledVersion is written in (ToString(4))
                        // and the .apprel files are named by; a version from the server may have fewer.
                        cfgKey.SetValue("PendingVer", new Version(value.Major, value.Minor, Math.Max(value.Build, 0), Math.Max(value.Revision, 0)).ToString());
                    }
                    else
                    {
                        // Setting null removes the value, so the getter returns null again;
                        // throwOnMissingValue false lets this run when nothing was stored.
                        cfgKey.DeleteValue("PendingVer",false);
                    }

                    cfgKey.Close();

                    this.OnPropertyChanged("PendingVersion");
                }
            }
        }

        public string FBConnectData
        {
            get
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                object o = cfgKey.GetValue("ConData_fb");

                cfgKey.Close();

                // Only a binary value is decrypted; if the value is missing or of another kind,
                // the getter returns null.
                if (o is byte[])
                {
                    byte[] encData = o as byte[];

                    byte[] decData = this.Decrypt(encData, 0, encData.Length);

                    // ASCII decoding mirrors the setter; characters outside ASCII were already
                    // turned into '?' when stored.
                    string sVal = Encoding.ASCII.GetString(decData);

                    return sVal;
                }

                return null;
            }
            set
            {
                lock (m_Lock)
                {
                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    // Null and empty both delete, so reading after setting an empty string returns
                    // null.
                    if (string.IsNullOrEmpty(value))
                    {
                        cfgKey.DeleteValue("ConData_fb", false);
                    }
                    else
                    {
                        byte[] clearData = Encoding.ASCII.GetBytes(value);

                        byte[] encData = Encrypt(clearData, 0, clearData.Length);

                        cfgKey.SetValue("ConData_fb", encData, RegistryValueKind.Binary);
                    }

                    cfgKey.Close();
                }
            }
        }

        /// <summary>
        /// Same encrypt-on-write, decrypt-on-read scheme as FBConnectData, stored under ConData_tw.
        /// </summary>
        public string TwitterConnect
        {
            get
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                object o = cfgKey.GetValue("ConData_tw");

                cfgKey.Close();

                if (o is byte[])
                {
                    byte[] encData = o as byte[];

                    byte[] decData = this.Decrypt(encData, 0, encData.Length);

                    string sVal = Encoding.ASCII.GetString(decData);

                    return sVal;
                }

                return null;
            }
            set
            {
                lock (m_Lock)
                {
                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    if (string.IsNullOrEmpty(value))
                    {
                        cfgKey.DeleteValue("ConData_tw", false);
                    }
                    else
                    {
                        byte[] clearData = Encoding.ASCII.GetBytes(value);

                        byte[] encData = Encrypt(clearData, 0, clearData.Length);

                        cfgKey.SetValue("ConData_tw", encData, RegistryValueKind.Binary);
                    }

                    cfgKey.Close();
                }
            }
        }

        public string InstallationSource
        {
            get
            {
                RegistryKey instKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\Installation");

                // Kept with the installation data rather than in AppConfig; a missing value reads
                // as an empty string.
                string source = (string)instKey.GetValue("InstallSource", "");

                instKey.Close();

                return source;
            }
            set
            {
                lock (m_Lock)
                {
                    RegistryKey instKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\Installation");

                    instKey.SetValue("InstallSource", value);

                    instKey.Close();
                }
            }
        }

        public string Serial
        {
            get
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                string source = (string)cfgKey.GetValue("Serial", "");

                cfgKey.Close();

                return source;
            }
            set
            {
                lock (m_Lock)
                {
                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    cfgKey.SetValue("Serial", value);

                    cfgKey.Close();
                }
            }
        }

        public int TotalInvocations
        {
            get
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                // SetValue with an int stores a DWORD, which this cast expects; a missing value
                // reads as 0. TotAbnormalTerminations uses the same scheme.
                int tot = (int)cfgKey.GetValue("TotalInvocations", 0);

                cfgKey.Close();

                return tot;
            }
            set
            {
                lock (m_Lock)
                {
                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    cfgKey.SetValue("TotalInvocations", value);

                    cfgKey.Close();
                }
            }
        }

        public int TotAbnormalTerminations
        {
            get
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                int tot = (int)cfgKey.GetValue("TotalAbnormalTerminations", 0);

                cfgKey.Close();

                return tot;
            }
            set
            {
                lock (m_Lock)
                {
                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    cfgKey.SetValue("TotalAbnormalTerminations", value);

                    cfgKey.Close();
                }
            }
        }

        public byte[] FeatureStats
        {
            get
            {
                byte[] retVal = null;

                lock (this.m_FeatureStatInfo)
                {
                    // Eight bytes per record, topic number then usage count, without the read flag
                    // PackFeatureStats adds; 3 records give 24 bytes. Byte order is the machine's,
                    // as BitConverter produces it.
                    retVal = new byte[this.m_FeatureStatInfo.Values.Count * 8];

                    int counter = 0;

                    foreach (FeatureStatInfo fsi in this.m_FeatureStatInfo.Values)
                    {
                        byte[] topicBytes = BitConverter.GetBytes(fsi.TopicNo);
                        byte[] usageBytes = BitConverter.GetBytes(fsi.UsageCount);

                        // Four bytes are copied from each field, the same widths
                        // UnpackFeatureStats reads with ToUInt32.
                        Buffer.BlockCopy(topicBytes, 0, retVal, counter, 4);
                        counter += 4;
                        Buffer.BlockCopy(usageBytes, 0, retVal, counter, 4);
                        counter += 4;
                    }
                }

                return retVal;
            }
        }

        public bool ShowInSystemTray
        {
            get
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                bool bRet = bool.Parse((string)cfgKey.GetValue("ShowTray", "true"));

                cfgKey.Close();

                return bRet;
            }
            set
            {
                lock (m_Lock)
                {
                    bool bVal = value;

                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    cfgKey.SetValue("ShowTray", bVal.ToString());

                    cfgKey.Close();

                    OnPropertyChanged("ShowInSystemTray");
                }
            }
        }

        public bool AutoStartTray
        {
            get
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run");

                // Uses the per-user Run key; the presence of this value, whatever it contains,
                // means auto-start is on.
                object o = cfgKey.GetValue("Amazifier");

                cfgKey.Close();

                if (o == null)
                {
                    return false;
                }

                return true;
            }
            set
            {
                lock (m_Lock)
                {
                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run");

                    if (value)
                    {
                        // Points at the launcher under the install path, which therefore must end
                        // with a backslash.
                        cfgKey.SetValue("Amazifier", s_InstallPath + "Current Version\\Amazifier.QuickLaunch.exe");
                    }
                    else
                    {
                        // throwOnMissingValue false lets this run when auto-start was never on.
                        cfgKey.DeleteValue("Amazifier", false);
                    }

                    cfgKey.Close();
                }
            }
        }

        public bool AutoSyncRemoveableDrives
        {
            get
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                bool bRet = bool.Parse((string)cfgKey.GetValue("AutoSyncRemovableDrives", "true"));

                cfgKey.Close();

                return bRet;
            }
            set
            {
                lock (m_Lock)
                {
                    bool bVal = value;

                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    cfgKey.SetValue("AutoSyncRemovableDrives", bVal.ToString());

                    cfgKey.Close();
                }
            }
        }

        public bool PreferredDVDPlaybackApp
        {
            get
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                // The registry value name keeps its own spelling; a renamed value would not find
                // choices already stored.
                bool bRet = bool.Parse((string)cfgKey.GetValue("PrefferredDVDPlayback", "false"));

                cfgKey.Close();

                return bRet;
            }
            set
            {
                lock (m_Lock)
                {
                    bool bVal = value;

                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    cfgKey.SetValue("PrefferredDVDPlayback", bVal.ToString());

                    cfgKey.Close();
                }
            }
        }

        public Color ThemeColor
        {
            get
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                // A missing value reads as 0, giving a color whose four channels are all 0.
                int intVal = (int)cfgKey.GetValue("ThemeColor", 0);

                cfgKey.Close();

                byte[] btVal = BitConverter.GetBytes(intVal);

                // Bytes come back in the order the setter packed them, A, R, G, B: A=255, R=16,
                // G=32, B=48 packs to bytes {255,16,32,48} and unpacks to the same color on the
                // same machine.
                return Color.FromArgb(btVal[0],btVal[1],btVal[2],btVal[3]);
            }
            set
            {
                lock (m_Lock)
                {
                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");
                    byte[] btVals = new byte[4] { value.A,value.R,value.G,value.B };                    
                    cfgKey.SetValue("ThemeColor", BitConverter.ToInt32(btVals, 0));
                    cfgKey.Close();

                    this.OnPropertyChanged("ThemeColor");
                }
            }
        }

        /// <summary>
        /// -1 marks 'not loaded yet'; the first get reads the registry and later gets use the
        /// cached value, so registry edits made after that are not seen.
        /// </summary>
        private int i_VoiceVolume = -1;
        public int VoiceVolume
        {
            get
            {
                if (i_VoiceVolume < 0)
                {
                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    // The stored value is not clamped on read; only the setter limits it to 0 to
                    // 100.
                    i_VoiceVolume = (int)cfgKey.GetValue("VoiceVol", 0);

                    cfgKey.Close();
                }

                return i_VoiceVolume;
            }
            set
            {
                // Clamped to 0 to 100 before caching and storing: 150 stores 100 and -5 stores 0.
                if (value < 0)
                {
                    i_VoiceVolume = 0;
                }
                else
                {
                    if (value > 100)
                    {
                        i_VoiceVolume = 100;
                    }
                    else
                    {
                        i_VoiceVolume = value;
                    }
                }

                lock (m_Lock)
                {
                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");
                    
                    cfgKey.SetValue("VoiceVol", i_VoiceVolume);
                    
                    cfgKey.Close();

                    this.OnPropertyChanged("VoiceVolume");
                }
            }
        }

        private int i_AutoScrollSpeed = -1;
        /// <summary>
        /// Same cached, clamped scheme as VoiceVolume, stored under AutoScrollSpeed.
        /// </summary>
        public int AutoScrollSpeed
        {
            get
            {
                if (i_AutoScrollSpeed < 0)
                {
                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    i_AutoScrollSpeed = (int)cfgKey.GetValue("AutoScrollSpeed", 0);

                    cfgKey.Close();
                }

                return i_AutoScrollSpeed;
            }
            set
            {
                if (value < 0)
                {
                    i_AutoScrollSpeed = 0;
                }
                else
                {
                    if (value > 100)
                    {
                        i_AutoScrollSpeed = 100;
                    }
                    else
                    {
                        i_AutoScrollSpeed = value;
                    }
                }

                lock (m_Lock)
                {
                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    cfgKey.SetValue("AutoScrollSpeed", i_AutoScrollSpeed);

                    cfgKey.Close();

                    this.OnPropertyChanged("AutoScrollSpeed");
                }
            }
        }

        /// <summary>
        /// null means not loaded yet; once read or set, the getter never returns to the registry.
        /// </summary>
        private bool? b_AnimationsEnabled = null;
        public bool AnimationsEnabled
        {
            get
            {
                if (!b_AnimationsEnabled.HasValue)
                {
                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    b_AnimationsEnabled = new System.Nullable<bool>(bool.Parse((string)cfgKey.GetValue("AnimationsEnabled", "true")));
                    
                    cfgKey.Close();
                }

                return b_AnimationsEnabled.Value;
            }
            set
            {
                lock (m_Lock)
                {
                    b_AnimationsEnabled = new Nullable<bool>(value);

                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    // SetValue with a bool writes its text form, 'True' or 'False', which
                    // bool.Parse in the getter reads back.
                    cfgKey.SetValue("AnimationsEnabled", b_AnimationsEnabled.Value);

                    cfgKey.Close();

                    this.OnPropertyChanged("AnimationsEnabled");
                }
            }
        }

        public string BinariesFolder
        {
            get
            {
                Process currentProcess = Process.GetCurrentProcess();

                // Folder of the running executable, with a trailing backslash so file names can be
                // appended directly.
                return Path.GetDirectoryName(currentProcess.MainModule.FileName) + "\\";
            }
        }

        public string WorkingFolder
        {
            get
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                // Used only when WorkingFolderRoot is absent; the default is not written back.
                string defPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\WelnoTix\\Amazifier\\WorkingDir\\";

                string pathVal = (string)cfgKey.GetValue("WorkingFolderRoot",defPath);

                cfgKey.Close();

                return pathVal;
            }
            set
            {
                lock (m_Lock)
                {
                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    cfgKey.SetValue("WorkingFolderRoot", value);

                    cfgKey.Close();
                }
            }
        }

        public List<string> RecentFiles
        {
            get
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                string valStr = (string)cfgKey.GetValue("RecentFiles", "");

                cfgKey.Close();

                // Entries are joined with '|' plus a trailing separator, and RemoveEmptyEntries
                // drops the empty piece after it. Example: ['a.txt','b.txt'] is stored as
                // 'a.txt|b.txt|' and reads back as the same two entries; an empty list stores ''.
                string[] paths = valStr.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                List<string> retVal = new List<string>(paths.Length);

                foreach (string path in paths)
                {
                    retVal.Add(path);
                }

                return retVal;
            }
            set
            {
                lock (m_Lock)
                {
                    // Order is kept as given; this setter does not cap the list at MaxRecentFiles.
                    string recStr = "";

                    foreach (string recFile in value)
                    {
                        recStr += recFile + '|';
                    }

                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    cfgKey.SetValue("RecentFiles", recStr);

                    cfgKey.Close();
                }
            }
        }

        public int MaxRecentFiles
        {
            get
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                // 10 when unset; the setter forces DWORD so this int cast matches.
                int maxCnt = (int)cfgKey.GetValue("MaxRecentFileCnt", 10);

                cfgKey.Close();

                return maxCnt;
            }
            set
            {
                lock (m_Lock)
                {
                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    cfgKey.SetValue("MaxRecentFileCnt", value, RegistryValueKind.DWord);

                    cfgKey.Close();

                    OnPropertyChanged("MaxRecentFiles");
                }
            }
        }

        #endregion

        #region Log Retrieval

        public void WriteLog(string line)
        {
            try
            {
                // Locks on the writer itself; if the constructor never created it, the lock on
                // null throws and the catch drops the line.
                lock (this.m_Log)
                {
                    this.m_Log.WriteLine(line);

                    // Flushed after each line so the log is complete up to a crash.
                    this.m_Log.Flush();
                }
            }
            catch
            { }
        }

        public void CloseLog()
        {
            try
            {
                lock (this.m_Log)
                {
                    // After this, WriteLog calls fail inside their try and their lines are lost
                    // without notice.
                    this.m_Log.Close();
                }
            }
            catch
            { }

        }

        public string LogAppTerminating(Exception e)
        {
            if (e == null)
            {
                return null;
            }

            // Only written locally, nothing is sent. The line starts with CRITICAL_ERROR and
            // contains '\r\nStack:', which SendError uses for the critical header and the dedup
            // key; inner exceptions are not included, unlike LogError.
            string logLine = "CRITICAL_ERROR: " + e.GetType().Name + " - " + e.Message + " - " + e.Source + "\r\nStack: " + e.StackTrace;

            this.WriteLog(logLine);

            return logLine;
        }

        #endregion

        #region Cryptography

        public byte[] Decrypt(byte[] enc, int startPos, int len)
        {
            // A new RSAKeyPair is built from the same name on each call; Encrypt and Decrypt must
            // keep using that one name, or values stored earlier can no longer be read.
            RSAKeyPair rsaKeyPair = new RSAKeyPair("pb_amz_tst_keys");

            return rsaKeyPair.Decrypt(enc, startPos, len);
        }

        public byte[] Encrypt(byte[] ba, int startPos, int len)
        {
            RSAKeyPair rsaKeyPair = new RSAKeyPair("pb_amz_tst_keys");

            // Only the public half is used to encrypt.
            return rsaKeyPair.PublicKey.Encrypt(ba, startPos, len);
        }

        #endregion

        #region Private Stuff

        private void SaveSentErrorLog()
        {
            // Serializes and writes under m_Lock; called after each successful send.
            lock (m_Lock)
            {
                byte[] buf = null;

                buf = SerializeErrorList(this.m_SentErrorList);

                if (buf != null)
                {
                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    cfgKey.SetValue("SentErrorLog", buf);

                    cfgKey.Close();
                }
            }
        }

        private static byte[] SerializeErrorList(Dictionary<string, string> list)
        {
            if (list == null)
            {
                return null;
            }

            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(ms, Encoding.UTF8);

            // Layout: a 4-byte count, then each key and value as a length-prefixed UTF-8 string,
            // the layout DeserializeErrorList reads. Null keys or values are written as empty
            // strings.
            writer.Write(list.Count);

            foreach (KeyValuePair<string, string> entry in list)
            {
                writer.Write(entry.Key ?? "");
                writer.Write(entry.Value ?? "");
            }

            writer.Flush();

            // ToArray copies only the bytes written, not the stream's whole buffer.
            return ms.ToArray();
        }

        private static Dictionary<string, string> DeserializeErrorList(byte[] buf)
        {
            Dictionary<string, string> list = new Dictionary<string, string>();

            try
            {
                BinaryReader reader = new BinaryReader(new MemoryStream(buf), Encoding.UTF8);

                int count = reader.ReadInt32();

                for (int i = 0; i < count; i++)
                {
                    string key = reader.ReadString();
                    string val = reader.ReadString();

                    // Indexer assignment means a repeated key keeps its last value instead of
                    // throwing.
                    list[key] = val;
                }
            }
            catch
            {
                // Any read failure, such as a truncated buffer, discards the entries read so far
                // and returns an empty list.
                return new Dictionary<string, string>();
            }

            return list;
        }

        #region Control Channel

        /// <summary>
        /// Reading this property has side effects: when auto-login is on, it decrypts ALData and
        /// loads the cached user name and password hash, or the linked account ID.
        /// </summary>
        public bool AutoLogin
        {
            get
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                bool bRet = bool.Parse((string)cfgKey.GetValue("AutoLogin", "false"));

                if (bRet)
                {
                    object o = cfgKey.GetValue("ALData");

                    if (o is byte[])
                    {
                        byte[] encData = o as byte[];

                        byte[] decData = this.Decrypt(encData, 0, encData.Length);

                        string sVal = Encoding.ASCII.GetString(decData);

                        // Two parts mean user and password; one part means a linked account ID
                        // only. Example: 'user|secret' sets AutoLoginUser to 'user' and
                        // AutoLoginPwd to MD5 of 'secret'; a password containing '|' yields three
                        // parts and loads nothing.
                        string[] logArry = sVal.Split(new char[]{'|'});

                        if ((logArry != null) && (logArry.Length == 2))
                        {
                        
                            this.s_LoginUser = logArry[0];

                            MD5 m = MD5.Create();

                            // Only the 16-byte hash is kept in memory; the plain password stays
                            // inside the encrypted registry value.
                            this.m_LoginPwd = m.ComputeHash(Encoding.ASCII.GetBytes(logArry[1]));
                        }
                        else if (logArry.Length == 1)
                        {
                            this.s_LoginFBUser = logArry[0];
                        }
                    }
                }

                cfgKey.Close();

                return bRet;
            }
        }

        public void SetAutoLogin(string user, string pwd, string fbID)
        {
            string writeData = "";

            // User and password take precedence over fbID; with neither, the call returns and the
            // stored settings stay as they were.
            if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(pwd))
            {
                writeData = user + "|" + pwd;
            }
            else if (!string.IsNullOrEmpty(fbID))
            {
                writeData = fbID;
            }
            else
            {
                return;
            }

            lock (m_Lock)
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                cfgKey.SetValue("AutoLogin", "true");

                byte[] cleanData = Encoding.ASCII.GetBytes(writeData);

                byte[] encData = this.Encrypt(cleanData, 0, cleanData.Length);

                // Written as binary so AutoLogin's byte[] check accepts it on the next read.
                cfgKey.SetValue("ALData", encData, RegistryValueKind.Binary);

                cfgKey.Close();
            }

            // Raised after the lock is released.
            this.OnPropertyChanged("AutoLogin");
        }

        public void ClearAutoLogin()
        {
            lock (m_Lock)
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                // Clears the flag and removes the encrypted data; throwOnMissingValue false lets
                // this run when nothing was stored.
                cfgKey.SetValue("AutoLogin", "false");

                cfgKey.DeleteValue("ALData", false);

                cfgKey.Close();

                this.OnPropertyChanged("AutoLogin");
            }
        }

        public bool PromptLinkFBLogin
        {
            get
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                bool bRet = bool.Parse((string)cfgKey.GetValue("PromptLinkFBLogin", "true"));

                cfgKey.Close();

                return bRet;
            }
            set
            {
                lock (m_Lock)
                {
                    bool bVal = value;

                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    cfgKey.SetValue("PromptLinkFBLogin", bVal.ToString());

                    cfgKey.Close();
                }
            }
        }

        public bool RetargetDotNet
        {
            get
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                bool bRet = bool.Parse((string)cfgKey.GetValue("ReTargetDotNet", "true"));

                cfgKey.Close();

                return bRet;
            }
            set
            {
                lock (m_Lock)
                {
                    bool bVal = value;

                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    cfgKey.SetValue("ReTargetDotNet",bVal.ToString());

                    cfgKey.Close();
                }
            }
        }


        #endregion


        #region FeatureStats

        public void SetFeatureHelpReadState(string topicID)
        {
            FeatureStatInfo fsi = null;

            // Only topics already present are marked; an unknown topicID is ignored and no record
            // is created.
            if (this.m_FeatureStatInfo.ContainsKey(topicID))
            {
                fsi = this.m_FeatureStatInfo[topicID];

                fsi.IsRead = true;

                // Persists the whole block after the change.
                this.PackFeatureStats();
            }
        }

        public bool GetFeatureHelpReadState(string topicID)
        {
            FeatureStatInfo fsi = null;

            if (this.m_FeatureStatInfo.ContainsKey(topicID))
            {
                fsi = this.m_FeatureStatInfo[topicID];

                return fsi.IsRead;
            }

            // Unknown topics report true, so help for a topic with no record counts as already
            // read.
            return true;
        }

        public void IncrementFeatureUsageCount(string topicID)
        {
            FeatureStatInfo fsi = null;

            // Creates a record on first use, then bumps its count and rewrites the whole block to
            // the registry on every call.
            if (this.m_FeatureStatInfo.ContainsKey(topicID))
            {
                fsi = this.m_FeatureStatInfo[topicID];
            }
            else
            {
                fsi = new FeatureStatInfo(topicID);

                this.m_FeatureStatInfo[topicID] = fsi;
            }

            fsi.UsageCount++;

            this.PackFeatureStats();
        }

        private void PackFeatureStats()
        {
            byte[] encData = null;

            lock (this.m_FeatureStatInfo)
            {
                // Nine bytes per record: 4 for topic, 4 for usage and 1 for the read flag, so 2
                // records give 18 bytes. UnpackFeatureStats parses this same layout.
                encData = new byte[this.m_FeatureStatInfo.Values.Count * 9];

                int counter = 0;

                foreach (FeatureStatInfo fsi in this.m_FeatureStatInfo.Values)
                {
                    byte[] topicBytes = BitConverter.GetBytes(fsi.TopicNo);
                    byte[] usageBytes = BitConverter.GetBytes(fsi.UsageCount);

                    Buffer.BlockCopy(topicBytes, 0, encData, counter, 4);
                    counter += 4;
                    Buffer.BlockCopy(usageBytes, 0, encData, counter, 4);
                    counter += 4;
                    encData[counter++] = (byte)((fsi.IsRead) ? 1 : 0);
                }
            }

            // An empty dictionary gives a zero-length array, so nothing is written and any
            // previously stored block remains.
            if ((encData != null) && (encData.Length > 0))
            {
                // The dictionary lock was released before m_Lock is taken, so the two are never
                // held together here.
                lock (m_Lock)
                {
                    RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                    cfgKey.SetValue("FeatureBlock", encData, RegistryValueKind.Binary);

                    cfgKey.Close();
                }
            }
        }

        private void UnpackFeatureStats()
        {
            object o = null;

            lock (m_Lock)
            {
                RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelnoTix\\Amazifier\\AppConfig");

                o = cfgKey.GetValue("FeatureBlock", null);

                cfgKey.Close();
            }

            if (o is byte[])
            {
                byte[] encData = o as byte[];

                int pos = 0;

                // Reads 9-byte records to the end. A length that is not a multiple of 9 makes
                // ToUInt32 or the index throw partway, after earlier records were added; the
                // exception reaches the constructor's catch.
                while (pos < encData.Length)
                {
                    uint topic = BitConverter.ToUInt32(encData, pos);
                    pos += 4;

                    FeatureStatInfo fsi = new FeatureStatInfo(topic);
                    fsi.UsageCount = BitConverter.ToUInt32(encData, pos);
                    pos += 4;
                    fsi.IsRead = (encData[pos++] != 0x00);

                    // Add throws on a repeated topic, which also ends loading through the
                    // constructor's catch.
                    this.m_FeatureStatInfo.Add(fsi.TopicID, fsi);
                }
            }
        }

        #endregion

        #endregion
        #endregion
    }
}
