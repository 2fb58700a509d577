/*
 * Windows service that gathers storage, firmware and hardware facts and writes them into the
 * SuperRAID.cfg INI file in the service's current directory. OnStart runs the check sequence once
 * on a background thread after explorer appears. OnCustomCommand maps integer commands to BIOS
 * changes through the shared ScewinManager.Scewin, driver installs, RunOnce registry entries, or a
 * rerun of the checks. The helpers keep no state: each one opens the INI file anew, so a later
 * check reads what an earlier one wrote. Order matters: InitializeRST zeroes flags that later
 * checks may set to 1, CheckBootStartDiskId feeds CheckSataMode, and CheckISRT reads the SATA mode
 * that CheckSataMode stored.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Management;
using System.ServiceProcess;
using SuperRAID.Common;
using SuperRAID.Log;
using SuperRAID.ISRT;
using System.IO;
using SuperRAID.IRST;
using SuperRAID.ISCT;
using SuperRAID.WMI;
using Microsoft.Win32;
using SuperRAID.Device;
using SuperRAID.Utilities;

namespace SuperRAIDSvc
{
    public partial class MainService : ServiceBase
    {
        public MainService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // The checks run on their own thread, so OnStart returns to the service control
            // manager without waiting for them. An exception stops the remaining checks and is
            // written to the event log.
            Thread thread = new Thread(delegate()
            {
                // Reset is called before the checks and Set after them, so Set runs both after
                // success and after a logged exception.
                SyncObject obj = new SyncObject();
                obj.Reset();

                try
                {                    
                    // Runs first so the RST, IRST and ISRT values start at 0 and become 1 only if
                    // CheckSSD later finds support.
                    InitializeRST();
                    // Blocks this thread for up to about 30 seconds until explorer runs, plus 6
                    // seconds more once it is seen.
                    WaitProcessExplorer();
                    // Must run before CheckSataMode, which reads BootStartDiskId Index to store
                    // the boot RAID volume's name.
                    CheckBootStartDiskId();
                    CheckSataMode();
                    // Runs before CheckSSD, which reads the "Disk Drive" section of the file
                    // instead of querying disks itself.
                    ATAPI.CheckDiskDrive();
                    CheckChipset();
                    CheckProduct();
                    CheckISCT();
                    CheckRAM();
                    CheckSSD();
                    // CheckISRT runs last because it reads "SATA Mode" Current, written above by
                    // CheckSataMode.
                    CheckIRST();
                    CheckISRT();
                }
                catch (SSDriveException ex)
                {
                    EventLogManager.Instance.WriteEntry(ex.ToString());
                }
                catch (Exception ex)
                {
                    EventLogManager.Instance.WriteEntry(ex.ToString());
                }

                obj.Set();
            });
            thread.Start();            
            base.OnStart(args);
        }

        /// <summary>
        /// The integer comes from the service control manager, for example through
        /// ServiceController.ExecuteCommand. Each case builds a new helper object, and the
        /// BIOS-related cases share the one Scewin held by ScewinManager. Any exception is logged
        /// and not rethrown, so the service keeps running, and base.OnCustomCommand is called
        /// afterward in every case.
        /// </summary>
        protected override void OnCustomCommand(int command)
        {            
            SyncObject obj = new SyncObject();
            try
            {
                obj.Reset();
                // Enum.ToObject accepts numbers that match no member. Such values reach the
                // switch, hit no case and do nothing.
                ServiceCommand cmd = (ServiceCommand)Enum.ToObject(typeof(ServiceCommand), command);             
                switch (cmd)
                {
                    // SataModeWrite requests SataMode.Ide and SataModeClear requests
                    // SataMode.Raid, both through the shared Scewin.
                    case ServiceCommand.SataModeWrite: {SataConfigure setSata = new SataConfigure(); setSata.ChangeMode(ScewinManager.Instance.Scewin, SataMode.Ide); } break;
                    case ServiceCommand.SataModeClear: {SataConfigure setSata = new SataConfigure(); setSata.ChangeMode(ScewinManager.Instance.Scewin, SataMode.Raid); } break;
                    case ServiceCommand.ScewinFlush: {ScewinManager.Instance.Scewin.Flush(true); } break;
                    // The RapidStart, SmartConnect and SmartResponse cases pick a concrete type
                    // (the base type or its "2" or X79 form) and call it through the base-typed
                    // variable.
                    case ServiceCommand.RSTEnable: {EventLogManager.Instance.WriteEntry("MainService RSTEnable"); RapidStart rst = new SuperRAID.IRST.RapidStart(); rst.BiosEnable(ScewinManager.Instance.Scewin); } break;
                    case ServiceCommand.RSTShrink: {EventLogManager.Instance.WriteEntry("MainService RSTShrink"); RapidStart rst = new SuperRAID.IRST.RapidStart(); rst.Shrink(); } break;
                    case ServiceCommand.RSTDriver: {EventLogManager.Instance.WriteEntry("MainService RSTDriver"); RapidStart rst = new SuperRAID.IRST.RapidStart2(); rst.Install(); } break;
                    case ServiceCommand.ISCTEnable: {SmartConnect isct = new SuperRAID.ISCT.SmartConnect(); isct.BiosEnable(ScewinManager.Instance.Scewin); } break;
                    case ServiceCommand.ISCTGuiEnable: {SmartConnect isct = new SuperRAID.ISCT.SmartConnect2(); isct.GuiEnable(); } break;
                    case ServiceCommand.ISCTDriver: {SmartConnect isct = new SuperRAID.ISCT.SmartConnect2(); isct.Install(); } break;
                    case ServiceCommand.SRTEnable: {EventLogManager.Instance.WriteEntry("MainService SRTEnable"); SmartResponse srt = new SuperRAID.ISRT.SmartResponse2(); srt.BiosEnable(ScewinManager.Instance.Scewin); } break;
                    case ServiceCommand.SRTGuiEnable: {EventLogManager.Instance.WriteEntry("MainService SRTGuiEnable"); SmartResponse srt = new SuperRAID.ISRT.SmartResponse2(); srt.GuiEnable(); } break;
                    case ServiceCommand.SRTDriver: {EventLogManager.Instance.WriteEntry("MainService SRTDriver"); SmartResponse srt = new SuperRAID.ISRT.SmartResponse2(); srt.Install(); } break;
                    case ServiceCommand.X79Enable: {EventLogManager.Instance.WriteEntry("MainService X79Enable"); SmartResponse srt = new SuperRAID.ISRT.SmartResponseX79(); srt.BiosEnable(ScewinManager.Instance.Scewin); } break;
                    case ServiceCommand.X79GuiEnable: {EventLogManager.Instance.WriteEntry("MainService X79GuiEnable"); SmartResponse srt = new SuperRAID.ISRT.SmartResponseX79(); srt.GuiEnable(); } break;
                    case ServiceCommand.X79Driver: {EventLogManager.Instance.WriteEntry("MainService X79Driver"); SmartResponse srt = new SuperRAID.ISRT.SmartResponseX79(); srt.Install(); } break;
                    case ServiceCommand.BootStart:
                        {
                            EventLogManager.Instance.WriteEntry("MainService BootStart");
                            // The RST Value, default 0, is passed to RunOnce as the cache size.
                            string filename = string.Format("{0}\\SuperRAID.cfg", SettingsManager.Instance.GetCurrentDirectory());
                            IniFile ini = new IniFile(filename);
                            int cacheSize = ini.GetInt16("RST", "Value", 0);
                            Regedit rstsetup = new Regedit(SettingsManager.Instance.GetCurrentDirectory());
                            rstsetup.RunOnce(cacheSize);
                        } break;
                    case ServiceCommand.FreeHDDSpace: {EventLogManager.Instance.WriteEntry("MainService FreeHDDSpace");SmartResponse2.FreeHDDSpace();} break;
                    case ServiceCommand.RunOnceSetupRST:
                        {
                            EventLogManager.Instance.WriteEntry("MainService RunOnceSetupRST");
                            // Tries the native RunOnce key first, then the Wow6432Node one.
                            // Windows runs a RunOnce entry at the next logon and then deletes it,
                            // so SetupRST launches Program1.exe from the service directory once.
                            RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", true);
                            if (rk == null)
                                rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\RunOnce", true);
                            string path = string.Format("{0}\\Program1.exe", SettingsManager.Instance.GetCurrentDirectory());
                            rk.SetValue("SetupRST", path, RegistryValueKind.String);
                            rk.Flush();
                            rk.Close();
                        } break;
                    // Repeats the startup checks without WaitProcessExplorer. It runs
                    // synchronously on the thread handling the command, not on a separate thread.
                    case ServiceCommand.CheckSystemIntegrity:
                        {
                            InitializeRST();
                            CheckBootStartDiskId();
                            CheckSataMode();
                            ATAPI.CheckDiskDrive();
                            CheckChipset();
                            CheckProduct();
                            CheckISCT();
                            CheckRAM();
                            CheckSSD();
                            CheckIRST();
                            CheckISRT();
                        } break;
                    case ServiceCommand.CheckSSD:{EventLogManager.Instance.WriteEntry("MainService CheckSSD");CheckSSD();} break;
                }
            }
            catch (Exception ex)
            {
                EventLogManager.Instance.WriteEntry(ex.ToString());
            }
            finally
            {
                // In finally, so Set runs even when a command throws.
                obj.Set();
            }
            base.OnCustomCommand(command);            
        }

        /// <summary>
        /// Zeroes the three flags that CheckSSD may later set, so values from a previous run do not
        /// survive.
        /// </summary>
        private void InitializeRST()
        {
            WriteValue("RST", "SsdSize", 0);
            WriteValue("IRST", "Value", 0);
            WriteValue("ISRT", "Value", 0);
        }

        /// <summary>
        /// Each read or write helper opens the file by path for that single call and caches
        /// nothing, so every call sees the file's current contents.
        /// </summary>
        private string GetString(string sectionName, string keyName, string defaultValue)
        {
            string filename = string.Format("{0}\\SuperRAID.cfg", SettingsManager.Instance.GetCurrentDirectory());
            IniFile ini = new IniFile(filename);
            return ini.GetString(sectionName, keyName, defaultValue);
        }
        private int GetInt32(string sectionName, string keyName, int defaultValue)
        {
            string filename = string.Format("{0}\\SuperRAID.cfg", SettingsManager.Instance.GetCurrentDirectory());
            IniFile ini = new IniFile(filename);
            return ini.GetInt32(sectionName, keyName, defaultValue);
        }
        private void WriteValue(string sectionName, string keyName, int value) 
        {
            string filename = string.Format("{0}\\SuperRAID.cfg", SettingsManager.Instance.GetCurrentDirectory());
            IniFile ini = new IniFile(filename);
            ini.WriteValue(sectionName, keyName, value);
        }
        private void WriteValue(string sectionName, string keyName, string value)
        {
            string filename = string.Format("{0}\\SuperRAID.cfg", SettingsManager.Instance.GetCurrentDirectory());
            IniFile ini = new IniFile(filename);
            ini.WriteValue(sectionName, keyName, value);
        }
        /// <summary>
        /// Used before a section is rewritten, so keys for disks or volumes that are gone do not
        /// linger.
        /// </summary>
        private void RemoveSection(string sectionName)
        {
            string filename = string.Format("{0}\\SuperRAID.cfg", SettingsManager.Instance.GetCurrentDirectory());
            IniFile ini = new IniFile(filename);
            ini.DeleteSection(sectionName);
        }


        /// <summary>
        /// Stores every mode that SataConfigure enumerates under keys "0".."n-1", plus Current and
        /// Count. For example, modes A and B give 0=A, 1=B, Count=2. When the current mode contains
        /// "RAID", it also finds the driver version and classifies each RAID disk.
        /// </summary>
        private void CheckSataMode()
        {
            SataConfigure sata = new SataConfigure(ScewinManager.Instance.Scewin);
            int count = 0;
            foreach (string i in sata)
            {
                WriteValue("SATA Mode", Convert.ToString(count++), i);
            }
            WriteValue("SATA Mode", "Current", sata.CurrentMode);
            WriteValue("SATA Mode", "Count", count);

            if (sata.CurrentMode.IndexOf("RAID") != -1)
            {

                // Cleared first, so it stays empty unless a matching CLI utility folder exists
                // below.
                WriteValue("RST", "DriverVer", "");
                String drvNodeString = "";
                string[] idString = new string[2] { @"PCI\VEN_8086&DEV_2822", @"PCI\VEN_8086&DEV_282A" };
                String devconPath = "";

                // On a WoW64 process the 64-bit devcon is chosen; otherwise the plain one.
                if (OsVersion.IsWow64())
                {
                    devconPath = string.Format("{0}\\devcon64.exe", SettingsManager.Instance.GetCurrentDirectory());
                }
                else
                {
                    devconPath = string.Format("{0}\\devcon.exe", SettingsManager.Instance.GetCurrentDirectory());
                }                

                EventLogManager.Instance.WriteEntry(string.Format("Devcon filename={0}", devconPath));
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = devconPath;
                psi.Arguments = "";
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                psi.RedirectStandardOutput = true;

                // Runs devcon drivernodes once per hardware ID. StandardOutput is read to the end
                // before WaitForExit, so a full output pipe cannot stall the child. drvNodeString
                // is overwritten on every match, so the last version line across both IDs wins.
                foreach (string iD in idString)
                {
                    string line = "drivernodes \"" + iD + "\"";
                    psi.Arguments = line;
                    Process p = new System.Diagnostics.Process();
                    p.StartInfo = psi;
                    p.Start();

                    string output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    p.Close();
                    StringReader strR = new StringReader(output);                    
                    string s = "";
                    while ((s = strR.ReadLine()) != null)
                    {
                        if (s.ToUpper().IndexOf("NO MATCHING DEVICES FOUND.") != -1)
                        {
                            break; //No Acc found
                        }
                        if (s.ToUpper().IndexOf("DRIVER VERSION IS") != -1)
                        {
                            // 17 is the length of "DRIVER VERSION IS", so k points just past the
                            // phrase. For example, "Driver version is 11.2.0.1006" yields
                            // "11.2.0.1006". Upper-casing only makes the search case-insensitive;
                            // the offsets still hold for ASCII text.
                            int k = s.ToUpper().IndexOf("DRIVER VERSION IS") + 17;
                            drvNodeString = s.Substring(k, s.Length - k).Trim();
                        }
                    }
                }

                if (drvNodeString != "")
                {
                    // For "11.2.0.1006", temp[0]="11" and temp[1]="2". The path then ends in
                    // \11_2\CLI_Utility\rstcli.exe, and DriverVer becomes "11_2" only if that file
                    // exists.
                    string[] temp = drvNodeString.Split('.');
                    if (temp.Count() >= 2)
                    {
                        string rstclipath = string.Format("{0}\\INTEL SRT\\{1}_{2}\\CLI_Utility\\rstcli.exe", SettingsManager.Instance.GetCurrentDirectory(), temp[0], temp[1]);
                        if (File.Exists(rstclipath))
                            WriteValue("RST", "DriverVer", temp[0] + "_" + temp[1]);
                    }
                }

                //Check rotation
                RemoveSection("RAID Disk Drive");
                // WMI lists all disk drives. Each non-USB disk is matched against the rstcli4
                // device and RAID-volume lists, and one record is written per disk Index.
                WqlObjectQuery query = new WqlObjectQuery("SELECT Index,SCSIBus,InterfaceType,SerialNumber,Model FROM Win32_DiskDrive");
                ManagementObjectSearcher searcher =new ManagementObjectSearcher(query);
                rstcli4 rstcli = new rstcli4();

                // With an empty device list, the section removed above stays absent.
                if (rstcli._DeviceInfo.Count() != 0)
                {
                    //BootStartDiskId
                    string bootDiskIndex = GetString("BootStartDiskId", "Index", "-1");
                    // Each record is "Model,second,third,found". found is 1 when the disk matched
                    // a device or volume and 0 otherwise, and a later match for the same Index
                    // overwrites the earlier one.
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        if (obj["InterfaceType"].ToString() != "USB")
                        {
                            bool IsRAIDFind = false;
                            foreach (rstcli4.DeviceInformation info in rstcli._DeviceInfo)
                            {
                                string[] IDs = info.ID.Split('-');
                                // A device matches when its serial contains the WMI serial and the
                                // disk's SCSIBus equals the second dash-separated part of the
                                // device ID. For example, ID "0-2-0-0" gives "2". info.ID must
                                // therefore contain at least one dash.
                                if (info.SerialNumber.Trim().IndexOf(obj["SerialNumber"].ToString().Trim()) != -1 && obj["SCSIBus"].ToString() == IDs[1])
                                {
                                    // Second field: 1 when DiskType contains "SSD", else 0. Third
                                    // field: the SCSIBus.
                                    if (info.DiskType.IndexOf("SSD") > -1)
                                    {
                                        EventLogManager.Instance.WriteEntry(string.Format("Rotaion=1 Index={0} SCSIBus={1} Model={2}",
                                            obj["Index"].ToString(), obj["SCSIBus"].ToString(), info.Model));
                                        WriteValue("RAID Disk Drive", obj["Index"].ToString(), string.Format("{0},{1},{2},{3}", info.Model, 1, obj["SCSIBus"].ToString(), 1));
                                        IsRAIDFind = true;
                                    }
                                    else
                                    {
                                        EventLogManager.Instance.WriteEntry(string.Format("Rotaion=0 Index={0} SCSIBus={1} Model={2}",
                                            obj["Index"].ToString(), obj["SCSIBus"].ToString(), info.Model));
                                        WriteValue("RAID Disk Drive", obj["Index"].ToString(), string.Format("{0},{1},{2},{3}", info.Model, 0, obj["SCSIBus"].ToString(), 1));
                                        IsRAIDFind = true;
                                    }
                                }
                            }

                            // Disks that match no device are tried against RAID volumes by
                            // serial-in-name. A match writes "Model,DiskType,-1,1".
                            if (!IsRAIDFind)
                            {
                                //RAID Volume
                                foreach (rstcli4.RAIDVolumeInformation info in rstcli._RAIDVolumeInfo)
                                {
                                    if (info.Name.Trim().IndexOf(obj["SerialNumber"].ToString().Trim()) != -1)
                                    {
                                        EventLogManager.Instance.WriteEntry(string.Format("Rotaion=1 Index={0} SCSIBus={1} Model={2}",
                                            obj["Index"].ToString(), -1, obj["Model"].ToString()));
                                        WriteValue("RAID Disk Drive", obj["Index"].ToString(), string.Format("{0},{1},{2},{3}", obj["Model"].ToString(), info.DiskType, -1, 1));
                                        IsRAIDFind = true;

                                        // When this disk is the boot disk found by
                                        // CheckBootStartDiskId, the volume name is also stored.
                                        if (bootDiskIndex == obj["Index"].ToString())
                                        {
                                            WriteValue("BootStartDiskId", "BootVolumeName", info.Name.Trim());
                                        }
                                    }
                                }

                                // A disk found in neither list is written as "Model,-1,-1,0".
                                if (!IsRAIDFind)
                                {
                                    EventLogManager.Instance.WriteEntry(string.Format("Rotaion=0 Index={0} SCSIBus={1} Model={2}",
                                        obj["Index"].ToString(), obj["SCSIBus"].ToString(), obj["Model"].ToString()));
                                    WriteValue("RAID Disk Drive", obj["Index"].ToString(), string.Format("{0},{1},{2},{3}", obj["Model"].ToString(), -1, -1, 0));
                                }
                            }
                        }
                    }
                }
            }
            EventLogManager.Instance.WriteEntry("MainService CheckSataMode success");
        }

        private void CheckChipset()
        {
            WriteValue("Chipset", "Value", Chipset.Check());            
        }

        private void CheckProduct()
        {
            string productname = Wmi.getBaseBoardProduct();
            WriteValue("Product", "Value", productname);            
        }

        /// <summary>
        /// Writes 1 under "IRST Setting" when any line of devcon's PCI status output contains
        /// "INT3392", else 0. This key is separate from "IRST" Value, which CheckSSD sets.
        /// </summary>
        private void CheckIRST() 
        {
            bool flag = false;
            String devconPath = "";

            if (OsVersion.IsWow64())
            {
                devconPath = string.Format("{0}\\devcon64.exe", SettingsManager.Instance.GetCurrentDirectory());
            }
            else
            {                
                devconPath = string.Format("{0}\\devcon.exe", SettingsManager.Instance.GetCurrentDirectory());
            }
            EventLogManager.Instance.WriteEntry(string.Format("Devcon filename={0}", devconPath));
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = devconPath;
            psi.Arguments = " status pci\\ *";
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.RedirectStandardOutput = true;
            Process p = new System.Diagnostics.Process();
            p.StartInfo = psi;
            p.Start();

            // Output is read fully before WaitForExit, as in CheckSataMode.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            p.Close();
            StringReader strR = new StringReader(output);
            string s = "";
            while ((s = strR.ReadLine()) != null)
            {
                if (s.IndexOf("INT3392") != -1)
                {
                    flag = true;                    
                }
            }
            WriteValue("IRST Setting", "Value", flag ? 1 : 0);
        }

        /// <summary>
        /// Status 1 needs Current to equal exactly "RAID Mode" and the accelerate state to be
        /// Enable. Any other mode string, including an empty one, gives 0.
        /// </summary>
        private void CheckISRT()
        {
            string sataMode = GetString("SATA Mode", "Current", "");
            if (sataMode == "RAID Mode")
            {                
                if (AccelerateInformation.GetCurrentState() == AccelerateInformation.State.Enable)
                {
                    WriteValue("SRT enablement", "Status", 1);
                }
                else
                {
                    WriteValue("SRT enablement", "Status", 0);
                }
            }
            else
            {
                WriteValue("SRT enablement", "Status", 0);
            }            
        }

        /// <summary>
        /// Reads the BIOS setting under two spellings of its name, the second with a doubled space,
        /// and stores 1 if either returns a non-empty value.
        /// </summary>
        private void CheckISCT()
        {
            string strValue;
            ScewinManager.Instance.Scewin.GetValue("Intel(R) Smart Connect Technology", out strValue, "Intel(R) Smart Connect Configuration", true);
            if (strValue == "")
            {
                ScewinManager.Instance.Scewin.GetValue("Intel(R)  Smart Connect Technology", out strValue, "Intel(R) Smart Connect Configuration", true);
            }
            int isct = strValue == "" ? 0 : 1;
            WriteValue("ISCT", "Value", isct);            
        }

        /// <summary>
        /// Parses each "Disk Drive" entry as comma-separated fields and needs at least seven of
        /// them. Fields [3], [5] and [6] act as flags, [2] is checked for "Raid", and [1] is a
        /// drive number. j selects the disk for the IRST and SsdSize values, and m selects the disk
        /// for ISRT.
        /// </summary>
        private void CheckSSD()
        {
            bool IsRAID0 = false;
            bool IsHaveOneHDInRaid0 = false;
            bool IsHaveOneHDOnly = false;
            int j = -1;
            int m = -1;
            int count = GetInt32("Disk Drive", "Count", 0);            
            for (int i = 0; i < count; i++)
            {                
                string retString = GetString("Disk Drive", Convert.ToString(i), "");
                if (retString != "")
                {
                    string[] intf = retString.Split(',');
                    if (intf[3] == "0" && intf[5] == "1" && intf[6] == "1")//RAID Disk
                    {
                        IsRAID0 = true;
                    }
                    else if (intf[3] == "1")//SATA Disk
                    {
                        // m is the drive number of the first SATA entry with [5]="1", [6]="0" and
                        // no "Raid" in [2].
                        if (!IsHaveOneHDInRaid0 && intf[5] == "1" && intf[6] == "0" && intf[2].IndexOf("Raid") == -1)
                        {
                            IsHaveOneHDInRaid0 = true;
                            m = Convert.ToInt32(intf[1]);
                        }
                        // j follows SATA entries until one has [6]="0", then stops. For example,
                        // entries numbered 0 ([6]=1) and then 2 ([6]=0) leave j=2. With no such
                        // entry, j is the last SATA entry's number.
                        if (!IsHaveOneHDOnly)
                        {
                            if (intf[6] == "0")
                                IsHaveOneHDOnly = true;

                            j = Convert.ToInt32(intf[1]);
                        }
                    }
                }
            }            

            if (j != -1)
            {
                SSDrive dr = new SSDrive();
                foreach (SSDrive.SsdInformation info in dr)
                {
                    // Matches the drive number against the last character of DeviceID. For
                    // example, a DeviceID ending in "DRIVE2" gives "2".
                    if (Convert.ToString(j) == info.DeviceID.Substring(info.DeviceID.Length - 1, 1))
                    {
                        PhysicalMemory mem = new PhysicalMemory();
                        // The size must exceed RAM*1024+1024. For example, RAM 8 needs Size above
                        // 9216.
                        bool sizeFits = Convert.ToInt32(info.Size) > mem.RAM * 1024 + 1024;

                        ScewinManager.Instance.Scewin.GetValue("Intel(R) Rapid Start Technology", out string strCurrentString, "Intel(R) Rapid Start Technology", true);
                        EventLogManager.Instance.WriteEntry("strCurrentString=" + strCurrentString);
                        // IRST becomes 1 only when the BIOS setting reads non-empty and the size
                        // fits. The SsdSize and SSDInfo values are written for the matched disk in
                        // any case.
                        if (strCurrentString != "")
                        {
                            if (sizeFits)                          
                            {
                                WriteValue("IRST", "Value", 1);
                                EventLogManager.Instance.WriteEntry("MainService the ssd existed. info.Size=" + info.Size);
                            }
                        }
                        WriteValue("RST", "SsdSize", info.Size);
                        WriteValue("SSDInfo", "Disk", info.Disk);
                        WriteValue("SSDInfo", "DriveLetter_Count", info.DriveLetter.Count);
                    }
                    // ISRT becomes 1 only with a RAID entry, an m disk, one of the four listed CPU
                    // family codes, and a size of at least 19050.
                    if (Convert.ToString(m) == info.DeviceID.Substring(info.DeviceID.Length - 1, 1))
                    {
                        string cpuFamily = GetCPUFamily();
                        if (IsRAID0)
                        {
                            if (IsHaveOneHDInRaid0)
                            {
                                if (cpuFamily == "179" || cpuFamily == "198" || cpuFamily == "205" || cpuFamily == "206")
                                {
                                    if (Convert.ToInt32(info.Size) >= 19050)//20G
                                    {
                                        WriteValue("ISRT", "Value", 1);
                                        WriteValue("SSDInfo", "SRTDisk", info.Disk);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Runs after the loop, so a Count of "1" or "0" forces ISRT back to 0 whatever was set
            // above. A missing Count ("") leaves it unchanged.
            string diskCount = GetString("Disk Drive", "Count", "");
            if (diskCount == "1")
            {
                WriteValue("ISRT", "Value", 0);
            }
            else if (diskCount == "0")
            {
                WriteValue("ISRT", "Value", 0);
            }
        }

        /// <summary>
        /// Returns the first processor's WMI Family value as text, or "" when WMI returns no
        /// processor.
        /// </summary>
        private string GetCPUFamily()
        {
            WqlObjectQuery query = new WqlObjectQuery("SELECT Family FROM Win32_Processor");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            foreach (ManagementObject obj in searcher.Get())
            {
                return obj["Family"].ToString();
            }
            return "";
        }

        /// <summary>
        /// Stores RAM and keeps Amount at RAM+1 while Auto (default 1) is 1. For example, RAM 8
        /// gives 9: an Amount of "4" becomes 9 when Auto=1 and stays 4 when Auto=0. An empty Amount
        /// is always set. When Auto is 1, a stored Amount must be numeric for Convert.ToInt32.
        /// </summary>
        private void CheckRAM()
        {
            PhysicalMemory ram = new PhysicalMemory();
            WriteValue("RST", "RAM", ram.RAM);
            int val = ram.RAM + 1;
            int isAuto = GetInt32("RST", "Auto", 1);
            string amount = GetString("RST", "Amount", "");
            EventLogManager.Instance.WriteEntry("MainService checkRAM amount=" + amount);
            if (amount == "" || (isAuto == 1 && Convert.ToInt32(amount) != val))
            {
                WriteValue("RST", "Amount", val);
            }
        }

        /// <summary>
        /// Takes the one character after "\Harddisk" (9 characters) in the OS name. For example,
        /// "...\Device\Harddisk0\Partition2" gives 0. A missing marker or a non-digit leaves -1.
        /// The section is removed first, so last run's BootVolumeName does not remain.
        /// </summary>
        private void CheckBootStartDiskId()
        {
            RemoveSection("BootStartDiskId");
            int drivenumber = -1;
            string o = Wmi.getOperatingSystemName();
            if (o.IndexOf(@"\Harddisk") != -1)
            {
                string s = o.Substring(o.IndexOf(@"\Harddisk") + 9, 1);
                try
                {
                    drivenumber = Convert.ToInt32(s);
                }
                catch
                {
                    drivenumber = -1;
                }
            }
            WriteValue("BootStartDiskId", "Index", drivenumber);
        }
        /// <summary>
        /// Polls the process list once a second, up to 30 times. On finding explorer it waits 6
        /// more seconds and stops, so without explorer the checks still start after about 30
        /// seconds.
        /// </summary>
        private void WaitProcessExplorer()
        {
            for (int i = 0; i < 30; i++)
            {
                bool foundExplorer = false;
                Thread.Sleep(1000);
                Process[] _processCollection = Process.GetProcesses();
                foreach (Process p in _processCollection)
                {
                    if (p.ProcessName == "explorer")
                    {
                        Thread.Sleep(6000);
                        foundExplorer = true;
                        break;
                    }
                }
                if (foundExplorer)
                    break;
            }
        }

    }
}
