using System;
using System.Linq;

namespace SuperRAID.Device
{
	internal class Global
	{
		/// <summary>
		/// Converts each byte width, in turn, into a character count under the system default
		/// encoding, scanning from column 2. For example, a width of 4 over two double-byte
		/// characters gives 2.
		/// </summary>
		public static void CalculateLength(string line, ref int[] lengths)
		{
			int charCount, byteCount, pos = 2;
			int row = 0;
			foreach (var length in lengths)
			{
				byteCount = 0;
				charCount = 0;
				// A field cut short by the end of the line keeps only the characters it has.
				while (byteCount < length && pos < line.Length)
				{
					byteCount += System.Text.Encoding.Default.GetBytes(line.Substring(pos, 1)).Length;
					charCount++;
					pos++;
				}
				lengths[row++] = charCount;
			}
		}
	}

	internal class DiskPart
	{
		private System.Diagnostics.ProcessStartInfo _StartInfo;
		
		public DiskPart()
		{
			_StartInfo = new System.Diagnostics.ProcessStartInfo();
			_StartInfo.FileName = "dp.bat";
			_StartInfo.UseShellExecute = false;
			_StartInfo.CreateNoWindow = true;
			_StartInfo.RedirectStandardInput = true;
			_StartInfo.RedirectStandardOutput = true;
		}

		public void Run()
		{
			System.Diagnostics.Process process = new System.Diagnostics.Process();
			process.StartInfo = _StartInfo;
			process.Start();
			// Output is read to the end before WaitForExit so diskpart cannot block on a full pipe.
			string s = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			process.Close();
			// info.txt is overwritten on each run and written in the system default encoding.
			using (System.IO.FileStream fs = new System.IO.FileStream(@"info.txt", System.IO.FileMode.Create)) {
				using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fs, System.Text.Encoding.Default)) {
					sw.Write(s);
				}
			}
		}

		public static string Run(string args)
		{
			System.Diagnostics.ProcessStartInfo _StartInfo;
			_StartInfo = new System.Diagnostics.ProcessStartInfo();
			_StartInfo.FileName = "dp.bat";
			_StartInfo.UseShellExecute = false;
			_StartInfo.CreateNoWindow = true;
			_StartInfo.RedirectStandardInput = true;
			_StartInfo.RedirectStandardOutput = true;

			System.Diagnostics.Process process = new System.Diagnostics.Process();
			process.StartInfo = _StartInfo;
			process.Start();
			string s = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			process.Close();
			return s;
		}
		
		/// <summary>
		/// Parses fixed-width listing text. The line containing "###" is the header, the line after
		/// it supplies column widths from its dash runs, and the remaining lines are rows.
		/// </summary>
		public static System.Data.DataTable CreateDriveInfoTable(string output)
		{
			System.Data.DataTable dt = new System.Data.DataTable();
			System.Data.DataColumn dc = null;
			System.Data.DataRow drow = null;

			string[] s = output.Split(new string[] { System.Environment.NewLine },System.StringSplitOptions.RemoveEmptyEntries);
			int index = 0;
			int state;
			state = 0;
			for (index = 0; index < s.Length; index++)
			{
				if (s[index].IndexOf("###") != -1)
					break;
			}
			// Without a "###" line an empty table is returned.
			if (index == s.Length)
			{
				return dt;
			}

			String widthLine = s[index + 1];
			var parts = widthLine.Split(' ');
			var fields = from str in parts where str.Length > 0 select str;
			var widths = (from str in fields select str.Length).ToArray();
			for (; index < s.Length; index++)
			{
				if(state == 0)
				{
					int m = 0;
					//field header name start.
					{
						string line = s[index].TrimStart(new char[] { });
						for (var p = 0; p < widths.Count(); p++)
						{
							string value = string.Empty;
							try
							{
								// A last field shorter than its width makes Substring throw, and
								// the rest of the line is taken instead.
								value = line.Substring(m, widths[p]).Trim();
							}
							catch
							{
								value = line.Substring(m);
							}

							dc = new System.Data.DataColumn(value, typeof(string));
							dc.Caption = value;
							dt.Columns.Add(dc);
							// Columns are separated by two spaces. With widths {8,10}, fields
							// start at 0 and 10.
							m = m + widths[p] + 2;
						}
					}
					//field header name end.
					state = 1;
				}
				else if (state == 1)
				{
					//seperator line "----------" 
					state++;
				}
				else
				{
					int col, k = 0;
					//populating the row start.
					col = 0;
					drow = dt.Rows.Add(new object[] { });
					{
						string line = s[index].TrimStart(new char[] { });

						for (var p = 0; p < widths.Count(); p++)
						{
							string value = string.Empty;
							try
							{
								value = line.Substring(k, widths[p]).Trim();
							}
							catch
							{
								// A row that ends before this column leaves it empty.
								value = k < line.Length ? line.Substring(k).Trim() : string.Empty;
							}

							drow[col++] = value;
							k = k + widths[p] + 2;
						}
					}
					//populating the row end.
				}
			}
			return dt;
		}
	}
}
