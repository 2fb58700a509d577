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
			foreach (HardDrive.Volume.VolumeInformation item in volume)
			{
				VolumeInformation info = new VolumeInformation();
				info.Volume = item.Volume;
				info.Ltr = item.Ltr;
				info.Label = item.Label;
				info.Fs = item.Fs;
				info.Type = item.Type;
				info.Size = item.Size;
				info.Status = item.Status;
				info.Info = item.Info;
				_Items.Add(info);
			}
		}
	}
}
