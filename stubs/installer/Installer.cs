// Stand-in for the vendor installers that the work folder holds: INTEL RST\setup.exe (Rapid Start),
// INTEL SCT\Setup.exe (Smart Connect) and INTEL SRT\<version>\SetupRST.exe (Rapid Storage). The copy's folder
// says which product it is; it records that product as installed in the registry keys that SuperRAID checks.
using System;
using System.IO;
using Microsoft.Win32;

namespace Stubs
{
    internal static class Installer
    {
        static int Main(string[] args)
        {
            // Started with the program's backslash path, which Mono keeps as it is.
            string file = typeof(Installer).Assembly.Location.Replace('\\', Path.DirectorySeparatorChar);
            string folder = Path.GetDirectoryName(Path.GetDirectoryName(file));
            string name = Path.GetFileName(Path.GetDirectoryName(file));
            RegistryKey key;
            if (name == "INTEL RST")
            {
                key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{3D073343-CEEB-4ce7-85AC-A69A7631B5D6}");
                key.SetValue("DisplayName", "Intel(R) Rapid Start Technology");
                key.SetValue("DisplayVersion", "1.0.0.1015");
            }
            else if (name == "INTEL SCT")
            {
                key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Intel\Intel Smart Connect Technology");
                key.SetValue("Version", "5.0.10.2636");
                key.CreateSubKey("Always Updated").Close();
            }
            else if (Path.GetFileName(folder) == "INTEL SRT")
            {
                key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Intel\IRST");
                key.SetValue("LastKitInstalled", name.Replace('_', '.'));
            }
            else
            {
                Console.Error.WriteLine("installer: no product in " + name);
                return 1;
            }
            key.Close();
            Console.WriteLine("installer: {0} installed ({1})", name, string.Join(" ", args));
            return 0;
        }
    }
}
