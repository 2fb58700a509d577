/*
 * Carries out the acceleration feature's steps. BiosEnable picks a storage-mode setting through
 * Scewin. Install runs the bundled SetupRST.exe. GuiEnable creates a cache and points it at the
 * boot target through the rstcli2 command line. FreeHDDSpace shrinks the last data volume of a
 * full boot disk with diskpart. GuiEnable and Install read SuperRAID.cfg from the current
 * directory and pick the same tool folder, first from the configured driver version and otherwise
 * from the product string. Fixed sleeps after each external command give the tool time to finish
 * before the next step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

using SuperRAID.Common;
using SuperRAID.Device;
using SuperRAID.Log;
using SuperRAID.Utilities;

using Microsoft.Win32;

namespace SuperRAID.ISRT
{
    public class SmartResponse2 : SmartResponse
    {
        /// <summary>
        /// Acts only when the baseboard product string contains "X79"; on any other board no
        /// setting is read or changed.
        /// </summary>
        public override void BiosEnable(Common.Scewin scewin)
        {
            string strBaseBoardProduct = SuperRAID.WMI.Wmi.getBaseBoardProduct();
            if (strBaseBoardProduct.IndexOf("X79") != -1)
            {
                string value;
                // The options array receives every value the setting accepts, and value receives
                // the current one.
                string[] options = scewin.GetValue("Intel Rapid Storage Technology", out value, "SATA Configuration", true, false);
                SataConfigure configure = new SataConfigure();
                // When the controller is already in "RAID Mode" and the setting equals the first
                // excluded literal, this branch is empty and nothing is written.
                if (configure.CurrentMode == "RAID Mode" && value == "RSTe 3.50")
                {

                }
                else if (value == "RSTe 3.5")
                {
                    // If the setting already holds the other excluded literal, the method returns
                    // without writing.
                    return;
                }
                else
                {
                    // Picks the first offered option that is neither excluded literal. For
                    // example, options {A, "RSTe 3.50", B} yield A. If every option is excluded,
                    // nothing is written or logged.
                    var selection = from item in options
                                   where item != "RSTe 3.50" && item != "RSTe 3.5"
                                   select item;
                    IEnumerator<string> iselection = selection.GetEnumerator();
                    if (iselection.MoveNext())
                    {
                        value = iselection.Current;
                        scewin.SetValue("Intel Rapid Storage Technology", value, "SATA Configuration", true, false);

                        EventLogManager.Instance.WriteEntry("SmartResponse2 BiosEnable value=" + value);
                    }
                }
            }
        }

        public override void GuiEnable()
        {
            // SSDInfo/SRTDisk (default 0) selects the one SSD to work on. Every SSD whose disk
            // number differs is skipped, so nothing happens when none matches.
            string path = string.Format(@"{0}\SuperRAID.cfg", SettingsManager.Instance.GetCurrentDirectory());
            IniFile ini = new IniFile(path);
            int _SRTDisk = ini.GetInt32("SSDInfo", "SRTDisk", 0);

            SSDrive ssd = new SSDrive();
            foreach (SSDrive.SsdInformation ssdinfo in ssd)
            {
                if (ssdinfo.Disk != _SRTDisk.ToString())
                {
                    continue;
                }
                string cache_size = "64";
                // The cache size comes from the SSD size minus the configured Amount. The size is
                // divided by 1024 and rounded to one decimal before Amount is subtracted; if less
                // than 64 remains, the smaller 18.6 cache is used. For example, Size 122880 gives
                // 120.0, and with Amount 60 the remainder is 60, which is below 64, so the cache
                // is "18.6".
                double _SSDSize = Math.Round(Convert.ToDouble(ssdinfo.Size) / 1024, 1);
                double amount = SettingsManager.Instance.Amount;
                if ((_SSDSize - amount) < 64)
                {
                    cache_size = "18.6";
                }
                string _DriverVer = ini.GetString("RST", "DriverVer", "");
                string _Product = ini.GetString("Product", "Value", "");


                
                // This folder choice matches Install. An explicit DriverVer wins; otherwise the
                // listed product substrings map to 12_8, 13_0 or 13_1, and anything else falls
                // back to 13_0. Change both methods together.
                if (_DriverVer != "")
                {
                    path = string.Format(@"{0}\INTEL SRT\{1}\", SettingsManager.Instance.GetCurrentDirectory(), _DriverVer);
                }
                else if ((_Product.IndexOf("H81") != -1) ||
                    (_Product.IndexOf("B85") != -1) ||
                    (_Product.IndexOf("Q85") != -1) ||
                    (_Product.IndexOf("Q87") != -1) ||
                    (_Product.IndexOf("Z87") != -1) ||
                    (_Product.IndexOf("H87") != -1) ||
                    (_Product.IndexOf("X79") != -1))
                {
                    path = string.Format(@"{0}\INTEL SRT\12_8\", SettingsManager.Instance.GetCurrentDirectory());
                }
                else if ((_Product.IndexOf("Z97") != -1) || (_Product.IndexOf("H97") != -1))
                {
                    path = string.Format(@"{0}\INTEL SRT\13_0\", SettingsManager.Instance.GetCurrentDirectory());
                }
                else if (_Product.IndexOf("X99") != -1)
                {
                    path = string.Format(@"{0}\INTEL SRT\13_1\", SettingsManager.Instance.GetCurrentDirectory());
                }
                else
                {
                    path = string.Format(@"{0}\INTEL SRT\13_0\", SettingsManager.Instance.GetCurrentDirectory());
                }
                



                // An Index of -1 means no boot disk is recorded, and that blocks acceleration
                // further down.
                int _BootDriveDisk = ini.GetInt32("BootStartDiskId", "Index", -1);
                string _vName = ini.GetString("BootStartDiskId", "BootVolumeName", "");
                string _publicBootID = "-1";
                string _publicSSDID = "-1";
                try
                {
                    // Each Disk Drive value is comma-separated, and its fifth field is the
                    // identifier matched against the rstcli2 device IDs. The default
                    // "0,0,-1,-1,-1" gives "-1". A value with fewer than five fields throws; the
                    // empty catch then leaves any ID not yet read at "-1".
                    _publicBootID = ini.GetString("Disk Drive", _BootDriveDisk.ToString(), "0,0,-1,-1,-1").Split(new char[] { ',' })[4];
                    _publicSSDID = ini.GetString("Disk Drive", _SRTDisk.ToString(), "0,0,-1,-1,-1").Split(new char[] { ',' })[4];
                }
                catch
                {
                }

                // Without an SSD identifier there is no cache device, so the method stops here.
                if (_publicSSDID == "-1")
                {
                    return;
                }

                CommandLine cli = new rstcli2(path);

                string _SSDDeviceID = "";
                string _DiskDeviceID = "";
                // Compares the second dash-separated part of each device ID with the two
                // identifiers. An ID without a dash throws and is skipped, and a later match
                // overwrites an earlier one.
                foreach (rstcli.DeviceInformation drive in cli)
                {
                    try
                    {
                        if (drive.ID.Split(new char[] { '-' })[1] == _publicSSDID)
                        {
                            _SSDDeviceID = drive.ID;
                        }

                        if (drive.ID.Split(new char[] { '-' })[1] == _publicBootID)
                        {
                            _DiskDeviceID = drive.ID;
                        }
                    }
                    catch
                    {
                    }
                }

                // Nothing runs unless the boot volume name or the boot disk's device id gives a
                // target to accelerate.
                if ((_BootDriveDisk != -1) && (_SSDDeviceID != "") && (_vName != "" || _DiskDeviceID != ""))
                {
                    // In the Disable state only the acceleration target is set. In any other state
                    // a cache is created on the SSD first and the target is set after it.
                    AccelerateInformation.State state = AccelerateInformation.GetCurrentState();
                    if (state == AccelerateInformation.State.Disable)
                    {
                        if (_vName != "")
                        {
                            // Double quotes are stripped so the name can be wrapped in quotes as
                            // one argument. The volume name takes precedence over the disk ID.
                            cli.Run(string.Format("--accelerate --setAccelConfig --volume-to-accel \"{0}\" --mode enhanced", _vName.Replace("\"", "")));
                        }
                        else
                        {
                            cli.Run(string.Format("--accelerate --setAccelConfig --disk-to-accel {0} --mode enhanced", _DiskDeviceID));
                        }

                        EventLogManager.Instance.WriteEntry("SmartResponse2 GuiEnable diskID=" + _DiskDeviceID);
                        System.Threading.Thread.Sleep(new System.TimeSpan(0, 0, 0, 2, 0));
                    }
                    else
                    {
                        cli.Run(string.Format("--accelerate --createCache --SSD {0} --cache-size {1}", _SSDDeviceID, cache_size));
                        // Waits four seconds between creating the cache and setting the target,
                        // and four more before logging.
                        System.Threading.Thread.Sleep(new System.TimeSpan(0, 0, 0, 4, 0));

                        if (_vName != "")
                        {
                            cli.Run(string.Format("--accelerate --setAccelConfig --volume-to-accel \"{0}\" --mode enhanced", _vName.Replace("\"", "")));
                        }
                        else
                        {
                            cli.Run(string.Format("--accelerate --setAccelConfig --disk-to-accel {0} --mode enhanced", _DiskDeviceID));
                        }
                        System.Threading.Thread.Sleep(new System.TimeSpan(0, 0, 0, 4, 0));
                        EventLogManager.Instance.WriteEntry("SmartResponse2 GuiEnable diskID=" + _DiskDeviceID + ",ssdID=" + _SSDDeviceID);
                    }
                }
            }
        }

        public override void Install()
        {
            // Uses the same folder rules as GuiEnable, ending at SetupRST.exe.
            string path = string.Format(@"{0}\SuperRAID.cfg", SettingsManager.Instance.GetCurrentDirectory());
            IniFile ini = new IniFile(path);
            string _DriverVer = ini.GetString("RST", "DriverVer", "");
            string _Product = ini.GetString("Product", "Value", "");



            if (_DriverVer != "")
            {
                path = string.Format(@"{0}\INTEL SRT\{1}\SetupRST.exe", SettingsManager.Instance.GetCurrentDirectory(), _DriverVer);
            }
            else if ((_Product.IndexOf("H81") != -1) ||
                (_Product.IndexOf("B85") != -1) ||
                (_Product.IndexOf("Q85") != -1) ||
                (_Product.IndexOf("Q87") != -1) ||
                (_Product.IndexOf("Z87") != -1) ||
                (_Product.IndexOf("H87") != -1) ||
                (_Product.IndexOf("X79") != -1))
            {
                path = string.Format(@"{0}\INTEL SRT\12_8\SetupRST.exe", SettingsManager.Instance.GetCurrentDirectory());
            }
            else if ((_Product.IndexOf("Z97") != -1) || (_Product.IndexOf("H97") != -1))
            {
                path = string.Format(@"{0}\INTEL SRT\13_0\SetupRST.exe", SettingsManager.Instance.GetCurrentDirectory());
            }
            else if (_Product.IndexOf("X99") != -1)
            {
                path = string.Format(@"{0}\INTEL SRT\13_1\SetupRST.exe", SettingsManager.Instance.GetCurrentDirectory());
            }
            else
            {
                path = string.Format(@"{0}\INTEL SRT\13_0\SetupRST.exe", SettingsManager.Instance.GetCurrentDirectory());
            }




            EventLogManager.Instance.WriteEntry("SmartResponse2 Install filename=" + path);

            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = path;
            // Runs the program with the fixed arguments -S -Overwrite and blocks until it exits.
            // Nothing here catches exceptions, so a failed Start reaches the caller.
            info.Arguments = " -S -Overwrite";
            System.Diagnostics.Process instance = new System.Diagnostics.Process();
            instance.StartInfo = info;
            instance.Start();
            instance.WaitForExit();
            instance.Close();
            EventLogManager.Instance.WriteEntry("SmartResponse2 Install");
            // Waits five seconds after the setup program exits before returning.
            System.Threading.Thread.Sleep(new System.TimeSpan(0, 0, 0, 5, 0));
        }

        public static void FreeHDDSpace()
        {
            BootDisk boot = new BootDisk();
            Disk.DiskInformation bootinfo = boot.GetDiskInformation();
            string path = string.Format(@"{0}\SuperRAID.cfg", SettingsManager.Instance.GetCurrentDirectory());
            IniFile ini = new IniFile(path);
            // The enablement Status defaults to -1, and the shrink runs only when it is exactly 0.
            int _enable = ini.GetInt32("SRT enablement", "Status", -1);
            EventLogManager.Instance.WriteEntry("SmartResponse2 FreeHDD diskInfo.Free=" + bootinfo.Free + ",fEnabled = " + _enable.ToString());

            // An empty Free value or "0 B" counts as a full boot disk; any other value skips the
            // shrink.
            if ((bootinfo.Free == "") || (bootinfo.Free == "0 B"))
            {
                if (_enable == 0)
                {
                    Volume volume = new Volume2(boot.DiskNumber);

                    try
                    {
                        // Takes the last boot-disk volume whose Info is neither System nor Hidden.
                        // If there is none, Last throws and the catch skips the shrink.
                        var dataVolumes = from vol in volume.Cast<Volume.VolumeInformation>()
                                       where vol.Info != "System" &&
                                       vol.Info != "Hidden"
                                       select vol;

                        Volume.VolumeInformation v = dataVolumes.Last<Volume.VolumeInformation>();

                        // Splits the volume text on spaces, drops empty tokens and parses the
                        // second token. For text such as "Volume 3 ...", the tokens are Volume, 3,
                        // and so on, and 3 is used.
                        string[] volParts = v.Volume.Split(new char[] { ' ' });
                        var nonEmpty = from temp in volParts where temp != "" select temp;
                        int volumeNumber = Convert.ToInt32(nonEmpty.ElementAt<string>(1));

                        // Writes script.txt in ASCII to the working directory. The script selects
                        // that volume and asks diskpart to shrink it by 15 MB, with NOERR.
                        // DiskPart.Run is called only after the using blocks have closed the file.
                        using (FileStream fs = new FileStream("script.txt", FileMode.Create))
                        {
                            using (StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.ASCII))
                            {
                                sw.WriteLine(string.Format("SELECT Volume {0}", volumeNumber));
                                sw.WriteLine(string.Format("SHRINK DESIRED={0} MINIMUM={1} NOERR", 15, 15));

                                EventLogManager.Instance.WriteEntry("SmartResponse2 FreeHDDSpace VolumeNumber=" + volumeNumber);
                            }
                        }
                        DiskPart diskpart = new DiskPart();
                        diskpart.Run();
                    }
                    catch (Exception)
                    {
                    }
                    // This two-second pause runs whether or not the shrink succeeded.
                    System.Threading.Thread.Sleep(new System.TimeSpan(0, 0, 0, 2, 0));
                }
            }
        }
    }
}
