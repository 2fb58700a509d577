// Stand-in for WMI (System.Management): answers the WQL that SuperRAID and HardDrive issue - SELECT with a
// property list or *, a WHERE of "name=value" terms joined by AND, and ASSOCIATORS OF {Class.DeviceID='...'}
// WHERE AssocClass = ... - from the machine description, with WMI's value types.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Stubs;

namespace System.Management
{
    public class ObjectQuery
    {
        public ObjectQuery(string query)
        {
            QueryString = query;
        }

        public string QueryString { get; private set; }
    }

    public class WqlObjectQuery : ObjectQuery
    {
        public WqlObjectQuery(string query) : base(query)
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ObjectQuery _Query;

        public ManagementObjectSearcher(ObjectQuery query)
        {
            _Query = query;
        }

        /// <summary>
        /// Runs the query again on each call, against the machine as it is now.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            string query = _Query.QueryString.Trim();
            Match associators = Regex.Match(query, @"^ASSOCIATORS\s+OF\s+\{(\w+)\.DeviceID='(.*)'\}\s+WHERE\s+AssocClass\s*=\s*(\w+)$", RegexOptions.IgnoreCase);
            if (associators.Success)
                return new ManagementObjectCollection(Associators(associators.Groups[3].Value, associators.Groups[2].Value));

            Match select = Regex.Match(query, @"^SELECT\s+(.+?)\s+FROM\s+(\w+)(?:\s+WHERE\s+(.+))?$", RegexOptions.IgnoreCase);
            // A query that neither pattern matches throws ArgumentException here, whereas WMI
            // reports a malformed WQL query as a ManagementException.
            if (!select.Success)
                throw new ArgumentException("Unsupported query: " + query);
            IEnumerable<ManagementObject> result = Instances(select.Groups[2].Value);
            if (select.Groups[3].Success)
            {
                foreach (string term in Regex.Split(select.Groups[3].Value, @"\s+AND\s+", RegexOptions.IgnoreCase))
                {
                    string[] parts = term.Split(new[] { '=' }, 2);
                    string name = parts[0].Trim();
                    string value = parts[1].Trim();
                    if (value.StartsWith("'"))
                        value = value.Substring(1, value.Length - 2).Replace(@"\\", @"\");
                    // Each term compares the property's string form with the unquoted value,
                    // ignoring case, and drops objects that lack the property. WQL's OR, LIKE and
                    // comparison operators are not understood here.
                    result = result.Where(item => item.Properties.Has(name) &&
                        string.Equals(Convert.ToString(item[name]), value, StringComparison.OrdinalIgnoreCase)).ToList();
                }
            }
            string properties = select.Groups[1].Value.Trim();
            if (properties != "*")
                result = result.Select(item => item.Select(properties.Split(',').Select(p => p.Trim()))).ToList();
            return new ManagementObjectCollection(result.ToList());
        }

        public void Dispose()
        {
        }

        private static List<ManagementObject> Instances(string className)
        {
            Machine machine = Machine.Load();
            List<ManagementObject> list = new List<ManagementObject>();
            switch (className.ToLowerInvariant())
            {
                case "win32_computersystem":
                    list.Add(new ManagementObject("Name", machine.Get("Computer", "Name"), "Manufacturer", machine.Get("Computer", "Manufacturer"),
                        "Model", machine.Get("Computer", "Model")));
                    break;
                case "win32_baseboard":
                    list.Add(new ManagementObject("Manufacturer", machine.Get("Computer", "Manufacturer"), "Product", machine.Get("Computer", "Product"),
                        "Model", null));
                    break;
                case "win32_processor":
                    list.Add(new ManagementObject("Family", ushort.Parse(machine.Get("Computer", "ProcessorFamily"))));
                    break;
                case "win32_operatingsystem":
                    list.Add(new ManagementObject("Name", machine.Get("Computer", "OperatingSystem")));
                    break;
                case "win32_physicalmemory":
                    foreach (string capacity in machine.Get("Computer", "Memory").Split('|'))
                        list.Add(new ManagementObject("Capacity", ulong.Parse(capacity)));
                    break;
                case "win32_diskdrive":
                    foreach (Disk disk in machine.Disks())
                        list.Add(DiskDrive(disk));
                    break;
                case "win32_diskpartition":
                    foreach (Disk disk in machine.Disks())
                        list.AddRange(disk.Partitions.Select(DiskPartition));
                    break;
                case "win32_volume":
                    // A DVD drive without a Letter has a null DriveLetter.
                    if (machine.Get("CDROM", "Model") != null)
                    {
                        list.Add(new ManagementObject("DeviceID", @"\\?\Volume{ffffffff-0000-0000-0000-000000000000}\", "DriveLetter", machine.Get("CDROM", "Letter"),
                            "Label", null, "FileSystem", null, "DriveType", 5u, "Capacity", null, "BootVolume", false, "SystemVolume", false));
                    }
                    foreach (Disk disk in machine.Disks())
                    {
                        foreach (Partition p in disk.Partitions.Where(p => p.IsVolume))
                        {
                            list.Add(new ManagementObject("DeviceID", p.VolumeID, "DriveLetter", p.Letter == "" ? null : p.Letter,
                                "Label", p.Label == "" ? null : p.Label, "FileSystem", p.FileSystem == "" ? null : p.FileSystem, "DriveType", 3u,
                                "Capacity", p.Size, "BootVolume", p.Info == "Boot", "SystemVolume", p.Info == "System"));
                        }
                    }
                    break;
                default:
                    // A class missing from this switch throws ArgumentException, whereas WMI
                    // throws a ManagementException for an unknown class.
                    throw new ArgumentException("Unsupported class: " + className);
            }
            return list;
        }

