using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;

namespace HardDrive
{
    /// <summary>
    /// An abstraction of a logical volume consisting of partitions, for Windows Vista/7 and Windows 8.
    /// </summary>
    public class Volume2 : Volume
    {
        /// <summary>
        /// Stores the disk extents for a volume.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        protected struct DISK_EXTENT
        {
            /// <summary>
            /// Field order and packing decide how the buffer filled by DeviceIoControl is read
            /// back; changing either shifts every field after DiskNumber.
            /// </summary>
            public UInt32 DiskNumber;
            public UInt64 StartingOffset;
            public UInt64 ExtentLength;
        }

        /// <summary>
        /// Stores the disk extents for a volume.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        protected struct VOLUME_DISK_EXTENTS
        {
            public UInt32 NumberOfDiskExtents;
            /// <summary>
            /// Fixed room for 22 extents, so Marshal.SizeOf below sizes the output buffer for that
            /// many; NumberOfDiskExtents tells how many entries were actually filled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22, ArraySubType = UnmanagedType.Struct)]
            public DISK_EXTENT[] Extents;
        }

        /// <summary>
        /// Operation code to get the disk extents for a volume.
        /// </summary>
        protected const UInt32 IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS = 0x00560000;

        /// <summary>
        /// Constructor of Volume2 instance. All of the partitions will be returned.
        /// </summary>
        public Volume2() : base()
        {

        }

        /// <summary>
        /// Constructor of Volume2 instance. Only the partitions of the specified disk will be returned.
        /// </summary>
        /// <param name="diskNumber">The number of the specified disk.</param>
        public Volume2(int diskNumber) : base(diskNumber)
        {

        }

        /// <summary>
        /// Gets the number of the disk on which the volume resides.
        /// </summary>
        /// <param name="filename">The filename of the device which the disk number needs to be returned for.</param>
        /// <returns>A 32-bit integer representing the number of the disk.</returns>
        protected int GetDiskNumber(String filename)
        {
            // The path must be a device path for the volume, as built by InitializeVolume from the
            // Win32_Volume DeviceID.
            IntPtr handle = Win32Api.CreateFile(filename, 0xC0000000, 3u, IntPtr.Zero, 3u, 0u, IntPtr.Zero);

            // CreateFile reports failure as -1; InitializeVolume leaves out a volume whose disk
            // number cannot be read.
            if (handle.ToInt32() == -1)
                throw new Exception();

            VOLUME_DISK_EXTENTS diskExtents = new VOLUME_DISK_EXTENTS();
            int diskExtentsSize = Marshal.SizeOf(typeof(VOLUME_DISK_EXTENTS));
            IntPtr diskExtentsBuffer = Marshal.AllocHGlobal(diskExtentsSize);

            int retvalue = 0;

            bool read = Win32Api.DeviceIoControl(handle, IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS, IntPtr.Zero, 0, diskExtentsBuffer, diskExtentsSize, out retvalue, IntPtr.Zero);

            // PtrToStructure copies the native buffer into the managed struct, which is why the
            // buffer can be freed right after reading the disk number.
            diskExtents = (VOLUME_DISK_EXTENTS)Marshal.PtrToStructure(diskExtentsBuffer, typeof(VOLUME_DISK_EXTENTS));

            // Only the first extent is read, so a volume that spans disks is filed under the disk
            // of its first extent.
            int diskNumber = (int)diskExtents.Extents[0].DiskNumber;

            Marshal.FreeHGlobal(diskExtentsBuffer);
            Win32Api.CloseHandle(handle);

            // A failed call leaves the buffer unfilled.
            if (!read)
                throw new Exception();

            return diskNumber;
        }

