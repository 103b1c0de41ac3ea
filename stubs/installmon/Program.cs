// Stand-in for installmon.exe, the outside install monitor that the installer extension starts
// with the installation GUID: it records the argument it was given in %LOCALAPPDATA%\Temp\installmon.log,
// beside the place the extension runs it from, nothing more.
using System;
using System.IO;

namespace InstallMon
{
    class Program
    {
        static void Main(string[] args)
        {
            string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp", "installmon.log");
            File.AppendAllText(logPath, string.Join(" ", args) + Environment.NewLine);
        }
    }
}
