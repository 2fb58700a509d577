// Stand-in for the Windows device console (devcon.exe / devcon64.exe in the work folder) over the [Devices] list
// of the machine description, each "instance id|name|driver version". A device's hardware id is its instance id
// without the last part; an id given on the command line matches it whole or up to an '&'. "drivernodes <id>..."
// prints each matching device's driver node; "status ..." lists every device and its state. The program's one
// status call asks for every device ("status pci\ *", on Windows the ids "pci\" and "*"), but Mono's
// Process.Start splits the arguments as a shell would and hands over "pci*".
using System;
using System.Collections.Generic;
using System.Linq;

namespace Stubs
{
    internal static class Devcon
    {
        static int Main(string[] args)
        {
            if (args.Length < 2 || (args[0] != "drivernodes" && args[0] != "status"))
            {
                Console.Error.WriteLine("devcon: usage: devcon drivernodes|status <id>...");
                return 1;
            }
            Machine machine = Machine.Load();
            List<string[]> devices = new List<string[]>();
            for (int n = 0; machine.Get("Devices", "Device " + n) != null; n++)
                devices.Add(machine.Get("Devices", "Device " + n).Split('|'));
            List<string[]> found = devices.Where(d => args[0] == "status" || args.Skip(1).Any(id => Matches(d[0], id))).ToList();
            if (found.Count == 0)
            {
                Console.WriteLine("No matching devices found.");
                return 0;
            }
            foreach (string[] device in found)
            {
                Console.WriteLine(device[0]);
                Console.WriteLine("    Name: " + device[1]);
                if (args[0] == "status")
                {
                    Console.WriteLine("    Driver is running.");
                    continue;
                }
                Console.WriteLine("    Driver node #0:");
                Console.WriteLine("        Driver description is " + device[1]);
                Console.WriteLine("        Driver version is " + device[2]);
            }
            Console.WriteLine("{0} matching device(s) found.", found.Count);
            return 0;
        }

        static bool Matches(string instance, string id)
        {
            string hardware = instance.Substring(0, instance.LastIndexOf('\\')).ToUpperInvariant();
            return hardware == id.ToUpperInvariant() || hardware.StartsWith(id.ToUpperInvariant() + "&");
        }
    }
}
