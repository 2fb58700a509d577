using System;
using System.Collections;
using System.Collections.Generic;
using System.Management;

namespace HardDrive
{
    /// <summary>
    /// An abstraction of the logical volumes of the disks, listed disk by disk from WMI.
    /// </summary>
    public class Volume : IEnumerable<Volume.VolumeInformation>
    {
        /// <summary>
        /// One volume, with the fields of a diskpart volume listing.
        /// </summary>
        public struct VolumeInformation
        {
            public String Volume;
            public String Ltr;
            public String Label;
            public String Fs;
            public String Type;
            public String Size;
            public String Status;
            public String Info;
        }

        protected List<VolumeInformation> _Items = new List<VolumeInformation>();

        /// <summary>
        /// The disk whose volumes are listed, or -1 for all disks.
        /// </summary>
        protected int _DiskNumber;

        /// <summary>
        /// Constructor of Volume instance. All of the volumes will be returned.
        /// </summary>
        public Volume() : this(-1)
        {
        }

        /// <summary>
        /// Constructor of Volume instance. Only the volumes of the specified disk will be returned.
        /// </summary>
        public Volume(int diskNumber)
        {
            _DiskNumber = diskNumber;
            InitializeVolume();
        }

        /// <summary>
        /// Lists the lettered volumes of each disk in disk order: disk, its partitions, their
        /// logical disks, then the volume with that letter.
        /// </summary>
        protected virtual void InitializeVolume()
        {
            int n = 0;
            ManagementObjectSearcher diskSearcher = new ManagementObjectSearcher(new WqlObjectQuery("SELECT * FROM Win32_DiskDrive"));
            foreach (ManagementObject disk in diskSearcher.Get())
            {
                int diskNumber = Convert.ToInt32(disk["Index"]);
                foreach (ManagementObject partition in Partition.GetPartitions(disk))
                {
                    ManagementObjectSearcher logicalSearcher = new ManagementObjectSearcher(new WqlObjectQuery("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partition["DeviceID"] + "'}" +
                        " WHERE AssocClass = Win32_LogicalDiskToPartition"));
                    foreach (ManagementObject logical in logicalSearcher.Get())
                    {
                        ManagementObjectSearcher volumeSearcher = new ManagementObjectSearcher(new WqlObjectQuery(string.Format("SELECT * FROM Win32_Volume WHERE DriveLetter='{0}'", logical["DeviceID"])));
                        foreach (ManagementObject item in volumeSearcher.Get())
                        {
                            VolumeInformation volume = new VolumeInformation();
                            volume.Volume = "Volume " + Convert.ToString(n++);
                            volume.Ltr = Convert.ToString(item["DriveLetter"]).Substring(0, 1);
                            volume.Label = item["Label"] as String;
                            volume.Fs = item["FileSystem"] as String;
                            volume.Type = ConvertDriveTypeToString((UInt32)item["DriveType"]);
                            volume.Size = ConvertCapacityToString(item["Capacity"]);
                            volume.Status = "";
                            volume.Info = Object.Equals(item["BootVolume"], true) ? "Boot" : Object.Equals(item["SystemVolume"], true) ? "System" : "";
                            if (_DiskNumber == -1 || _DiskNumber == diskNumber)
                            {
                                _Items.Add(volume);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The diskpart name of a Win32_Volume DriveType.
        /// </summary>
        protected String ConvertDriveTypeToString(UInt32 driveType)
        {
            switch (driveType)
            {
                case 2:
                    return "Removable";
                case 3:
                    return "Partition";
                case 4:
                    return "Remote";
                case 5:
                    return "DVD-ROM";
                case 6:
                    return "RAM Disk";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// A byte count as diskpart shows it, in the largest unit that keeps it under 10000:
        /// 1000204886016 gives "931 GB". A missing value gives "0 B".
        /// </summary>
        protected String ConvertCapacityToString(object capacity)
        {
            return Global.FormatSize(capacity == null ? 0 : Convert.ToUInt64(capacity));
        }

        public IEnumerator<VolumeInformation> GetEnumerator()
        {
            return _Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
