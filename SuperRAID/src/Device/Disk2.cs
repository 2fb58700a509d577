/*
 * Fills the base Disk item list from the HardDrive library's enumeration, in enumeration order.
 * Each reported disk's fields are copied into a new DiskInformation entry.
 */
using HardDrive;
using SuperRAID.Common;

namespace SuperRAID.Device
{
	class Disk2 : Disk
	{
		public Disk2()
			: base()
		{
		}

		protected override void InitializeDisk()
		{
			HardDrive.Disk disk = new HardDrive.Disk();
			foreach (HardDrive.Disk.DiskInformation item in disk)
			{
				DiskInformation diskinfo = new DiskInformation();
				diskinfo.Disk = item.Disk;
				diskinfo.Status = item.Status;
				diskinfo.Size = item.Size;
				diskinfo.Free = item.Free;
				diskinfo.Dyn = item.Dyn;
				diskinfo.Gpt = item.Gpt;
				diskinfo.Model = item.Model;
				_Items.Add(diskinfo);
			}
		}
	}
}
