using System.Collections;
using System.Collections.Generic;
using SuperRAID.Utilities;

namespace SuperRAID.Common
{
    /// <summary>
    /// The BIOS "SATA Mode Selection" option: its choices, enumerated, and the current one, such
    /// as "IDE Mode", "AHCI Mode" or "RAID Mode".
    /// </summary>
    public class SataConfigure : IEnumerable<string>
    {
        protected string[] _Modes;
        protected string _CurrentMode = "";

        public SataConfigure() : this(new Scewin(false))
        {
        }

        /// <summary>
        /// Reads the option once; a null scewin leaves the reading to a derived class.
        /// </summary>
        public SataConfigure(Scewin scewin)
        {
            if (scewin != null)
            {
                _Modes = scewin.GetValue("SATA Mode Selection", out _CurrentMode, "SATA Configuration");
            }
        }

        public string CurrentMode
        {
            get { return _CurrentMode; }
        }

        /// <summary>
        /// Stages the new mode; it takes effect when the scewin is flushed.
        /// </summary>
        public virtual void ChangeMode(Scewin scewin, SataMode mode)
        {
            scewin.SetValue("SATA Mode Selection", mode == SataMode.RAID ? "RAID Mode" : "AHCI Mode", "SATA Configuration");
        }

        public IEnumerator<string> GetEnumerator()
        {
            return ((IEnumerable<string>)_Modes).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The program's view: the modes the service recorded under [SATA Mode] in SuperRAID.cfg, and
    /// changes asked of the service.
    /// </summary>
    public class SataConfigure2 : SataConfigure
    {
        public SataConfigure2() : base(null)
        {
            string path = string.Format("{0}\\SuperRAID.cfg", SettingsManager.Instance.GetCurrentDirectory());
            IniFile ini = new IniFile(path);
            _Modes = new string[ini.GetInt32("SATA Mode", "Count", 0)];
            for (int i = 0; i < _Modes.Length; i++)
            {
                _Modes[i] = ini.GetString("SATA Mode", i.ToString(), "");
            }
            _CurrentMode = ini.GetString("SATA Mode", "Current", "");
        }

        /// <summary>
        /// scewin is not used: the service stages the mode on its own scewin.
        /// </summary>
        public override void ChangeMode(Scewin scewin, SataMode mode)
        {
            ServiceClient client = new ServiceClient("SuperRAIDSvc");
            client.Execute(mode == SataMode.RAID ? ServiceCommand.SataModeClear : ServiceCommand.SataModeWrite);
        }
    }
}
