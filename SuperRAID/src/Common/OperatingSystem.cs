using System.Diagnostics;

namespace SuperRAID.Common
{
    public class OperatingSystem
    {
        /// <summary>
        /// Restarts Windows at once, so setup goes on through the RunOnce entry.
        /// </summary>
        public static void Restart()
        {
            ProcessStartInfo info = new ProcessStartInfo("shutdown.exe", "/r /t 0");
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            Process.Start(info);
        }
    }
}
