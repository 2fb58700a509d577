/*
 * Applies the BIOS options for the Rapid Start feature through a Scewin object, creates the
 * partition for it on the configured SSD with generated diskpart scripts, runs a bundled
 * installer, and can convert the SSD's disk to GPT. Each diskpart step overwrites script.txt in
 * the current working directory and then runs DiskPart, so the steps inside Shrink must run
 * strictly one after another. Disk choice and size come from SuperRAID.cfg and SettingsManager.
 * RapidStart2 replaces only the installer step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using SuperRAID.Log;
using SuperRAID.Device;
using SuperRAID.Common;
using SuperRAID.Utilities;


namespace SuperRAID.IRST
{
	public class RapidStart
	{
		public RapidStart()
		{
			EventLogManager.Instance.WriteEntry("Create object!");
		}

		public virtual void BiosEnable(Scewin scewin)
		{
			string rvalue;

			scewin.GetValue("Intel(R) Rapid Start Technology", out rvalue, "Intel(R) Rapid Start Technology");

			// Each BIOS value is written only when needed: the feature switch is set only if it
			// reads exactly "Disabled", and the entry delay is forced whenever it reads anything
			// other than "Immediately".
			if (rvalue == "Disabled") {
				scewin.SetValue("Intel(R) Rapid Start Technology", "Enabled", "Intel(R) Rapid Start Technology");
			}

			scewin.GetValue("Entry After", out rvalue, "Intel(R) Rapid Start Technology");

			if (rvalue != "Immediately") {
				scewin.SetValue("Entry After", "Immediately", "Intel(R) Rapid Start Technology");
			}
		}

		public virtual void Shrink()
		{
			// Disk index and drive-letter count come from the [SSDInfo] section. Both default to 0
			// when absent, so a missing section targets disk 0 as if it had no drive letters.
			string cfgPath = string.Format("{0}\\SuperRAID.cfg", SettingsManager.Instance.GetCurrentDirectory());
			IniFile objIniFile = new IniFile(cfgPath);

			int iDisk = objIniFile.GetInt32("SSDInfo", "Disk", 0);
			int iDriveLetter_Count = objIniFile.GetInt32("SSDInfo", "DriveLetter_Count", 0);
			SSDrive ssdrive = new SSDrive();

			foreach (var info in ssdrive) {
				if (info.Disk == iDisk.ToString()) {
					// Returns before writing any script when the partition already exists, so a
					// repeated call creates no second one.
					if (HardDrive.Global.IsRapidStartPartition(info.DeviceID)) {
						return;
					}

					// Amount is truncated to an int and multiplied by 1024 for diskpart, which
					// takes sizes in megabytes; an Amount of 8 gives 8192.
					int size = (int)SettingsManager.Instance.Amount;
					int execsize = size * 1024;

					bool blGPT = ssdrive.Gpt;

					EventLogManager.Instance.WriteEntry("RapidStart info.DriveLetter.count= " + info.DriveLetter.Count.ToString("F1") + ", info.disk =" + info.Disk + ", iDisk =" + iDisk.ToString() +  ",iDriveLetter_Count =" + iDriveLetter_Count.ToString());

					// With no drive letters, the partition is created straight from free space on
					// the disk. Otherwise, space is first taken from the disk's first lettered
					// volume.
					if (iDriveLetter_Count == 0) {
						EventLogManager.Instance.WriteEntry("RapidStart Enter Count = 0");
						Disk disk = new Disk();

						using (FileStream fs = new FileStream("script.txt", FileMode.Create))
						using (StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.ASCII))
						{
							sw.WriteLine(string.Format("SELECT DISK {0}", iDisk));
							sw.WriteLine(string.Format("CREATE PARTITION PRIMARY SIZE={0} NOERR", execsize));
							sw.WriteLine(blGPT ? "SET ID=D3BFE2DE-3DAF-11DF-BA40-E3A556D89593 OVERRIDE NOERR" : "SET ID=84 OVERRIDE NOERR");
							sw.WriteLine("EXIT");
						}

						DiskPart diskpart = new DiskPart();
						diskpart.Run();
					} else {
						EventLogManager.Instance.WriteEntry("RapidStart Enter Count != 0 ");
						string name = info.DriveLetter[0];
						int volumeNumber = GetVolumeNumber(name.Substring(0, 1));

						using (FileStream fs = new FileStream("script.txt", FileMode.Create))
						using (StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.ASCII))
						{
							sw.WriteLine(string.Format("SELECT Volume {0}", volumeNumber));
							// DESIRED equals MINIMUM, so the shrink takes exactly the requested
							// size or nothing.
							sw.WriteLine(string.Format("SHRINK DESIRED={0} MINIMUM={1} NOERR",execsize,execsize));
							sw.WriteLine("CREATE PARTITION PRIMARY NOERR");
							sw.WriteLine("EXIT");

							EventLogManager.Instance.WriteEntry(string.Format("RapidStart name={0}",name));
							EventLogManager.Instance.WriteEntry(string.Format("RapidStart SELECT Volume {0}", volumeNumber));
						}

						DiskPart diskpart = new DiskPart();
						diskpart.Run();


						// After the shrink, the new partition is found by listing volumes again.
						// It is either a letterless RAW volume, or one with no file system whose
						// size text reads, for an Amount of 8, "8192" or "8 GB".
						Volume volumes = new Volume();

						int volume = -1;
						string sSize = Convert.ToString(execsize);
						string sSize2 = Convert.ToString(execsize / 1024) + " GB";
						foreach (Volume.VolumeInformation vi in volumes)
						{
							if ((vi.Ltr == "" && vi.Fs == "RAW") || (vi.Fs == ""
									&& (vi.Size == sSize || vi.Size == sSize2)))
							{
								// The volume number is the second non-empty word of the listing,
								// so "Volume 3" gives 3.
								string[] words = vi.Volume.Split(' ');
								IEnumerable<string> query = from word in words
																	 where word.ToLower() != ""
																	 select word;

								volume = Convert.ToInt32(query.ElementAt(1));

								break;
							}
						}

						// script.txt is overwritten again, which is only correct because the
						// previous diskpart run has already returned.
						using (FileStream fs = new FileStream("script.txt", FileMode.Create))
						using (StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.ASCII))
						{
							sw.WriteLine(string.Format("SELECT VOLUME {0}", volume));
							sw.WriteLine(blGPT ? "SET ID=D3BFE2DE-3DAF-11DF-BA40-E3A556D89593 NOERR" : "SET ID=84 OVERRIDE NOERR");
							sw.WriteLine("EXIT");

							EventLogManager.Instance.WriteEntry(string.Format("RapidStart SELECT VOLUME {0}", volume));
						}

						diskpart.Run();
					}
				}
			}
		}

		/// <summary>
		/// Takes a single drive letter, such as "C" cut from "C:", and returns the number of the
		/// volume carrying it. Throws RapidStartException when no volume has that letter.
		/// </summary>
		private int GetVolumeNumber(string ltr)
		{
			Volume volumes = new Volume();

			foreach (Volume.VolumeInformation vi in volumes) {
				if (vi.Ltr == ltr) {
					string[] words = vi.Volume.Split(' ');

					IEnumerable<string> query = from word in words
															where word.ToLower() != ""
															select word;
					return Convert.ToInt32(query.ElementAt(1));
				}
			}

			throw new RapidStartException("GetVolumeNumber() error.");
		}

		public virtual void Install()
		{
			EventLogManager.Instance.WriteEntry("RapidStart Install");

			int ret = 0;

			string[] array = ScanPCI.CheckPCI();

			// Substring(iPos + 4) takes everything after "DEV_", so a row matches only when that
			// whole remainder equals "1E22". Any matching row selects the 2.1.0.1002 package.
			foreach (string pcirow in array) {
				int iPos = pcirow.IndexOf("DEV_");

				if (iPos != -1) {
					if (pcirow.Substring(iPos + 4) == "1E22") {
						ret = 1;
					}
				}
			}

			{
				string path = SettingsManager.Instance.GetCurrentDirectory();
				using (Process pi = new Process())
				{
					ProcessStartInfo info = new ProcessStartInfo();
					{
						string filename;

						if (ret == 1) {
							filename =string.Format("{0}\\INTEL RST\\2.1.0.1002\\setup.exe", path);
						} else {
							filename =string.Format("{0}\\INTEL RST\\1.0.0.1015\\setup.exe", path);
						}

						EventLogManager.Instance.WriteEntry("RapidStart Execute filename=" + filename);

						info.FileName = filename;
						info.Arguments = " -s -Noicc";
						pi.StartInfo = info;
						pi.Start();
						// Blocks the caller until the installer process exits.
						pi.WaitForExit();
					}
				}
			}
		}

		#region IRST
		/// <summary>
		/// Check if it is IRST.
		/// </summary>
		public bool INT3392()
		{
			// Returns true only when this exact device instance key exists under HKLM; none of its
			// values are examined.
			string str = @"SYSTEM\CurrentControlSet\Enum\ACPI\INT3392\2&daba3ff&1";
			RegistryKey indKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(str);

			if (indKey != null) {
				return true;
			} else {
				return false;
			}
		}
		#endregion

		#region ReInstall
		/// <summary>
		/// Convert GPT
		/// </summary>
		/// <exception cref="SuperRAID.IRST.RapidStartException">
		/// <para/>Convert GPT failed.
		/// </exception>
		public void ConvertGPT()
		{
			SSDrive.DeleteAll();

			SSDrive ssdLib = new SSDrive();

			// Select from Caption
			IEnumerator enumerator = ssdLib;

			var info = (SSDrive.SsdInformation)enumerator.Current;

			int diskNumber = -1;
			Disk disk = new Disk();

			// Each Disk entry's Model is compared with the SSD caption. When several match, the
			// last one wins. The number is the second non-empty word, so "Disk 1" gives 1.
			foreach (var item in disk) {
				if (item.Model == info.Caption) {
					string[] words = item.Disk.Split(' ');
					IEnumerable<string> query = from word in words
														 where word.ToLower() != ""
														 select word;

					diskNumber = Convert.ToInt32(query.ElementAt(1));
				}
			}

			// diskNumber stays -1 when no model matched, and then no script is written.
			if (diskNumber == -1) {
				throw new RapidStartException("Convert GPT failed.");
			}

			using (FileStream fs = new FileStream("script.txt", FileMode.Create))
			using (StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.ASCII))
			{
				sw.WriteLine(string.Format("SELECT DISK {0}", diskNumber));
				sw.WriteLine("CONVERT GPT NOERR");
				sw.WriteLine("EXIT");

				EventLogManager.Instance.WriteEntry(string.Format("RapidStart convert GPT SELECT VOLUME {0}", diskNumber));
			}

			DiskPart diskpart = new DiskPart();
			diskpart.Run();
		}


		#endregion
	}//end RapidStart

	/// <summary>
	/// Inherits the BIOS, partition and GPT steps unchanged. Installs from a fixed package folder,
	/// pausing one second before and two seconds after the installer.
	/// </summary>
	public class RapidStart2 : RapidStart
	{
		#region override
		public override void Install()
		{
			Thread.Sleep(new TimeSpan(0,0,1));
			string path = SettingsManager.Instance.GetCurrentDirectory();
			string filename = string.Format("{0}\\INTEL RST\\setup.exe" , path);
			EventLogManager.Instance.WriteEntry("RapidStart2 Install,filename=" + filename);
			var info = new ProcessStartInfo();
			info.FileName = filename;
			info.Arguments = " -s -Noicc";
			var pi = new Process();
			pi.StartInfo = info;
			pi.Start();
			pi.WaitForExit();
			pi.Close();
			Thread.Sleep(new TimeSpan(0,0,2));
		}
		#endregion
	}
}
