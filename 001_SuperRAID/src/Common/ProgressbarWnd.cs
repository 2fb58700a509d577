using System;
using System.Windows;

namespace SuperRAID.Common
{
    /// <summary>
    /// One shared progress window; label updates may come from any thread.
    /// </summary>
    class ProgressbarWnd : Singleton<ProgressbarWnd>
    {
        private ProgressBar _window;

        protected ProgressbarWnd()
        {
            _window = new ProgressBar();
        }

        public void Show()
        {
            // IsActive reflects focus, not visibility.
            if (!_window.IsActive)
            {
                _window.Show();
            }
        }

        public void Close()
        {
            if (_window.IsActive)
            {
                _window.Close();
            }
        }

        public void PrintMessage(string message)
        {
            // Runs directly on the window's thread; otherwise the update goes through its
            // Dispatcher, and Invoke blocks the caller until the label is set.
            if (_window.labelMessage.CheckAccess())
            {
                _window.labelMessage.Content = message;
                return;
            }
            Action<string> docDelegate = (msg) =>
            {
                _window.labelMessage.Content = msg;
            };
            _window.labelMessage.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, docDelegate, message);
        }

        public void SetRestartNumber(int number)
        {
            if (_window.labelCount.CheckAccess())
            {
                _window.labelCount.Content = number;
                return;
            }
            Action<int> docDelegate = (n) =>
            {
                _window.labelCount.Content = n;
            };
            _window.labelCount.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, docDelegate, number);
        }
    }
}
