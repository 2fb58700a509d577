/*
 * Schedules a one-time follow-up run that carries a numeric argument. Regedit writes a RunOnce
 * entry under the local-machine hive that points at BootStartSuperRAID.exe in the work directory.
 * Regedit2 instead stores the number in SuperRAID.cfg and asks the SuperRAIDSvc service to carry
 * out the boot-start step.
 */
using System;
using Microsoft.Win32;

namespace SuperRAID.Common
{
    public class Regedit
    {
        protected string _WorkDir;

        public Regedit()
        {
            _WorkDir = SettingsManager.Instance.GetCurrentDirectory();
        }

        public Regedit(string workDir)
        {
            _WorkDir = workDir;
        }

        public virtual void RunOnce(object value)
        {
            const string runOnceKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";
            string subKey = runOnceKey;
            if (OsVersion.IsWow64())
            {
                subKey = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\RunOnce";
            }
            RegistryKey rootKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey, true);
            if (rootKey != null)
            {
                // The {1:D} format needs an integral value. For example, work directory C:\App and
                // value 3 give "C:\App\BootStartSuperRAID.exe -R3".
                string appPath = string.Format("{0}\\BootStartSuperRAID.exe -R{1:D}", _WorkDir, value);
                rootKey.SetValue("BootStartSuperRAID", appPath);
                Microsoft.Win32.Registry.LocalMachine.Flush();
                rootKey.Close();
            }
        }
    }

    public class Regedit2 : Regedit
    {
        public Regedit2() { }

        public Regedit2(string workDir) : base(workDir) { }

        public override void RunOnce(object value)
        {
            string path = string.Format("{0}\\SuperRAID.cfg", _WorkDir);
            Utilities.IniFile ini = new Utilities.IniFile(path);
            // Convert.ToInt16 throws if the value falls outside -32768 to 32767.
            ini.WriteValue("RST", "Value", Convert.ToInt16(value));
            ServiceClient client = new ServiceClient("SuperRAIDSvc");
            client.Execute(ServiceCommand.BootStart);
        }
    }

}
