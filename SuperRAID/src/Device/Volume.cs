using System;
using System.Data;
using System.IO;
using SuperRAID.Common;

namespace SuperRAID.Device
{
	/// <summary>
	/// Volume list from diskpart: LIST VOLUME for all disks, or the volume table of DETAIL DISK for
	/// one disk.
	/// </summary>
	class Volume : EnumerateBase<Volume.VolumeInformation>
	{
		public struct VolumeInformation
		{
			public string Volume;
			public string Ltr;
			public string Label;
			public string Fs;
			public string Type;
			public string Size;
			public string Status;
			public string Info;
		}

		/// <summary>
		/// -1 lists the volumes of all disks.
		/// </summary>
		protected int _DiskNumber;

		public Volume() : base()
		{
			_DiskNumber = -1;
			InitializeVolume();
		}

		public Volume(int diskNumber) : base()
		{
			_DiskNumber = diskNumber;
			InitializeVolume();
		}

		protected virtual void InitializeVolume()
		{
			using (StreamWriter script = new StreamWriter("script.txt", false, System.Text.Encoding.ASCII))
			{
				if (_DiskNumber == -1)
				{
					script.WriteLine("LIST VOLUME");
				}
				else
				{
					script.WriteLine(String.Format("SELECT DISK {0}", _DiskNumber));
					script.WriteLine("DETAIL DISK");
				}
			}

			// Columns in diskpart's order: Volume ###, Ltr, Label, Fs, Type, Size, Status, Info.
			DataTable table = DiskPart.CreateDriveInfoTable(DiskPart.Run(""));
			foreach (DataRow row in table.Rows)
			{
				VolumeInformation info = new VolumeInformation();
				info.Volume = (string)row[0];
				info.Ltr = (string)row[1];
				info.Label = (string)row[2];
				info.Fs = (string)row[3];
				info.Type = (string)row[4];
				info.Size = (string)row[5];
				info.Status = (string)row[6];
				info.Info = (string)row[7];
				_Items.Add(info);
			}
		}

		/// <summary>
		/// Deletes the volume with that diskpart number, e.g. 3 for "Volume 3".
		/// </summary>
		public void Delete(int volumeNumber)
		{
			using (StreamWriter script = new StreamWriter("script.txt", false, System.Text.Encoding.ASCII))
			{
				script.WriteLine(String.Format("SELECT VOLUME {0}", volumeNumber));
				script.WriteLine("DELETE VOLUME");
			}
			DiskPart diskpart = new DiskPart();
			diskpart.Run();
		}
	}
}
