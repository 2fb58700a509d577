/*
 * Two static WMI lookups, each returning a string property of the first instance its query yields,
 * or "" when the query yields none.
 */
using System;
using System.Management;

namespace SuperRAID.WMI
{
    public class Wmi
    {
        /// <summary>
        /// Get the base board product.
        /// </summary>
        /// <returns>BaseBoard.Product</returns>
        public static string getBaseBoardProduct()
        {
            ObjectQuery obj = new WqlObjectQuery("SELECT Product FROM Win32_BaseBoard");
            ManagementObjectSearcher mos = new ManagementObjectSearcher(obj);
            // The loop returns on its first pass, so with several base boards only the first is
            // read. A null Product value comes back as null, not "".
            foreach (ManagementObject mo in mos.Get())
                return (String)mo.Properties["Product"].Value;

            return "";
        }

        /// <summary>
        /// Get the current operating system name.
        /// </summary>
        /// <returns>OperatingSystem.Name</returns>
        public static string getOperatingSystemName()
        {
            ObjectQuery obj = new WqlObjectQuery("SELECT * FROM Win32_OperatingSystem");
            ManagementObjectSearcher mos = new ManagementObjectSearcher(obj);
            foreach (ManagementObject mo in mos.Get())
                return (String)mo.Properties["Name"].Value;

            return "";
        }
   }
}
