/*
 * Finds the application's work folder in the local-machine registry and keeps its settings in
 * SuperRAID.cfg inside that folder, all reached through one shared instance. The constructor runs
 * first: it opens the registry key, tries the Wow6432Node path when the first path is missing,
 * uses the process's current directory when WorkDir is empty, and writes the folder into the file.
 * Each accessor then opens a new IniFile on that same path. No setting is held in a field except
 * the folder and the registry key.
 */
using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using SuperRAID.Utilities;

namespace SuperRAID.Common
{
	public class SettingsManager
	{
		private string _WorkDir;
		private RegistryKey _Key;
		
		public static SettingsManager Instance
		{
			get { return Singleton<SettingsManager>.Instance; }
		}

		/// <summary>
		/// Reads [RST] Amount, or 0 when it is absent. The setup code subtracts this value from SSD
		/// sizes that have been divided by 1024.
		/// </summary>
		public double Amount
		{
			get
			{
				var ini = new SuperRAID.Utilities.IniFile(_WorkDir + "\\SuperRAID.cfg");
				return ini.GetDouble("RST", "Amount", 0);
			}
		}

		private SettingsManager()
		{
			var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(string.Format("SOFTWARE\\PELRAVEL\\Smart Utilities"));
			if (key == null)
			{
				key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(string.Format("SOFTWARE\\Wow6432Node\\PELRAVEL\\Smart Utilities"));
				if (key == null)
					throw new Exception("The system cannot find the file specified.");
			}
			_WorkDir = (string)key.GetValue("WorkDir", "");
			_Key = key;
			if (_WorkDir == "")
				_WorkDir = Directory.GetCurrentDirectory();



			// for check this variable is initial
			var iniFile = string.Format("{0}\\SuperRAID.cfg", _WorkDir);
			var ini = new SuperRAID.Utilities.IniFile(iniFile);

			ini.WriteValue("RST", "WorkDir", _WorkDir);
		}

		/// <summary>
		/// Writes WorkDir back to SuperRAID.cfg, as construction does.
		/// </summary>
		public void Save()
		{
			var ini = new SuperRAID.Utilities.IniFile(string.Format("{0}\\SuperRAID.cfg", _WorkDir));
			ini.WriteValue("RST", "WorkDir", _WorkDir);
		}

		/// <summary>
		/// Closes the registry key the work folder was read from.
		/// </summary>
		public void Dispose()
		{
			_Key.Close();
		}

		public string GetCurrentDirectory()
		{
			return _WorkDir;
		}

		public string GetCultureName()
		{
			var info = CultureInfo.CurrentCulture;
			return info.Name;
		}

		/// <summary>
		/// Adds value to the stored count instead of replacing it: a stored 2 plus a value of 1
		/// leaves 3. Use SetRestartCountDefault to put the count back to 0.
		/// </summary>
		public void SetRestartCount(int value)
		{
			var iniFile = string.Format("{0}\\SuperRAID.cfg", _WorkDir);
			var ini = new SuperRAID.Utilities.IniFile(iniFile);
			int count = ini.GetInt32("Restart", "Count", 0);
			count += value;
			ini.WriteValue("Restart", "Count", count);
		}

		public int GetRestartCount()
		{
			var iniFile = string.Format("{0}\\SuperRAID.cfg", _WorkDir);
			var ini = new SuperRAID.Utilities.IniFile(iniFile);
			return ini.GetInt32("Restart", "Count", 0);
		}
		public void SetRestartCountDefault()
		{
			var iniFile = string.Format("{0}\\SuperRAID.cfg", _WorkDir);
			var ini = new SuperRAID.Utilities.IniFile(iniFile);
			ini.WriteValue("Restart", "Count", 0);
		}
	}
}
