/*
 * Signals between steps through the Synchronous/Value entry of Sync.cfg in the settings directory.
 * Set writes 1 and Reset writes 0, and the WaitOne overloads sleep and then read the entry to see
 * whether it is non-zero. Writes lock a static object shared by every instance in the process,
 * while reads take no lock.
 */
using System.Threading;
using SuperRAID.Utilities;
using Microsoft.Win32;
using SuperRAID.WMI;

namespace SuperRAID.Common
{
    public class SyncObject
    {
        #region Constructors

        public SyncObject()
        {
            string pathname = string.Format("{0}\\Sync.cfg", SettingsManager.Instance.GetCurrentDirectory());
						
            _Filename = pathname;

            _MillisecondsTimeout = 500;
        }


        #endregion  

        #region Methods

        public void  Reset()
        {
            lock(_Lock)
            {            
                IniFile ini = new IniFile(_Filename);

                ini.WriteValue("Synchronous", "Value", 0);
            }
        }

        public void Set()
        {
            lock (_Lock)
            {
                IniFile ini = new IniFile(_Filename);

                ini.WriteValue("Synchronous", "Value", 1);
            }
        }

        /// <summary>
        /// Polls every 500 ms and returns true only once the entry reads non-zero, with no timeout
        /// and no false result. Example: a Set made 1.2 s after the call is seen on the third read,
        /// at 1.5 s.
        /// </summary>
        public bool  WaitOne()
        {
                int value;
                do
                {
                    Thread.Sleep(_MillisecondsTimeout);

                    {
                        IniFile ini = new IniFile(_Filename);

                        value = ini.GetInt32("Synchronous", "Value", 0);
                    }
                }
                while (value == 0);
                
                return true;
        }

        public bool  WaitOne(int milliseconds)
        {
           // Sleeps the full interval first and then reads once, so the call always takes the
           // whole time.
           Thread.Sleep(milliseconds);

                IniFile ini = new IniFile(_Filename);

                int value = ini.GetInt32("Synchronous", "Value", 0);

                if (value != 0)
                    return true;                

                return false;
        }

        #endregion


        #region Fields

        static object _Lock = new object();
        string _Filename;
        int _MillisecondsTimeout;
        #endregion
    }
}
