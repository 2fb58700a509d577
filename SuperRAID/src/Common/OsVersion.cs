using System;

namespace SuperRAID.Common
{
    public class OsVersion
    {
        /// <summary>
        /// "Windows 7" or "Windows 8" from the NT version, with " 64 bit" on a 64-bit system;
        /// any other version gives "Unknown".
        /// </summary>
        public string Os
        {
            get
            {
                string os = new HardDrive.VolumeFactory().GetOSVersion();
                return Environment.Is64BitOperatingSystem ? os + " 64 bit" : os;
            }
        }

        /// <summary>
        /// True for a 32-bit process on a 64-bit system, which then calls the 64-bit tools.
        /// </summary>
        public static bool IsWow64()
        {
            return Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess;
        }
    }
}
