/*
 * Wraps a handle from the native SuperRAIDExt library that reads and writes named settings, and
 * exposes that library's PCI scan. The constructor asks the native side for a handle with Create,
 * and every later get, set and write call passes that handle back. GetValue returns the options a
 * setting accepts and gives its current value through an out parameter. SetValue changes one
 * setting, and Flush calls WriteData with the caller's flag. The handle is released once, either
 * through Dispose or through the finalizer.
 */
using System.Runtime.InteropServices;

namespace SuperRAID.Common
{
    public class Scewin : System.IDisposable
    {
        /// <summary>
        /// Holds -1 until the constructor stores the handle returned by Create; every native call
        /// receives this value.
        /// </summary>
        int _Handle = -1;
        /// <summary>
        /// Guards Dispose so that repeated calls delete the native handle only once.
        /// </summary>
        bool _disposed = false;

        [DllImport("SuperRAIDExt", CallingConvention = CallingConvention.Cdecl)]
        static extern int Create(bool start);

        [DllImport("SuperRAIDExt", CallingConvention = CallingConvention.Cdecl)]
        static extern void Delete(int handle);

        /// <summary>
        /// The options come back as a SAFEARRAY of BSTRs, marshaled into a string array, and the
        /// current setting comes back as an out BSTR.
        /// </summary>
        [DllImport("SuperRAIDExt", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = global::System.Runtime.InteropServices.VarEnum.VT_BSTR)]
        static extern string[] GetBIOS(int handle,
            [MarshalAs(UnmanagedType.BStr)]string strDataName,
            [MarshalAs(UnmanagedType.BStr)]out string strCurrentSetting,
            [MarshalAs(UnmanagedType.BStr)]string strTitle,
            bool number,
            bool boot);

        [DllImport("SuperRAIDExt", CallingConvention = CallingConvention.Cdecl)]
        static extern void SetBIOS(int handle,
            [MarshalAs(UnmanagedType.BStr)]string strDataName,
            [MarshalAs(UnmanagedType.BStr)]string strValue,
            [MarshalAs(UnmanagedType.BStr)]string strTitle,
            bool number,
            bool boot);

        /// <summary>
        /// Returns the native result flag unchanged to Flush.
        /// </summary>
        [DllImport("SuperRAIDExt", CallingConvention = CallingConvention.Cdecl)]
        static extern bool WriteData(int handle, bool write);


        public Scewin(bool start)
        {
            _Handle = Create(start);
        }

        ~Scewin()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit release the finalizer has nothing left to free, so it is
            // suppressed.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not checked because the native handle is the only resource held.
        /// Both the explicit path and the finalizer delete it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                Delete(_Handle);
                _disposed = true;
            }
        }

        public string[] GetValue(string strDataName, out string strCurrentSetting, string strTitle, bool number = true, bool boot = false)
        {
            return GetBIOS(_Handle, strDataName, out strCurrentSetting, strTitle, number, boot);
        }

        public void SetValue(string strDataName, string strValue, string strTitle, bool number = true, bool boot = false)
        {
            SetBIOS(_Handle, strDataName, strValue, strTitle, number, boot);
        }

        public bool Flush(bool write)
        {
            return WriteData(_Handle, write);
        }
    }

    /// <summary>
    /// Has only a static native entry point, whose string array is marshaled from a SAFEARRAY of
    /// BSTRs.
    /// </summary>
    class ScanPCI
    {
        [DllImport("SuperRAIDExt", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = global::System.Runtime.InteropServices.VarEnum.VT_BSTR)]
        public static extern string[] CheckPCI();
    }
}
