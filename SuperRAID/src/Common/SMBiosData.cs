/*
 * Reads the raw SMBIOS table that Windows keeps in the registry and returns the string-area bytes
 * of structures of one type. GetSMBIOSDataEx collects every match, while GetSMBIOSData stops at
 * the first and returns "" when nothing matches or the key is missing. Both walk the table the
 * same way, one structure per pass of the outer loop.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;

namespace SuperRAID.Common
{
    public class SMBiosData
    {
        /// <summary>
        /// 多次查詢SMBios Data表資料
        /// </summary>
        /// <param name="iTypeNo">Number of SMBios Data type</param>
        /// <returns>string list</returns>
        public static List<string> GetSMBIOSDataEx(int iTypeNo)
        {
            List<string> outList = new List<string>();

            String strKeySubEx = @"SYSTEM\\CurrentControlSet\\services\\mssmbios\\Data";

            RegistryKey subBaseEx = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strKeySubEx);
            if (subBaseEx != null)
            {
                Byte[] rBytesEx;

                rBytesEx = (Byte[])subBaseEx.GetValue("SMBiosData", "");
                subBaseEx.Close();

                // Starts at 8 to skip the header ahead of the structure table. Each structure
                // begins with its type byte and its formatted-area length, so adding the length
                // lands on the first string; e.g. a structure at 8 with length 27 moves i to 35.
                for (int i = 8; i < rBytesEx.Length; i++)
                {
                    int iTypeEx = rBytesEx[i];
                    i += rBytesEx[i + 1];

                    string strTypeDataEx = "";

                    // Reads up to the double zero that ends a structure's strings. Single zeros
                    // between strings are kept, so matched strings come back joined by '\0'
                    // characters, and a structure with no strings yields "".
                    while (!(rBytesEx[i] == 0 && rBytesEx[i + 1] == 0))
                    {
                        if (iTypeEx == iTypeNo)
                        {
                            strTypeDataEx += System.Text.Encoding.Default.GetString(rBytesEx, i, 1);
                        }

                        i++;
                    }

                    // Together with the loop's own i++, this steps past both terminating zeros
                    // onto the next structure's type byte.
                    i++;

                    if (iTypeEx == iTypeNo)
                    {
                        outList.Add(strTypeDataEx);
                    }
                }
            }

            return outList;
        }

        /// <summary>
        /// 查詢SMBios Data表資料
        /// </summary>
        /// <param name="iTypeNo">Number of SMBios Data type</param>
        /// <returns>string</returns>
        public static string GetSMBIOSData(int iTypeNo)
        {

            String strKeySub = @"SYSTEM\\CurrentControlSet\\services\\mssmbios\\Data";

            RegistryKey subBase = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strKeySub);
            if (subBase != null)
            {
                Byte[] rBytes;

                rBytes = (Byte[])subBase.GetValue("SMBiosData", "");
                subBase.Close();

                for (int i = 8; i < rBytes.Length; i++)
                {
                    int iType = rBytes[i];
                    i += rBytes[i + 1];

                    string strTypeData = "";

                    while (!(rBytes[i] == 0 && rBytes[i + 1] == 0))
                    {
                        if (iType == iTypeNo)
                        {
                            strTypeData += System.Text.Encoding.Default.GetString(rBytes, i, 1);
                        }

                        i++;
                    }

                    i++;

                    if (iType == iTypeNo)
                    {
                        return strTypeData;
                    }
                }
            }

            return "";
        }
    }
}
