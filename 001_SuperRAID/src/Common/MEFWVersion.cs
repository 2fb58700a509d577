using System.Runtime.InteropServices;

namespace SuperRAID.Common
{
    public class MEFWVersion
    {
        [DllImport("RSTExt.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern byte GetMEFWVersion();

        /// <summary>
        /// Returns the byte reported by RSTExt.dll. The export must use cdecl.
        /// </summary>
        public static byte Get()
        {
            return GetMEFWVersion();
        }
    }
}