        private static ManagementObject DiskDrive(Disk disk)
        {
            return new ManagementObject("Index", (uint)disk.Index, "DeviceID", disk.DeviceID, "Model", disk.Values["Model"], "Caption", disk.Values["Model"],
                "SerialNumber", disk.Values["SerialNumber"], "InterfaceType", disk.Values["InterfaceType"], "SCSIBus", uint.Parse(disk.Values["SCSIBus"]),
                "Size", disk.Size, "MediaType", "Fixed hard disk media");
        }

        private static ManagementObject DiskPartition(Partition p)
        {
            string type;
            if (p.Disk.Gpt)
                type = p.Kind == "System" ? "GPT: System" : p.Kind == "Primary" ? "GPT: Basic Data" : "GPT: Unknown";
            else
                type = p.Kind == "Primary" ? "Installable File System" : "Unknown";
            return new ManagementObject("DeviceID", string.Format("Disk #{0}, Partition #{1}", p.Disk.Index, p.Number - 1), "DiskIndex", (uint)p.Disk.Index,
                "Index", (uint)(p.Number - 1), "Size", p.Size, "StartingOffset", p.Offset, "Type", type, "BootPartition", p.Kind == "System");
        }

        private static List<ManagementObject> Associators(string assocClass, string deviceId)
        {
            Machine machine = Machine.Load();
            List<ManagementObject> list = new List<ManagementObject>();
            foreach (Disk disk in machine.Disks())
            {
                if (assocClass.Equals("Win32_DiskDriveToDiskPartition", StringComparison.OrdinalIgnoreCase))
                {
                    if (disk.DeviceID.Equals(deviceId, StringComparison.OrdinalIgnoreCase))
                        list.AddRange(disk.Partitions.Select(DiskPartition));
                }
                else if (assocClass.Equals("Win32_LogicalDiskToPartition", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (Partition p in disk.Partitions)
                    {
                        if ((string)DiskPartition(p)["DeviceID"] == deviceId && p.Letter != "")
                            list.Add(new ManagementObject("DeviceID", p.Letter, "VolumeName", p.Label, "FileSystem", p.FileSystem, "DriveType", 3u));
                    }
                }
                else
                {
                    throw new ArgumentException("Unsupported association: " + assocClass);
                }
            }
            return list;
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _Items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            _Items = items;
        }

        public int Count
        {
            get { return _Items.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return _Items.GetEnumerator();
        }

        /// <summary>
        /// Nothing is released here, whereas WMI's collection frees its underlying enumerator on
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        public PropertyDataCollection Properties { get; private set; }

        /// <summary>
        /// Takes property names and values in turn.
        /// </summary>
        internal ManagementObject(params object[] nameValues)
        {
            Properties = new PropertyDataCollection();
            for (int i = 0; i < nameValues.Length; i += 2)
                Properties.Add((string)nameValues[i], nameValues[i + 1]);
        }

        /// <summary>
        /// A copy with only the named properties, as a SELECT with a property list returns.
        /// </summary>
        internal ManagementObject Select(IEnumerable<string> names)
        {
            ManagementObject copy = new ManagementObject();
            foreach (string name in names)
                copy.Properties.Add(name, this[name]);
            return copy;
        }

        /// <summary>
        /// Throws for a property the object does not have.
        /// </summary>
        public object this[string propertyName]
        {
            get { return Properties[propertyName].Value; }
        }

        public object GetPropertyValue(string propertyName)
        {
            return this[propertyName];
        }
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, PropertyData> _Items = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        internal void Add(string name, object value)
        {
            _Items[name] = new PropertyData(value);
        }

        internal bool Has(string name)
        {
            return _Items.ContainsKey(name);
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                PropertyData data;
                if (!_Items.TryGetValue(propertyName, out data))
                    throw new ArgumentException("Not found: " + propertyName);
                return data;
            }
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}
