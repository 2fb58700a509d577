/*
 * Sets up SSD cache acceleration in one of two ways. The choice is made at construction from the
 * SATA configuration, which is read through Scewin. BiosEnable changes the firmware storage
 * setting. GuiEnable then builds the cache with one of two CLI wrappers. The 11.6 path takes disk
 * IDs from SuperRAID.cfg. The 3.5 path removes empty partitions on the boot disk and then creates
 * the cached volume. The Tiny subclass sends each step to a service instead of doing the work
 * here.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using SuperRAID.Common;
using SuperRAID.Setup;

namespace SuperRAID.ISRT
{	
	public class SmartResponseX79 : SmartResponse
	{
		/// <summary>
		/// True only when the SATA mode is "RAID Mode" and the storage setting reads "RSTe 3.50" or
		/// "RSTe 3.5". GuiEnable uses this flag to choose its path.
		/// </summary>
		bool _fRSTe3_5;

		public SmartResponseX79() : base()
		{
			_fRSTe3_5 = false;

			// The Scewin session is disposed as soon as the setting has been read.
			using (Scewin scewin = new Scewin(false)) {
				var configure = new SataConfigure(scewin);
				string v;
				scewin.GetValue("Intel Rapid Storage Technology", out v, "SATA Configuration", true, false);
				if (configure.CurrentMode == "RAID Mode" && (v == "RSTe 3.50" || v == "RSTe 3.5"))
				_fRSTe3_5 = true;
			}
		}

		public override void BiosEnable(Scewin scewin)
		{
			string value;
			var options = scewin.GetValue("Intel Rapid Storage Technology", out value, "SATA Configuration", true, false);

			var configure = new SataConfigure();
			// Nothing changes when RAID mode is already on "RSTe 3.50", or when the value is "RSTe
			// 3.5". Otherwise the first option that is neither of those is written: options "A",
			// "RSTe 3.5", "B" give "A". If no such option exists, nothing is set.
			if (configure.CurrentMode != "RAID Mode" || value != "RSTe 3.50")
			{
				if (value == "RSTe 3.5")		// value == "RSTe 3.5"
					return;

				var newMode = from item in options
								where item != "RSTe 3.50"
								where item != "RSTe 3.5"
								select item;

				var enumerator = newMode.GetEnumerator();
				if (enumerator.MoveNext())
				{
					value = enumerator.Current;
					scewin.SetValue("Intel Rapid Storage Technology", value, "SATA Configuration", true, false);
				}
			}
		}
		public override void GuiEnable()
		{
			if (_fRSTe3_5) {
				GuiEnable_3_5();
				return;
			}

			GuiEnable_11_6();
		}
		private void GuiEnable_11_6()
		{
			var setting = SettingsManager.Instance;
			var iniFile = string.Format("{0}\\SuperRAID.cfg", setting.GetCurrentDirectory());
			var ini = new Utilities.IniFile(iniFile);

			// Disk number of the cache SSD. It is compared as text with each SSDrive item's Disk.
			int SRTDisk = ini.GetInt32("SSDInfo", "SRTDisk", 0);

			var ssd = new Device.SSDrive();

			foreach (var item in ssd)
			{
				if (item.Disk == SRTDisk.ToString())
				{
					var ssdSize = "64";	// cache-size
					// Size is divided by 1024 and rounded to one decimal. If less than 64 remains
					// after subtracting Amount, the cache size drops to 18.6. For example, 122880
					// gives 120.0, and an Amount of 60 leaves 60, so 18.6 is used.
					var ssdGbSize = Math.Round(Convert.ToDouble(item.Size) / 1024, 1);
					var value = setting.Amount;
					if (ssdGbSize - value < 64)
						ssdSize = "18.6";
					var strList = new System.Collections.Generic.List<string>();

					var clipath = string.Format("{0}\\INTEL SRT\\CLI32_64 11.6\\", setting.GetCurrentDirectory());
					var BootIndex = ini.GetInt32("BootStartDiskId", "Index", -1);
					var EnVolume = ini.GetString("BootStartDiskId", "BootVolumeName", "");

					string acc = "-1", ssdID = "-1";
					try {
						// The fifth comma-separated field of a "Disk Drive" entry is that disk's
						// CLI ID, and the default text gives -1. An entry with fewer than five
						// fields throws, which leaves any value not yet read at -1.
						acc = ini.GetString("Disk Drive", BootIndex.ToString(), "0,0,-1,-1,-1").Split(',')[4];
						ssdID = ini.GetString("Disk Drive", SRTDisk.ToString(), "0,0,-1,-1,-1").Split(',')[4];
					} catch {
						// nothing
					}
					// Without a cache SSD ID, there is no cache to build.
					if (ssdID == "-1") {
						return;
					}


					CommandLine cli = new rstcli2(clipath);

					var Ssd = "";
					var Acc = "";
					// Matches on the part after the first dash of each CLI device ID, so "x-3"
					// matches the ID "3". An ID without a dash throws, is caught, and is skipped.
					foreach (rstcli.DeviceInformation rstitem in cli)
					{
						try
						{
							if (rstitem.ID.Split('-')[1] == ssdID)
								Ssd = rstitem.ID;
						} catch { }
						try {
							if (rstitem.ID.Split('-')[1] == acc)
								Acc = rstitem.ID;
						} catch { }
					}


					// Without the boot volume name or the boot disk among the CLI devices there is
					// nothing to accelerate, so no command runs.
					if (EnVolume == "" && Acc == "") {
						return;
					}

					// The cache is created first. Acceleration is then pointed at the boot volume
					// by name, with quotes removed, or at the boot disk when there is no volume
					// name.
					strList.Add(string.Format("--accelerate --createCache --SSD {0} --cache-size {1}", Ssd, ssdSize));
					if (EnVolume != "") {
						strList.Add(string.Format("--accelerate --setAccelConfig --volume-to-accel \"{0}\" --mode enhanced", EnVolume.Replace("\"", "")));
					} else {
						// --disk-to-accel Disk-x
						strList.Add(string.Format("--accelerate --setAccelConfig --disk-to-accel {0} --mode enhanced", Acc));
					}
					foreach (var strItem in strList)
					{
						cli.Run(strItem);
					}
					
				}
			}
		}
		void GuiEnable_3_5()
		{
			CommandLine cli = new rstcli3();
			// The system disk becomes the accelerated member and the first non-system disk becomes
			// the cache. First throws if either one is missing.
			var rstVolume = from info in cli.Cast<rstcli3.DeviceInformation>()
							where info.Type == "Disk"
							where info.SystemDisk == "True"
							select info.ID;

			var system = rstVolume.First();
			
			cli.Reset();
			
			// Get Non-System disk
			var disk = from info in cli.Cast<rstcli3.DeviceInformation>()
						where info.Type == "Disk"
						where info.SystemDisk == "False"
						select info.ID;

			var cache = disk.First();
			
			// Empty partitions on the boot disk are removed before the volume is created.
			Shrink();

			string commandLine = string.Format("-C -l {0} -z {1} -n {2} -E {3} {4}", 0, 0, "Volume_0000",system, cache);

			var result = cli.Run(commandLine);
			var Info = result.Split('\r', '\n');
			var Err = from err in Info where err != "" select err;
			// Only the first non-empty output line is checked. Its text before the first colon
			// must be SUCCESS; otherwise that text becomes the exception message.
			var Retlog = Err.First();

			Retlog = Retlog.Substring(0, Retlog.IndexOf(":"));	// get result (SUCCESS / FAILURE / INVALID_SIZE)
			if (Retlog != "SUCCESS")
				throw new SmartResponseException(Retlog);
		}

		/// <summary>
		/// Nothing to install in this class. The Tiny subclass overrides this method with a service
		/// command.
		/// </summary>
		public override void Install()
		{
		}
		#region shrink with diskpart

		/// <summary>
		/// On the boot disk, deletes every volume that is not the boot letter and has an empty Info
		/// column. The volume number is the second non-empty word: "Volume 3" gives 3.
		/// </summary>
		private void Shrink()
		{
			var boot = new Device.BootDisk();
			var diskInfo = boot.GetDiskInformation();

			var arg = diskInfo.Disk.Split(' ');
			var value = from obj in arg where obj != "" select obj;
			var diskno = value.ElementAt<string>(1);

			var volume = new Device.Volume(Convert.ToInt32(diskno));
			var bootVolume = new Device.BootVolume();
			string ltr = bootVolume.DriveLetter.Substring(0, 1);

			var otherVolumes = from obj in volume.Cast<Device.Volume.VolumeInformation>()
						  where obj.Ltr != ltr select obj;

			foreach (var item in otherVolumes) {
				if (item.Info == "") {
					arg = item.Volume.Split(' ');
					value = from obj in arg where obj != "" select obj;
					var VolNo = value.ElementAt<string>(1);
					volume.Delete(Convert.ToInt32(VolNo));
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// Sends each step to the SuperRAIDSvc service. The base constructor still runs and reads the
	/// firmware setting.
	/// </summary>
	public class SmartResponseX79Tiny : SmartResponseX79
	{
		public override void BiosEnable(Scewin scewin)
		{
			var client = new ServiceClient("SuperRAIDSvc");
			client.Execute(ServiceCommand.X79Enable);
		}

		public override void GuiEnable()
		{
			var client = new ServiceClient("SuperRAIDSvc");
			client.Execute(ServiceCommand.X79GuiEnable);
		}

		public override void Install()
		{
			var client = new ServiceClient("SuperRAIDSvc");
			client.Execute(ServiceCommand.X79Driver);
		}
	}
}
