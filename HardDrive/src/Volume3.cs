/*
 * Builds the list of volume rows in _Items by joining two WMI views: volumes grouped by the disk
 * number that GetDiskNumber reads from each volume, and partitions grouped by physical drive
 * index, each named by its logical drive letter or, if it has none, by its partition type. Optical
 * volumes are listed first, then each disk's partitions, with row names numbered consecutively
 * across all of them. Unlike Volume2, partitions of type "GPT: Unknown" are kept and shown as
 * Hidden rows. A disk number other than -1 then narrows the finished list to that disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace HardDrive
{
    /// <summary>
    /// An abstraction of a logical volume consisting of partitions, for Windows 8 and higher.
    /// </summary>
    public class Volume3 : Volume2
    {
        /// <summary>
        /// Constructor of Volume3 instance. All of the partitions will be returned.
        /// </summary>
        public Volume3() : base()
        {

        }

        /// <summary>
        /// Constructor of Volume3 instance. Only the partitions of the specified disk will be returned.
        /// </summary>
        /// <param name="diskNumber">The number of the specified disk.</param>
        public Volume3(int diskNumber) : base(diskNumber)
        {

        }

        /// <summary>
        /// Initializes a collection of logical volumes attached to the system.
        /// </summary>
        protected override void InitializeVolume()
        {
            // partitionVolumes gets the same groups as unmountedVolumes, inserted in ascending key
            // order, so the -1 optical group is added first and disks follow by number.
            Dictionary<int, List<String>> partitionVolumes = new Dictionary<int, List<String>>();
            Dictionary<int, List<String>> unmountedVolumes = new Dictionary<int, List<String>>();

            WqlObjectQuery wqlObjectQuery = new WqlObjectQuery("SELECT * FROM Win32_Volume");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(wqlObjectQuery);

            foreach (ManagementObject item in searcher.Get())
            {
                String deviceID = (String)item["DeviceID"];
                // Drops the trailing backslash of the volume path so CreateFile in GetDiskNumber
                // opens the volume device rather than its root directory; the full DeviceID is
                // still what gets stored below.
                deviceID = deviceID.Remove(deviceID.Length -1 );

                int diskNumber = -1;

                // DriveType 5 is the compact disc type of Win32_Volume; such volumes are never
                // opened and keep disk number -1.
                if ((UInt32)item["DriveType"] != 5)
                {
                    try
                    {
                        diskNumber = GetDiskNumber(deviceID);
                    }
                    catch (Exception)
                    {
                        // A volume whose handle or disk extents cannot be read is left out of
                        // every list.
                        continue;
                    }
                }

                List<String> volumes;

                // Groups full DeviceIDs by disk number, so key -1 collects every optical volume.
                if (unmountedVolumes.TryGetValue(diskNumber, out volumes))
                {
                    volumes.Add((String)item["DeviceID"]);
                }
                else
                {
                    volumes = new List<String>();
                    volumes.Add((String)item["DeviceID"]);
                    unmountedVolumes.Add(diskNumber, volumes);
                }
            }

            foreach (KeyValuePair<int, List<String>> pair in unmountedVolumes.OrderBy(pair => pair.Key))
            {
                partitionVolumes.Add(pair.Key, pair.Value);
            }

            Dictionary<int, List<String>> partitions = new Dictionary<int, List<String>>();
            Dictionary<int, List<String>> tempPartitions = new Dictionary<int, List<String>>();

            // Also include partitions which did not receive a drive letter yet!
            WqlObjectQuery query = new WqlObjectQuery("SELECT * FROM Win32_DiskDrive");

            using (ManagementObjectSearcher diskSearcher = new ManagementObjectSearcher(query))
            {
                // Each physical drive's partitions are collected under the drive's Index, which is
                // the number later matched against the keys from GetDiskNumber.
                foreach (ManagementObject item in diskSearcher.Get())
                {
                    WqlObjectQuery query2 = new WqlObjectQuery("ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + item["DeviceID"] + "'}" +
                                        " WHERE AssocClass = Win32_DiskDriveToDiskPartition");

                    using (ManagementObjectSearcher searcher2 = new ManagementObjectSearcher(query2))
                    {
                        foreach (ManagementObject item2 in searcher2.Get())
                        {
                            String valueName = "";

                            WqlObjectQuery query3 = new WqlObjectQuery("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + item2["DeviceID"] + "'}" +
                                                " WHERE AssocClass = Win32_LogicalDiskToPartition");

                            using (ManagementObjectSearcher searcher3 = new ManagementObjectSearcher(query3))
                            {
                                // If a partition maps to several logical disks, the last DeviceID
                                // wins; with none, the name stays empty.
                                foreach (ManagementObject item3 in searcher3.Get())
                                {
                                    valueName = (String)item3["DeviceID"];
                                }
                            }

                            // Unknown partition type
                            if (valueName == "")
                            {
                                // A partition without a logical disk is named by its WMI Type,
                                // such as "GPT: System" or "GPT: Basic Data", which the row loop
                                // below recognises.
                                valueName = (String)item2["Type"];
                            }

                            // Disk key from the drive's Index, e.g. 0 for "\\.\PHYSICALDRIVE0".
                            int key = Convert.ToInt32(item["Index"]);

                            List<String> values;

                            if (tempPartitions.TryGetValue(key, out values))
                            {
                                values.Add(valueName);
                            }
                            else
                            {
                                values = new List<String>();
                                values.Add(valueName);
                                tempPartitions.Add(key, values);
                            }
                        }
                    }
                }

                foreach (KeyValuePair<int, List<String>> pair in tempPartitions.OrderBy(pair => pair.Key))
                {
                    // Partitions of type "Unknown" are dropped here and get no row.
                    pair.Value.RemoveAll(a => a == "Unknown");
                    
                    // Moves every "GPT: Unknown" entry to the end, then every "GPT: System" entry
                    // after those, keeping the rest in order; for example ["GPT: System", "C:",
                    // "GPT: Unknown", "D:"] becomes ["C:", "D:", "GPT: Unknown", "GPT: System"].
                    int count = pair.Value.RemoveAll(a => a == "GPT: Unknown");
                    
                    for (int i = 0; i < count; i++)
                    {
                        pair.Value.Add("GPT: Unknown");
                    }

                    count = pair.Value.RemoveAll(a => a == "GPT: System");

                    for (int i = 0; i < count; i++)
                    {
                        pair.Value.Add("GPT: System");
                    }

                    // A drive left with no entries gets no key in partitions, so no rows are built
                    // for it.
                    if (pair.Value.Count > 0)
                    {
                        partitions.Add(pair.Key, pair.Value);
                    }
                }

                List<KeyValuePair<int, VolumeInformation>> diskPartitions = new List<KeyValuePair<int, VolumeInformation>>();

                // n numbers rows across all groups: two optical volumes become "Volume 0" and
                // "Volume 1", and the first disk partition then starts at "Volume 2".
                int n = 0;

                // Show the DVD-ROM devices first (unmounted media).
                if (partitionVolumes.TryGetValue(-1, out List<String> dvdRoms))
                {
                    for (; n < dvdRoms.Count(); n++)
                    {
                        String query2 = string.Format("SELECT * FROM Win32_Volume WHERE DeviceID='{0}'", dvdRoms[n]);
                        // Doubles each backslash because WQL string literals use backslash as an
                        // escape; volume DeviceIDs contain backslashes, while drive letter queries
                        // below do not.
                        query2 = query2.Replace("\\", "\\\\");

                        WqlObjectQuery wqlImages = new WqlObjectQuery(query2);
                        ManagementObjectSearcher imagesSearcher = new ManagementObjectSearcher(wqlImages);

                        VolumeInformation partition = new VolumeInformation();

                        partition.Volume = "Volume " + Convert.ToString(n);

                        foreach (ManagementObject imageItem in imagesSearcher.Get())
                        {
                            String deviceID = (String)imageItem["DriveLetter"];
                            partition.Ltr = deviceID == null ? "" : deviceID.Substring(0, 1);
                            partition.Type = "DVD-ROM";
                            // Only the first match is used; with no match the row carries just its
                            // Volume name.
                            break;
                        }

                        _Items.Add(partition);
                        diskPartitions.Add(new KeyValuePair<int, VolumeInformation>(-1, partition));
                    }
                }

                // Get volumes and partitions hooked onto each disk.
                foreach (KeyValuePair<int, List<String>> disk in partitionVolumes)
                {
                    // The -1 group is never found here, since disk keys are drive indexes.
                    if (partitions.TryGetValue(disk.Key, out List<String> diskPartition))
                    {
                        // For each disk-volume pair
                        foreach (String partitionName in diskPartition)
                        {
                            // Rows are built only for disks present in both maps, so a drive whose
                            // volumes could not all be read, or that has no volume at all, shows
                            // no partitions.
                            VolumeInformation partition = new VolumeInformation();

                            partition.Volume = "Volume " + Convert.ToString(n);

                            // Rows for unlettered GPT partitions get no letter, label or size,
                            // only Info, or Fs and Type for basic data.
                            if (partitionName == "GPT: Unknown")
                            {
                                partition.Info = "Hidden";
                            }
                            else if (partitionName == "GPT: System")
                            {
                                partition.Info = "System";
                            }
                            else if (partitionName == "GPT: Basic Data")
                            {
                                partition.Fs = "RAW";
                                partition.Type = "Partition";
                            }
                            else
                            {
                                // Select a specific item from WMI which has the same drive letter as the source data
                                String query2 = string.Format("SELECT * FROM Win32_Volume WHERE DriveLetter='{0}'", partitionName);
                                // partitionName here is a logical disk DeviceID such as "C:",
                                // matched against the DriveLetter of Win32_Volume.
                                WqlObjectQuery wqlImages = new WqlObjectQuery(query2);
                                ManagementObjectSearcher imagesSearcher = new ManagementObjectSearcher(wqlImages);

                                foreach (ManagementObject imageItem in imagesSearcher.Get())
                                {
                                    partition.Ltr = imageItem["DriveLetter"] == null ? "" : Convert.ToString(imageItem["DriveLetter"]).Substring(0, 1);
                                    partition.Label = imageItem["Label"] as String;
                                    partition.Fs = imageItem["FileSystem"] as String;
                                    partition.Type = ConvertDriveTypeToString((UInt32) imageItem["DriveType"]);
                                    partition.Size = ConvertCapacityToString(imageItem["Capacity"]);
                                    partition.Status = "";
                                    // Boot takes precedence over System when a volume is both.
                                    partition.Info = Object.Equals(imageItem["BootVolume"], true) ? "Boot" : Object.Equals(imageItem["SystemVolume"], true) ? "System" : "";
                                }
                            }

                            _Items.Add(partition);
                            // Each row keeps its disk key so the filter below can pick one disk
                            // after all rows have been numbered.
                            diskPartitions.Add(new KeyValuePair<int, VolumeInformation>(disk.Key, partition));
                            n = n + 1;
                        }
                    }
                }

                // Only include volumes from the specified physical disk.
                if (_DiskNumber != -1)
                {
                    // Rebuilds _Items from diskPartitions for the chosen disk only; optical rows
                    // carry key -1 and are dropped, and names keep their global numbering, so the
                    // rows of disk 1 may start at "Volume 3".
                    _Items.Clear();

                    foreach (KeyValuePair<int, VolumeInformation> diskPartition in diskPartitions)
                    {
                        if (diskPartition.Key == _DiskNumber)
                        {
                            _Items.Add(diskPartition.Value);
                        }
                    }
                }
            }
        }
    }
}
