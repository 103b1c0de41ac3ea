using System;
using System.Windows.Forms;

namespace WelnoTix.Installer.Ext
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                MainWnd mainWnd = new MainWnd();

                if (args != null && args.Length > 0 && args[0] == "-im")
                {
                    mainWnd.StartCoBundle("-im");
                }
            }
            catch { }            
            
        }
    }
}
