// Stand-in for what the Windows installer and the main program's update download leave behind:
// the install folder %LOCALAPPDATA%\WelnoTix\Amazifier\ with "Current Version\" and the installed
// version's .APPREL file, and the registry values of HKCU\SOFTWARE\WelnoTix\Amazifier\Installation
// and of the Uninstall key. "-update VERSION" adds what a finished download leaves: "Download\",
// the new version's .apprel file, PendingVer and UpdatePending. "-dotnet4 client|full" records
// the .NET 4 profiles under HKLM as the .NET installer does (full installs both). Each version
// folder holds a version.txt naming its version.
using System;
using System.IO;
using Microsoft.Win32;

namespace InstalledLayout
{
    class Program
    {
        private const string INSTALLED_VERSION = "1.0.0.0";

        static void Main(string[] args)
        {
            string installPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WelnoTix", "Amazifier") + Path.DirectorySeparatorChar;
            Guid installationGuid = Guid.NewGuid();

            WriteVersionFolder(installPath + "Current Version", INSTALLED_VERSION);
            File.WriteAllText(installPath + "Amazifier_" + INSTALLED_VERSION + ".APPREL", "");

            RegistryKey instKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\WelnoTix\Amazifier\Installation");
            instKey.SetValue("InstallationPath", installPath);
            instKey.SetValue("InstallationGuid", installationGuid.ToString());
            instKey.SetValue("InstalledVersion", INSTALLED_VERSION);
            instKey.Close();

            RegistryKey sysKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Amazifier");
            sysKey.SetValue("DisplayVersion", INSTALLED_VERSION);
            sysKey.Close();

            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "-update":
                        WriteVersionFolder(installPath + "Download", args[i + 1]);
                        File.WriteAllText(installPath + "Amazifier_" + args[i + 1] + ".apprel", "");

                        RegistryKey cfgKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\WelnoTix\Amazifier\AppConfig");
                        cfgKey.SetValue("PendingVer", args[i + 1]);
                        cfgKey.SetValue("UpdatePending", "True");
                        cfgKey.Close();
                        break;

                    case "-dotnet4":
                        Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\NET Framework Setup\NDP\v4\Client").Close();
                        if (args[i + 1] == "full")
                        {
                            Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\NET Framework Setup\NDP\v4\Full").Close();
                        }
                        break;
                }
            }

            Console.WriteLine("InstallationPath " + installPath);
            Console.WriteLine("InstallationGuid " + installationGuid);
        }

        private static void WriteVersionFolder(string path, string version)
        {
            Directory.CreateDirectory(path);
            File.WriteAllText(Path.Combine(path, "version.txt"), version);
        }
    }
}
