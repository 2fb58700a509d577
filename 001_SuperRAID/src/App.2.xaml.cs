using System;
using System.Windows;

using SuperRAID.Common;
using SuperRAID.ISRT;

namespace SuperRAID
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Nothing beyond the base behaviour runs at startup; the checks run in the MainWindow
        /// constructor.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Settings are saved before the manager is disposed.
            SettingsManager.Instance.Save();
            SettingsManager.Instance.Dispose();

            // Failure to stop Acorn is only logged, and Clearn always runs, so exit still reaches
            // base.OnExit.
            try
            {
                Acorn.Kill();
                Acorn.WaitForExit(2000);

            }
            catch(Exception ex)
            {
                MessageManager.Instance.AppendLine(ex.ToString());
            }
            finally
            {
                Acorn.Clearn();
            }


            base.OnExit(e);
        }

    }
}
