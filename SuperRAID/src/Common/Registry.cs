/*
 * Reads and writes registry values through direct advapi32 calls, which lets the caller choose the
 * 32-bit or 64-bit registry view with the WOW64 access flags. GetRegKey64 and GetRegKey32 open the
 * key in a given view, size the value with a first query, read it into unmanaged memory with a
 * second query, and convert it by registry type. GetRegValue does the same on the local-machine
 * hive with read access and no view flag. SetRegValue marshals a string, string list, 32-bit or
 * 64-bit number into unmanaged memory and writes it, opening the 64-bit view when the process runs
 * under WOW64. Each method closes its key and frees its buffer in a finally block.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace SuperRAID.Common
{
    public class Registry
    {
        /// <summary>
        /// No CharSet is given, so these imports use ANSI and bind to the A entry points. String
        /// data is therefore read and written as ANSI bytes.
        /// </summary>
        [DllImport("Advapi32.dll")]
        private static extern UInt32 RegOpenKeyEx(UIntPtr hKey, string lpSubKey, UInt32 ulOptions, int
            samDesired, out UIntPtr phkResult);
        [DllImport("Advapi32.dll")]
        private static extern UInt32 RegCloseKey(UIntPtr hKey);
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern uint RegQueryValueEx(UIntPtr hKey, string lpValueName, int lpReserved, ref RegistryValueKind lpType, IntPtr lpData, ref int lpcbData);
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern UInt32 RegSetValueEx(
            UIntPtr hKey,
            [MarshalAs(UnmanagedType.LPStr)] String lpValueName,
            Int32 Reserved,
            RegistryValueKind dwType,
            IntPtr lpData,
            Int32 cbData);
        /// <summary>
        /// Access masks passed as samDesired. 0x00020000 is the standard read right and 0x000f0000
        /// the standard required rights, and the WOW64 flags choose which registry view a key opens
        /// in.
        /// </summary>
        public enum RegSAM
        {
            QueryValue = 0x00000001,
            SetValue = 0x00000002,
            CreateSubKey = 0x00000004,
            EnumerateSubKeys = 0x00000008,
            Notify = 0x00000010,
            CreateLink = 0x00000020,
            WOW64_32Key = 0x00000200,
            WOW64_64Key = 0x00000100,
            WOW64_Res = 0x00000300,
            Read = 0x00020000 | QueryValue | EnumerateSubKeys | Notify,
            Write = 0x00020000 | SetValue | CreateSubKey,
            Execute = 0x00020000 | QueryValue | EnumerateSubKeys | Notify,
            AllAccess = 0x000f0000 | QueryValue | SetValue | CreateSubKey
            |
            EnumerateSubKeys | Notify | CreateLink
        }
        const uint KEY_QUERY_VALUE = 0x0001;
        const uint KEY_SET_VALUE = 0x0002;
        const uint KEY_CREATE_SUB_KEY = 0x0004;
        const uint KEY_ENUMERATE_SUB_KEYS = 0x0008;
        const uint KEY_NOTIFY = 0x0010;
        const uint KEY_CREATE_LINK = 0x0020;
        const uint KEY_WOW64_32KEY = 0x0200;
        const uint KEY_WOW64_64KEY = 0x0100;
        const uint KEY_WOW64_RES = 0x0300;

        /// <summary>
        /// Predefined root handle values that RegOpenKeyEx accepts in place of an opened key.
        /// </summary>
        public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        public static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001u);

        /// <summary>
        /// Query key value
        /// </summary>
        /// <param name="inHive"></param>
        /// <param name="inKeyName"></param>
        /// <param name="inPropertyName"></param>
        /// <returns></returns>
        public static object GetRegKey64(UIntPtr inHive, String inKeyName, string inPropertyName)
        {
            // Forces the 64-bit view, so on a 64-bit system a 32-bit process reads the native keys
            // rather than the redirected ones.
            return GetRegKey64(inHive, inKeyName, RegSAM.WOW64_64Key, inPropertyName);
        }

        public static object GetRegKey32(UIntPtr inHive, String inKeyName, string inPropertyName)
        {
            // Performs the same read in the 32-bit view, which holds the Wow6432Node entries.
            return GetRegKey64(inHive, inKeyName, RegSAM.WOW64_32Key, inPropertyName);
        }

        /// <summary>
        /// Returns a string, int or long according to the registry type. Returns null when the key
        /// cannot be opened or the value is missing, empty or cannot be read. Any other type falls
        /// through to an ANSI string read of the buffer.
        /// </summary>
        public static object GetRegKey64(UIntPtr inHive, String inKeyName, RegSAM in32or64key, string inPropertyName)
        {
            UIntPtr hkey = UIntPtr.Zero;
            IntPtr valData = IntPtr.Zero;
            try
            {
                // Any nonzero status, such as a missing key or denied access, returns null.
                UInt32 lResult = RegOpenKeyEx(inHive, inKeyName, 0, (int)(RegSAM.QueryValue | in32or64key), out hkey);
                if (0 != lResult)
                {
                    return null;
                }
                int iValLength = 0;
                RegistryValueKind pKind = RegistryValueKind.Unknown;
                // This first call passes no buffer and only learns the size. Its status is not
                // checked, because a missing value leaves iValLength at zero, which the next check
                // catches.
                uint result = RegQueryValueEx(hkey, inPropertyName, 0, ref pKind, IntPtr.Zero, ref iValLength);
                if (iValLength == 0)
                {
                    return null;
                }
                // For example, a DWord value reports 4 bytes, so 4 bytes are allocated and
                // ReadInt32 reads them.
                valData = Marshal.AllocHGlobal(iValLength);
                result = RegQueryValueEx(hkey, inPropertyName, 0, ref pKind, valData, ref iValLength);
                if (result != 0)
                {
                    return null;
                }
                else
                {
                    switch (pKind)
                    {
                        case RegistryValueKind.String:
                            return Marshal.PtrToStringAnsi(valData);
                        case RegistryValueKind.DWord:
                            return Marshal.ReadInt32(valData);
                        case RegistryValueKind.QWord:
                            return Marshal.ReadInt64(valData);
                    }
                }

                // Any other kind, such as a multi-string or expandable string, is read up to its
                // first null as one ANSI string.
                return Marshal.PtrToStringAnsi(valData);
            }
            finally
            {
                // Runs on every return, including the early nulls, so the key handle and the
                // buffer are released once each.
                if (UIntPtr.Zero != hkey)
                {
                    RegCloseKey(hkey);
                }
                if (IntPtr.Zero != valData)
                {
                    Marshal.FreeHGlobal(valData);
                }
            }
        }

        public static object GetRegValue(string registryPath, string valName)
        {
            UIntPtr hkey = UIntPtr.Zero;
            IntPtr valData = IntPtr.Zero;
            int iValLength = 0;
            RegistryValueKind pKind = RegistryValueKind.Unknown;
            try
            {
                // Opened with Read and no view flag, so a 32-bit process under WOW64 sees the
                // redirected view here, unlike in SetRegValue.
                uint result = RegOpenKeyEx(HKEY_LOCAL_MACHINE, registryPath, 0, (int)RegSAM.Read, out hkey);
                if (result == 0)
                {
                    iValLength = 0;
                    pKind = RegistryValueKind.Unknown;
                    result = RegQueryValueEx(hkey, valName, 0, ref pKind, IntPtr.Zero, ref iValLength);
                    if (iValLength == 0)
                    {
                        return null;
                    }
                    valData = Marshal.AllocHGlobal(iValLength);
                    result = RegQueryValueEx(hkey, valName, 0, ref pKind, valData, ref iValLength);
                    if (result != 0)
                    {
                        return null;
                    }
                    // Unlike GetRegKey64, any kind other than these three falls out of the switch
                    // and returns null.
                    switch (pKind)
                    {
                        case RegistryValueKind.String:
                            return Marshal.PtrToStringAnsi(valData);
                        case RegistryValueKind.DWord:
                            return Marshal.ReadInt32(valData);
                        case RegistryValueKind.QWord:
                            return Marshal.ReadInt64(valData);
                    }
                }
            }
            finally
            {
                if (hkey != UIntPtr.Zero)
                {
                    RegCloseKey(hkey);
                }
                if (valData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(valData);
                }
            }
            // Also reached when the key cannot be opened.
            return null;
        }

        public static bool SetRegValue(string registryPath, string valName, object value, RegistryValueKind type)
        {
            UIntPtr hkey = UIntPtr.Zero;
            IntPtr valData = IntPtr.Zero;
            // Only SetValue access is requested. Under WOW64 the 64-bit view is added, so the
            // write lands in the native registry rather than the Wow6432Node copy.
            RegSAM rs = RegSAM.SetValue;
            if (OsVersion.IsWow64())
            {
                rs |= RegSAM.WOW64_64Key;
            }
            try
            {
                UInt32 result = RegOpenKeyEx(HKEY_LOCAL_MACHINE, registryPath, 0, (int)rs, out hkey);
                if (result == 0)
                {
                    Int32 valsize = 0;
                    switch (type)
                    {
                        // Each string gets its own null and the list one more; e.g. {"a","bc"}
                        // becomes "a\0bc\0\0" and valsize is 6. The size counts ANSI bytes.
                        case RegistryValueKind.MultiString:
                            string[] array = (string[])value;
                            string output = string.Empty;
                            foreach (string s in array)
                            {
                                output += string.Format("{0}\0", s);
                            }
                            valsize = System.Text.Encoding.Default.GetByteCount(output) + 1;
                            valData = Marshal.StringToHGlobalAnsi(output);
                            break;
                        case RegistryValueKind.String:
                            // ANSI bytes and the terminating null.
                            valsize = System.Text.Encoding.Default.GetByteCount((string)value) + 1;
                            valData = Marshal.StringToHGlobalAnsi((string)value);
                            break;
                        case RegistryValueKind.DWord:
                            // Uses a fixed 4 bytes. The value must be a boxed int, or the unboxing
                            // cast throws InvalidCastException.
                            valsize = Marshal.SizeOf(typeof(int));
                            valData = Marshal.AllocHGlobal(valsize);
                            Marshal.WriteInt32(valData, (int)(value));
                            break;
                        case RegistryValueKind.QWord:
                            // Uses a fixed 8 bytes. The value must be a boxed long, or the
                            // unboxing cast throws.
                            valsize = Marshal.SizeOf(typeof(Int64));
                            valData = Marshal.AllocHGlobal(valsize);
                            Marshal.WriteInt64(valData, (Int64)(value));
                            break;
                    }
                    // The method returns true only when both the open and this write report status
                    // 0.
                    result = RegSetValueEx(hkey, valName, 0, type, valData, valsize);
                    if (result != 0)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                if (UIntPtr.Zero != hkey)
                {
                    RegCloseKey(hkey);
                }
                if (IntPtr.Zero != valData)
                {
                    Marshal.FreeHGlobal(valData);
                }
            }
        }
    }
}
