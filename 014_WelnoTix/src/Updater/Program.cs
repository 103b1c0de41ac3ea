/*
 * Entry point that reads only the first argument: "-update" runs the app update, "-retarget" runs
 * the .NET retargeting, and anything else exits without action.
 */
using System.Windows;


namespace WelnoTix.Updater
{
    class Program
    {
        static void Main(string[] args)
        {
           // With no arguments the program does nothing.
           if (args != null && args.Length > 0)
            {
                switch (args[0])
                {  
                    case "-update":
                        // Any exception from the updater is swallowed, so the process ends
                        // normally either way.
                        try
                        {  
                            Updater updater = new Updater();
                            updater.UpdateApp();
                        }
                        catch
                        {                            
                        }
                        break;

                    case "-retarget":
                        try
                        {
                            Updater updater = new Updater();
                            updater.ReTargetDotNet();
                        }
                        catch
                        {
                        }
                        break;

                    default:
                        return;
                }
            }
        }
    }
}
