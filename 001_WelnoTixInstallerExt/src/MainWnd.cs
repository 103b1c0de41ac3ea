using System;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Security.Principal;
using Microsoft.Win32;

namespace WelnoTix.Installer.Ext
{
    internal class Defs
    {
        //registry keys and values names under root HKEY_CURRENT_USER
        internal const string REGHIVE_APP_ROOT = "SOFTWARE\\WelnoTix\\Amazifier";
        internal const string REGKEY_INSTALLATION = "Installation";
        internal const string REGKEY_APP_CONFIG = "AppConfig";
        internal const string REGVAL_INSTALL_GUID = "InstallationGuid";
        internal const string REGVAL_INST_MON = "InstMon";

    }


    public partial class MainWnd : Form
    {
        public MainWnd()
        {
            InitializeComponent();
        }

        public void StartCoBundle(string bundleType)
        {
            switch (bundleType)
            {
                case "-im":
                    {
                        string instMonPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Temp\\installmon.exe";
                        string installationGuid = "";

                        try
                        {
                            RegistryKey regKeyInstallation = Registry.CurrentUser.OpenSubKey(Defs.REGHIVE_APP_ROOT + "\\" + Defs.REGKEY_INSTALLATION);
                            installationGuid = (string)regKeyInstallation.GetValue(Defs.REGVAL_INSTALL_GUID);
                            regKeyInstallation.Close();
                        }
                        catch { }

                        if (File.Exists(instMonPath))
                        {
                            Process process = Process.Start(instMonPath, installationGuid);
                            process.WaitForExit();

                            //Write to registry that the installmon was run
                            try
                            {
                                RegistryKey regKey = Registry.CurrentUser.CreateSubKey(Defs.REGHIVE_APP_ROOT + "\\" + Defs.REGKEY_APP_CONFIG);
                                regKey.SetValue(Defs.REGVAL_INST_MON, 1);
                                regKey.Close();
                            }
                            catch { }
                        }
                    }
                    break;
            }
        }
    }
}
