/*
 * Each Run call performs one stage of the acceleration setup. The stage comes from the high four
 * bits of the first byte of e.Value, and this code reads it but never changes it. Stage 0 enables
 * settings, asks the service to free disk space, and then either sets bit 10 or sends
 * RunOnceSetupRST. Stage 1 runs only when bit 10 is set. It runs GuiEnable, and optionally
 * RapidStart's Shrink, on a SetupDelegate while pumping UI events, then clears the feature flag.
 * Stage 2 does the same work behind the shared progress window, and stage 4 only clears the flag.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using Microsoft.Win32;

using SuperRAID.Common;
using SuperRAID.Device;
using SuperRAID.IRST;
using SuperRAID.ISRT;
using SuperRAID.Log;
using SuperRAID.Setup;
using SuperRAID.Utilities;

namespace SuperRAID.Setup
{
    class SmartResponseSetup2 : SetupBase
    {
        public void Run(object sender, SetupEventArgs e)
        {
            // Nothing runs unless the SMART_ACCELERATION bit is set. Stage 1 (after its work or on
            // an exception) and stage 4 clear that bit, so later calls return here.
            if (!e.Value.Get((int)Item.SMART_ACCELERATION))
            {
                return;
            }

            // Only the first byte decides the stage, through its bits 4 to 7. For example, a first
            // byte of 0x21 shifted right by 4 gives stage 2.
            byte[] optionValues = new byte[2];
            e.Value.CopyTo(optionValues, 0);

            switch (optionValues[0] >> 4)
            {
                case 0:
                    {
                        SmartResponse sr = new SmartResponseTiny();
                        sr.BiosEnable(null);

                        // Waits five seconds after BiosEnable before asking the service to free
                        // disk space.
                        System.Threading.Thread.Sleep(new System.TimeSpan(0, 0, 0, 5, 0));
                        ServiceClient sc = new ServiceClient("SuperRAIDSvc");
                        sc.Execute(ServiceCommand.FreeHDDSpace);

                        // A registry hit sets bit 10, which lets stage 1 do its work. Otherwise
                        // RunOnceSetupRST is sent after a three-second pause.
                        if (CheckRegISRT())
                        {
                            e.Value.Set(10, true);
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(new System.TimeSpan(0, 0, 0, 3, 0));
                            sc.Execute(ServiceCommand.RunOnceSetupRST);
                        }
                        // SMART_ANALYZER and bit 13 are set on every stage-0 pass, whichever
                        // branch ran.
                        e.Value.Set((int)Item.SMART_ANALYZER, true);
                        e.Value.Set(13, true);
                    }
                    break;

                case 1:
                    try
                    {
                        if (e.Value.Get(10))
                        {
                            SmartResponse sr = new SmartResponseTiny();


                            // GuiEnable runs on the SetupDelegate while this thread pumps Windows
                            // Forms messages every 150 ms, until WaitOne returns true.
                            SetupDelegate sd = new SetupDelegate();
                            sd.Start(sr.GuiEnable);
                            do
                            {
                                Application.DoEvents();
                            } while (!sd.WaitOne(150));

                            if (e.Value.Get((int)Item.RAPID_START_SHRINK))
                            {
                                // Pauses 15 seconds before the shrink, then polls for it every 10
                                // seconds.
                                System.Threading.Thread.Sleep(new System.TimeSpan(0, 0, 0, 15, 0));
                                RapidStart rs = new RapidStartTiny();
                                sd = new SetupDelegate();
                                sd.Start(rs.Shrink);
                                do
                                {
                                    Application.DoEvents();
                                } while (!sd.WaitOne(10000));
                            }
                            // Clearing the flag ends the sequence whether or not the shrink ran.
                            // When bit 10 is clear, nothing is done and the flag stays set.
                            e.Value.Set((int)Item.SMART_ACCELERATION, false);
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception also clears the flag, so later calls return at the first
                        // check.
                        e.Value.Set((int)Item.SMART_ACCELERATION, false);
                    }
                    break;

                case 2:
                    {
                        SmartResponse sr = new SmartResponseTiny();

                        SetupDelegate sd = new SetupDelegate();
                        sd.Start(sr.GuiEnable);

                        // The shared progress window shows the step and the restart count. Unlike
                        // stage 1, this stage neither clears the flag nor catches exceptions.
                        ProgressbarWnd pb = Singleton<ProgressbarWnd>.Instance;
                        pb.PrintMessage("Intel Smart Response Technology accelerating.....");
                        pb.SetRestartNumber(SettingsManager.Instance.GetRestartCount());
                        pb.Show();

                        do
                        {
                            Application.DoEvents();
                        } while (!sd.WaitOne(150));

                        if (e.Value.Get((int)Item.RAPID_START_SHRINK))
                        {
                            // Pauses 3.5 seconds before the shrink and relabels the window, then
                            // polls for the shrink every 200 ms.
                            System.Threading.Thread.Sleep(new System.TimeSpan(0, 0, 0, 3, 500));
                            RapidStart rs = new RapidStartTiny();
                            sd = new SetupDelegate();
                            sd.Start(rs.Shrink);

                            pb.PrintMessage("SSD setting.....");
                            pb.SetRestartNumber(SettingsManager.Instance.GetRestartCount());
                            pb.Show();

                            do
                            {
                                Application.DoEvents();
                            } while (!sd.WaitOne(200));
                        }
                    }
                    break;

                case 3:
                    break;

                case 4:
                    e.Value.Set((int)Item.SMART_ACCELERATION, false);
                    break;

                default:
                    break;
            }
        }

        private bool CheckSsdSize()
        {
            // Returns true when the configured SsdSize, divided by 1024 and rounded to one
            // decimal, exceeds Amount by at least 18.6. For example, 61440 gives 60.0, and with
            // Amount 40 the margin is 20.0, so the result is true.
            string path = string.Format(@"{0}\SuperRAID.cfg", SettingsManager.Instance.GetCurrentDirectory());
            IniFile ini = new IniFile(path);
            double _SsdSize = ini.GetDouble("RST", "SsdSize", 0);
            double _StorageSize = SettingsManager.Instance.Amount;
            _SsdSize = Math.Round(_SsdSize / 1024, 1);
            return (_SsdSize - _StorageSize) >= 18.6;
        }

        private bool CheckRegISRT()
        {
            // Opens HKLM in the 64-bit view under WOW64 and in the 32-bit view otherwise.
            RegistryKey localKey = null;
            if (OsVersion.IsWow64())
            {
                localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            else
            {
                localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            }

            object lastInstall = null;
            RegistryKey baseKey = localKey;
            localKey = baseKey.OpenSubKey(@"SOFTWARE\Intel\IRST", false);
            // The base key is closed as soon as the subkey has been opened.
            baseKey.Close();
            if (localKey != null)
            {
                lastInstall = localKey.GetValue("LastKitInstalled", "");
                localKey.Close();
            }
            // A missing IRST key leaves lastInstall null and returns false. An existing key
            // returns true, because GetValue falls back to "" when LastKitInstalled is absent.
            return lastInstall != null;
        }
    }
}
