/*
 * Keeps one ProgressBar window behind a singleton so that any code can show it, close it and
 * update its message and count labels. Show and Close act only when the window's visibility calls
 * for it, so a repeated call does nothing.
 */
using System;
using System.Windows;

namespace SuperRAID.Common
{
    class ProgressbarWnd : Singleton<ProgressbarWnd>
    {
        private ProgressBar _window;

        protected ProgressbarWnd()
        {
            _window = new ProgressBar();
        }

        public void Show()
        {
            if (!_window.IsVisible)
            {
                _window.Show();
            }
        }

        /// <summary>
        /// A closed window cannot be shown again, so a new one takes its place for the next Show.
        /// </summary>
        public void Close()
        {
            if (_window.IsVisible)
            {
                _window.Close();
                _window = new ProgressBar();
            }
        }

        public void PrintMessage(string message)
        {
            // On the UI thread the label is set directly. From any other thread, Dispatcher.Invoke
            // runs the setter on the UI thread and blocks until it finishes.
            if (_window.labelMessage.CheckAccess())
            {
                _window.labelMessage.Content = message;
                return;
            }
            Action<string> setLabel = (msg) =>
            {
                _window.labelMessage.Content = msg;
            };
            _window.labelMessage.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, setLabel, message);
        }

        public void SetRestartNumber(int number)
        {
            // Uses the same thread check as PrintMessage, applied to the restart count label.
            if (_window.labelCount.CheckAccess())
            {
                _window.labelCount.Content = number;
                return;
            }
            Action<int> setLabel = (n) =>
            {
                _window.labelCount.Content = n;
            };
            _window.labelCount.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, setLabel, number);
        }
    }
}
