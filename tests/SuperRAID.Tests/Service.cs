using System.IO;
using SuperRAID.Common;
using SuperRAID.Utilities;

namespace SuperRAID.Tests
{
    /// <summary>
    /// The service, with its control-code handler reachable as the service control manager reaches it.
    /// </summary>
    public class Service : SuperRAIDSvc.MainService
    {
        public void Control(ServiceCommand command)
        {
            OnCustomCommand((int)command);
        }

        public static IniFile Cfg
        {
            get { return new IniFile(Path.Combine(SettingsManager.Instance.GetCurrentDirectory(), "SuperRAID.cfg")); }
        }
    }
}
