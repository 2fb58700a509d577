/*
 * Setup step that, when e.Value.Get(0) is true, calls GuiEnable on a SmartResponseX79Tiny and then
 * writes RST/Value = 0 to SuperRAID.cfg; otherwise it does nothing.
 */
using SuperRAID.ISRT;

namespace SuperRAID.Setup
{
    class SmartResponseX79Setup : SetupBase
    {
        public void Run(object sender, SetupEventArgs e)
        {
            if (e.Value.Get(0))
            {
                ISRT.SmartResponseX79 smartResponse = new ISRT.SmartResponseX79Tiny();
                smartResponse.GuiEnable();

                string pathname = string.Format("{0}\\SuperRAID.cfg", Common.SettingsManager.Instance.GetCurrentDirectory());
                Utilities.IniFile ini = new Utilities.IniFile(pathname);
                ini.WriteValue("RST", "Value", 0);
            }
        }
    }
}
