/*
 * Runs only when the acceleration item is requested. It then acts on a mode taken from the upper
 * four bits of the first byte of the setup flags. It clears the acceleration flag when that mode
 * reports failure or when the work throws.
 */
using SuperRAID.Device;
using SuperRAID.ISRT;
using SuperRAID.IRST;
using System;
using System.Threading;
using System.Windows;

namespace SuperRAID.Setup
{
	class SmartResponseSetup : SetupBase
	{
		public void Run(Object sender, SetupEventArgs e)
		{
			if (!e.Value.Get((int)Item.SMART_ACCELERATION))
			{
				return;
			}

			byte[] bytes = new byte[2];
			e.Value.CopyTo(bytes, 0);

			// Bits 4 to 7 of the first copied byte select the case: a byte of 0x1A gives 1.
			switch (bytes[0] >> 4)
			{    
				case 0:
					{
						SmartResponse smart = new SmartResponseTiny();
						smart.BiosEnable(null);		// diff with function in x79/x99.
						e.Value.Set((int)Item.SMART_ANALYZER, true);	// pass
						break;
					}

				case 1:
					{
						try
						{
							// When Rapid Start is also requested and the SSD has too little room,
							// a warning is shown and acceleration is cancelled.
							if (e.Value.Get((int)Item.RAPID_START) && !CheckSsdSize())
							{
								string message = "因 Rapid Start 使用部份容量,造成 SSD Size 不足" + "\n" +
													"故無法完成 Intel Smart Response.";
								System.Windows.MessageBox.Show(message, "Warning");
								e.Value.Set((int)Item.SMART_ACCELERATION, false);
							}
							else
							{
								SmartResponse smart = new SmartResponseTiny();
								smart.Install();
								// Fixed pauses separate the install, the GUI enable and the
								// optional shrink.
								Thread.Sleep(new TimeSpan(0, 0, 10));
								smart.GuiEnable();

								if (e.Value.Get((int)Item.RAPID_START_SHRINK))
								{
									Thread.Sleep(new TimeSpan(0, 0, 15));
									var rs = new RapidStartTiny();
									rs.Shrink();
								}
							}
						}
						catch (Exception)
						{
							e.Value.Set((int)Item.SMART_ACCELERATION, false);
						}

						break;
					}

				case 2:
					e.Value.Set((int)Item.SMART_ACCELERATION, false); // failure
					break;

				default:
					break;
			}
		}
		
		/// <summary>
		/// Returns false when the stored SSD size, divided by 1024 and rounded to one decimal, is
		/// less than 18.6 above Amount. That 18.6 is the smaller cache size GuiEnable_11_6 falls
		/// back to. For example, 30720 gives 30.0, and an Amount of 16 leaves 14, so the result is
		/// false.
		/// </summary>
		private bool CheckSsdSize()
		{
			var setting = SuperRAID.Common.SettingsManager.Instance;

			var iniFile = string.Format("{0}\\SuperRAID.cfg", setting.GetCurrentDirectory());
			var ini = new SuperRAID.Utilities.IniFile(iniFile);

			var value = ini.GetDouble("RST", "SsdSize", 0);
			var amount = setting.Amount;

			value = Math.Round(value / 1024, 1);
			if (value - amount < 18.6)
				return false;

			return true;
		}
	}
}