        /// <summary>
        /// Initializes a collection of logical volumes attached to the system.
        /// </summary>
        protected override void InitializeVolume()
        {
            Dictionary<int, List<String>> partitionVolumes = new Dictionary<int, List<String>>();
            Dictionary<int, List<String>> unmountedVolumes = new Dictionary<int, List<String>>();

            WqlObjectQuery wqlObjectQuery = new WqlObjectQuery("SELECT * FROM Win32_Volume");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(wqlObjectQuery);

            foreach (ManagementObject item in searcher.Get())
            {
                String deviceID = (String)item["DeviceID"];
                // Drops the trailing character of DeviceID before it is opened as a device; the
                // unmodified DeviceID is what goes into the list below.
                deviceID = deviceID.Remove(deviceID.Length - 1);

                int diskNumber = -1;

                // Volumes with DriveType 5 skip the extent lookup and are grouped under key -1,
                // which the listing later shows as DVD-ROM entries.
                if ((UInt32)item["DriveType"] != 5)
                {
                    try
                    {
                        diskNumber = GetDiskNumber(deviceID);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }

                List<String> volumes;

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

            // Copied in ascending key order so the later loop over partitionVolumes visits disks
            // in that order, with the -1 group first.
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
                                // When a partition maps to several logical disks, the last one
                                // wins; with none, valueName stays empty.
                                foreach (ManagementObject item3 in searcher3.Get())
                                {
                                    valueName = (String)item3["DeviceID"];
                                }
                            }

                            // Unknown partition type
                            if (valueName == "")
                            {
                                // A partition without a logical disk is identified by its Type
                                // text instead, such as "GPT: System" or "GPT: Basic Data".
                                valueName = (String)item2["Type"];
                            }

                            // The disk key is the drive's Index, e.g. 1 for "\\.\PHYSICALDRIVE1", so it
                            // matches the disk numbers from GetDiskNumber.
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
                    // Untyped partitions are dropped; GPT system entries are moved to the end with
                    // their count kept, e.g. [GPT: System, C:, D:] becomes [C:, D:, GPT: System].
                    pair.Value.RemoveAll(a => a == "Unknown");
                    pair.Value.RemoveAll(a => a == "GPT: Unknown");
                    int count = pair.Value.RemoveAll(a => a == "GPT: System");

                    for (int i = 0; i < count; i++)
                    {
                        pair.Value.Add("GPT: System");
                    }

                    // Disks left with no entries are not added, so the per-disk loop below skips
                    // them.
                    if (pair.Value.Count > 0)
                    {
                        partitions.Add(pair.Key, pair.Value);
                    }
                }

                List<KeyValuePair<int, VolumeInformation>> diskPartitions = new List<KeyValuePair<int, VolumeInformation>>();

                // n numbers every emitted entry, continuing from the DVD-ROM entries into the disk
                // entries.
                int n = 0;

                // Show the DVD-ROM devices first (unmounted media).
                if (partitionVolumes.TryGetValue(-1, out List<String> dvdRoms))
                {
                    // n serves both as index into dvdRoms and as volume number, so these entries
                    // are "Volume 0" to "Volume k-1" and n ends at k.
                    for (; n < dvdRoms.Count(); n++)
                    {
                        String query2 = string.Format("SELECT * FROM Win32_Volume WHERE DeviceID='{0}'", dvdRoms[n]);
                        // WQL string literals need each backslash doubled to match the DeviceID.
                        query2 = query2.Replace("\\", "\\\\");

                        WqlObjectQuery wqlImages = new WqlObjectQuery(query2);
                        ManagementObjectSearcher imagesSearcher = new ManagementObjectSearcher(wqlImages);

                        VolumeInformation partition = new VolumeInformation();

                        partition.Volume = "Volume " + Convert.ToString(n);

                        foreach (ManagementObject imageItem in imagesSearcher.Get())
                        {
                            String deviceID = (String)imageItem["DriveLetter"];
                            // Keeps only the letter, e.g. "E:" gives "E"; a drive without one
                            // shows an empty letter.
                            partition.Ltr = deviceID == null ? "" : deviceID.Substring(0, 1);
                            partition.Type = "DVD-ROM";
                            break;
                        }

                        _Items.Add(partition);
                        diskPartitions.Add(new KeyValuePair<int, VolumeInformation>(-1, partition));
                    }
                }

                // Get volumes and partitions hooked onto each disk.
                foreach (KeyValuePair<int, List<String>> disk in partitionVolumes)
                {
                    // Key -1 never appears in partitions, because disk keys are drive indexes, so
                    // DVD-ROM groups are listed only once, above.
                    if (partitions.TryGetValue(disk.Key, out List<String> diskPartition))
                    {
                        // For each disk-volume pair
                        foreach (String partitionName in diskPartition)
                        {
                            VolumeInformation partition = new VolumeInformation();

                            partition.Volume = "Volume " + Convert.ToString(n);

                            if (partitionName == "GPT: System")
                            {
                                partition.Info = "System";
                            }
                            else if (partitionName == "GPT: Basic Data")
                            {
                                // A basic-data partition reaching this point had no logical disk,
                                // so it is shown as RAW.
                                partition.Fs = "RAW";
                                partition.Type = "Partition";
                            }
                            else
                            {
                                // Select a specific item from WMI which has the same drive letter as the source data
                                String query2 = string.Format("SELECT * FROM Win32_Volume WHERE DriveLetter='{0}'", partitionName);
                                WqlObjectQuery wqlImages = new WqlObjectQuery(query2);
                                ManagementObjectSearcher imagesSearcher = new ManagementObjectSearcher(wqlImages);

                                foreach (ManagementObject imageItem in imagesSearcher.Get())
                                {
                                    // Volumes without a drive letter report null here, shown as an
                                    // empty letter.
                                    partition.Ltr = imageItem["DriveLetter"] == null ? "" : Convert.ToString(imageItem["DriveLetter"]).Substring(0, 1);
                                    partition.Label = imageItem["Label"] as String;
                                    partition.Fs = imageItem["FileSystem"] as String;
                                    partition.Type = ConvertDriveTypeToString((UInt32)imageItem["DriveType"]);
                                    partition.Size = ConvertCapacityToString(imageItem["Capacity"]);
                                    partition.Status = "";
                                    // Boot takes precedence over System; Object.Equals also copes
                                    // with a missing value.
                                    partition.Info = Object.Equals(imageItem["BootVolume"], true) ? "Boot" : Object.Equals(imageItem["SystemVolume"], true) ? "System" : "";
                                }
                            }

                            _Items.Add(partition);
                            diskPartitions.Add(new KeyValuePair<int, VolumeInformation>(disk.Key, partition));
                            n = n + 1;
                        }
                    }
                }

                // Only include volumes from the specified physical disk.
                if (_DiskNumber != -1)
                {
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
