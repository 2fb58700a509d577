/*
 * Builds the disk list by running the DiskPart wrapper in two passes. The first pass runs LIST
 * DISK and reads the summary table. The second pass runs SELECT DISK and DETAIL DISK once per disk
 * to pick up each model line. Both passes use files in the current directory: commands are written
 * to script.txt and output is read back from info.txt, so two runs must not overlap. Rows are
 * added to the inherited _Items in the same order as the listing. A separate static helper looks
 * up a drive's index through WMI.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Management;

using HardDrive;
using SuperRAID.Common;

namespace SuperRAID.Device
{
	class Disk : EnumerateBase<Disk.DiskInformation>
	{
		/// <summary>
		/// One row of the disk listing, stored as trimmed text. Model is filled in by the detail
		/// pass.
		/// </summary>
		public struct DiskInformation
		{
			public string Disk;
			public string Status;
			public string Size;
			public string Free;
			public string Dyn;
			public string Gpt;
            public string Model;
		}

		public Disk()
		{
			Reset();
			InitializeDisk();
		}

		protected virtual void InitializeDisk()
		{
			int[] fieldLength = new int[6];
			string[] values;
			string header;

			using (System.IO.FileStream fs = new System.IO.FileStream("script.txt", System.IO.FileMode.Create))
			{
				System.IO.StreamWriter sw = new System.IO.StreamWriter(fs, System.Text.Encoding.ASCII);
				sw.WriteLine(string.Format("LIST DISK"));
				// Closing the writer also closes the file, which puts the command into script.txt
				// before DiskPart runs.
				sw.Close();
				DiskPart diskpart = new DiskPart();
				diskpart.Run();
			}

			// parsing
			List<DiskInformation> diskInfo = new List<DiskInformation>();
			using (System.IO.FileStream fs = new System.IO.FileStream(@"info.txt", System.IO.FileMode.Open))
			{
				using (System.IO.StreamReader sr = new System.IO.StreamReader(fs, System.Text.Encoding.Default))
				{
					string text;
					while ((text = sr.ReadLine()) != null)
					{
						// The dash line under the column titles marks where rows start. Every line
						// after it, up to a blank one, is parsed as a disk row.
						if (text.Length > 0 && text.Substring(2, 5) == "-----")
						{
							header = text.Substring(2, text.Length - 2);
							// The dash groups under the titles are separated by two spaces, so
							// splitting on a double space gives one group per column.
							values = header.Split(new string[] { "  " }, StringSplitOptions.None);

							// The two narrow flag columns get a fixed width of 5. Each of the
							// other four columns gets its dash group's length plus the two-space
							// gap, so a group of 8 dashes gives a width of 10.
							fieldLength[4] = 5;
							fieldLength[5] = 5;
							fieldLength[0] = values[0].Trim().Length + 2;
							fieldLength[1] = values[1].Trim().Length + 2;
							fieldLength[2] = values[2].Trim().Length + 2;
							fieldLength[3] = values[3].Trim().Length + 2;

							while ((text = sr.ReadLine()) != null && text.Trim() != "")
							{
								// Each row converts the dash line's byte widths into its own character
								// counts.
								int[] rowLength = (int[])fieldLength.Clone();
								Global.CalculateLength(text, ref rowLength);
								// Rows are indented two characters, like the dash line. Gpt takes
								// everything after the fifth column.
								int offset = 2;
								DiskInformation diskInformation = new DiskInformation();
								diskInformation.Disk = text.Substring(offset, rowLength[0]).Trim(); offset += rowLength[0];
								diskInformation.Status = text.Substring(offset, rowLength[1]).Trim(); offset += rowLength[1];
								diskInformation.Size = text.Substring(offset, rowLength[2]).Trim(); offset += rowLength[2];
								diskInformation.Free = text.Substring(offset, rowLength[3]).Trim(); offset += rowLength[3];
								diskInformation.Dyn = text.Substring(offset, rowLength[4]).Trim(); offset += rowLength[4];
								diskInformation.Gpt = text.Substring(offset).Trim();
								diskInfo.Add(diskInformation);
							}
						}
					}
				}
			}

			// Second pass: each listed disk gets its own DiskPart run, which overwrites script.txt
			// and info.txt.
			foreach (DiskInformation listedDisk in diskInfo)
			{
                using (System.IO.FileStream fs = new System.IO.FileStream("script.txt", System.IO.FileMode.Create))
                {
                    string[] words = listedDisk.Disk.Split(new char[] { ' ' });
                    var nonEmpty = from temp in words where temp != "" select temp;
                    // The second non-empty word of the Disk column is the disk number: "Disk 0"
                    // gives "0".
                    string diskNumber = nonEmpty.ElementAt<string>(1);
                    System.IO.StreamWriter sw = new System.IO.StreamWriter(fs, System.Text.Encoding.ASCII);
                    sw.WriteLine(string.Format("SELECT DISK {0}", diskNumber));
                    sw.WriteLine("DETAIL DISK");
                    sw.Close();
                    DiskPart diskpart = new DiskPart();
                    diskpart.Run();
                }


                using (System.IO.FileStream fs = new System.IO.FileStream(@"info.txt", System.IO.FileMode.Open))
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(fs, System.Text.Encoding.Default))
                    {
                        string text = "";
                        while ((text = sr.ReadLine()) != null)
                        {
                            // The marker only counts when it appears after column 0. The fourth
                            // line read after the marker is taken as the model.
                            if (text.ToUpper().IndexOf("MICROSOFT CORPORATION") > 0)
                            {
                                text = sr.ReadLine();
                                text = sr.ReadLine();
                                text = sr.ReadLine();
                                text = sr.ReadLine();
                                break;
                            }
                        }
                        // If that line is empty, the model is on the next line. If the marker
                        // never appears, the loop ends with text null, so Model is null.
                        if (text == "")
                        {
                            text = sr.ReadLine();
                        }
                        DiskInformation diskInformation = new DiskInformation();
                        // Copies the listing fields and adds Model. Only this pass adds entries to
                        // _Items.
                        diskInformation.Disk = listedDisk.Disk;
                        diskInformation.Status = listedDisk.Status;
                        diskInformation.Size = listedDisk.Size;
                        diskInformation.Free = listedDisk.Free;
                        diskInformation.Dyn = listedDisk.Dyn;
                        diskInformation.Gpt = listedDisk.Gpt;
                        diskInformation.Model = text;
                        _Items.Add(diskInformation);
                    }
                }

				
			}
		}

        /// <summary>
        /// Does not use DiskPart. It scans WMI disk drives for an exact DeviceID match and returns
        /// that drive's Index, and throws NotFoundException when no drive matches.
        /// </summary>
        public static int GetDiskNumber(string deviceId)
        {
            ObjectQuery oq = new WqlObjectQuery("SELECT * FROM Win32_DiskDrive");
            ManagementObjectSearcher mos = new ManagementObjectSearcher(oq);
            foreach (ManagementObject mo in mos.Get())
            {
                if ((string)mo["DeviceID"] == deviceId)
                {
                    return System.Convert.ToInt32(mo["Index"]);
                }
            }
            throw new NotFoundException();
        }
	}
}
