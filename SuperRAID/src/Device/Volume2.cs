namespace SuperRAID.Device
{
	class Volume2 : Volume
	{
		public Volume2() : base() { }

		public Volume2(int diskNumber) : base(diskNumber) { }

		/// <summary>
		/// Copies every field from the HardDrive volume list that VolumeFactory picks, instead of
		/// running diskpart.
		/// </summary>
		protected override void InitializeVolume()
		{
			HardDrive.Volume volume = new HardDrive.VolumeFactory(_DiskNumber).CreateInstance();
			foreach (HardDrive.Volume.VolumeInformation volume1 in volume)
			{
				VolumeInformation info = new VolumeInformation();
				info.Volume = volume1.Volume;
				info.Ltr = volume1.Ltr;
				info.Label = volume1.Label;
				info.Fs = volume1.Fs;
				info.Type = volume1.Type;
				info.Size = volume1.Size;
				info.Status = volume1.Status;
				info.Info = volume1.Info;
				_Items.Add(info);
			}
		}
	}
}
