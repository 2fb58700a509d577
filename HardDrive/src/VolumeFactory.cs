using System;
using System.Linq;
using System.Management;

namespace HardDrive
{
    /// <summary>
    /// Returns an object of the correct Volume type.
    /// </summary>
    public class VolumeFactory
    {
        private int _diskNumber;

        /// <summary>
        /// Constructor of the VolumeFactory class.
        /// </summary>
        public VolumeFactory()
        {
            // -1 means the partitions of all disks are returned.
            _diskNumber = -1;
        }

        /// <summary>
        /// Constructor of the VolumeFactory class with specific diskNumber.
        /// </summary>
        /// <param name="diskNumber"></param>
        public VolumeFactory(int diskNumber)
        {
            _diskNumber = diskNumber;
        }

        /// <summary>
        /// Creates an instance of a class derived from Volume based on whether the operating system is running on one of the newest UEFI systems or not.
        /// </summary>
        public Volume CreateInstance()
        {
            // A boot partition of type "GPT: System" is what selects the Volume2 or Volume3 scan.
            String query = "SELECT * FROM Win32_DiskPartition WHERE BootPartition=true AND Type='GPT: System'";
            WqlObjectQuery wqlQuery = new WqlObjectQuery(query);
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(wqlQuery);

            // The first matching partition decides; the loop never goes past it.
            foreach (ManagementObject partition in searcher.Get())
            {
                if (GetOSVersion() == "Windows 8")
                {
                    return new Volume3(_diskNumber);
                }
                else
                {
                    return new Volume2(_diskNumber);
                }
            }

            // Reached only when no such partition exists.
            return new Volume(_diskNumber);
        }

        /// <summary>
        /// Gets the name of the operating system, such as "Windows 7", "Windows 8",
        /// or "Unknown".
        /// </summary>
        public String GetOSVersion()
        {
            PlatformID platform = System.Environment.OSVersion.Platform;
            Version version = System.Environment.OSVersion.Version;

            // Only NT version 6.1 and 6.2 are recognised; anything else gives "Unknown", which
            // leads CreateInstance to Volume2.
            if (platform == PlatformID.Win32NT)
            {
                if (version.Major == 6)
                {
                    switch (version.Minor)
                    {
                        case 1:
                            return "Windows 7";
                        case 2:
                            return "Windows 8";
                    }
                }
            }

            return "Unknown";
        }
    }
}
