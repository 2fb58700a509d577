/*
 * Finds the rstcli tool that matches the installed driver, runs it with --accelerate --accel-info
 * and reads its output to report whether acceleration is set. The tool folder comes from
 * SuperRAID.cfg and the product name, and the executable from the Wow64 check. The result comes
 * from the lines right after the configuration header.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Linq;
using SuperRAID.Common;

namespace SuperRAID.ISRT
{
    /// <summary>
    /// 取得加速IDE介面的訊息。
    /// </summary>
    public class AccelerateInformation
    {

        /// <summary>
        /// Available means the output had no acceleration header; Enable and Disable are chosen
        /// from the two lines after it.
        /// </summary>
        public enum State
        {
            Available = 0,
            Enable = 1,
            Disable = 2,
        }

        /// <summary>
        /// 從 Rests 的 CLI 模組取得是否加速的狀態。
        /// 3.0 開始配合 ISRT_12_8_6 ，分析 CLI 輸出的加速狀態文字。
        /// </summary>
        /// <returns> Available:無加速設定 Enable:加速 Disable:未加速 </returns>
        public static State GetCurrentState()
        {
            String rstCliPath;
            string cfgPath;

            SuperRAID.Utilities.IniFile iniFile;

            string rstPath;
            string driverVersion;
            string productName;
            
            cfgPath = string.Format("{0}\\SuperRAID.cfg", SuperRAID.Common.SettingsManager.Instance.GetCurrentDirectory());
            iniFile = new SuperRAID.Utilities.IniFile(cfgPath);

            //判斷之前透過 cfg 來安裝的版本，這樣 RST CLI 就可以跟著對應的版本
            driverVersion = iniFile.GetString("RST", "DriverVer", "");// 如果為空則表示以前的 setup 版本(SuperSetup_v3.1.0)。
            productName = iniFile.GetString("Product", "Value", "");
            // A DriverVer entry picks its own folder. Otherwise the product name picks one by
            // case-sensitive substring, e.g. a name containing "X99" selects the 13_1 folder, and
            // a name with none of the listed chipsets falls back to 13_0.
            if (driverVersion != "")
            {
                 rstPath = string.Format("{0}\\INTEL SRT\\{1}\\", SuperRAID.Common.SettingsManager.Instance.GetCurrentDirectory(), driverVersion);
            }
            else if( (productName.IndexOf("H81") != -1)|| (productName.IndexOf("B85") != -1) || (productName.IndexOf("Q85") != -1) || (productName.IndexOf("Q87") != -1) || (productName.IndexOf("Z87") != -1) || (productName.IndexOf("H87") != -1) || (productName.IndexOf("X79") != -1))
            {
                 rstPath = string.Format("{0}\\INTEL SRT\\12_8\\", SuperRAID.Common.SettingsManager.Instance.GetCurrentDirectory());
            }
            else if (productName.IndexOf("Z97") != -1 || productName.IndexOf("H97") != -1)
            {
                 rstPath = string.Format("{0}\\INTEL SRT\\13_0\\", SuperRAID.Common.SettingsManager.Instance.GetCurrentDirectory());
            }
            else if (productName.IndexOf("X99") != -1)
            {
                 rstPath = string.Format("{0}\\INTEL SRT\\13_1\\", SuperRAID.Common.SettingsManager.Instance.GetCurrentDirectory());
            }
            else
            {
                 rstPath = string.Format("{0}\\INTEL SRT\\13_0\\", SuperRAID.Common.SettingsManager.Instance.GetCurrentDirectory());
            }
            
            

            // 使用64位元版本 CLI
            if (OsVersion.IsWow64() == true)
            {
                rstCliPath = string.Format("{0}CLI_Utility\\rstcli64.exe", rstPath);
            }
            else
            {
                rstCliPath = string.Format("{0}CLI_Utility\\rstcli.exe", rstPath);
            }

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = rstCliPath;
            startInfo.Arguments = " --accelerate --accel-info";
            // Shell execute has to be off for standard output to be redirected.
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.Verb = "runas";

            Process process = new Process();
            process.StartInfo = startInfo;
            // A missing executable makes Start throw, and nothing here catches it.
            process.Start();
            // Output is read to the end before WaitForExit so the tool cannot stall on a full
            // output pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();

           // Accelerated Device: Intel(R) 320 Series 160GB (SSDSA2CW160G3)
           // Acceleration Mode : Enhanced Performance
            string[] clilines = output.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            string header = "-- ACCELERATION CONFIGURATION --";
            AccelerateInformation.State result = AccelerateInformation.State.Available;

            if (clilines.Contains( header)){
                int headerIndex = Array.FindIndex(clilines, str => str == header);
                // Both following lines must carry their labels and neither may say None; e.g.
                // "Accelerated Device: None" gives Disable.
                if ((clilines[headerIndex + 1].IndexOf("Accelerated Device") != -1) &&
                    (clilines[headerIndex + 2].IndexOf("Acceleration Mode") != -1)&&
                    (clilines[headerIndex + 1] != "Accelerated Device: None") &&
                    (clilines[headerIndex + 2] != "Acceleration Mode : None")){
                    result = AccelerateInformation.State.Enable;
                }
                else
                {
                    result = AccelerateInformation.State.Disable;
                }
            }
            return result;
        }
    }
}
