/*
 * Counts the running processes with the given name and returns true when fewer than two exist;
 * SuperRAID is the default name.
 */
using System.Diagnostics;

namespace SuperRAID.Common
{
    class ProcessChecker
    {
        public static bool IsProcessing(ProcessCheckRange type, string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            return processes.Length < 2;
        }

        public static bool IsProcessing(ProcessCheckRange type)
        {
            return IsProcessing(type, "SuperRAID");
        }
    }
}
