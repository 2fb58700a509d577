/*
 * Provides three overridable steps for setting up SSD caching. BiosEnable works only on boards
 * whose product name contains X79, where it moves a firmware storage option off either of two
 * listed values to the first other option. GuiEnable looks up the SSD chosen in SuperRAID.cfg and
 * picks a cache size from its capacity. It then builds command lines for one of two command-line
 * tools, chosen by MEFWVersion, and runs them in order. Install does nothing here and exists for
 * subclasses to override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SuperRAID.Device;
using SuperRAID.Common;
using SuperRAID.WMI;
using SuperRAID.Utilities;
using SuperRAID.Log;

namespace SuperRAID.ISRT
{
    public class SmartResponse
    {
        public virtual void BiosEnable(Scewin scewin)
        {
            string productName = Wmi.getBaseBoardProduct();
            if (productName.IndexOf("X79") != -1)
            {
                string value;
                // GetValue returns the list of options and passes the current setting back through
                // value.
                string[] options = scewin.GetValue("Intel Rapid Storage Technology", out value, "SATA Configuration", true, false);
                if (value == "RSTe 3.50" || value == "RSTe 3.5")
                {
                    // Takes the first option that is neither of the two listed values. If no such
                    // option remains, the setting is left unchanged.
                    var result = from item in options where item != "RSTe 3.50" && item != "RSTe 3.5" select item;
                    using (var it = result.GetEnumerator())
                    {
                        if (it.MoveNext())
                        {
                            value = it.Current;
                            scewin.SetValue("Intel Rapid Storage Technology", value, "SATA Configuration", true, false);
                            EventLogManager.Instance.WriteEntry("SmartResponse BiosEnable value=" + value);
                        }
                    }
                }
            }
        }

        public virtual void GuiEnable()
        {
            string path = string.Format("{0}\\SuperRAID.cfg", SettingsManager.Instance.GetCurrentDirectory());
            IniFile ini = new IniFile(path);
            CommandLine cli = null;
            // Disk index of the chosen SSD, or 0 when the config has no entry.
            int srtDisk = ini.GetInt32("SSDInfo", "SRTDisk", 0);
            SSDrive sd = new SSDrive();
            foreach (SSDrive.SsdInformation item in sd)
            {
                // Only the SSD whose Disk matches that index is processed; every other SSD is
                // skipped.
                if (item.Disk == srtDisk.ToString())
                {
                    string cacheSize = "64";
                    // For example, a Size of 122104 gives 119.2. With an Amount of 60, 119.2 - 60
                    // = 59.2, which is below 64, so the cache size drops to 18.6.
                    double size = Math.Round(Convert.ToDouble(item.Size) / 1024, 1);
                    double amount = SettingsManager.Instance.Amount;
                    if ((size - amount) < 64)
                    {
                        cacheSize = "18.6";
                    }

                    List<string> orders = new List<string>();
                    if (MEFWVersion.Get() == (int)MEFWVersion.Version.RST13)
                    {
                        int bootindex = ini.GetInt32("BootStartDiskId", "Index", -1);
                        string bootvol = ini.GetString("BootStartDiskId", "BootVolumeName", "");
                        string bootDisk = "-1";
                        string ssdID = "-1";
                        try
                        {
                            // Disk Drive entries are comma lists whose fifth field holds the id,
                            // and the default entry yields -1. An entry with fewer fields throws,
                            // and the catch keeps -1.
                            bootDisk = ini.GetString("Disk Drive", bootindex.ToString(), "0,0,-1,-1,-1").Split(',')[4];
                            ssdID = ini.GetString("Disk Drive", srtDisk.ToString(), "0,0,-1,-1,-1").Split(',')[4];
                        }
                        catch
                        {

                        }
                        // Without an SSD id the whole method returns at once, so any later SSD in
                        // the loop is never reached.
                        if (ssdID == "-1")
                        {
                            return;
                        }
                        cli = new rstcli();
                        string ssdOrder = "";
                        string diskOrder = "";
                        foreach (rstcli.DeviceInformation device in cli)
                        {
                            try
                            {
                                // Device ids are matched on the text after the first hyphen. An id
                                // without a hyphen throws, and the catch skips that device.
                                if (device.ID.Split('-')[1] == ssdID)
                                {
                                    ssdOrder = device.ID;
                                }
                                if (device.ID.Split('-')[1] == bootDisk)
                                {
                                    diskOrder = device.ID;
                                }
                            }
                            catch
                            {

                            }
                        }
                        // A target to accelerate is needed too: the boot volume name or the boot
                        // disk's device id.
                        if (bootindex != -1 && ssdOrder != "" && (bootvol != "" || diskOrder != ""))
                        {
                            EventLogManager.Instance.WriteEntry("SmartResponse GuiEnable ssdID=" + ssdOrder + ", diskID=" + diskOrder);
                            // The cache must be created on the SSD before the target is set to be
                            // accelerated. This list's order is the order the commands run in
                            // below.
                            orders.Add(string.Format("--accelerate --createCache --SSD {0} --cache-size {1}", ssdOrder, cacheSize));
                            if (bootvol != "")
                            {
                                orders.Add(string.Format("--accelerate --setAccelConfig --volume-to-accel {0} --mode enhanced", bootvol));
                            }
                            else
                            {
                                orders.Add(string.Format("--accelerate --setAccelConfig --disk-to-accel {0} --mode enhanced", diskOrder));
                            }
                        }
                        else
                        {
                            EventLogManager.Instance.WriteEntry("SmartResponse GuiEnable can't find boot start disk id.");
                        }
                    }
                    else
                    {
                        cli = new RAIDCFG();
                        int bootDisk = -1;
                        int ssdPort = -1;
                        // The port of the disk whose model equals the SSD caption goes into
                        // bootDisk and is passed as /DS. Every other disk overwrites ssdPort, so
                        // the last of those disks is used for /ACCELD.
                        foreach (RAIDCFG.DiskStatus disk in cli)
                        {
                            if (disk.Model == item.Caption)
                            {
                                bootDisk = disk.Port;
                            }
                            else
                            {
                                ssdPort = disk.Port;
                            }
                        }
                        // With a cache size of 64, a single Volume_0000 cache is made. Otherwise a
                        // Volume_0001 of size 18.6 is made first, and then Volume_0000 is made
                        // without /S.
                        if (cacheSize == "64")
                        {
                            orders.Add(string.Format("/C:{0} /DS:{1} /NVCACHE /Y", "Volume_0000", bootDisk));
                        }
                        else
                        {
                            orders.Add(string.Format("/C:{0} /DS:{1} /S:{2} /NVCACHE /Y", "Volume_0001", bootDisk, "18.6"));
                            orders.Add(string.Format("/C:{0} /DS:{1} /Y", "Volume_0000", bootDisk));
                        }
                        orders.Add(string.Format("/ACCELD:{0} /MODE:Enh /Y", ssdPort));
                    }
                    // Commands run one after another through the tool chosen above. Both branches
                    // set cli before this point.
                    foreach (string order in orders)
                    {
                        cli.Run(order);
                    }
                }
            }
        }

        public virtual void Install()
        {

        }

        private bool Is_11_6()
        {
            string path = string.Format("{0}\\SuperRAID.cfg", SettingsManager.Instance.GetCurrentDirectory());
            IniFile ini = new IniFile(path);
            string platform = ini.GetString("Product", "Value", "");
            if (platform.IndexOf("X79") != -1)
            {
                return true;
            }
            return false;
        }
    }
}
