/*
 * Finds the boot volume's drive letter with a WMI query on Win32_Volume when constructed, and
 * exposes it as a read-only property.
 */
using System.Management;

namespace SuperRAID.Device
{
    public class BootVolume
    {
        private string _DriveLetter;
        public string DriveLetter
        {
            get
            {
                return _DriveLetter;
            }
        }

        public BootVolume()
        {
            _DriveLetter = "";
            WqlObjectQuery query = new WqlObjectQuery("SELECT DriveLetter FROM Win32_Volume WHERE BootVolume=true");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            ManagementObjectCollection moc = searcher.Get();
            // With several matching volumes the last one wins; with none, DriveLetter keeps the
            // value set above.
            foreach (ManagementObject volume in moc)
            {
                _DriveLetter = (string)volume.GetPropertyValue("DriveLetter");    
            }

        }
    }
}
