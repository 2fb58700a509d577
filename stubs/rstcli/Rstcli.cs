// Stand-in for the Intel RST command line (rstcli.exe / rstcli64.exe) over the machine description. With the
// BIOS SATA mode at "RAID Mode" it lists the disks (-I, -I -d) and the [RAID] volumes (-I -v), and reports,
// creates and sets the acceleration (--accelerate --accel-info / --createCache / --setAccelConfig): the cache
// is the SSD's Cache key and the accelerated disk or volume its Accelerated key. -C makes a [RAID] volume.
// Values start at column 19.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Stubs
{
    internal static class Rstcli
    {
        static Machine _Machine;
        static List<Disk> _Disks;

        static int Main(string[] args)
        {
            _Machine = Machine.Load();
            _Disks = _Machine.Disks();
            string bios = _Machine.Get("BIOS", "SATA Mode Selection") ?? "";
            if (bios.Split('|')[1] != "RAID Mode")
            {
                Console.WriteLine("No Intel(R) RAID controller found.");
                return 1;
            }
            string command = string.Join(" ", args);
            if (command == "-I" || command == "-I -d")
            {
                Console.WriteLine(command == "-I" ? "--END DEVICE INFORMATION--" : "--DISK INFORMATION--");
                foreach (Disk disk in _Disks)
                {
                    Console.WriteLine();
                    PrintDisk(disk);
                }
                return 0;
            }
            if (command == "-I -v")
            {
                for (int n = 0; _Machine.Get("RAID", "Volume " + n) != null; n++)
                {
                    string[] volume = _Machine.Get("RAID", "Volume " + n).Split('|');
                    List<Disk> members = volume.Skip(1).Select(i => _Disks[int.Parse(i)]).ToList();
                    Console.WriteLine("--VOLUME INFORMATION--");
                    Console.WriteLine();
                    Line("Name", volume[0]);
                    // Every volume reports RAID level 0, a 128 KB stripe, Normal state and a
                    // bootable flag here, whatever its members; the real tool reports each
                    // volume's own level, stripe size and state.
                    Line("Raid Level", "0");
                    Line("Size", Gb(members.Aggregate(0UL, (sum, d) => sum + d.Size)));
                    Line("StripeSize", "128 KB");
                    Line("Num Disks", members.Count.ToString());
                    Line("State", "Normal");
                    Line("System", members.Any(d => d.Partitions.Any(p => p.Info == "Boot")) ? "True" : "False");
                    Line("Bootable", "True");
                    Line("Block Size", "512");
                    Console.WriteLine();
                    Console.WriteLine("--DISKS IN VOLUME: {0} --", volume[0]);
                    foreach (Disk disk in members)
                    {
                        Console.WriteLine();
                        PrintDisk(disk);
                    }
                    Console.WriteLine();
                }
                return 0;
            }
            Disk cache = _Disks.FirstOrDefault(d => d.Values.ContainsKey("Cache"));
            if (command == "--accelerate --accel-info")
            {
                if (cache == null)
                {
                    Console.WriteLine("There is no cache volume.");
                    return 0;
                }
                Console.WriteLine("--CACHE VOLUME INFORMATION--");
                Line("Cache Device", Model(cache));
                Line("Cache Size", cache.Values["Cache"] + " GB");
                Console.WriteLine();
                Console.WriteLine("-- ACCELERATION CONFIGURATION --");
                string accelerated = cache.Values.ContainsKey("Accelerated") ? cache.Values["Accelerated"] : null;
                Disk target = _Disks.FirstOrDefault(d => Id(d) == accelerated);
                Console.WriteLine("Accelerated Device: {0}", accelerated == null ? "None" : target != null ? Model(target) : accelerated);
                Console.WriteLine("Acceleration Mode : {0}", accelerated == null ? "None" : "Enhanced");
                return 0;
            }
            if (args.Length == 6 && command.StartsWith("--accelerate --createCache --SSD ") && args[4] == "--cache-size")
            {
                Disk ssd = _Disks.FirstOrDefault(d => Id(d) == args[3]);
                if (cache != null)
                    return Fail("A cache volume already exists.");
                if (ssd == null || ssd.Rotating || ssd.Partitions.Count != 0)
                    return Fail("The device " + args[3] + " is not an empty solid state disk.");
                ssd.Values["Cache"] = args[5];
                return Save("Create cache volume: success");
            }
            if (args.Length == 6 && command.StartsWith("--accelerate --setAccelConfig --") && args[4] == "--mode")
            {
                string target = args[3];
                if (cache == null)
                    return Fail("There is no cache volume.");
                if (args[2] == "--disk-to-accel" ? !_Disks.Any(d => Id(d) == target && d != cache)
                    : !Enumerable.Range(0, 8).Any(n => (_Machine.Get("RAID", "Volume " + n) ?? "").Split('|')[0] == target))
                    return Fail("The device " + target + " cannot be accelerated.");
                cache.Values["Accelerated"] = target;
                return Save("Set acceleration configuration: success");
            }
            int disks = Array.IndexOf(args, "-E"), name = Array.IndexOf(args, "-n");
            if (args[0] == "-C" && disks != -1 && name != -1)
            {
                List<Disk> members = args.Skip(disks + 1).Select(id => _Disks.FirstOrDefault(d => Id(d) == id)).ToList();
                if (members.Count == 0 || members.Contains(null))
                    return Fail("FAILURE: the member devices are not valid.");
                int n = 0;
                while (_Machine.Get("RAID", "Volume " + n) != null)
                    n++;
                // Only the name and the member disks are recorded; any level, stripe size or other
                // option on the command line is ignored, while the real tool builds the volume to
                // those options.
                _Machine.Set("RAID", "Volume " + n, args[name + 1] + "|" + string.Join("|", members.Select(d => d.Index)));
                return Save("SUCCESS: volume " + args[name + 1] + " created.");
            }
            return Fail("Invalid command line: " + command);
        }

        static string Id(Disk disk)
        {
            return string.Format("0-{0}-0-0", disk.Values["SCSIBus"]);
        }

        static string Model(Disk disk)
        {
            return disk.Values["Model"].Replace(" ATA Device", "");
        }

        static string Gb(ulong bytes)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F1} GB", bytes / 1073741824.0);
        }

        static void Line(string label, string value)
        {
            Console.WriteLine("{0,-19}{1}", label + ":", value);
        }

        static void PrintDisk(Disk disk)
        {
            bool member = Enumerable.Range(0, 8).Any(n => (_Machine.Get("RAID", "Volume " + n) ?? "").Split('|').Skip(1).Contains(disk.Index.ToString()));
            Line("ID", Id(disk));
            Line("Type", "Disk");
            Line("Disk Type", disk.Rotating ? "SATA HDD" : "SATA SSD");
            // Every disk reports Normal state here; the real tool reports each disk's actual
            // state.
            Line("State", "Normal");
            Line("Size", Gb(disk.Size));
            Line("Free Size", Gb(disk.Free));
            Line("System Disk", disk.Partitions.Any(p => p.Info == "Boot") ? "True" : "False");
            Line("Usage", disk.Values.ContainsKey("Cache") ? "Cache device" : member ? "Array member" : "Pass through");
            Line("Serial Number", disk.Values["SerialNumber"]);
            Line("Model", Model(disk));
        }

        static int Save(string message)
        {
            foreach (Disk disk in _Disks)
                _Machine.Save(disk);
            _Machine.Save();
            Console.WriteLine(message);
            return 0;
        }

        static int Fail(string message)
        {
            Console.WriteLine(message);
            return 1;
        }
    }
}
