/*
 * Finds the disk number that holds the boot volume. It walks every listed disk and that disk's
 * volumes, and compares each volume letter with the first character of the boot volume's drive
 * letter. GetDiskInformation then returns that disk's row from the listing.
 */
using System;
using System.Linq;

namespace SuperRAID.Device
{
	class BootDisk
	{
		private int _DiskNumber;
		public int DiskNumber
		{
			get { return _DiskNumber; }
		}
		private string _DriveLetter;
		public string DriveLetter
		{
			get { return _DriveLetter; }
		}

		public BootDisk()
		{
			// These values stay at -1 and an empty string when no disk matches. The break leaves
			// only the volume loop, so a later matching disk overwrites an earlier one.
			_DiskNumber = -1;
			_DriveLetter = "";

			Disk disk = new Disk2();
			foreach (var item in disk)
			{
				// The second non-empty word of the Disk column is the disk number: "Disk 1" gives
				// "1".
				var arg = item.Disk.Split(' ');
				var value = from obj in arg where obj != "" select obj;
				var diskno = value.ElementAt<string>(1);

				Volume volume = new Volume2(Convert.ToInt32(diskno));
				BootVolume bootVolume = new BootVolume();

				foreach (var vol in volume)
				{
					if (vol.Ltr == bootVolume.DriveLetter.Substring(0, 1))
					{
						_DiskNumber = Convert.ToInt32(diskno);
						_DriveLetter = bootVolume.DriveLetter;
						break;
					}
				}
			}
		}

		public Disk.DiskInformation GetDiskInformation()
		{
			Disk disk = new Disk2();
			foreach (var item in disk)
			{
				var arg = item.Disk.Split(' ');
				var value = from obj in arg where obj != "" select obj;
				var diskno = Convert.ToInt32(value.ElementAt<string>(1));
				if (diskno == _DiskNumber)
					return item;
			}
			// No row matched, so the default struct is returned and all of its string fields are
			// null.
			return default(Disk.DiskInformation);
		}
	}
}
