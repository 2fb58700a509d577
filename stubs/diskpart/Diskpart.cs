// Stand-in for diskpart: runs "diskpart /s SCRIPT" over the disks of the machine description and prints what
// diskpart prints for LIST DISK / VOLUME / PARTITION, DETAIL DISK and SELECT. CREATE PARTITION, SHRINK, SET ID,
// DELETE, CLEAN and CONVERT change the machine. An error ends the script unless the command says NOERR.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Stubs
{
    internal static class Diskpart
    {
        static Machine _Machine;
        static List<Disk> _Disks;
        static Disk _Disk;
        static Partition _Partition;

        static int Main(string[] args)
        {
            _Machine = Machine.Load();
            _Disks = _Machine.Disks();
            Console.WriteLine();
            Console.WriteLine("Microsoft DiskPart version 6.1.7601");
            Console.WriteLine("Copyright (C) 1999-2008 Microsoft Corporation.");
            Console.Write("On computer: " + _Machine.Get("Computer", "Name"));
            // Without /s this prints the usage and returns 1, whereas diskpart itself starts its
            // interactive prompt.
            if (args.Length < 2 || args[0].ToLowerInvariant() != "/s")
                return Fail("usage: diskpart /s SCRIPT");

            int result = 0;
            foreach (string line in File.ReadAllLines(args[1]).Select(l => l.Trim()).Where(l => l != ""))
            {
                // Each answer starts with a blank line; the output ends with a line end and a blank line.
                Console.WriteLine();
                Console.WriteLine();
                // A command matches only as written out in full with single spaces after
                // upper-casing. Diskpart also accepts abbreviations such as SEL DIS 0 or LIST VOL,
                // which get the invalid-arguments error here.
                string command = Regex.Replace(line.ToUpperInvariant(), @"\s+NOERR\b", "");
                if (command == "EXIT")
                {
                    Console.Write("Leaving DiskPart...");
                    break;
                }
                string error = Run(command, line);
                if (error != null)
                {
                    Console.Write(error);
                    if (!line.ToUpperInvariant().Contains("NOERR"))
                    {
                        result = 1;
                        break;
                    }
                }
            }
            Console.WriteLine();
            Console.WriteLine();
            foreach (Disk disk in _Disks)
                _Machine.Save(disk);
            _Machine.Save();
            return result;
        }

        static int Fail(string message)
        {
            Console.Error.WriteLine(message);
            return 1;
        }

        /// <summary>
        /// Runs one command; returns the error message, or null.
        /// </summary>
        static string Run(string command, string line)
        {
            Match m;
            if (command == "LIST DISK")
            {
                Console.WriteLine("  Disk ###  Status         Size     Free     Dyn  Gpt");
                Console.Write("  --------  -------------  -------  -------  ---  ---");
                foreach (Disk disk in _Disks)
                {
                    Console.WriteLine();
                    Console.Write("{0} {1,-8}  {2,-13}  {3,7}  {4,7}  {5,-3}  {6,-3}", disk == _Disk ? "*" : " ", "Disk " + disk.Index, "Online",
                        Size(disk.Size), Size(disk.Free), "", disk.Gpt ? " *" : "");
                }
                return null;
            }
            if (command == "LIST VOLUME")
            {
                ListVolumes(null);
                return null;
            }
            if ((m = Regex.Match(command, @"^SELECT DISK (\d+)$")).Success)
            {
                _Disk = _Disks.FirstOrDefault(d => d.Index == int.Parse(m.Groups[1].Value));
                _Partition = null;
                if (_Disk == null)
                    return "The disk you specified is not valid.";
                Console.Write("Disk {0} is now the selected disk.", _Disk.Index);
                return null;
            }
            if ((m = Regex.Match(command, @"^SELECT VOLUME (\d+)$")).Success)
            {
                List<Partition> volumes = Volumes();
                int number = int.Parse(m.Groups[1].Value);
                if (number >= volumes.Count || volumes[number] == null)
                    return "The volume you selected is not valid or does not exist.";
                _Partition = volumes[number];
                _Disk = _Partition.Disk;
                Console.Write("Volume {0} is the selected volume.", number);
                return null;
            }
            if (_Disk == null)
                return "There is no disk selected.";
            if (command == "DETAIL DISK")
            {
                Console.WriteLine(_Disk.Values["Model"]);
                Console.WriteLine("Disk ID: {0}", _Disk.Values["SerialNumber"]);
                // Type and Status are fixed text. The disk's InterfaceType value is not used,
                // whereas diskpart shows the real bus type and state.
                Console.WriteLine("Type   : ATA");
                Console.WriteLine("Status : Online");
                Console.WriteLine("Boot Disk  : {0}", _Disk.Partitions.Any(p => p.Info == "Boot") ? "Yes" : "No");
                Console.WriteLine();
                if (_Disk.Partitions.Any(p => p.IsVolume))
                    ListVolumes(_Disk);
                else
                    Console.Write("There are no volumes.");
                return null;
            }
            if (command == "LIST PARTITION")
            {
                if (_Disk.Partitions.Count == 0)
                {
                    Console.Write("There are no partitions on this disk to show.");
                    return null;
                }
                Console.WriteLine("  Partition ###  Type              Size     Offset");
                Console.Write("  -------------  ----------------  -------  -------");
                foreach (Partition p in _Disk.Partitions)
                {
                    Console.WriteLine();
                    Console.Write("{0} {1,-13}  {2,-16}  {3,7}  {4,7}", p == _Partition ? "*" : " ", "Partition " + p.Number, p.Kind, Size(p.Size), Size(p.Offset));
                }
                return null;
            }
            if ((m = Regex.Match(command, @"^SELECT PARTITION (\d+)$")).Success)
            {
                _Partition = _Disk.Partitions.FirstOrDefault(p => p.Number == int.Parse(m.Groups[1].Value));
                if (_Partition == null)
                    return "The partition you selected is not valid.";
                Console.Write("Partition {0} is now the selected partition.", _Partition.Number);
                return null;
            }
            if ((m = Regex.Match(command, @"^CREATE PARTITION PRIMARY(?: SIZE=(\d+))?$")).Success)
                return Create(m.Groups[1].Success ? ulong.Parse(m.Groups[1].Value) * 1048576 : 0);
            if ((m = Regex.Match(command, @"^SHRINK DESIRED=(\d+)(?: MINIMUM=(\d+))?$")).Success)
            {
                // The MINIMUM group is matched but never read, and the volume always loses exactly
                // DESIRED megabytes. Diskpart shrinks by as much as it can up to DESIRED, and
                // fails only when it cannot reach MINIMUM.
                ulong desired = ulong.Parse(m.Groups[1].Value) * 1048576;
                if (_Partition == null || !_Partition.IsVolume)
                    return "There is no volume selected.";
                if (desired >= _Partition.Size)
                    return "The specified shrink size is too big and will cause the volume to be smaller than the minimum volume size.";
                _Partition.Size -= desired;
                Console.Write("DiskPart successfully shrunk the volume by: {0,5} MB", desired / 1048576);
                return null;
            }
            if ((m = Regex.Match(line, @"^SET ID=([0-9A-Fa-f-]+)", RegexOptions.IgnoreCase)).Success)
            {
                string id = m.Groups[1].Value.ToUpperInvariant();
                if (_Partition == null)
                    return "There is no partition selected.";
                if (_Disk.Gpt != (id.Length == 36))
                    return "The specified type is not in the correct format.";
                _Partition.Id = id;
                Console.Write("DiskPart successfully set the partition ID.");
                return null;
            }
            if (command == "DELETE PARTITION" || command == "DELETE VOLUME")
            {
                if (_Partition == null)
                    return "There is no partition selected.";
                // Any selected partition is removed here, including EFI system and reserved ones,
                // which diskpart refuses to delete without OVERRIDE.
                _Disk.Partitions.Remove(_Partition);
                _Partition = null;
                Renumber(_Disk);
                Console.Write(command == "DELETE VOLUME" ? "DiskPart successfully deleted the volume." : "DiskPart successfully deleted the selected partition.");
                return null;
            }
            if (command == "CLEAN")
            {
                // The partitions are dropped even when the disk holds the Boot or System volume,
                // which diskpart refuses to clean. Gpt is left unchanged.
                _Disk.Partitions.Clear();
                _Partition = null;
                Console.Write("DiskPart succeeded in cleaning the disk.");
                return null;
            }
            if (command == "CONVERT GPT")
            {
                if (_Disk.Gpt || _Disk.Partitions.Count != 0)
                    return "The specified disk is not convertible.";
                _Disk.Gpt = true;
                Console.Write("DiskPart successfully converted the selected disk to GPT format.");
                return null;
            }
            return "The arguments specified for this command are not valid.";
        }

        /// <summary>
        /// Makes a data partition in the first free extent that holds size bytes, or in the largest one when
        /// size is 0, and selects it.
        /// </summary>
        static string Create(ulong size)
        {
            List<Tuple<ulong, ulong>> extents = new List<Tuple<ulong, ulong>>();
            ulong cursor = 1048576;
            foreach (Partition p in _Disk.Partitions.OrderBy(p => p.Offset))
            {
                if (p.Offset > cursor)
                    extents.Add(Tuple.Create(cursor, p.Offset - cursor));
                cursor = Math.Max(cursor, p.Offset + p.Size);
            }
            if (_Disk.Size > cursor)
                extents.Add(Tuple.Create(cursor, _Disk.Size - cursor));
            Tuple<ulong, ulong> extent = size == 0 ? extents.OrderByDescending(e => e.Item2).FirstOrDefault() : extents.FirstOrDefault(e => e.Item2 >= size);
            if (extent == null)
                return "There is not enough usable space for this operation.";
            string record = string.Join("|", _Disk.Gpt ? Partition.BasicData : "07", extent.Item1, size == 0 ? extent.Item2 : size, "", "", "", "");
            _Partition = new Partition(_Disk, 0, record);
            _Disk.Partitions.Add(_Partition);
            Renumber(_Disk);
            Console.Write("DiskPart succeeded in creating the specified partition.");
            return null;
        }

        static void Renumber(Disk disk)
        {
            disk.Partitions = disk.Partitions.OrderBy(p => p.Offset).ToList();
            for (int i = 0; i < disk.Partitions.Count; i++)
                disk.Partitions[i].Number = i + 1;
        }

        /// <summary>
        /// The volumes by number: the DVD drive (null here) first, then each disk's, its EFI system volume last.
        /// </summary>
        static List<Partition> Volumes()
        {
            List<Partition> volumes = new List<Partition>();
            if (_Machine.Get("CDROM", "Letter") != null)
                volumes.Add(null);
            foreach (Disk disk in _Disks)
                volumes.AddRange(disk.Partitions.Where(p => p.IsVolume).OrderBy(p => p.Kind == "System"));
            return volumes;
        }

        /// <summary>
        /// Prints the volume table: every volume, or one disk's when disk is given. Rows are padded to the
        /// full width.
        /// </summary>
        static void ListVolumes(Disk disk)
        {
            Console.WriteLine("  Volume ###  Ltr  Label        Fs     Type        Size     Status     Info");
            Console.Write("  ----------  ---  -----------  -----  ----------  -------  ---------  --------");
            List<Partition> volumes = Volumes();
            for (int n = 0; n < volumes.Count; n++)
            {
                Partition p = volumes[n];
                if (disk != null && (p == null || p.Disk != disk))
                    continue;
                Console.WriteLine();
                string format = "{0} {1,-10}  {2,-3}  {3,-11}  {4,-5}  {5,-10}  {6,7}  {7,-9}  {8,-8}";
                if (p == null)
                {
                    Console.Write(format, " ", "Volume " + n, " " + _Machine.Get("CDROM", "Letter").Substring(0, 1), "", "", "DVD-ROM", "0 B", "No Media", "");
                    continue;
                }
                Console.Write(format, p == _Partition ? "*" : " ", "Volume " + n, p.Letter == "" ? "" : " " + p.Letter.Substring(0, 1),
                    p.Label.Length > 11 ? p.Label.Substring(0, 11) : p.Label, p.FileSystem == "" ? "RAW" : p.FileSystem, "Partition",
                    Size(p.Size), "Healthy", p.Info);
            }
        }

        /// <summary>
        /// A byte count in the largest unit that keeps it under 10000, as diskpart shows it.
        /// </summary>
        static string Size(ulong bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            int unit = 0;
            for (; bytes >= 10000 && unit < units.Length - 1; unit++)
                bytes /= 1024;
            return bytes + " " + units[unit];
        }
    }
}
