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

		/// <summary>
		/// Runs from the base constructor through the virtual call, before this constructor's body.
		/// It copies every field from HardDrive.Disk instead of running diskpart.
		/// </summary>
		protected override void InitializeDisk()
		{
			HardDrive.Disk disk = new HardDrive.Disk();
			foreach (HardDrive.Disk.DiskInformation disk1 in disk)
			{
				DiskInformation diskinfo = new DiskInformation();
				diskinfo.Disk = disk1.Disk;
				diskinfo.Status = disk1.Status;
				diskinfo.Size = disk1.Size;
				diskinfo.Free = disk1.Free;
				diskinfo.Dyn = disk1.Dyn;
				diskinfo.Gpt = disk1.Gpt;
				diskinfo.Model = disk1.Model;
				_Items.Add(diskinfo);
			}
		}
	}
}
