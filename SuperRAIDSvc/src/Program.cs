/*
 * Entry point for both install and service modes. Run interactively, it installs or uninstalls the
 * service through ManagedInstallerClass when given "--install" or "--uninstall". Run by the
 * service control manager, it hosts MainService through ServiceBase.Run.
 */
using System;
using System.Configuration.Install;
using System.Reflection;
using System.ServiceProcess;

namespace SuperRAIDSvc
{
    static class Program
    {
        static void Main(string[] args)
        {
            try
            {
                if (Environment.UserInteractive)
                {
                    // Arguments are joined with no separator, so only a single exact "--install"
                    // or "--uninstall" matches, and anything else does nothing.
                    string parameter = string.Concat(args);
                    switch (parameter)
                    {
                        case "--install":
                            ManagedInstallerClass.InstallHelper(new string[] { Assembly.GetExecutingAssembly().Location });
                            break;
                        case "--uninstall":
                            ManagedInstallerClass.InstallHelper(new string[] { "/u", Assembly.GetExecutingAssembly().Location });
                            break;
                    }
                }
                else
                {
                    ServiceBase[] ServicesToRun = new ServiceBase[] { new MainService() };
                    ServiceBase.Run(ServicesToRun);
                }
            }
            catch (Exception ex)
            {
                // A failed install, uninstall or start shows on the console and in the exit code.
                Console.Error.WriteLine(ex);
                Environment.ExitCode = 1;
            }
        }
    }
}
