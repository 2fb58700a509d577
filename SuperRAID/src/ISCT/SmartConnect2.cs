/*
 * Extends SmartConnect with fixed settings written to the 64-bit view of the local-machine
 * registry. GuiEnable sets the periodic wake, sleep duration, remote wake, allowed program list
 * and logging values. Install runs the base install and then records a fixed version string under
 * a driver key, creating that key when it is absent.
 */
using System;
using Microsoft.Win32;

namespace SuperRAID.ISCT
{
    public class SmartConnect2 : SmartConnect
    {
        public override void GuiEnable()
        {
            RegistryKey subKey = null;
            // The 64-bit view is opened explicitly, so a 32-bit process writes the native keys.
            // Closing baseKey afterwards leaves subKey open. The key must already exist, because
            // OpenSubKey returns null otherwise.
            RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            subKey = baseKey.OpenSubKey(@"SOFTWARE\Intel\Intel Smart Connect Technology\Always Updated", true);
            baseKey.Close();
            // 900 seconds is 15 minutes of sleep between periodic wakes.
            subKey.SetValue("PeriodicWakeEnabled", 1, RegistryValueKind.DWord);
            subKey.SetValue("S3SleepDurationSeconds", 900, RegistryValueKind.DWord);
            subKey.SetValue("WakeOnRemoteWakeEnabled", 0, RegistryValueKind.DWord);
            subKey.SetValue("PeriodicWakePref", 1, RegistryValueKind.DWord);
            subKey.SetValue("WhiteList", new string[] { "Outlook.exe", "iexplore.exe" }, RegistryValueKind.MultiString);
            subKey.SetValue("LoggingLevel", 16, RegistryValueKind.DWord);
            subKey.SetValue("LoggingEnabled", 2, RegistryValueKind.DWord);
            subKey.Flush();
            subKey.Close();
        }

        public override void Install()
        {
            base.Install();
            RegistryKey subKey = null;
            subKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\PELRAVEL\Drivers\Intel Smart Connect Technology");
            if (subKey == null)
            {
                subKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\PELRAVEL\Drivers\Intel Smart Connect Technology");
            }
            subKey.SetValue("Version", "5.0.10.2636", RegistryValueKind.String);
            subKey.Flush();
            subKey.Close();
        }
    }
}
