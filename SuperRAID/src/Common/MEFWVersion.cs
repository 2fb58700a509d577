using System.Runtime.InteropServices;

namespace SuperRAID.Common
{
    public class MEFWVersion
    {
        /// <summary>
        /// The values Get returns, named after the RST version they go with.
        /// </summary>
        public enum Version
        {
            RST13 = 13,
        }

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
