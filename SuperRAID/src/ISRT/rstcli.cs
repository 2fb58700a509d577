/*
 * Runs the rstcli tool twice during construction and keeps two parsed lists: disk records from
 * "-I" and RAID volumes with their member disks from "-I -v". Both parsers take each value from
 * character 19 of a line onward, and volume fields come from fixed line offsets. Only the disk
 * list is enumerated, and the object is its own enumerator, so every caller shares _Position. Run
 * is virtual, so a subclass override already runs inside this constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using SuperRAID.Log;
using SuperRAID.Common;
using SuperRAID.Utilities;

namespace SuperRAID.ISRT
{
    /// <summary>
    /// Summary description for rstcli.
    /// </summary>
    public class rstcli : CommandLine, IEnumerable, IEnumerator
    {
        #region Constructors

        public rstcli()
        {
            // SuperRAID.cfg picks the tool folder. A non-empty RST/DriverVer names the folder
            // directly; otherwise substrings of Product/Value select 12_8, 13_0 or 13_1, tested in
            // the order written, with 13_0 when nothing matches. Example: a product "XYZ-H97M"
            // contains "H97" and gets 13_0.
            string pathname = string.Format("{0}\\SuperRAID.cfg", SettingsManager.Instance.GetCurrentDirectory());
            IniFile ini = new IniFile(pathname);
            string driverVer = ini.GetString("RST", "DriverVer", "");
            string product = ini.GetString("Product", "Value", "");
            if (driverVer != "")
            {
                pathname = string.Format("{0}\\INTEL SRT\\{1}\\", SettingsManager.Instance.GetCurrentDirectory(), driverVer);
            }
            else if (product.IndexOf("H81") != -1 ||
                     product.IndexOf("B85") != -1 ||
                     product.IndexOf("Q85") != -1 ||
                     product.IndexOf("Q87") != -1 ||
                     product.IndexOf("Z87") != -1 || 
                     product.IndexOf("H87") != -1 ||
                     product.IndexOf("X79") != -1)
            {
                pathname = string.Format("{0}\\INTEL SRT\\12_8\\", SettingsManager.Instance.GetCurrentDirectory());
            }
            else if (product.IndexOf("Z97") != -1 ||
                     product.IndexOf("H97") != -1)
            {
                pathname = string.Format("{0}\\INTEL SRT\\13_0\\", SettingsManager.Instance.GetCurrentDirectory());
            }
            else if (product.IndexOf("X99") != -1)
            {
                pathname = string.Format("{0}\\INTEL SRT\\13_1\\", SettingsManager.Instance.GetCurrentDirectory());
            }
            else
            {
                pathname = string.Format("{0}\\INTEL SRT\\13_0\\", SettingsManager.Instance.GetCurrentDirectory());
            }

            // The path ends with a backslash because Run appends "CLI_Utility\..." to it directly.
            _Pathname = pathname;

            MyInitialize();
        }


        /// <summary>
        /// The given path is used as it is, so it must also end with a separator for Run to build a
        /// valid file name.
        /// </summary>
        public rstcli(string pathname)
        {
            _Pathname = pathname;

            MyInitialize();
        }

        #endregion

        #region Methods

        private void MyInitialize()
        {
            #region DeviceInfo

            _DeviceInfo = new List<DeviceInformation>();

            // Reset sets _Position to -1, so enumeration starts before the first record of the
            // freshly built list.
            this.Reset();

            string result = Run("-I");

            StringReader reader = new StringReader(result);
            string s;
            while ((s = reader.ReadLine()) != null)
            {
                // Only lines after the "--END DEVICE INFORMATION--" marker are parsed, and
                // everything before it is skipped.
                if (s == "--END DEVICE INFORMATION--")
                {
                    while ((s = reader.ReadLine()) != null)
                    {
                        if (s == "")
                            continue;
                        // Every field is set to "" so the struct local is fully assigned before it
                        // can be added, and fields whose label never appears stay "".
                        DeviceInformation deviceInfo;
						deviceInfo.ID = "";
						deviceInfo.Type = "";
						deviceInfo.DiskType = "";
						deviceInfo.State = "";
						deviceInfo.Size = "";
						deviceInfo.FreeSize = "";
						deviceInfo.SystemDisk = "";
						deviceInfo.Usage = "";
						deviceInfo.SerialNumber = "";
						deviceInfo.Model = "";
                        
                        // A non-empty line containing "ID" starts a record, and other lines here
                        // are discarded. Substring(19) throws ArgumentOutOfRangeException on any
                        // matched line shorter than 19 characters.
                        if (s.IndexOf("ID") >= 0)
                        {
                            deviceInfo.ID = s.Substring(19);
                            while ((s = reader.ReadLine()) != null)
                            {
                                if (s == "")
                                    break;
                                
                                // The tests run in this order because labels overlap. "Disk Type"
                                // contains "Type" and "Free Size" contains "Size", so the longer
                                // label is checked first, or its value would land in the wrong
                                // field.
                                if (s.IndexOf("Disk Type") >= 0)
                                {
									deviceInfo.DiskType = s.Substring(19);
									continue;
                                }
								
                                if (s.IndexOf("Type") >= 0)
                                {
									deviceInfo.Type = s.Substring(19);
									continue;
                                }
								
                                if (s.IndexOf("State") >= 0)
                                {
									deviceInfo.State = s.Substring(19);
									continue;
                                }
								
                                if (s.IndexOf("Free Size") >= 0)
                                {
									deviceInfo.FreeSize = s.Substring(19);
									continue;
                                }								
								
								if (s.IndexOf("Size") >= 0)
                                {
									deviceInfo.Size = s.Substring(19);
									continue;
                                }
								
                                if (s.IndexOf("System Disk") >= 0)
                                {
									deviceInfo.SystemDisk = s.Substring(19);
									continue;
                                }
								
                                if (s.IndexOf("Usage") >= 0)
                                {
									deviceInfo.Usage = s.Substring(19);
									continue;
                                }
								
                                if (s.IndexOf("Serial Number") >= 0)
                                {
									deviceInfo.SerialNumber = s.Substring(19).TrimEnd();
									continue;
                                }

                                // A Model line closes the record, which is kept only when its Type
                                // is exactly "Disk". A blank line before Model drops the record.
                                if (s.IndexOf("Model") >= 0)
                                {
                                    deviceInfo.Model = s.Substring(19).TrimEnd();
                                    if(deviceInfo.Type == "Disk")
                                        _DeviceInfo.Add(deviceInfo);
                                    break;
                                }
                            }
                        } 
                    }
                }
            }
			#endregion

			#region RAIDVolumeInfo

			// After each "--VOLUME INFORMATION--" marker, Name is on the 2nd line, Size on the 4th
			// and Bootable on the 8th, and two more lines are consumed. If the output ends early,
			// ReadLine returns null and Substring throws NullReferenceException.
			_RAIDVolumeInfo = new List<RAIDVolumeInformation>();
			result = Run("-I -v");

			reader = new StringReader(result);
			string pending;
			while ((pending = reader.ReadLine()) != null)
			{
				if (pending == "--VOLUME INFORMATION--")
				{
					pending = reader.ReadLine();
					pending = reader.ReadLine();
					RAIDVolumeInformation raidVolumeInfo;
					raidVolumeInfo.Name = pending.Substring(19);
					pending = reader.ReadLine();
					pending = reader.ReadLine();
					raidVolumeInfo.Size = pending.Substring(19);
					pending = reader.ReadLine();
					pending = reader.ReadLine();
					pending = reader.ReadLine();
					pending = reader.ReadLine();
					// Bootable becomes "1" only for exactly "True", otherwise "0".
					raidVolumeInfo.Bootable = pending.Substring(19) == "True" ? "1" : "0";
					pending = reader.ReadLine();
					pending = reader.ReadLine();
					// DiskType starts empty so the first member disk sets it. The lists are
					// created here so later member lines can add to them.
					raidVolumeInfo.DiskType = "";
					raidVolumeInfo.ID = new List<string>();
					raidVolumeInfo.SerialNumber = new List<string>();
					raidVolumeInfo.Model = new List<string>();
					_RAIDVolumeInfo.Add(raidVolumeInfo);
				}
				else if (pending.IndexOf("ID") != -1 && _RAIDVolumeInfo.Count > 0)
				{
					// RAIDVolumeInformation is a struct, so this is a copy. Its lists are shared
					// references, but the DiskType change must be written back at the end of this
					// branch.
					RAIDVolumeInformation raidVolumeInfo = _RAIDVolumeInfo[_RAIDVolumeInfo.Count - 1];
					raidVolumeInfo.ID.Add(pending.Substring(19));
					pending = reader.ReadLine();
					pending = reader.ReadLine();
					// The 2nd line after the ID holds the disk type. The first member sets "1" for
					// SSD and "0" otherwise, and a later member that disagrees sets "-1", which
					// then stays because neither test matches it. Example: SSD, HDD, SSD gives
					// "1", then "-1", then "-1".
					if (raidVolumeInfo.DiskType == "")
					{
						raidVolumeInfo.DiskType = pending.Substring(19).IndexOf("SSD") != -1 ? "1" : "0";
					}
					else
					{
						if ((raidVolumeInfo.DiskType == "1" && pending.Substring(19).IndexOf("SSD") == -1) ||
							(raidVolumeInfo.DiskType == "0" && pending.Substring(19).IndexOf("SSD") != -1))
						{
							raidVolumeInfo.DiskType = "-1";
						}
					}
					pending = reader.ReadLine();
					pending = reader.ReadLine();
					pending = reader.ReadLine();
					pending = reader.ReadLine();
					pending = reader.ReadLine();
					pending = reader.ReadLine();
					// The serial number comes from the 8th line after the ID and the model from
					// the 9th; neither is trimmed.
					raidVolumeInfo.SerialNumber.Add(pending.Substring(19));
					pending = reader.ReadLine();
					raidVolumeInfo.Model.Add(pending.Substring(19));
					_RAIDVolumeInfo[_RAIDVolumeInfo.Count - 1] = raidVolumeInfo;
				}
			}


			#endregion
		}

        #endregion
        
        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public rstcli GetEnumerator()
        {
            return this;
        }

        #endregion

        #region IEnumerator Members

        public bool MoveNext()
        {
            // MoveNext walks only the disk list; callers reach volumes through the public
            // _RAIDVolumeInfo field.
            _Position++;
            return (_Position < _DeviceInfo.Count);
        }

        public void Reset()
        {
            _Position = -1;
        }

        object IEnumerator.Current
        {
            get
            {
                return Current;
            }
        }

        #endregion

        #region Properties

        public DeviceInformation Current
        {
            get
            {
                try
                {
                    // Index -1 before MoveNext, or Count after the end, makes the list throw, and
                    // that is turned into InvalidOperationException.
                    return _DeviceInfo[_Position];
                }
                catch (ArgumentOutOfRangeException)
                {
                    throw new InvalidOperationException();
                }
            }
        }

        #endregion

        #region CommandLine Members

        public virtual string Run(string args)
        {
            string filename = string.Empty;

            // IsWow64 chooses rstcli64.exe, otherwise rstcli.exe, both under CLI_Utility in
            // _Pathname.
            if (SuperRAID.Common.OsVersion.IsWow64())
            {
                filename = string.Format("{0}CLI_Utility\\rstcli64.exe", _Pathname);
            }
            else
            {
                filename = string.Format("{0}CLI_Utility\\rstcli.exe", _Pathname);
            }

			// The command is logged before start and another entry after exit, so a run that never
			// finishes leaves only the first entry.
			EventLogManager.Instance.WriteEntry(filename + " args =" + args);
            
            Process process = new Process();

            ProcessStartInfo psInfo = new ProcessStartInfo();
            psInfo.FileName = filename;
            psInfo.Arguments = args;
            psInfo.UseShellExecute = false;
            psInfo.CreateNoWindow = true;
            psInfo.RedirectStandardOutput = true;
            psInfo.Verb = "runas";
            process.StartInfo = psInfo;
            process.Start();
            // Output is read to the end before WaitForExit, so the tool cannot stall on a full
            // output pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();

			EventLogManager.Instance.WriteEntry(" process.WaitForExit");
			
            return output;
        }

        #endregion

        #region structure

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

        #endregion
		
        #region fields

        List<DeviceInformation> _DeviceInfo;
		public List<RAIDVolumeInformation> _RAIDVolumeInfo;

        int _Position;
		string _Pathname;

        #endregion
    }
}
