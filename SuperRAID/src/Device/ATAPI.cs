using System;
using System.Management;
using System.Runtime.InteropServices;
using HardDrive;
using SuperRAID.Common;
using SuperRAID.Utilities;

namespace SuperRAID.Device
{
	public class ATAPI
	{
		const UInt32 IOCTL_STORAGE_QUERY_PROPERTY = 0x002D1400;
		const int StorageDeviceSeekPenaltyProperty = 7;

		/// <summary>
		/// Writes one [Disk Drive] entry per disk, keyed by its index, and Count. An entry reads
		/// "Interface,Index,Model,Sata,SCSIBus,Answered,Rotating": Sata is 0 for a RAID volume
		/// (its model holds "Raid") and 1 otherwise; Answered is 1 when the disk reported whether
		/// it spins; Rotating is 0 only for a disk that reported no seek penalty, an SSD.
		/// </summary>
		public static void CheckDiskDrive()
		{
			string path = string.Format("{0}\\SuperRAID.cfg", SettingsManager.Instance.GetCurrentDirectory());
			IniFile ini = new IniFile(path);
			ini.DeleteSection("Disk Drive");
			int count = 0;
			ManagementObjectSearcher searcher = new ManagementObjectSearcher(new WqlObjectQuery("SELECT * FROM Win32_DiskDrive"));
			foreach (ManagementObject disk in searcher.Get())
			{
				string model = (string)disk["Model"];
				bool? rotating = IsRotating((string)disk["DeviceID"]);
				ini.WriteValue("Disk Drive", Convert.ToString(disk["Index"]), string.Format("{0},{1},{2},{3},{4},{5},{6}",
					disk["InterfaceType"], disk["Index"], model, model.IndexOf("Raid") == -1 ? 1 : 0, disk["SCSIBus"],
					rotating.HasValue ? 1 : 0, rotating == false ? 0 : 1));
				count++;
			}
			ini.WriteValue("Disk Drive", "Count", count);
		}

		/// <summary>
		/// Asks the disk whether it incurs a seek penalty: true for a spinning disk, false for an
		/// SSD, null when it does not answer.
		/// </summary>
		internal static bool? IsRotating(string deviceId)
		{
			IntPtr handle = Win32Api.CreateFile(deviceId, 0, 3u, IntPtr.Zero, 3u, 0u, IntPtr.Zero);
			if (handle.ToInt64() == -1)
				return null;

			IntPtr query = Marshal.AllocHGlobal(12);
			IntPtr descriptor = Marshal.AllocHGlobal(12);
			Marshal.WriteInt32(query, 0, StorageDeviceSeekPenaltyProperty);
			Marshal.WriteInt32(query, 4, 0); // PropertyStandardQuery
			Marshal.WriteInt32(query, 8, 0);
			int returned;
			bool? rotating = null;
			if (Win32Api.DeviceIoControl(handle, IOCTL_STORAGE_QUERY_PROPERTY, query, 12, descriptor, 12, out returned, IntPtr.Zero))
			{
				// DEVICE_SEEK_PENALTY_DESCRIPTOR: Version, Size, then IncursSeekPenalty.
				rotating = Marshal.ReadByte(descriptor, 8) != 0;
			}
			Marshal.FreeHGlobal(query);
			Marshal.FreeHGlobal(descriptor);
			Win32Api.CloseHandle(handle);
			return rotating;
		}
	}
}
