/*
 * Declares the kernel32 calls used to query a disk device: callers open it with CreateFile, test
 * for a handle of -1, send one control code with DeviceIoControl, then release it with
 * CloseHandle.
 */
using System;
using System.Runtime.InteropServices;

namespace HardDrive
{
    /// <summary>
    /// The kernel32 functions used to ask a disk or volume device directly.
    /// </summary>
    public static class Win32Api
    {
        /// <summary>
        /// CharSet.Ansi passes the device path, such as \\.\PHYSICALDRIVE1, as an ANSI string;
        /// failure returns a handle of -1.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern IntPtr CreateFile(String fileName, UInt32 desiredAccess, UInt32 shareMode, IntPtr securityAttributes,
            UInt32 creationDisposition, UInt32 flagsAndAttributes, IntPtr templateFile);

        /// <summary>
        /// Returns false when the request fails, in which case callers leave the output buffer
        /// unread.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DeviceIoControl(IntPtr device, UInt32 ioControlCode, IntPtr inBuffer, int inBufferSize,
            IntPtr outBuffer, int outBufferSize, out int bytesReturned, IntPtr overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);
    }
}
