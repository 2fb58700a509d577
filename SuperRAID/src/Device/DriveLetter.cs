/*
 * Builds the sorted list of drive letters from C: to Z: that no volume uses. It adds all of them,
 * then removes each letter that WMI reports for Win32_Volume.
 */
using System;
using System.Collections.Generic;
using System.Management;
using SuperRAID.Common;

namespace SuperRAID.Device
{
    /// <summary>
    /// 可用磁碟機代號列表管理工具。
    /// </summary>
    class DriveLetter : EnumerateBase<String>
    {
        /// <summary>
        /// 初始化。
        /// </summary>
        public DriveLetter() : base()
        {
            //填滿全部磁碟機代號。
            for (int i = 'C'; i <= 'Z'; i++)
            {
                // Each entry is the letter followed by a colon, e.g. 'C' gives "C:", the same form
                // Win32_Volume reports.
                _Items.Add(String.Format("{0:C}:", Convert.ToChar(i)));
            }

            //使用 WMI 查詢已使用的磁碟機代號。
            WqlObjectQuery queryObjectWindowsDdiskPartition =
                new WqlObjectQuery("SELECT DriveLetter FROM Win32_Volume");

            ManagementObjectSearcher queryWindowsDiskPartition =
                new ManagementObjectSearcher(queryObjectWindowsDdiskPartition);

            foreach (ManagementObject managementObject in queryWindowsDiskPartition.Get())
            {
                // Volumes without a letter report null, which Remove ignores.
                _Items.Remove((String)(managementObject.GetPropertyValue("DriveLetter")));
            }

            _Items.Sort();
        }
    }
}
