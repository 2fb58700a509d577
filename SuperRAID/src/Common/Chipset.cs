/*
 * Asks the native SuperRAIDExt library which chipset is present and returns its integer code,
 * which callers compare with the constants declared here (0 for unknown).
 */
using System.Runtime.InteropServices;

namespace SuperRAID.Common
{
    public class Chipset
    {
        // Chipset
        internal const int Unknown = 0;
        internal const int Intel = 1;
        internal const int NVidia = 2;
        internal const int AMD = 3;

        [DllImport("SuperRAIDExt", CallingConvention=CallingConvention.Cdecl)]
        private static extern int CheckChipset();

        public static int Check()
        {
            return CheckChipset();
        }
    }
}
