/*
 * Runs the selected setup steps from a bit set and decides whether a restart stage follows. Run
 * raises Running, whose three subscribers receive the same bits. It may then switch the SATA mode
 * and flush BIOS settings through a service while a progress window stays responsive. Bits 4 to 7
 * of the first byte act as a stage marker: when any of bits 0 to 3 is set, the next stage bit is
 * set, the value goes to RunOnce, and the machine restarts.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using SuperRAID.Common;
using SuperRAID.Device;
using SuperRAID.Utilities;
using SuperRAID.Setup;
using SuperRAID.Log;


namespace SuperRAID.Setup
{
	public class SetupFacade
	{
		public event EventHandler<SetupEventArgs> Running;

		SetupBase	_RapidStart;
		SetupBase	_SmartResponse;
		SetupBase   _SmartConnect;

		public SetupFacade()
		{
			_RapidStart				= new RapidStartSetup();
			_SmartResponse			= new SmartResponseSetup2();
			_SmartConnect			= new SmartConnectSetup();

			// Handlers run in this order each time Running is raised.
			Running += _RapidStart.Run;
			Running += _SmartResponse.Run;
			Running += _SmartConnect.Run;
		}

		/// <summary>
		/// Adds each set bit's weight to value instead of replacing it, so callers start from 0;
		/// bits 0 and 2 add 5.
		/// </summary>
		public static void ToDecimal(System.Collections.BitArray bits, ref int value)
		{
			for (var i = 0; i < bits.Length; i++) {
				if (bits.Get(i))
					value += 1 << i;
			}
		}

		/// <summary>
		/// Writes the binary digits of value from bit 0 upward, so 6 clears bit 0 and sets bits 1
		/// and 2. Bits above the highest digit keep their previous state.
		/// </summary>
		public static void ToBitArray(int value, ref System.Collections.BitArray bits)
		{
			int a;
			int rem;
			int i = 0;

			a = value;

			do {
				a = Math.DivRem(a, 2, out rem);
				bits.Set(i++, rem == 1);
			} while (a != 0);
		}

		public void Run(System.Collections.BitArray bits)
		{
			Action act;
			SetupDelegate ps;

			SetupEventArgs arg = new SetupEventArgs();
			arg.Value = bits;

			OnRunning(arg);

			Thread.Sleep(new TimeSpan(0,0,1));

			Byte[] array = new Byte[2];

			// CopyTo packs bit 0 into the lowest bit of array[0]; a bit set longer than 16 would
			// not fit the two-byte array and makes CopyTo throw.
			bits.CopyTo(array, 0);

			if ((array[0] & 0xF0) == 0) {
				if (SetSataMode(null, bits) || bits.Get((int)Item.SMART_ANALYZER)) {
					//如果有变化

					act = new Action(() =>
						{
							ServiceClient client = new ServiceClient("SuperRAIDSvc");
							client.Execute(ServiceCommand.ScewinFlush);
						}
					);

					ps = new SetupDelegate();

					ps.Start(act);

					Singleton<ProgressbarWnd>.Instance.PrintMessage("BIOS setting.....");
					Singleton<ProgressbarWnd>.Instance.SetRestartNumber(SettingsManager.Instance.GetRestartCount());
					Singleton<ProgressbarWnd>.Instance.Show();

					// Pumps Windows Forms messages until ps.WaitOne(150) returns true, so the
					// progress window keeps repainting during the flush.
					do {
						Application.DoEvents();
					} while (!ps.WaitOne(150));
				}
			}

			if ((array[0] & 0x0F) != 0) {
				int iBits = 0;
				// The stage is read from the copy taken before any change. Stage 0 sets bit 4, 1
				// moves to bit 5, 2 to bit 6, and 4 to bit 7; other values change nothing. With
				// only bits 0 and 1 set, 0x03 becomes 0x13 and RunOnce receives 19.
				switch (array[0] >> 4) {
					case 0x00:
						bits.Set(4, true);
						break;
					case 0x01:
						bits.Set(4, false);
						bits.Set(5, true);
						break;
					case 0x02:
						bits.Set(5, false);
						bits.Set(6, true);
						break;
					case 0x04:
						bits.Set(6, false);
						bits.Set(7, true);
						break;
				}
				ToDecimal(bits, ref iBits);
				Regedit reg = new Regedit2();
				reg.RunOnce(iBits);
				EventLogManager.Instance.WriteEntry("SetupFacade Run will restart, after RunOnce");

				SettingsManager.Instance.SetRestartCount(-1);
				Common.OperatingSystem.Restart();
			} else {
				string cfgPath = string.Format("{0}\\SuperRAID.cfg", SettingsManager.Instance.GetCurrentDirectory());
				IniFile objIniFile = new IniFile(cfgPath);

				objIniFile.WriteValue("RST", "Value", 0);
			}
		}


		/// <summary>
		/// Copying the delegate to a local first means a handler removed between the null check and
		/// the call cannot cause a null invocation.
		/// </summary>
		private void OnRunning(SetupEventArgs e)
		{
			var handler = Running;
			if (handler != null)
				handler(this, e);
		}

		private bool SetSataMode(Scewin scewin, System.Collections.BitArray bits)
		{
			// Returns false without touching the BIOS when neither bit is set. The acceleration
			// bit takes precedence and selects RAID.
			if (!(bits.Get((int)Item.RAPID_START) || bits.Get((int)Item.SMART_ACCELERATION)))
				return false;

			SataMode mode;

			if (bits.Get((int)Item.SMART_ACCELERATION)) {
				mode = SataMode.RAID;
			} else {
				mode = SataMode.AHCI;
			}

			SataConfigure config = new SataConfigure2();

			// Changes the mode only when the current mode is not "RAID Mode", and reports true
			// only in that case.
			if (config.CurrentMode != "RAID Mode") {
				config.ChangeMode(scewin, mode);

				EventLogManager.Instance.WriteEntry("SetupFacade SetSataMode mode=" + mode.ToString());

				return true;
			}

			return false;
		}
	}
}
