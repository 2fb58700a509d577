/*
 * Runs the RAIDCFG tool once with "/STD" in the constructor, parses its comma-separated output
 * into DiskStatus records, and then enumerates them. The object is its own enumerator:
 * GetEnumerator returns this, so every foreach over it shares _Position, and Reset must run before
 * enumerating again. Run picks the 64- or 32-bit executable under the settings directory and
 * returns the tool's standard output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using SuperRAID.Common;

namespace SuperRAID.ISRT
{
    public class RAIDCFG : CommandLine, IEnumerable, IEnumerator
    {
        #region Constructors

        public RAIDCFG()
        {
            _DiskStatus = new List<DiskStatus>();

            this.Reset();

            // Output containing "Version Check Failure" is thrown as SmartResponseException, with
            // the whole output as the message, before any parsing.
            string result = Run("/STD");
            if (result.IndexOf("Version Check Failure") != -1)
                throw new SmartResponseException(result);

            StringReader reader = new StringReader(result);
            List<string> lines = new List<string>();
            string s;
            while ((s = reader.ReadLine()) != null)
            {
                if (s != "")
                    lines.Add(s);
            }

            // The first non-empty line is dropped as a header; empty output leaves no line, so
            // RemoveAt(0) throws ArgumentOutOfRangeException.
            lines.RemoveAt(0);

            foreach (string line in lines)
            {
                // Split ignores quotes, and a line with fewer than nine columns throws
                // IndexOutOfRangeException. Quotes are stripped only from text columns, and
                // Convert.ToInt32 throws on a non-numeric value. Example:
                // 2,"DiskA","S1","F1",0,"Normal",500,0,"SSD" gives Port 2, Model DiskA, Array 0,
                // Size 500, Free 0 and Type SSD.
                string[] columns = line.Split(',');
                DiskStatus diskStatus;
                diskStatus.Port = Convert.ToInt32(columns[0]);
                diskStatus.Model = columns[1].Replace("\"", "");
                diskStatus.SerialNumber = columns[2].Replace("\"", "");
                diskStatus.FirmwareVersion = columns[3].Replace("\"", "");
                diskStatus.Array = Convert.ToInt32(columns[4]);
                diskStatus.Status = columns[5].Replace("\"", "");
                diskStatus.Size = Convert.ToInt32(columns[6]);
                diskStatus.Free = Convert.ToInt32(columns[7]);
                diskStatus.Type = columns[8].Replace("\"", "");
                _DiskStatus.Add(diskStatus);
            }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public RAIDCFG GetEnumerator()
        {
            return this;
        }

        #endregion

        #region IEnumerator Members

        public bool MoveNext()
        {
            _Position++;
            return (_Position < _DiskStatus.Count);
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

        public DiskStatus Current
        {
            get
            {
                try
                {
                    // The index is -1 before the first MoveNext and equals Count after the last
                    // one. The list then throws ArgumentOutOfRangeException, which is rethrown as
                    // the InvalidOperationException that IEnumerator callers expect.
                    return _DiskStatus[_Position];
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

            if (SuperRAID.Common.OsVersion.IsWow64())
            {
                filename = string.Format("{0}\\INTEL SRT\\RAIDCFG32_64\\RAIDCFG64.exe", SettingsManager.Instance.GetCurrentDirectory());
            }
            else
            {
                filename = string.Format("{0}\\INTEL SRT\\RAIDCFG32_64\\RAIDCFG32.exe", SettingsManager.Instance.GetCurrentDirectory());
            }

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
            // Standard output is read to the end before WaitForExit, so the tool cannot stall on a
            // full output pipe while this process waits for it to exit.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();
            return output;
        }

        #endregion

        #region structure

        public struct DiskStatus
        {
            public int Port;
            public string Model;
            public string SerialNumber;
            public string FirmwareVersion;
            public int Array;
            public string Status;
            public int Size;
            public int Free;
            public string Type;
        }

        #endregion

        #region fields

        List<DiskStatus> _DiskStatus;
        int _Position;

        #endregion
    }
}
