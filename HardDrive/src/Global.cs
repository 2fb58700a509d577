using System;
using System.Runtime.InteropServices;

namespace HardDrive
{
    /// <summary>
    /// Checks made directly on a disk device.
    /// </summary>
    public class Global
    {
        /// <summary>
        /// Operation code to get the partition table of a disk.
        /// </summary>
        const UInt32 IOCTL_DISK_GET_DRIVE_LAYOUT_EX = 0x00070050;

        /// <summary>
        /// DRIVE_LAYOUT_INFORMATION_EX: style and count, a 40-byte union, then 144-byte
        /// PARTITION_INFORMATION_EX entries whose type (MBR byte or GPT GUID) is at offset 32.
        /// </summary>
        const int LayoutHeaderSize = 48;
        const int PartitionEntrySize = 144;
        const int MaxPartitions = 128;

        /// <summary>
        /// The GPT partition type of a Rapid Start partition; on MBR its type is 0x84.
        /// </summary>
        static readonly Guid RapidStartPartitionType = new Guid("D3BFE2DE-3DAF-11DF-BA40-E3A556D89593");

        /// <summary>
        /// True when the disk, e.g. \\.\PHYSICALDRIVE1, already holds a Rapid Start partition.
        /// </summary>
        public static bool IsRapidStartPartition(String deviceId)
        {
            byte[] layout = GetDriveLayout(deviceId);
            if (layout == null)
                return false;

            bool gpt = BitConverter.ToInt32(layout, 0) == 1;
            int count = Math.Min(BitConverter.ToInt32(layout, 4), MaxPartitions);
            for (int i = 0; i < count; i++)
            {
                int type = LayoutHeaderSize + i * PartitionEntrySize + 32;
                byte[] guid = new byte[16];
                Array.Copy(layout, type, guid, 0, 16);
                if (gpt ? new Guid(guid) == RapidStartPartitionType : layout[type] == 0x84)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The disk's DRIVE_LAYOUT_INFORMATION_EX, or null when the disk cannot be asked.
        /// </summary>
        internal static byte[] GetDriveLayout(String deviceId)
        {
            IntPtr handle = Win32Api.CreateFile(deviceId, 0, 3u, IntPtr.Zero, 3u, 0u, IntPtr.Zero);
            if (handle.ToInt64() == -1)
                return null;

            int size = LayoutHeaderSize + MaxPartitions * PartitionEntrySize;
            IntPtr buffer = Marshal.AllocHGlobal(size);
            byte[] layout = null;
            int returned;
            if (Win32Api.DeviceIoControl(handle, IOCTL_DISK_GET_DRIVE_LAYOUT_EX, IntPtr.Zero, 0, buffer, size, out returned, IntPtr.Zero))
            {
                layout = new byte[size];
                Marshal.Copy(buffer, layout, 0, size);
            }
            Marshal.FreeHGlobal(buffer);
            Win32Api.CloseHandle(handle);
            return layout;
        }

        /// <summary>
        /// A byte count as diskpart shows it, in the largest unit that keeps it under 10000:
        /// 1000204886016 gives "931 GB", 0 gives "0 B".
        /// </summary>
        internal static String FormatSize(UInt64 bytes)
        {
            String[] units = { "B", "KB", "MB", "GB", "TB" };
            int unit = 0;
            while (bytes >= 10000 && unit < units.Length - 1)
            {
                bytes /= 1024;
                unit++;
            }
            return String.Format("{0} {1}", bytes, units[unit]);
        }
    }
}
