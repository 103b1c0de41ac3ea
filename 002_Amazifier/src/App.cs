/*
 * Runs the WPF application's startup and shutdown and a self-update cycle that downloads in the
 * background and installs on a later launch. Startup may hand off to the updater executable,
 * checks the registry installation entries, sends any stored crash report on the thread pool, and
 * launches the updater when a verified update is staged; otherwise it starts a housekeeping
 * thread. That thread calls CheckUpdates hourly. QueryServerForUpdates compares the server's
 * latest version with the installed one, and UpdateApp then fetches and signature-checks the new
 * release manifest, stages files through GetDownloadFileList and DownloadAppFiles, and checks them
 * with VerifyNewFiles. Only when all of these succeed does it set UpdatePending, which the next
 * ExecuteStartupChecks acts on. The b_AppStarted flag is the shared state that keeps the
 * housekeeping loop alive, and the config singleton carries timestamps, counters and flags between
 * runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Xml;
using System.Threading;
using System.Diagnostics;
using WelnoTix.Base;
using WelnoTix.AssetManager;

namespace Amazifier
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// The file argument parsed in App_Startup; it stays null with zero arguments or with three
        /// or more.
        /// </summary>
        public string StartUpFilePath { get { return s_StartUpFilePath; } }
        /// <summary>
        /// Set only when exactly two command-line arguments are given, and then it holds the first
        /// one.
        /// </summary>
        public string StartMode { get { return s_StartMode; } }

        /// <summary>
        /// Started at the end of a successful ExecuteStartupChecks and never joined; it ends on its
        /// own once b_AppStarted is cleared.
        /// </summary>
        private Thread m_HouseKeeperThread = null;
        /// <summary>
        /// Loop condition of the housekeeping thread. It is set true just before that thread starts
        /// and cleared by App_Exit and by the fatal-error handler; the loop sees the change within
        /// about one second, or after a running update check finishes.
        /// </summary>
        private bool b_AppStarted = false;
        private string s_StartUpFilePath = null;
        private string s_StartMode = null;

        /// <summary>
        /// Order matters here: the retarget hand-off and the installation checks come before
        /// counters, assets and folders are touched, so a launch that hands over to the updater
        /// initialises nothing.
        /// </summary>
        private void App_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // When retargeting is requested and the updater exists, it is launched with
                // -retarget and this instance shuts down; if Process.Start throws, the exception
                // is swallowed and normal startup continues.
                if (WelnoTixConfig.Instance.RetargetDotNet)
                {
                    String pathUpd = WelnoTixConfig.Instance.InstallationPath + "WelnoTix.Updater.exe";
                    if (File.Exists(pathUpd))
                    {
                        try
                        {
                            Process.Start(pathUpd, "-retarget");
                            Application.Current.Shutdown();
                            return;
                        }
                        catch { }
                    }
                }
                // ExecuteStartupChecks returns false only after it has asked the application to
                // shut down (invalid installation or update hand-off), so startup must stop here.
                if (!ExecuteStartupChecks())
                    return;              

                // Counted once per launch that passes the checks; GetCurrentStats later sends it
                // truncated to 16 bits.
                WelnoTixConfig.Instance.TotalInvocations++;
                AssetManager.Instance.Init();

                // Make sure the photodb folder is created by the time
                // the app is launched first ...
                String photoDbParent = WelnoTixConfig.Instance.WorkingFolder;
                // Creates the working folder on first launch so later code can assume it exists.
                if (!Directory.Exists(photoDbParent))
                    Directory.CreateDirectory(photoDbParent);

                // Example: arguments {"x", "y"} give StartMode "x" and StartUpFilePath "y"; a
                // single argument {"y"} gives only the path.
                if (e.Args != null && e.Args.Length > 0)
                {
                    if (e.Args.Length == 1)
                    {
                        s_StartUpFilePath = e.Args[0];
                    }
                    else if (e.Args.Length == 2)
                    {
                        s_StartMode = e.Args[0];
                        s_StartUpFilePath = e.Args[1];
                    }
                }

                // With the tray option on, auto-start is forced on as well, and the tray launcher
                // is started if no process of it is found; a failed launch is ignored.
                if (WelnoTixConfig.Instance.ShowInSystemTray)
                {
                    if (!WelnoTixConfig.Instance.AutoStartTray)
                        WelnoTixConfig.Instance.AutoStartTray = true;
                    if (!IsTrayRunning())
                    {
                        try
                        {
                            Process.Start(WelnoTixConfig.Instance.InstallationPath + 
                                @"Current Version\Amazifier.QuickLaunch.exe");                           
                        }
                        catch { }
                    }
                }
            }
            catch (Exception x)
            {
                // Startup errors are not fatal here: HandleError may offer an update or just log,
                // and the application is not shut down.
                HandleError(x);
            }
        }

        /// <summary>
        /// Clears the loop flag first so the housekeeping thread winds down, then runs each
        /// shutdown step in its own try so a failure in one does not skip the rest.
        /// </summary>
        private void App_Exit(object sender, ExitEventArgs e)
        {
            b_AppStarted = false;
            try
            {
                AssetManager.Instance.ShutDown();
            }
            catch { }

            try
            {
                PhotoEditEngine.Instance.ShutDown();
            }
            catch { }                   

            try
            {
                WelnoTixConfig.Instance.CloseLog();
            }
            catch { }
        }

        /// <summary>
        /// WebExceptions reaching the dispatcher are marked handled so the application keeps
        /// running. Any other exception counts as an abnormal termination, shuts down the asset
        /// manager, and stores the log text as PendingErrorReport, which ExecuteStartupChecks sends
        /// on the next launch.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {          
            try
            {
                if (e.Exception is WebException)
                {
                    e.Handled = true;
                }
                else
                {
                    b_AppStarted = false;
                    WelnoTixConfig.Instance.TotAbnormalTerminations++;
                    AssetManager.Instance.ShutDown();
                    String err = WelnoTixConfig.Instance.LogAppTerminating(e.Exception);
                    WelnoTixConfig.Instance.PendingErrorReport = err;
                    if (MessageBox.Show("Amazifier encountered an unexpected error and needs to close. If this problem persists, please try applying the latest updates or let us know. " +
                        "Would you like to restart the Application now? ", "Fatal Error", MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
                    {
                        // On "Yes" a new instance is started from the installed folder before this
                        // one shuts down.
                        String path = WelnoTixConfig.Instance.InstallationPath +
                            @"Current Version\Amazifier.exe";
                      
                        Process.Start(path);
                    }
                    Application.Current.Shutdown();
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs an update query only when the last successful query is more than 24 hours old.
        /// Example: last query at 10:00 yesterday and now 11:00 today gives a cutoff of 10:00
        /// today, so it queries. When an update is found it installs silently under AutoUpdate or
        /// after the user agrees; the original exception is logged only when no update is found.
        /// </summary>
        private void HandleError(Exception e) 
        {
            try
            {
                DateTime dt = WelnoTixConfig.Instance.LastUpdateAt;
                dt = dt.AddHours(24);
                bool newUpdatesFound = false;
                if (DateTime.Now > dt)
                    newUpdatesFound = QueryServerForUpdates();
                if (newUpdatesFound)
                {
                    if (WelnoTixConfig.Instance.AutoUpdate)
                        UpdateApp();
                    else
                    {
                        if (MessageBox.Show("Amazifier has encountered an error. Application updates are available which may correct this error. Do you wish to update now?",
                            "Error", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                        {
                            UpdateApp();
                        }
                    }
                }
                else
                {
                    WelnoTixConfig.Instance.LogError(e);
                }
            }
            catch (Exception x)
			{
                // Errors from the query itself, such as network failures, are logged here in place
                // of the original exception.
                WelnoTixConfig.Instance.LogError(x);
			}
        }

        /// <summary>
        /// The installation counts as valid only if the per-user registry key and its Installation
        /// subkey exist and all three values are non-empty; a missing key or subkey is treated the
        /// same as an empty value.
        /// </summary>
        private bool ExecuteStartupChecks()
        {
            bool err = false;
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\WelnoTix\Amazifier");
            if (key != null)
            {
                Microsoft.Win32.RegistryKey installKey = key.OpenSubKey("Installation");
                if (installKey != null)
                {
                    String installPath = (String)installKey.GetValue("InstallationPath", "");
                    String installGuid = (String)installKey.GetValue("InstallationGuid", "");
                    String installedVersion = (String)installKey.GetValue("InstalledVersion", "");
                    if (installPath == "" || installGuid == "" || installedVersion == "")
                        err = true;
                    installKey.Close();
                }
                else
                    err = true;
            }
            else
                err = true;
            // On an invalid installation the user is told, shutdown is requested, and false stops
            // App_Startup.
            if (err)
            {
                MessageBox.Show("Your Amazifier application installation seems to be invalid or corrupt. You may need to ie-install the application.",
                    "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                Application.Current.Shutdown();
                return false;
            }
            // A stored crash report is sent off the UI thread; SendError clears it once the send
            // call returns.
            if (WelnoTixConfig.Instance.PendingErrorReport != "")
                ThreadPool.QueueUserWorkItem(new WaitCallback(SendError), WelnoTixConfig.Instance.PendingErrorReport);

            // Target location of the updater in the installation root; both copy steps below write
            // here.
            String appRelPath = WelnoTixConfig.Instance.InstallationPath + "WelnoTix.Updater.exe";
            // UpdatePending is set only by a fully verified UpdateApp run. The tray launcher is
            // stopped before the hand-off to the updater.
            if (WelnoTixConfig.Instance.UpdatePending)
            {
                this.KillSysTray();
                String dnldPath = WelnoTixConfig.Instance.InstallationPath + @"Download\";
                String tmpUpdPath = dnldPath + "WelnoTix.Updater.exe";
                // A newer updater staged in the Download folder first replaces the installed one.
                // Running updater processes are killed so the overwrite is not blocked. Failures
                // are logged and the older updater is used.
                if (File.Exists(tmpUpdPath))
                {
                    try
                    {
                        // Make sure the updater app is killed first...
                        System.Diagnostics.Process[] procs = System.Diagnostics.Process.
                            GetProcessesByName("WelnoTix.Updater");
                        if (procs != null)
                        {
                            foreach (System.Diagnostics.Process p in procs)
                                p.Kill();
                        }
                        File.Copy(tmpUpdPath, appRelPath, true);
                        File.Delete(tmpUpdPath);
                    }
                    catch (Exception k)
                    {
                        WelnoTixConfig.Instance.LogError(k);
                    }
                }

                // If the Download folder exists and the updater is present, the updater is
                // launched with -update and false is returned even when the launch throws, so this
                // instance does not start. A missing Download folder clears the pending flag. If
                // the folder exists but the updater is missing, startup continues and the flag
                // stays set.
                String tmpDnldPath = WelnoTixConfig.Instance.InstallationPath + @"Download\";
                if (Directory.Exists(tmpDnldPath))
                {
                    if (File.Exists(appRelPath))
                    {                      
                        try
                        {
                            Process.Start(appRelPath, "-update");
                            Application.Current.Shutdown();
                        }
                        catch { }
                        return false;
                    }
                }
                else
                    WelnoTixConfig.Instance.UpdatePending = false;
            }
            
            // An updater copy left in the Current Version folder is moved to the installation root
            // on every launch, using the same kill-then-copy steps.
            String updaterFolder = WelnoTixConfig.Instance.InstallationPath + @"Current Version\";
            String vaultUpdPath = updaterFolder + @"WelnoTix.Updater.exe";
            if (File.Exists(vaultUpdPath))
            {
                try
                {
                    // Make sure the updater app is killed first...
                    System.Diagnostics.Process[] procs = System.Diagnostics.Process.
                        GetProcessesByName("WelnoTix.Updater");
                    if (procs != null)
                    {
                        foreach (System.Diagnostics.Process p in procs)
                            p.Kill();
                    }
                    File.Copy(vaultUpdPath, appRelPath, true);
                    File.Delete(vaultUpdPath);
                }
                catch (Exception k)
                {
                    WelnoTixConfig.Instance.LogError(k);
                }
            }
            // Must be set before the thread starts, or the loop condition would be false on entry
            // and the thread would exit at once.
            b_AppStarted = true;
            
            m_HouseKeeperThread = new Thread(new ThreadStart(this.HouseKeeperThreadRun));
            m_HouseKeeperThread.Start();                 
            return true;
        }

        /// <summary>
        /// time counts elapsed sleep in milliseconds. CheckUpdates runs whenever time is a multiple
        /// of 3,600,000, which includes time 0 right after startup. Example: at 3,599,000 the loop
        /// sleeps, time becomes 3,600,000, and the next pass checks. The interval ignores how long
        /// CheckUpdates takes.
        /// </summary>
        private void HouseKeeperThreadRun()
        {
            Int32 time = 0;
            while (b_AppStarted)
            {
                try
                {
                    if (time % 3600000 == 0) // run every hour
                    {
                        this.CheckUpdates();
                    }
                    Thread.Sleep(1000);
                    time += 1000;
                    // Wraps at 86,400,000 (one day), well below Int32's limit. Because that value
                    // is a multiple of 3,600,000, the hourly schedule stays aligned after the
                    // wrap.
                    if (time >= 24 * 3600 * 1000)
                        time = 0;
                }
                catch (Exception e)
                {
                    // Exceptions are logged and the loop keeps running while b_AppStarted is true.
                    WelnoTixConfig.Instance.LogError(e);     
                }
            }
        }

        /// <summary>
        /// Thread-pool callback; only a string payload is sent, and the report is cleared only
        /// after the send call returns.
        /// </summary>
        private void SendError(object error)
        {
            if (error is String) 
            {
                WelnoTixConfig.Instance.SendError((error as String));
                WelnoTixConfig.Instance.PendingErrorReport = null;
            }
        }

        /// <summary>
        /// Runs on the housekeeping thread, so the network and disk work of UpdateApp stays off the
        /// UI thread. It uses the same 24-hour gate as HandleError and does nothing unless
        /// AutoUpdate is on.
        /// </summary>
        private void CheckUpdates()
        {
            if (WelnoTixConfig.Instance.AutoUpdate)
            {
                DateTime dt = WelnoTixConfig.Instance.LastUpdateAt;
                dt = dt.AddHours(24);
                if (DateTime.Now > dt)
                {
                    if (this.QueryServerForUpdates())
                        this.UpdateApp();
                }
            }
        }

        /// <summary>
        /// Posts the stats blob with an APP_SIG header when GetCurrentStats returns any bytes, and
        /// otherwise sends only the name header. An ERR_CODE response header returns false without
        /// stamping LastUpdateAt, so the next hourly pass retries. Network errors propagate to the
        /// caller.
        /// </summary>
        private bool QueryServerForUpdates()
        {
            String newVersion = "0.0.0.0";
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(
                "http://updates.example/AppScripts/GetLatestAppVersion.aspx");
            req.Method = "POST";
            req.Headers.Add("APP_NAME", "Amazifier");
            Byte[] stats = GetCurrentStats();
            if (stats != null && stats.Length > 0)
            {
                req.Headers.Add("APP_SIG", "true");
                req.ContentLength = stats.Length;
                req.ContentType = "application/octet-stream";
                Stream reqDataStrm = req.GetRequestStream();
                reqDataStrm.Write(stats, 0, stats.Length);
                reqDataStrm.Close();
            }
            WebResponse nwResp = req.GetResponse();
            String errCode = nwResp.Headers["ERR_CODE"];
            if (errCode != null)
            {
                // This can happen because web server itself is down ... or 
                WelnoTixConfig.Instance.WriteLog("ERROR: Querying server for updates... " + errCode);
                return false;
            }
            // Stamping the time here starts the 24-hour gate even when no newer version is
            // reported.
            WelnoTixConfig.Instance.LastUpdateAt = DateTime.Now;
            newVersion = nwResp.Headers["LATEST_VERSION"];
            if (newVersion != null)
            {
                Version m_InstalledVersion = WelnoTixConfig.Instance.InstalledVersion;
                Version nVersion = new Version(newVersion);
                if (m_InstalledVersion < nVersion)
                {
                    WelnoTixConfig.Instance.PendingVersion = nVersion;
                    return true;
                }
            }         
            return false;
        }

        /// <summary>
        /// Packs the stats in a fixed order: a 16-byte GUID, a 4-byte length plus the ASCII source,
        /// a 4-byte length plus the ASCII serial, four version bytes, two 16-bit counters, then the
        /// raw FeatureStats bytes. BitConverter writes in machine byte order.
        /// </summary>
        private Byte[] GetCurrentStats()
        {
            Int32 bIndex = 0;
            Byte[] tmp = new Byte[120];
            try
            {
                String strVal = "";
                Byte[] byts = null;
                byts = WelnoTixConfig.Instance.InstallationGuid.ToByteArray();
                Buffer.BlockCopy(byts, 0, tmp, bIndex, 16);
                bIndex += 16;

                strVal = WelnoTixConfig.Instance.InstallationSource;
                Int32 len = 0;
                // An empty or null string writes a zero length and copies no bytes, because len
                // stays 0 even though byts may still hold earlier data. Example: source "abc" and
                // no serial give 16+4+3+4+0 = 27 bytes so far.
                if (strVal != null && strVal != "")
                {
                    byts = Encoding.ASCII.GetBytes(strVal);
                    len = byts.Length;
                }
                Buffer.BlockCopy(BitConverter.GetBytes(len), 0, tmp, bIndex, 4);
                bIndex += 4;
                Buffer.BlockCopy(byts, 0, tmp, bIndex, len);
                bIndex += len;

                strVal = WelnoTixConfig.Instance.Serial;
                len = 0;
                if (strVal != null && strVal != "")
                {
                    byts = Encoding.ASCII.GetBytes(strVal);
                    len = byts.Length;
                }
                Buffer.BlockCopy(BitConverter.GetBytes(len), 0, tmp, bIndex, 4);
                bIndex += 4;
                Buffer.BlockCopy(byts, 0, tmp, bIndex, len);
                bIndex += len;

                // Each version component is cast to a byte in an unchecked context, so values
                // above 255 keep only their low 8 bits and an undefined component (-1) becomes
                // 255.
                tmp[bIndex] = (Byte)WelnoTixConfig.Instance.InstalledVersion.Major;
                bIndex++;
                tmp[bIndex] = (Byte)WelnoTixConfig.Instance.InstalledVersion.Minor;
                bIndex++;
                tmp[bIndex] = (Byte)WelnoTixConfig.Instance.InstalledVersion.Build;
                bIndex++;
                tmp[bIndex] = (Byte)WelnoTixConfig.Instance.InstalledVersion.Revision;
                bIndex++;

                // Counts above 32,767 wrap when cast to Int16.
                byts = BitConverter.GetBytes((Int16)WelnoTixConfig.Instance.TotalInvocations);
                Buffer.BlockCopy(byts, 0, tmp, bIndex, 2);
                bIndex += 2;

                byts = BitConverter.GetBytes((Int16)WelnoTixConfig.Instance.TotAbnormalTerminations);
                Buffer.BlockCopy(byts, 0, tmp, bIndex, 2);
                bIndex += 2;

                byts = WelnoTixConfig.Instance.FeatureStats;
                if (byts != null)
                {
                    Buffer.BlockCopy(byts, 0, tmp, bIndex, byts.Length);
                    bIndex += byts.Length;
                }
            }
            catch (Exception e)
            {
                WelnoTixConfig.Instance.LogError(e);
            }
            // Returns a copy trimmed to the bytes written, and null only if nothing was written at
            // all.
            if (bIndex > 0)
            {
                Byte[] ret = new Byte[bIndex];
                Buffer.BlockCopy(tmp, 0, ret, 0, bIndex);
                return ret;
            }
            return null;
        }

        private void UpdateApp()
        {
            try
            {
                String downloadPath = "";
                String newAppRelPath = "";

                String appReleasePath = WelnoTixConfig.Instance.InstallationPath +
                   "Amazifier_" + WelnoTixConfig.Instance.InstalledVersion + ".APPREL";
                if (!File.Exists(appReleasePath))
                {
                    WelnoTixConfig.Instance.WriteLog("ERROR: Cannot proceed with application update - " +
                        "APPREL file not found.");
                    return;
                }

                // The Download folder is emptied or created so that only files from this cycle are
                // staged; startup treats the folder's existence as part of the hand-off condition.
                downloadPath = WelnoTixConfig.Instance.InstallationPath + @"Download\";
                if (Directory.Exists(downloadPath))
                    this.EmptyDirectory(downloadPath);
                else
                    Directory.CreateDirectory(downloadPath);
                
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create("http://updates.example/AppScripts/getapprel.aspx");
                req.Method = "GET";
                req.Headers.Add("APP_NAME", "Amazifier");

                WebResponse resp = req.GetResponse();               
                String errCode = resp.Headers["ERR_CODE"];
                if (errCode != null)
                {
                    WelnoTixConfig.Instance.WriteLog("ERROR: Getting APPREL from server - " + errCode); 
                    return;
                }

                // Create the file
                String fName = resp.Headers["FILE_NAME"];
                // The whole body is read into a buffer sized by Content-Length. A connection that
                // closes early throws IOException, which the outer catch logs.
                Int32 bytesLeft = (Int32)resp.ContentLength;
                Int32 bytesRead = 0;
                Byte[] readBuff = new Byte[bytesLeft];
                Stream strm = resp.GetResponseStream();
                while (bytesRead < bytesLeft)
                {
                    Int32 thisIter = strm.Read(readBuff, bytesRead, bytesLeft - bytesRead);
                    if (thisIter <= 0)
                        throw new IOException("Connection closed before all data was received.");
                    bytesRead += thisIter;
                }
                strm.Close();
              
                // Path.GetFileName keeps only the file-name part of the server's FILE_NAME header,
                // so the manifest is written directly into the installation root.
                newAppRelPath = WelnoTixConfig.Instance.InstallationPath + Path.GetFileName(fName);
                FileStream fStrm = File.Create(newAppRelPath);
                try
                {
                    fStrm.Write(readBuff, 0, readBuff.Length);
                }
                finally
                {
                    if (fStrm != null)
                        fStrm.Dispose();
                }
                resp.Close();
                
                // Each stage returning false ends the cycle without setting UpdatePending, so the
                // next launch does not apply a partial update.
                if (!ValidateAppRel(newAppRelPath))
                    return;

                if (!this.DownloadAppFiles(appReleasePath, newAppRelPath, downloadPath)) 
                    return;

                if (!VerifyNewFiles(newAppRelPath, downloadPath))
                    return;

                // Reached only after the signature, download and verification steps all succeed.
                WelnoTixConfig.Instance.UpdatePending = true;
            }
            catch (Exception e)
            {
                // Any exception in the cycle is logged and leaves UpdatePending unchanged.
                WelnoTixConfig.Instance.LogError(e);
            }
        }

        /// <summary>
        /// Fetches the release public key over HTTPS and unpacks it only when the response content
        /// type contains application/file. The manifest must have exactly one APP_INFO and one
        /// SIGNATURE element; otherwise false is returned.
        /// </summary>
        private Boolean ValidateAppRel(String newAppRelPath)
        {
            RSAPubkey pkey = null;
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(
                "https://updates.example/AppScripts/getrelkey.aspx");
            req.Headers.Add("APP_NAME", "Amazifier");
            WebResponse resp = req.GetResponse();
            if (resp.ContentType.Contains("application/file"))
            {
                Int32 readLen = 0;
                Int32 length = (Int32)resp.ContentLength;
                Byte[] b = new Byte[length];
                Stream rStrm = resp.GetResponseStream();
                while (readLen < length)
                {
                    Int32 thisIter = rStrm.Read(b, readLen, length - readLen);
                    if (thisIter <= 0)
                        throw new IOException("Connection closed before all data was received.");
                     readLen += thisIter;
                }
                rStrm.Close();
                pkey = RSAPubkey.Unpack(b, 0);
            }
            resp.Close();

            XmlDocument appRelXml = new XmlDocument();
            appRelXml.Load(newAppRelPath);
            XmlElement appInfo = null;
            XmlElement signature = null;
            XmlNodeList elements = appRelXml.GetElementsByTagName("APP_INFO");
            if (elements != null && elements.Count == 1)
                appInfo = elements[0] as XmlElement;
            elements = appRelXml.GetElementsByTagName("SIGNATURE");
            if (elements != null && elements.Count == 1)
                signature = elements[0] as XmlElement;
            if (appInfo != null && signature != null)
            {
                // The signature is checked against the ASCII bytes of the APP_INFO element as
                // XmlDocument reserializes it, not against the raw file bytes.
                Byte[] data = ASCIIEncoding.ASCII.GetBytes(appInfo.OuterXml);
                Byte[] sgn = Utils.StringToByteArray(signature.InnerText);                
                return pkey.ValidateSignature(data, sgn);
            }
            return false;
        }

        /// <summary>
        /// Deletes the files and subfolders but keeps the folder itself; a missing path is a no-op.
        /// </summary>
        private void EmptyDirectory(String path)
        {
            if (!Directory.Exists(path))
                return;
            String[] files = Directory.GetFiles(path);
            foreach (String f in files)
                File.Delete(f);
            String[] dirs = Directory.GetDirectories(path);
            foreach (String d in dirs)
                Utils.DeleteDir(d);
        }


        // Return false if you want to terminate the update cycle ...
        private Boolean DownloadAppFiles(String currAppRel, String newAppRelPath, String downloadFolder)
        {
            // Returns false to end the update cycle. An empty manifest path or a null file list
            // stops it; an empty list returns true with nothing downloaded.
            if (newAppRelPath == "") 
                return false;

            List<PBFileInfo> dnldFls = this.GetDownloadFileList(currAppRel, newAppRelPath, downloadFolder);
            if (dnldFls == null)
                return false;
            foreach (PBFileInfo fInfo in dnldFls)
            {
                // Contact Server and Get the file...        
                String filePath = "Current Version\\";
                // FilePath here is already relative to Current Version and ends in a backslash.
                // Example: manifest path "Current Version\Plugins" with name a.dll requests
                // "Current Version\Plugins\a.dll" and saves it as Download\Plugins\a.dll.
                if (fInfo.FilePath != null && fInfo.FilePath != "")
                    filePath += fInfo.FilePath;
                filePath += fInfo.FileName;

                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(
                    "http://updates.example/AppScripts/GetAppFile.aspx");
                // Each file request may take up to 250,000 ms, about four minutes.
                req.Timeout = 250000;
                req.Method = "GET";
                req.Headers.Add("APP_NAME", "Amazifier");
                req.Headers.Add("FILE_PATH_PART", filePath);

                WebResponse nwResp = req.GetResponse();

                String errCode = nwResp.Headers["ERR_CODE"];
                // The first file the server refuses stops the whole cycle; files already saved
                // stay in the Download folder.
                if (errCode != null)
                {
                    WelnoTixConfig.Instance.WriteLog("ERROR: Downloading " + filePath + " - " + errCode);
                    return false;
                }
                // Create the file
                Int32 bytesLeft = (Int32)nwResp.ContentLength;
                // Same full-length read as in UpdateApp; an early close throws and ends the cycle
                // through the caller's catch.
                Int32 bytesRead = 0;
                Byte[] readBuff = new Byte[bytesLeft];
                Stream strm = nwResp.GetResponseStream();
                while (bytesRead < bytesLeft)
                {
                    Int32 thisIter = strm.Read(readBuff, bytesRead, bytesLeft - bytesRead);
                    if (thisIter <= 0)
                        throw new IOException("Connection closed before all data was received.");
                    bytesRead += thisIter; 
                }
                strm.Close();

                // The destination mirrors the relative path under the download folder, and the
                // subfolder is created on demand.
                String fName = downloadFolder;
                if (fInfo.FilePath != null && fInfo.FilePath != "")
                    fName += fInfo.FilePath;
                if (!Directory.Exists(fName))
                    Directory.CreateDirectory(fName);
                fName += fInfo.FileName;

                FileStream fStrm = File.Create(fName);
                try
                {
                    fStrm.Write(readBuff, 0, readBuff.Length);
                }
                finally
                {
                    if (fStrm != null)
                        fStrm.Dispose();
                }
                // Finish up
                nwResp.Close();
            }
            return true;
        }

        /// <summary>
        /// Decides which files must be fetched. New manifest entries with an empty path, or a path
        /// outside the "current version" prefix, are skipped. A name not in the current manifest,
        /// or one with a different version or checksum, is downloaded. An unchanged file is copied
        /// locally into the download folder, and it falls back to a download if that copy fails.
        /// </summary>
        private List<PBFileInfo> GetDownloadFileList(String currentAppRel, String newAppRel, String downloadFolder)
        {
            Dictionary<String, PBFileInfo> files = new Dictionary<String, PBFileInfo>();
            Version update = null;

            XmlDocument curApprelDoc = new XmlDocument();
            curApprelDoc.Load(currentAppRel);
            XmlNodeList nodes = curApprelDoc.GetElementsByTagName("FILE");
            foreach (XmlElement elem in nodes)
            {
                String name = elem.GetAttribute("name");
                String path = elem.GetAttribute("path");
                String vers = elem.GetAttribute("version");
                String sum = elem.GetAttribute("chksum");
                PBFileInfo pbfi = new PBFileInfo(name, vers, sum, path);
                // Entries are keyed by name alone, so a duplicate name in the current manifest
                // makes Dictionary.Add throw and ends the cycle.
                files.Add(name, pbfi);
            }
            nodes = curApprelDoc.GetElementsByTagName("UPDATER_FILE");
            if (nodes != null && nodes.Count == 1)
            {
                XmlElement uElem = nodes[0] as XmlElement;
                update = new Version(uElem.GetAttribute("version"));
            }
            List<PBFileInfo> nwFiles = new List<PBFileInfo>();
            XmlDocument newApprelDoc = new XmlDocument();
            newApprelDoc.Load(newAppRel);
            // The prefix is 16 characters, and the path is lowercased before comparing, so the
            // match ignores case. Example: "Current Version\Plugins" plus a backslash passes, and
            // s becomes "Plugins\"; a path of exactly "Current Version" gives an empty s.
            String curStr = "current version\\".ToLowerInvariant();
            nodes = newApprelDoc.GetElementsByTagName("FILE");
            foreach (XmlElement elem in nodes)
            {
                String name = elem.GetAttribute("name");
                String path = elem.GetAttribute("path");
                String version = elem.GetAttribute("version");
                String sum = elem.GetAttribute("chksum");
                String len = elem.GetAttribute("len");
                // A missing or non-numeric len attribute makes Int32.Parse throw, which ends the
                // cycle.
                int length = Int32.Parse(len);
                if (path != null && path != "")
                {
                    path += "\\";
                    if (!path.ToLowerInvariant().StartsWith(curStr))
                        continue;
                    PBFileInfo finfo = null;
                    // Matching uses the file name only, so a file that moved folders but kept its
                    // name is treated as the same file.
                    if (files.ContainsKey(name))
                        finfo = files[name]; 
                    String s = path.Substring(curStr.Length);
                    if (finfo == null)
                        nwFiles.Add(new PBFileInfo(name, version, sum, s));
                    else
                    {
                        // If there is discrepency between versions, or checksum, we need to download the file again ...
                        if ((finfo.FileVersion != "" && finfo.FileVersion != version) ||
                            (finfo.CheckSum != sum))
                        {
                            nwFiles.Add(new PBFileInfo(name, version, sum, s));
                            continue;
                        }
                        // The source uses the current manifest's path, which still includes the
                        // Current Version part. Example: a.dll under "Current Version\Plugins"
                        // copies to Download\Plugins\a.dll. With an empty current path, both
                        // source and destination are the folder roots.
                        String srcPath = WelnoTixConfig.Instance.InstallationPath;
                        String destPath = downloadFolder;
                        if (finfo.FilePath != null && finfo.FilePath != "")
                        {
                            srcPath = srcPath + finfo.FilePath + "\\";
                            destPath = destPath + s;
                            if (!Directory.Exists(destPath))
                                Directory.CreateDirectory(destPath);
                        }

                        srcPath += finfo.FileName;
                        destPath += finfo.FileName;
                        try
                        {
                            // File.Copy does not overwrite here, so an existing destination throws
                            // and the file is queued for download.
                            File.Copy(srcPath, destPath);
                        }
                        catch
                        {
                            nwFiles.Add(new PBFileInfo(name, version, sum, s));
                        }
                    }
                }
            }

            // Download the WelnoTix.Updater for copy in the end when a newer one is available ...
            nodes = newApprelDoc.GetElementsByTagName("UPDATER_FILE");
            if (nodes != null && nodes.Count == 1)
            {
                XmlElement node = nodes[0] as XmlElement;
                Version uVersion = new Version(node.GetAttribute("version"));
                // The updater is queued when the current manifest has no updater record or the new
                // version is strictly higher. ToString(4) throws if the version has fewer than
                // four components. With an empty path, it is fetched from the Current Version root
                // into the download root.
                if (update == null || uVersion > update)
                    nwFiles.Add(new PBFileInfo("WelnoTix.Updater.exe", uVersion.ToString(4), "", ""));
            }

            return nwFiles;
        }

        /// <summary>
        /// Every FILE entry under the prefix must exist in the download folder, so unchanged files
        /// must have been copied there too. Any missing file or mismatch returns false.
        /// </summary>
        private Boolean VerifyNewFiles(String appRelPath, String downloadFolder)
        {
            XmlDocument appRelDoc = new XmlDocument();
            appRelDoc.Load(appRelPath);
            String curStr = "current version\\".ToLowerInvariant();
            XmlNodeList nodes = appRelDoc.GetElementsByTagName("FILE");
            foreach (XmlElement elem in nodes)
            {
                String path = elem.GetAttribute("path");
                String name = elem.GetAttribute("name");
                String vers = elem.GetAttribute("version");
                String pkey = elem.GetAttribute("pub_key");
                String sum = elem.GetAttribute("chksum");
                if (path != null && path != "")
                {
                    path += "\\";
                    if (!path.ToLowerInvariant().StartsWith(curStr))
                        continue;
                    String s = path.Substring(curStr.Length);
                    String localPath = downloadFolder + s + name;
                    if (!File.Exists(localPath))
                        return false;
                    FileInfo fi = new FileInfo(localPath);
                    String ext = Path.GetExtension(name);
                    // Extensions are compared case-sensitively; other extensions, including
                    // upper-case ones, get the checksum-only check below.
                    if (ext == ".exe" || ext == ".dll")
                    {
                        if (pkey != null && pkey != "")
                        {
                            AssemblyName aName = AssemblyName.GetAssemblyName(localPath);
                            String vsn = aName.Version.ToString();
                            Byte[] pk = aName.GetPublicKeyToken();
                            String pkkey = "";
                            if (pk != null)
                            {
                                // The 8-byte token is read as a UInt64 in machine byte order and
                                // written as lower-case hex without leading zeros; example: bytes
                                // 01 00 00 00 00 00 00 00 on a little-endian machine give "1".
                                UInt64 num = BitConverter.ToUInt64(pk, 0);
                                pkkey = num.ToString("x");
                            }
                            // Passes only when public key token, assembly version and checksum all
                            // match the manifest.
                            if (!(pkey != pkkey || vers != vsn || sum != Utils.CalculateCheckSum(localPath).ToString()))
                                continue;
                            return false;
                        }
                        else
                        {
                            UInt32 checkSum = Utils.CalculateCheckSum(localPath);
                             String c = checkSum.ToString();
                             if (!(sum != c))
                                 continue;
                             return false;
                        }
                    }
                    else
                    {
                        UInt32 checkSum = Utils.CalculateCheckSum(localPath);
                        String c = checkSum.ToString();
                        if (sum != c)
                            return false;
                    }
                }
            }
            // A newer updater is downloaded beside the files and run later, so it is checked too.
            String updaterPath = downloadFolder + "WelnoTix.Updater.exe";
            nodes = appRelDoc.GetElementsByTagName("UPDATER_FILE");
            // A staged updater needs exactly one UPDATER_FILE entry whose chksum matches the file;
            // with no staged updater this check passes.
            if (File.Exists(updaterPath) && (nodes.Count != 1 ||
                (nodes[0] as XmlElement).GetAttribute("chksum") != Utils.CalculateCheckSum(updaterPath).ToString()))
                return false;
            return true;
        }


        /// <summary>
        /// Tries three process-name forms in turn, stopping at the first that finds processes, and
        /// kills all of them; with none found it does nothing.
        /// </summary>
        private void KillSysTray() 
        {          
            // Make sure the tray app is killed...
            System.Diagnostics.Process[] procs = System.Diagnostics.Process.
                GetProcessesByName("Amazifier.QuickLaunch");
            if (procs.Length == 0)
                procs = System.Diagnostics.Process.GetProcessesByName(
                    "Amazifier.QuickLaunch.exe");
            if (procs.Length == 0)
                procs = System.Diagnostics.Process.GetProcessesByName(
                    "Amazifier.QuickLaunch.exe *32");
            foreach (System.Diagnostics.Process p in procs)
                p.Kill();
        }

        /// <summary>
        /// Uses the same three-step name lookup as KillSysTray and returns true if any matching
        /// process exists.
        /// </summary>
        private bool IsTrayRunning()
        {
            System.Diagnostics.Process[] procs = System.Diagnostics.Process.
                GetProcessesByName("Amazifier.QuickLaunch");
            if (procs.Length == 0)
                procs = System.Diagnostics.Process.GetProcessesByName(
                    "Amazifier.QuickLaunch.exe");
            if (procs.Length == 0)
                procs = System.Diagnostics.Process.GetProcessesByName(
                    "Amazifier.QuickLaunch.exe *32");
            if (procs != null && procs.Length > 0)
                return true;

            return false;
        }

    }
}
