// Stand-in support: the machine description that every stand-in answers from and writes its changes
// to. It is an INI file named by SUPERRAID_MACHINE, else machine.ini in the current directory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Stubs
{
    internal class Machine
    {
        public static string FileName
        {
            get { return Environment.GetEnvironmentVariable("SUPERRAID_MACHINE") ?? "machine.ini"; }
        }

        private readonly List<string> _Lines;

        private Machine(List<string> lines)
        {
            _Lines = lines;
        }

        public static Machine Load()
        {
            return new Machine(File.ReadAllLines(FileName).ToList());
        }

        public void Save()
        {
            File.WriteAllLines(FileName, _Lines);
        }

        /// <summary>
        /// The value of a key, or null when the section or key is missing.
        /// </summary>
        public string Get(string section, string key)
        {
            int line = Find(section, key);
            return line == -1 ? null : _Lines[line].Substring(_Lines[line].IndexOf('=') + 1);
        }

        /// <summary>
        /// Sets a key, adding it at the end of its section (made if missing); null removes it.
        /// </summary>
        public void Set(string section, string key, string value)
        {
            int line = Find(section, key);
            if (value == null)
            {
                if (line != -1)
                    _Lines.RemoveAt(line);
                return;
            }
            if (line != -1)
            {
                _Lines[line] = key + "=" + value;
                return;
            }
            int start = _Lines.IndexOf("[" + section + "]");
            if (start == -1)
            {
                _Lines.Add("[" + section + "]");
                _Lines.Add(key + "=" + value);
                return;
            }
            int end = start + 1;
            while (end < _Lines.Count && _Lines[end].Trim() != "" && !_Lines[end].StartsWith("["))
                end++;
            _Lines.Insert(end, key + "=" + value);
        }

        private int Find(string section, string key)
        {
            int start = _Lines.IndexOf("[" + section + "]");
            if (start == -1)
                return -1;
            for (int i = start + 1; i < _Lines.Count && !_Lines[i].StartsWith("["); i++)
            {
                if (_Lines[i].StartsWith(key + "="))
                    return i;
            }
            return -1;
        }

        public List<Disk> Disks()
        {
            List<Disk> disks = new List<Disk>();
            for (int index = 0; Get("Disk " + index, "Size") != null; index++)
                disks.Add(new Disk(this, index));
            return disks;
        }

        public void Save(Disk disk)
        {
            string section = "Disk " + disk.Index;
            for (int number = 1; Get(section, "Partition " + number) != null; number++)
                Set(section, "Partition " + number, null);
            foreach (Partition partition in disk.Partitions)
                Set(section, "Partition " + partition.Number, partition.ToString());
            Set(section, "Style", disk.Gpt ? "GPT" : "MBR");
            foreach (string key in new[] { "Cache", "Accelerated" })
                Set(section, key, disk.Values.ContainsKey(key) ? disk.Values[key] : null);
        }
    }

    internal class Disk
    {
        public int Index;
        public string DeviceID;
        public ulong Size;
        public bool Gpt;
        public bool Rotating;
        public List<Partition> Partitions = new List<Partition>();
        /// <summary>
        /// Every key of the disk's section, such as Model, SerialNumber, SCSIBus.
        /// </summary>
        public Dictionary<string, string> Values = new Dictionary<string, string>();

        public Disk(Machine machine, int index)
        {
            string section = "Disk " + index;
            Index = index;
            DeviceID = @"\\.\PHYSICALDRIVE" + index;
            foreach (string key in new[] { "Model", "SerialNumber", "InterfaceType", "SCSIBus", "Cache", "Accelerated" })
            {
                string value = machine.Get(section, key);
                if (value != null)
                    Values[key] = value;
            }
            Size = ulong.Parse(machine.Get(section, "Size"));
            Gpt = machine.Get(section, "Style") == "GPT";
            Rotating = machine.Get(section, "Rotating") == "1";
            for (int number = 1; machine.Get(section, "Partition " + number) != null; number++)
                Partitions.Add(new Partition(this, number, machine.Get(section, "Partition " + number)));
        }

        /// <summary>
        /// Space after the last partition.
        /// </summary>
        public ulong Free
        {
            get { return Size - NextOffset; }
        }

        /// <summary>
        /// Where a new partition goes: after the last one.
        /// </summary>
        public ulong NextOffset
        {
            get { return Partitions.Count == 0 ? 1048576 : Partitions.Max(p => p.Offset + p.Size); }
        }
    }

    internal class Partition
    {
        public const string EfiSystem = "C12A7328-F81F-11D2-BA4B-00A0C93EC93B";
        public const string Reserved = "E3C9E316-0B5C-4DB8-817D-F92DF00215AE";
        public const string BasicData = "EBD0A0A2-B9E5-4433-87C0-68B6B72699C7";

        public Disk Disk;
        public int Number;
        public string Id;
        public ulong Offset;
        public ulong Size;
        public string Letter;
        public string Label;
        public string FileSystem;
        public string Info;

        public Partition(Disk disk, int number, string record)
        {
            string[] fields = record.Split('|');
            Disk = disk;
            Number = number;
            Id = fields[0];
            Offset = ulong.Parse(fields[1]);
            Size = ulong.Parse(fields[2]);
            Letter = fields[3];
            Label = fields[4];
            FileSystem = fields[5];
            Info = fields[6];
        }

        /// <summary>
        /// diskpart's partition type: System, Reserved, Primary or Unknown.
        /// </summary>
        public string Kind
        {
            get
            {
                switch (Id.ToUpperInvariant())
                {
                    case EfiSystem: return "System";
                    case Reserved: return "Reserved";
                    case BasicData: case "07": case "06": case "0B": case "0C": return "Primary";
                    default: return "Unknown";
                }
            }
        }

        /// <summary>
        /// Data and EFI system partitions are volumes; a volume without a file system is RAW.
        /// </summary>
        public bool IsVolume
        {
            get { return Kind == "System" || Kind == "Primary"; }
        }

        /// <summary>
        /// The volume's device name, which carries the disk and partition numbers.
        /// </summary>
        public string VolumeID
        {
            get { return @"\\?\Volume{" + Disk.Index.ToString("x8") + "-0000-0000-0000-" + Number.ToString("x12") + @"}\"; }
        }

        public override string ToString()
        {
            return string.Join("|", Id, Offset, Size, Letter, Label, FileSystem, Info);
        }
    }
}
