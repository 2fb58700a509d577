using System.Diagnostics;

namespace SuperRAID.Common
{
    /// <summary>
    /// The helper process the program leaves running, if any; it is stopped when the program
    /// exits.
    /// </summary>
    static class Acorn
    {
        static Process _Process;

        public static void Kill()
        {
            if (_Process != null && !_Process.HasExited)
                _Process.Kill();
        }

        public static bool WaitForExit(int milliseconds)
        {
            return _Process == null || _Process.WaitForExit(milliseconds);
        }

        public static void Clean()
        {
            if (_Process != null)
                _Process.Dispose();
            _Process = null;
        }
    }
}
