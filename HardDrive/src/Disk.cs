using System;
using System.Collections;
using System.Collections.Generic;
using System.Management;

namespace HardDrive
{
    /// <summary>
    /// The disks of the system from WMI, with the fields of diskpart's LIST DISK and the model.
    /// </summary>
    public class Disk : IEnumerable<Disk.DiskInformation>
    {
        public struct DiskInformation
        {
            public String Disk;
            public String Status;
            public String Size;
            public String Free;
            public String Dyn;
            public String Gpt;
            public String Model;
        }

        private List<DiskInformation> _Items = new List<DiskInformation>();

        /// <summary>
        /// Free is the space after the last partition, "0 B" when there is none. Gpt is "*" for a GPT
        /// disk. Dyn stays empty: the disks are basic.
        /// </summary>
        public Disk()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(new WqlObjectQuery("SELECT * FROM Win32_DiskDrive"));
            foreach (ManagementObject item in searcher.Get())
            {
                UInt64 size = Convert.ToUInt64(item["Size"]);
                UInt64 used = 0;
                foreach (ManagementObject partition in Partition.GetPartitions(item))
                {
                    used = Math.Max(used, Convert.ToUInt64(partition["StartingOffset"]) + Convert.ToUInt64(partition["Size"]));
                }
                byte[] layout = Global.GetDriveLayout((String)item["DeviceID"]);

                DiskInformation disk = new DiskInformation();
                disk.Disk = "Disk " + Convert.ToString(item["Index"]);
                disk.Status = "Online";
                disk.Size = Global.FormatSize(size);
                disk.Free = Global.FormatSize(size > used ? size - used : 0);
                disk.Dyn = "";
                disk.Gpt = (layout != null && BitConverter.ToInt32(layout, 0) == 1) ? "*" : "";
                disk.Model = (String)item["Model"];
                _Items.Add(disk);
            }
        }

        public IEnumerator<DiskInformation> GetEnumerator()
        {
            return _Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
