/*
 * Reads the Capacity of every Win32_PhysicalMemory module once, in the constructor, and adds them
 * up in units of 1024³ bytes. Capacity holds the total with two decimals and " GB", and RAM holds
 * it rounded to a whole number.
 */
using System;
using System.Management;

namespace SuperRAID.Device
{
    public class PhysicalMemory
    {
        #region Constructor

        public PhysicalMemory()
        {
            double capacity = 0;

            ObjectQuery obj = new WqlObjectQuery("SELECT Capacity FROM Win32_PhysicalMemory");
            ManagementObjectSearcher mos = new ManagementObjectSearcher(obj);
            foreach (ManagementObject mo in mos.Get())
            {
                ulong temp = (ulong)mo.GetPropertyValue("Capacity");
                // Example: modules of 8589934592 and 4294967296 bytes add 8.0 and 4.0, giving
                // "12.00 GB" and RAM 12.
                capacity += temp / (Math.Pow(1024.0, 3));
            }

            _Capacity = string.Format("{0:F2} GB", capacity);   
            _RAM = Convert.ToInt32(string.Format("{0:F0}", capacity));
        }

         #endregion

        #region Properties

        public string Capacity
        {
            get
            {
                return _Capacity;
            }
        }

        public Int32 RAM
        {
            get
            {
                return _RAM;
            }
        }
        #endregion

        #region Fields

        private string _Capacity;

        private Int32 _RAM;
       
        #endregion

    }

}
