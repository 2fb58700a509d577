/*
 * Runs one action on a new thread and lets the caller wait for it to finish. Start is ignored
 * while a run is pending. The thread sets a ManualResetEvent when the action returns, and a
 * successful WaitOne resets both the event and the started flag so Start can run again.
 */
using System;
using System.Threading;


namespace SuperRAID.Common
{
    class SetupDelegate
    {
        private ManualResetEvent _sync;
        private bool _fStarted;

        public SetupDelegate()
        {
            _sync = new ManualResetEvent(false);
            _fStarted = false;
        }

        public void Start(Action method)
        {
            if (!_fStarted)
            {
                Thread thread = new Thread(() =>
                {
                    method.Invoke();
                    _sync.Set();
                });
                thread.Start();
                _fStarted = true;
            }
        }


        public void Start<T>(T scewin, Action<T> method) where T : SuperRAID.Common.Scewin
        {
            if (!_fStarted)
            {
                Thread thread = new Thread(() =>
                {
                    method.Invoke(scewin);
                    _sync.Set();
                });
                thread.Start();
                _fStarted = true;
            }
        }

        /// <summary>
        /// On timeout it returns false and keeps the started state, so later Start calls are still
        /// ignored.
        /// </summary>
        public bool WaitOne(int millisecondsTimeout)
        {
            bool state = _sync.WaitOne(millisecondsTimeout);
            if (state)
            {
                _fStarted = false;
                _sync.Reset();
            }
            return state;
        }
        
    }
}
