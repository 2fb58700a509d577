using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using SuperRAID.Common;

namespace SuperRAID.Device
{
	/// <summary>
	/// The system's solid state disks: the disks that report no seek penalty.
	/// </summary>
	public class SSDrive : EnumerateBase<SSDrive.SsdInformation>
	{
		public struct SsdInformation
		{
			/// <summary>
			/// Disk number, e.g. "1".
			/// </summary>
			public string Disk;
			/// <summary>
			/// Ends in the disk number, e.g. \\.\PHYSICALDRIVE1.
			/// </summary>
			public string DeviceID;
			/// <summary>
			/// Size in MB.
			/// </summary>
			public string Size;
			/// <summary>
			/// Letters of the volumes on the disk, e.g. "D:".
			/// </summary>
			public List<string> DriveLetter;
			public string Caption;
		}

		public SSDrive() : base()
		{
			ManagementObjectSearcher searcher = new ManagementObjectSearcher(new WqlObjectQuery("SELECT * FROM Win32_DiskDrive"));
			foreach (ManagementObject disk in searcher.Get())
			{
				string deviceId = (string)disk["DeviceID"];
				if (ATAPI.IsRotating(deviceId) != false)
					continue;

				SsdInformation info = new SsdInformation();
				info.Disk = Convert.ToString(disk["Index"]);
				info.DeviceID = deviceId;
				info.Size = Convert.ToString(Convert.ToUInt64(disk["Size"]) / (1024 * 1024));
				info.Caption = (string)disk["Caption"];
				info.DriveLetter = new List<string>();
				ManagementObjectSearcher partitions = new ManagementObjectSearcher(new WqlObjectQuery("ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + deviceId + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition"));
				foreach (ManagementObject partition in partitions.Get())
				{
					ManagementObjectSearcher logicalDisks = new ManagementObjectSearcher(new WqlObjectQuery("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partition["DeviceID"] + "'} WHERE AssocClass = Win32_LogicalDiskToPartition"));
					foreach (ManagementObject logicalDisk in logicalDisks.Get())
					{
						info.DriveLetter.Add((string)logicalDisk["DeviceID"]);
					}
				}
				_Items.Add(info);
			}
		}

		/// <summary>
		/// True when the current SSD is partitioned GPT.
		/// </summary>
		public bool Gpt
		{
			get
			{
				foreach (Disk.DiskInformation disk in new Disk2())
				{
					if (disk.Disk == "Disk " + Current.Disk)
						return disk.Gpt == "*";
				}
				return false;
			}
		}

		/// <summary>
		/// Removes every partition from every SSD.
		/// </summary>
		public static void DeleteAll()
		{
			foreach (SsdInformation info in new SSDrive())
			{
				using (StreamWriter script = new StreamWriter("script.txt", false, System.Text.Encoding.ASCII))
				{
					script.WriteLine(String.Format("SELECT DISK {0}", info.Disk));
					script.WriteLine("CLEAN");
				}
				DiskPart diskpart = new DiskPart();
				diskpart.Run();
			}
		}
	}
}
