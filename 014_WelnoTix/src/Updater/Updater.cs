/*
 * Installs a downloaded version of the application in place and restarts it. UpdateApp runs
 * ApplyUpdate, which prepares the runtime config in the Download folder, closes the running app
 * and its tray process, then rotates folders so that Download becomes Current Version, rolling
 * back if the second move fails. StartApp then launches whatever Current Version holds, even when
 * the update failed. Version bookkeeping and the pending flag live on the shared
 * WelnoTixConfig.Instance. ReTargetDotNet is a separate entry that only rewrites the config and
 * relaunches.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Xml;
using WelnoTix.Base;
using WelnoTix.Base.Win32;
using Microsoft.Win32;

namespace WelnoTix.Updater
{
    public class Updater
    {
        /// <summary>
        /// Message ID that KillApp sends to the window titled with the app name before waiting for
        /// the processes to exit.
        /// </summary>
        private const uint MSG_CLOSE_APP = 0xA123;

        private string s_InstallPath = "";

        /// <summary>
        /// The install path built here is only stored; the update steps below read
        /// WelnoTixConfig.Instance.InstallationPath instead.
        /// </summary>
        public Updater()
        {
            // Yields LocalApplicationData\WelnoTix\Amazifier\, with a trailing backslash.
            s_InstallPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" + GlobalDefs.APP_ROOT + @"\" + GlobalDefs.APP_NAME + @"\";
        }

        internal void UpdateApp()
        {
            // Any exception from ApplyUpdate is swallowed so that the launch below still happens.
            // Current Version then holds the new build or, after a rollback, the previous one.
            try
            {
                ApplyUpdate();
            }
            catch
            {

            }
            StartApp();
        }

        public void ReTargetDotNet()
        {
            // InstallationPath is concatenated without a separator, so it must end in a backslash:
            // ...\Amazifier\ gives ...\Amazifier\Current Version\Amazifier.exe.
            var appPath = string.Format("{0}Current Version\\{1}.exe", WelnoTixConfig.Instance.InstallationPath, GlobalDefs.APP_NAME);
            SetAppConfig(appPath + ".config");
            // The flag is cleared whether or not a file was written, since SetAppConfig swallows
            // its own errors.
            WelnoTixConfig.Instance.RetargetDotNet = false;
            if (File.Exists(appPath))
                Process.Start(appPath);
        }

        private void ApplyUpdate()
        {
            // Old Version lacks a trailing backslash because it is only used as a move target and
            // a delete path.
            var currVersionPath = WelnoTixConfig.Instance.InstallationPath + "Current Version\\";
            var oldVersionPath = WelnoTixConfig.Instance.InstallationPath + "Old Version";
            var newVersionPath = WelnoTixConfig.Instance.InstallationPath + "Download\\";

            // Writing the config into Download before the rotation puts it beside the new
            // executable once Download becomes Current Version.
            SetAppConfig(newVersionPath + GlobalDefs.APP_NAME + ".exe.config");

            // Both processes are stopped first so that no file under Current Version is in use
            // when the folder is moved.
            KillApp();
            KillSysTray();

            // Directory.Move fails when its destination exists, so a leftover Old Version must go.
            // If it cannot be deleted, the update stops before anything moves and UpdatePending
            // stays true.
            if (Directory.Exists(oldVersionPath))
            {
                try
                {
                    Directory.Delete(oldVersionPath, true);
                }
                catch
                {
                    return;
                }
            }

            // If this move fails nothing has changed yet. If the next one fails, the old folder is
            // moved back to "Current Version" so the app can still restart.
            if (!MoveDir(currVersionPath, oldVersionPath))
                return;

            if (!MoveDir(newVersionPath, currVersionPath))
            {
                MoveDir(oldVersionPath, currVersionPath);
                return;
            }

            //Fully installed now
            try
            {
                // A failure here only leaves the previous build on disk; the check at the start of
                // the next update removes it.
                Directory.Delete(oldVersionPath, true);
            }
            catch
            {
            }

            // Version bookkeeping runs only if the new release file exists: PendingVersion 2.1
            // gives Amazifier_2.1.apprel in the install root. Otherwise the version fields are
            // left as they were.
            var apprel = WelnoTixConfig.Instance.InstallationPath + GlobalDefs.APP_NAME + "_" + WelnoTixConfig.Instance.PendingVersion + ".apprel";
            if (File.Exists(apprel))
            {
                // The previous release file is named from InstalledVersion before that value is
                // overwritten below; a failed delete is ignored.
                var oldApprel = WelnoTixConfig.Instance.InstallationPath + GlobalDefs.APP_NAME + "_" + WelnoTixConfig.Instance.InstalledVersion + ".APPREL";
                try
                {
                    File.Delete(oldApprel);
                }
                catch
                {
                }

                // PendingVersion is read before it is cleared, and both the stored and the
                // displayed version take its value.
                var proposedVersion = WelnoTixConfig.Instance.PendingVersion;
                WelnoTixConfig.Instance.InstalledVersion = proposedVersion;
                WelnoTixConfig.Instance.SystemDisplayVersion = proposedVersion;
                WelnoTixConfig.Instance.PendingVersion = null;
                WelnoTixConfig.Instance.LastAssetUpdateCheckAt = DateTime.MinValue;  //Always start with a fresh date when we update the app
            }


            // Reached only when both folder moves succeeded; every early return above leaves the
            // update marked pending.
            WelnoTixConfig.Instance.UpdatePending = false;
        }

        private void StartApp()
        {
            // Each of the two executables is launched only if it exists in Current Version; a
            // missing one is skipped without error.
            var amazifierGo = WelnoTixConfig.Instance.InstallationPath + "Current Version\\" + GlobalDefs.APP_NAME + ".exe";
            if (File.Exists(amazifierGo))
                Process.Start(amazifierGo);

            var quickLaunch = WelnoTixConfig.Instance.InstallationPath + "Current Version\\" + GlobalDefs.APP_NAME + ".QuickLaunch.exe";
            if (File.Exists(quickLaunch))
                Process.Start(quickLaunch);
        }

        /// <summary>
        /// An empty or null dest means delete src instead of moving it. After an IOException the
        /// move or delete is retried once; returns false when it still fails.
        /// </summary>
        private bool MoveDir(string src, string dest)
        {
            // The outer catch turns any failure, including one from the retry or from
            // UnsetReadOnlyDir, into false. Exceptions other than IOException skip the retry
            // entirely.
            try
            {
                try
                {
                    if (dest == null || dest == "")
                    {
                        Directory.Delete(src, true);
                    }
                    else
                    {
                        Directory.Move(src, dest);
                    }
                }
                catch (IOException)
                {
                    //try deleting the read-only flag that is set only on the new version
                    UnsetReadOnlyDir(src);
                    if (dest == null || dest == "")
                    {
                        Directory.Delete(src, true);
                    }
                    else
                    {
                        Directory.Move(src, dest);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private void UnsetReadOnlyDir(string appFolder)
        {
            // FileAttributes.Normal replaces every attribute, so hidden and system flags are
            // cleared along with read-only. The root is reset first, then all files, then all
            // subfolders at any depth.
            var dirInfo = new DirectoryInfo(appFolder);
            dirInfo.Attributes = FileAttributes.Normal;

            var fileInfos = dirInfo.GetFiles("*.*", SearchOption.AllDirectories);
            foreach (var fileInfo in fileInfos)
            {
                fileInfo.Attributes = FileAttributes.Normal;
            }

            var dirInfos = dirInfo.GetDirectories("*", SearchOption.AllDirectories);
            foreach (var di in dirInfos)
            {
                di.Attributes = FileAttributes.Normal;
            }
        }

        private void KillApp()
        {
            // The close message goes to one window found by title. Each matching process then gets
            // up to 5000 ms to exit before it is killed, so the waits add up per process.
            var procs = Process.GetProcessesByName(GlobalDefs.APP_NAME);
            if (procs.Length > 0)
            {
                var hwnd = Win32.FindWindow(null, GlobalDefs.APP_NAME);
                Win32.SendMessage(hwnd, MSG_CLOSE_APP, IntPtr.Zero, IntPtr.Zero);
            }

            foreach (var proc in procs)
            {
                var exited = proc.WaitForExit(5000);
                if (!exited)
                    proc.Kill();
            }
        }

        private void KillSysTray()
        {
            // Stops at the first name that matches any process. Tray processes are killed
            // outright, with no close request.
            var procs = Process.GetProcessesByName(GlobalDefs.APP_NAME + ".QuickLaunch");  //Windows 7
            if (procs.Length == 0)
                procs = Process.GetProcessesByName(GlobalDefs.APP_NAME + ".QuickLaunch.exe");  //Windows Vista
            if (procs.Length == 0)
                procs = Process.GetProcessesByName(GlobalDefs.APP_NAME + ".QuickLaunch.exe *32");  //Windows 64bit

            foreach (var proc in procs)
            {
                proc.Kill();
            }

        }

        /// <summary>
        /// Empties everything in the distribution folder (both files and folders)
        /// </summary>
        private bool EmptyDir(string path)
        {
            // A missing folder counts as already empty. The first file or subfolder that cannot be
            // deleted ends the method with false and leaves the folder partly emptied; the folder
            // itself is kept.
            if (!Directory.Exists(path)) return true;

            var files = Directory.GetFiles(path);
            foreach (var file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch
                {
                    return false;
                }
            }

            var dirs = Directory.GetDirectories(path);
            foreach (var dir in dirs)
            {
                try
                {
                    Directory.Delete(dir, true);
                }
                catch
                {
                    return false;
                }
            }


            return true;
        }

        private void CopyDir(string from, string to, bool emptyOriginalFolder)
        {
            if (!Directory.Exists(from)) return;

            if (!Directory.Exists(to))
                Directory.CreateDirectory(to);

            // Adds a separator so the concatenation below works: D:\dest becomes D:\dest\ before
            // a.txt is appended.
            if (!to.EndsWith("\\"))
                to += "\\";


            var files = Directory.GetFiles(from);
            foreach (var file in files)
            {
                var destFile = to + Path.GetFileName(file);
                // A source file is deleted only after its copy succeeded, since both calls share
                // this try; failures are skipped silently.
                try
                {
                    File.Copy(file, destFile, true);
                    if (emptyOriginalFolder)
                        File.Delete(file);
                }
                catch
                {
                }
            }

            var dirs = Directory.GetDirectories(from);
            foreach (var dir in dirs)
            {
                var destDir = to + Path.GetFileName(dir);
                try
                {
                    // Nested calls pass false. When emptying, the parent removes the whole
                    // subfolder with one recursive delete after copying it.
                    CopyDir(dir, destDir, false);

                    if (emptyOriginalFolder)
                        Directory.Delete(dir, true);

                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// We should have an update everytime we move from one major version of the .NET framework to another.  Installer uses .Net 4.0.  WelnoTix needs 3.5
        /// </summary>
        /// <param name="filePath"></param>
        private void SetAppConfig(string filePath)
        {
            RegistryKey key = null;
            bool hasClientProfile = false;

            try
            {
                // OpenSubKey returns null when the key is missing. The resulting exception is
                // caught below, so no config is written in that case.
                key = Registry.LocalMachine.OpenSubKey(Defs.REG_KEY_DOTNET_HIVE);
                var fwVersions = key.GetSubKeyNames();

                foreach (string fwVersion in fwVersions)
                {
                    // Matches any subkey whose name contains v4, such as v4 or v4.0.
                    if (fwVersion.ToLowerInvariant().Contains("v4"))
                    {
                        RegistryKey fwVerKey = key.OpenSubKey(fwVersion);
                        RegistryKey extSubKey = fwVerKey.OpenSubKey("Full");
                        // A full .NET 4 install needs nothing from this method: returning here
                        // writes no file, and finally still closes the root key.
                        if (extSubKey != null)  //has the extended .NET 4.0
                        {
                            extSubKey.Close();
                            return;
                        }

                        RegistryKey clientSubKey = fwVerKey.OpenSubKey("Client");
                        if (clientSubKey != null)  //has the client profile .NET 4.0
                        {
                            clientSubKey.Close();
                            hasClientProfile = true;
                        }

                        fwVerKey.Close();
                    }
                }

                key.Close();


                //.NET 4 Client found but not full .NET 4.  Default application is .NET 2.0+3.0 (Up to 3.5 doesn't automatically start .NET 4)
                //Create an App.config that supports both 2 and 4
                if (hasClientProfile)
                {
                    var xDoc = new XmlDocument();
                    xDoc.LoadXml(Defs.APP_CONFIG_V35);

                    // File.CreateText truncates any existing file. XmlDocument.Save writes the
                    // parsed template rather than the original string verbatim.
                    using (StreamWriter outputFile = File.CreateText(filePath))
                    {
                        xDoc.Save(outputFile);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (key != null) key.Close();
            }

        }


        private void btnUninstall_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
