/*
 * Sets up a feature in three independent steps that share no state. BiosEnable reads one firmware
 * setting through the given Scewin object and switches it from "Disabled" to "Enabled". GuiEnable
 * writes four registry values under one subkey, and Install runs the bundled Setup.exe and blocks
 * until it exits.
 */
using System.Diagnostics;
using Microsoft.Win32;
using SuperRAID.Common;

namespace SuperRAID.ISCT
{
    public class SmartConnect
    {
        #region Constructor

        public SmartConnect()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Enables the Smart Connect Technology in the BIOS settings.
        /// </summary>
        public virtual void BiosEnable(Scewin scewin)
        {
            string value;

            string key = "Intel(R) Smart Connect Technology";

            scewin.GetValue(key, out value, "Intel(R) Smart Connect Configuration", true, false);
            // An empty result for the first name leads to a retry with two spaces after "(R)", and
            // whichever name was read last is the one written below.
            if (value == "")
            {
                key = "Intel(R)  Smart Connect Technology";
                scewin.GetValue(key, out value, "Intel(R) Smart Connect Configuration", true, false);
            }

			// Any value other than exactly "Disabled" leaves the setting untouched, including the
			// empty value when neither name matched.
			if (value == "Disabled")
			{
                scewin.SetValue(key, "Enabled", "Intel(R) Smart Connect Configuration", true, false);
			}
        }

        /// <summary>
        /// Set Smart Connect Technology registry values.
        /// </summary>
        private void SetRegValue()
        {
            string SubKey = "SOFTWARE\\Intel\\Intel Smart Connect Technology\\Always Updated";

			// WhiteList is written as a multi-string with two entries, and LoggingEnabled and
			// LoggingLevel as DWORDs 2 and 10.
			Common.Registry.SetRegValue(SubKey,"WhiteList", new string[]{"Outlook.exe", "iexplore.exe"}, RegistryValueKind.MultiString);
			Common.Registry.SetRegValue(SubKey, "LoggingEnabled", 2, RegistryValueKind.DWord);
			Common.Registry.SetRegValue(SubKey, "LoggingLevel", 10, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Enables the Smart Connect Technology GUI.
        /// </summary>
        public virtual void GuiEnable()
        {
            SetRegValue();

            Common.Registry.SetRegValue(
                "SOFTWARE\\Intel\\Intel Smart Connect Technology\\Always Updated",
                "PeriodicWakeEnabled",
                1,
                Microsoft.Win32.RegistryValueKind.DWord);
        }

        /// <summary>
        /// Installation Smart Connect Technology.
        /// </summary>
        public virtual void Install()
        {
            // The installer sits under "INTEL SCT" in the settings directory, and WaitForExit
            // makes the caller wait for the whole install.
            string filename = string.Format("{0}\\INTEL SCT\\Setup.exe", SettingsManager.Instance.GetCurrentDirectory());

            ProcessStartInfo psInfo = new ProcessStartInfo();
            psInfo.FileName = filename;
            psInfo.Arguments = " -s";
            Process process = new Process();
            process.StartInfo = psInfo;
            process.Start();
            process.WaitForExit();
        }

        #endregion
    }
}
