/*
 * Runs the bundled RST command-line utility and parses its text output into a list of physical
 * disks and a list of RAID volumes. The constructor chooses the utility folder from SuperRAID.cfg
 * or the product model. MyInitialize then calls Run twice, once for disk and once for volume
 * information, and parses the output by fixed line positions with values starting at character 19.
 * The object is its own enumerator over the disk list, so iteration state lives in _Position and
 * is shared by every foreach over the same instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using SuperRAID.Utilities;
using SuperRAID.Common;


namespace SuperRAID.ISRT
{
	/// <summary>
	/// Device information.
	/// </summary>
	/// <remarks>
	/// RST support class
	/// </remarks>
	public class rstcli4 : CommandLine, IEnumerable, IEnumerator
	{
		/// <summary>
		/// Text fields copied verbatim from the utility's output; fields the block does not mention
		/// stay empty strings.
		/// </summary>
		public struct DeviceInformation
		{
			public string ID;
			public string Type;
			public string DiskType;
			public string State;
			public string Size;
			public string FreeSize;
			public string SystemDisk;
			public string Usage;
			public string SerialNumber;
			public string Model;
		}

		/// <summary>
		/// Members are listed in parallel, so entry i of ID, SerialNumber and Model belongs to the
		/// same disk. DiskType is "1" when every member reports SSD, "0" when none does, and "-1"
		/// when they are mixed.
		/// </summary>
		public struct RAIDVolumeInformation
		{
			public string Name;
			public string Size;
			public string Bootable;
			public string DiskType;
			public List<string> ID;
			public List<string> SerialNumber;
			public List<string> Model;
		}

		public List<DeviceInformation> _DeviceInfo;
		public List<RAIDVolumeInformation> _RAIDVolumeInfo;
		/// <summary>
		/// Starts at -1 so the first MoveNext lands on entry 0; Reset restores -1.
		/// </summary>
		int _Position;
		private string _Pathname;


		public rstcli4()
		{
			string path = string.Format("{0}\\SuperRAID.cfg", SettingsManager.Instance.GetCurrentDirectory());
			IniFile objIniFile = new IniFile(path);
			string rstDriverVer = objIniFile.GetString("RST", "DriverVer", "");
			string sModel = objIniFile.GetString("Product", "Value", "");

			// A DriverVer entry in the config overrides the model lookup. The model checks run in
			// order, so the first matching chipset name decides, and an unrecognized model falls
			// back to 13_0. The path ends with a backslash because Run appends the utility's
			// relative path.
			if (rstDriverVer != "") {
				path = string.Format("{0}\\INTEL SRT\\{1}\\", SettingsManager.Instance.GetCurrentDirectory(), rstDriverVer);
			} else {
				if (sModel.IndexOf("H81") != -1 || sModel.IndexOf("B85") != -1 || sModel.IndexOf("Q85") != -1
				        || sModel.IndexOf("Q87") != -1 || sModel.IndexOf("Z87") != -1 || sModel.IndexOf("H87") != -1
				        || sModel.IndexOf("X79") != -1) {
					path = string.Format("{0}\\INTEL SRT\\12_8\\", SettingsManager.Instance.GetCurrentDirectory());
				} else if (sModel.IndexOf("Z97") != -1 || sModel.IndexOf("H97") != -1) {
					path = string.Format("{0}\\INTEL SRT\\13_0\\", SettingsManager.Instance.GetCurrentDirectory());
				} else if (sModel.IndexOf("X99") != -1) {
						path = string.Format("{0}\\INTEL SRT\\13_1\\", SettingsManager.Instance.GetCurrentDirectory());
				} else {
						path = string.Format("{0}\\INTEL SRT\\13_0\\", SettingsManager.Instance.GetCurrentDirectory());
				}
			}

			_Pathname = path;

			MyInitialize();
		}

		private void MyInitialize()
		{
			_DeviceInfo = new List<DeviceInformation>();

			Reset();

			string s = Run("-I -d");

			System.IO.StringReader sr = new System.IO.StringReader(s);

			string info;

			DeviceInformation di;

			while ((info = sr.ReadLine()) != null)
			{
				if (info == "--DISK INFORMATION--")
				{
					while ((info = sr.ReadLine()) != null)
					{
						if (info == "")
						{
							continue;
						}

						di.ID = "";
						di.Type = "";
						di.DiskType = "";
						di.State = "";
						di.Size = "";
						di.FreeSize = "";
						di.SystemDisk = "";
						di.Usage = "";
						di.SerialNumber = "";
						di.Model = "";

						// A disk block starts at a line containing "ID" and ends at a blank line.
						// Each value starts at column 19, so any shorter line would make Substring
						// throw.
						if (info.IndexOf("ID") >= 0)
						{
							di.ID = info.Substring(19);

							while ((info = sr.ReadLine()) != null)
							{
								if (info == "")
								{
									break;
								}

								// Matching is by substring, so the order matters: "Disk Type" must
								// be tested before "Type", and "Free Size" before "Size", or the
								// shorter key would capture those lines.
								if (info.IndexOf("Disk Type") >= 0)
								{
									di.DiskType = info.Substring(19);
								}
								else if (info.IndexOf("Type") >= 0)
								{
									di.Type = info.Substring(19);
								}
								else if (info.IndexOf("State") >= 0)
								{
									di.State = info.Substring(19);
								}
								else if (info.IndexOf("Free Size") >= 0)
								{
									di.FreeSize = info.Substring(19);
								}
								else if (info.IndexOf("Size") >= 0)
								{
									di.Size = info.Substring(19);
								}
								else if (info.IndexOf("System Disk") >= 0)
								{
									di.SystemDisk = info.Substring(19);
								}
								else if (info.IndexOf("Usage") >= 0)
								{
									di.Usage = info.Substring(19);
								}
								else if (info.IndexOf("Serial Number") >= 0)
								{
									di.SerialNumber = info.Substring(19).TrimEnd();
								}
								else if (info.IndexOf("Model") >= 0)
								{
									// Model is treated as the block's last field. The block is
									// saved only when its Type is "Disk", and parsing of the block
									// stops here in both cases.
									di.Model = info.Substring(19).TrimEnd();

									if (di.Type != "Disk")
									{
										break;
									}

									_DeviceInfo.Add(di);
									break;
								}
							}
						}
					}


				}
			}

			_RAIDVolumeInfo = new List<RAIDVolumeInformation>();

			s = Run("-I -v");

			sr = new StringReader(s);

			while ((info = sr.ReadLine()) != null)
			{
				if (info == "--VOLUME INFORMATION--")
				{
					// Volume fields are read at fixed line offsets after the header, so any change
					// in the utility's layout shifts every field.
					info = sr.ReadLine();
					info = sr.ReadLine();//Name

					RAIDVolumeInformation rvi;
					rvi.Name = info.Substring(19);

					info = sr.ReadLine();
					info = sr.ReadLine();//Size

					rvi.Size = info.Substring(19);

					info = sr.ReadLine();
					info = sr.ReadLine();//Level
					info = sr.ReadLine();//Status
					info = sr.ReadLine();//Write-Back Cache

					info = sr.ReadLine();//Bootable
					// Stored as "1" only for the exact text "True", and "0" otherwise.
					rvi.Bootable = info.Substring(19) == "True" ? "1" : "0";

					info = sr.ReadLine();
					info = sr.ReadLine();//RAID Members

					rvi.DiskType = "";
					rvi.ID = new List<string>();
					rvi.SerialNumber = new List<string>();
					rvi.Model = new List<string>();

					_RAIDVolumeInfo.Add(rvi);

				}
				else if (info.IndexOf("ID") != -1 && _RAIDVolumeInfo.Count > 0)
				{
					// Lines containing "ID" after a volume header are taken as members of the most
					// recently added volume. The struct is copied out of the list, so DiskType
					// must be written back at the end; the lists are shared references and grow in
					// place.
					RAIDVolumeInformation rvi = _RAIDVolumeInfo[_RAIDVolumeInfo.Count - 1];
					rvi.ID.Add(info.Substring(19));

					info = sr.ReadLine();//Block Size
					info = sr.ReadLine();//Disk Type

					if (rvi.DiskType == "")
					{
						// For example, members SSD then HDD give "1" after the first and "-1"
						// after the second. Once the value is "-1", further members leave it
						// unchanged.
						rvi.DiskType = info.Substring(19).IndexOf("SSD") != -1 ? "1" : "0";
					}
					else if ((rvi.DiskType == "1" && info.Substring(19).IndexOf("SSD") == -1)
					         || (rvi.DiskType == "0" && info.Substring(19).IndexOf("SSD") != -1))
					{
						rvi.DiskType = "-1";
					}

					info = sr.ReadLine();//Serial Number
					info = sr.ReadLine();
					info = sr.ReadLine();
					info = sr.ReadLine();
					info = sr.ReadLine();
					info = sr.ReadLine();

					rvi.SerialNumber.Add(info.Substring(19));

					info = sr.ReadLine();//Model
					rvi.Model.Add(info.Substring(19));

					_RAIDVolumeInfo[_RAIDVolumeInfo.Count - 1] = rvi;
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Returns the same instance without rewinding, so a new foreach resumes from the current
		/// _Position unless Reset was called.
		/// </summary>
		public rstcli4 GetEnumerator()
		{
			return this;
		}

		public bool MoveNext()
		{
			_Position++;

			return (_Position < _DeviceInfo.Count);
		}

		public void Reset()
		{
			_Position = -1;
		}

		Object IEnumerator.Current
		{
			get
			{
				return Current;
			}
		}

		public DeviceInformation Current
		{
			get
			{
				try
				{
					return _DeviceInfo[_Position];
				}
				catch (ArgumentOutOfRangeException)
				{
					// Positions before the start or past the end surface as
					// InvalidOperationException, as IEnumerator.Current expects.
					throw new InvalidOperationException();
				}
			}
		}

		public string Run(string args)
		{
			string execuFile = string.Empty;

			// IsWow64 is true for a 32-bit process on 64-bit Windows; in that case the 64-bit
			// utility is started.
			if (OsVersion.IsWow64()) {
				execuFile = string.Format("{0}CLI_Utility\\rstcli64.exe", _Pathname);
			} else {
				execuFile = string.Format("{0}CLI_Utility\\rstcli.exe", _Pathname);
			}

			System.Diagnostics.Process psi = new System.Diagnostics.Process();

			System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
			info.FileName = execuFile;
			info.Arguments = args;
			info.UseShellExecute = false;
			info.CreateNoWindow = true;
			info.RedirectStandardOutput = true;
			info.Verb = "runas";

			psi.StartInfo = info;
			psi.Start();

			// Standard output is read to the end before WaitForExit, so a full output pipe cannot
			// stall the child while this process waits.
			string output = psi.StandardOutput.ReadToEnd();
			psi.WaitForExit();
			psi.Close();

			return output;
		}
	}//end rstcli4

}//end namespace SuperRAID.ISRT
