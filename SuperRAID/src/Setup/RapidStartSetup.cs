/*
 * Runs one setup step driven by flag bits in the event's Value. When RAPID_START is set, the upper
 * four bits of the first packed byte choose an action, and bit 12 chooses which set of codes
 * applies. The actions are: enable the feature through the BIOS and set SMART_ANALYZER; shrink or
 * install in the background behind the progress window; clear RAPID_START; or install and then
 * restart the machine.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using SuperRAID.Common;
using SuperRAID.IRST;

namespace SuperRAID.Setup
{
    class RapidStartSetup : SetupBase
    {
        public void Run(object sender, SetupEventArgs e)
        {
            // No other flag is read unless RAPID_START is set, so once that flag is cleared, a
            // call with this Value does nothing.
            if (e.Value.Get((int)Item.RAPID_START) == false)
                return;

            // Value is copied into two bytes so that its low flags can be read as a number; only
            // buffer[0] is used below.
            byte[] buffer = new byte[2];
            e.Value.CopyTo(buffer, 0);

            if((e.Value.Get(12))) // 0x1000 : RapidStart 과 OCL이 동시에 지원될 경우
            {
                // The upper nibble is matched as a whole code, so 0x83 >> 4 gives 0x8. A nibble
                // with no matching case, such as 0x6, leaves everything unchanged.
                switch ((buffer[0]) >> 4)
                {
                    case 0x0:
                        RapidStartTiny rst = new RapidStartTiny();
                        rst.BiosEnable(null);
                        e.Value.Set((int)Item.SMART_ANALYZER, true); // operating OCL
                        break;
                    case 0x2:
                        System.Threading.Thread.Sleep(new TimeSpan(10 * 1000));
                        break;
                    case 0x4:
                        RapidStartTiny _rst = new RapidStartTiny();
                        SetupDelegate _shrink = new SetupDelegate();
                        // Shrink runs through SetupDelegate while this thread shows the progress
                        // window and pumps messages with DoEvents. It polls WaitOne(150) until
                        // that returns true, so the window keeps redrawing during the wait.
                        _shrink.Start(new Action(_rst.Shrink));
                        Singleton<ProgressbarWnd>.Instance.PrintMessage("SSD setting.....");
                        Singleton<ProgressbarWnd>.Instance.SetRestartNumber(SettingsManager.Instance.GetRestartCount());
                        Singleton<ProgressbarWnd>.Instance.Show();
                        do
                        {
                            Application.DoEvents();
                        } while (_shrink.WaitOne(150) == false);
                        break;
                    case 0x8://it is set to operate rs.we need to install rs.then
                        RapidStartTiny rs = new RapidStartTiny();
                        SetupDelegate _install = new SetupDelegate();
                        _install.Start(new Action(rs.Install));
                        Singleton<ProgressbarWnd>.Instance.PrintMessage("Intel Rapid Start Technology installing.....");
                        Singleton<ProgressbarWnd>.Instance.SetRestartNumber(SettingsManager.Instance.GetRestartCount());
                        Singleton<ProgressbarWnd>.Instance.Show();
                        do
                        {
                            Application.DoEvents();
                        } while (_install.WaitOne(150) == false);
                        // RAPID_START is cleared and the restart counter is reset before
                        // rebooting, so a later Run handed this Value returns at the first check.
                        e.Value.Set((int)Item.RAPID_START, false);
                        SettingsManager.Instance.SetRestartCountDefault();
                        Common.OperatingSystem.Restart();
                        break;
                }
            }
            else
            {
                // Without bit 12 the codes run from 0x0 to 0x4, and the install code here does not
                // restart the machine afterwards.
                switch ((buffer[0]) >> 4)
                {
                    case 0x0:
                        {
                            RapidStartTiny rst = new RapidStartTiny();
                            rst.BiosEnable(null);
                            e.Value.Set((int)Item.SMART_ANALYZER, true); // operating OCL
                            break;
                        }
                    case 0x1:
                        {
                            RapidStartTiny _rst = new RapidStartTiny();
                            SetupDelegate _shrink = new SetupDelegate();
                            _shrink.Start(new Action(_rst.Shrink));
                            Singleton<ProgressbarWnd>.Instance.PrintMessage("SSD setting.....");
                            Singleton<ProgressbarWnd>.Instance.SetRestartNumber(SettingsManager.Instance.GetRestartCount());
                            Singleton<ProgressbarWnd>.Instance.Show();
                            do
                            {
                                Application.DoEvents();
                            } while (_shrink.WaitOne(150) == false);
                            break;
                        }
                    case 0x2://it is set to operate rs.we need to install rs.then
                        {
                            RapidStartTiny rs = new RapidStartTiny();
                            SetupDelegate _install = new SetupDelegate();
                            // This uses the same wait pattern as the shrink case: the install runs
                            // off this thread while the progress window stays responsive until
                            // WaitOne reports true.
                            _install.Start(new Action(rs.Install));
                            Singleton<ProgressbarWnd>.Instance.PrintMessage("Intel Rapid Start Technology installing.....");
                            Singleton<ProgressbarWnd>.Instance.SetRestartNumber(SettingsManager.Instance.GetRestartCount());
                            Singleton<ProgressbarWnd>.Instance.Show();
                            do
                            {
                                Application.DoEvents();
                            } while (_install.WaitOne(150) == false);
                            break;
                        }
                    case 0x4:
                        // Code 0x4 only clears RAPID_START, and code 0x3 and any unmatched code
                        // change nothing.
                        e.Value.Set((int)Item.RAPID_START, false);
                        break;
                    case 0x3:
                        break;
                }
			}
        }
    }
}
