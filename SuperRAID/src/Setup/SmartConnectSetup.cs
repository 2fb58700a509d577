using System;
using System.Windows.Forms;

using SuperRAID.Common;
using SuperRAID.ISCT;

namespace SuperRAID.Setup
{
    /// <summary>
    /// Runs the Smart Connect stage. Bit 2 gates the whole stage.
    /// </summary>
    class SmartConnectSetup : SetupBase
    {
        public void Run(object sender, SetupEventArgs e)
        {
            if (!e.Value.Get(2))
                return;

            byte[] buffer = new byte[2];
            e.Value.CopyTo(buffer, 0);

            // Stage 0 enables Smart Connect in the BIOS before the restart; the next stage
            // installs it and turns on its settings.
            if ((buffer[0] >> 4) == 0)
            {
                SmartConnect isct = new SmartConnectTiny();
                isct.BiosEnable(null);
                e.Value.Set((int)Item.SMART_ANALYZER, true); // flush the BIOS settings
                return;
            }

            // Bit 9 means Smart Connect is installed already and only its settings are missing.
            bool installed = e.Value.Get(9);
            SetupDelegate sd = new SetupDelegate();
            sd.Start(() =>
            {
                // The service runs each command on its own thread: the settings need the install ended.
                if (!installed)
                {
                    SyncObject sync = new SyncObject();
                    sync.Reset();
                    ServiceClient client = new ServiceClient("SuperRAIDSvc");
                    client.Execute(ServiceCommand.ISCTDriver);
                    sync.WaitOne();
                }
                SmartConnect isct = new SmartConnectTiny();
                isct.GuiEnable();
            });
            Singleton<ProgressbarWnd>.Instance.PrintMessage("Intel Smart Connect Technology installing.....");
            Singleton<ProgressbarWnd>.Instance.SetRestartNumber(SettingsManager.Instance.GetRestartCount());
            Singleton<ProgressbarWnd>.Instance.Show();
            do
            {
                Application.DoEvents();
            } while (!sd.WaitOne(150));
            e.Value.Set(2, false);
        }
    }
}
