/*
 * Builds a diskpart-style list of one disk's partitions. It queries every Win32_DiskDrive, keeps
 * the one whose Index equals the given number, and walks that drive's partitions through the
 * Win32_DiskDriveToDiskPartition association, formatting size and offset with Global.FormatSize.
 * GetPartitions is shared with Disk and Volume, which use the same association to compute free
 * space and reach volumes. A number that matches no disk leaves the list empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Management;

namespace HardDrive
{
    /// <summary>
    /// The partitions of one disk from WMI, with the fields of diskpart's LIST PARTITION.
    /// </summary>
    public class Partition : IEnumerable<Partition.PartitionInformation>
    {
        public struct PartitionInformation
        {
            public String Partition;
            public String Type;
            public String Size;
            public String Offset;
        }

        private List<PartitionInformation> _Items = new List<PartitionInformation>();

        /// <summary>
        /// Partitions are numbered from 1, as diskpart does.
        /// </summary>
        public Partition(int diskNumber)
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(new WqlObjectQuery("SELECT * FROM Win32_DiskDrive"));
            foreach (ManagementObject disk in searcher.Get())
            {
                // Every drive is fetched and filtered here, so each construction costs a full
                // Win32_DiskDrive query.
                if (Convert.ToInt32(disk["Index"]) != diskNumber)
                    continue;

                foreach (ManagementObject item in GetPartitions(disk))
                {
                    PartitionInformation partition = new PartitionInformation();
                    // The WMI Index counts from zero, so index 0 shows as "Partition 1".
                    partition.Partition = "Partition " + Convert.ToString(Convert.ToInt32(item["Index"]) + 1);
                    partition.Type = ConvertTypeToString((String)item["Type"]);
                    partition.Size = Global.FormatSize(Convert.ToUInt64(item["Size"]));
                    // The offset goes through the same unit scaling as the size, e.g. 1048576
                    // bytes is at least 10000, is divided once by 1024, and gives "1024 KB".
                    partition.Offset = Global.FormatSize(Convert.ToUInt64(item["StartingOffset"]));
                    _Items.Add(partition);
                }
            }
        }

        /// <summary>
        /// The Win32_DiskPartition objects of a Win32_DiskDrive.
        /// </summary>
        internal static ManagementObjectCollection GetPartitions(ManagementObject disk)
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(new WqlObjectQuery("ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + disk["DeviceID"] + "'}" +
                " WHERE AssocClass = Win32_DiskDriveToDiskPartition"));
            return searcher.Get();
        }

        /// <summary>
        /// The diskpart name of a WMI partition type: "GPT: System" gives "System", a data
        /// partition "Primary", anything else "Unknown".
        /// </summary>
        private static String ConvertTypeToString(String type)
        {
            // Matching is exact and case-sensitive, and a null type matches no case, so it falls
            // through to "Unknown" as well.
            switch (type)
            {
                case "GPT: System":
                    return "System";
                case "GPT: Basic Data":
                case "Installable File System":
                    return "Primary";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// The list is filled once in the constructor, so enumeration repeats the same snapshot in
        /// WMI order and does not see later disk changes.
        /// </summary>
        public IEnumerator<PartitionInformation> GetEnumerator()
        {
            return _Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
