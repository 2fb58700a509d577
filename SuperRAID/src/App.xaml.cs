/*
 * Starts the program in one of two ways, and a named mutex allows only one running copy. With a
 * command-line argument, it turns that argument into a 16-bit BitArray, waits on a SyncObject,
 * runs SetupFacade with the bits and exits. Without one, it shows the Loading window and asks the
 * SuperRAIDSvc service to check system integrity. It then pumps messages until a SyncObject wait
 * and the elapsed-time test both pass, and closes Loading. Any exception during startup ends the
 * process at once, and OnExit saves and disposes the settings, stops Acorn and closes the mutex.
 */
using System;
using System.Linq;
using System.Windows;
using System.Threading;
using SuperRAID.Common;
using SuperRAID.Setup;
using SuperRAID.Log;

using System.ServiceProcess;

using System.Collections;

namespace SuperRAID
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held for the program's lifetime so that a second launch finds the name; it is closed in
        /// OnExit.
        /// </summary>
        private Mutex _mutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            bool fUiNotification = false;

            try
            {

                #region Single Instance
                try
                {
                    // Success here means another instance already created the mutex, so this one
                    // quits; only the not-found exception lets startup go on.
                    _mutex = Mutex.OpenExisting("Super RAID Mutex Object");

                    Environment.Exit(0);
                }
                catch (System.Threading.WaitHandleCannotBeOpenedException)
                {
                    _mutex = new Mutex(true, "Super RAID Mutex Object");
                }
                #endregion

                SyncObject syncObject = new SyncObject();

                if (e.Args != null && e.Args.Count() > 0)
                {
                    String value = e.Args[0];

                    BitArray value2 = new BitArray(16);
                    // Drops the first two characters and parses the rest as an int, e.g. "ab12"
                    // gives 12. Text that is too short or not numeric throws, and the catch blocks
                    // below then end the process.
                    SetupFacade.ToBitArray(Convert.ToInt32(value.Substring(2)), ref value2);

                    syncObject.WaitOne();
                    SetupFacade setupEvent = new SetupFacade();
                    setupEvent.Run(value2);
                    Environment.Exit(0);
                }
                else
                {

                    // Keeps WPF from shutting down when Loading, the only window so far, closes
                    // before the main window opens; OnLastWindowClose is restored afterwards.
                    this.ShutdownMode = ShutdownMode.OnExplicitShutdown;

                    Loading ui = new Loading();
                    ui.Show();

                    EventLogManager.Instance.WriteEntry("Mainwindow RestartService");

                    ServiceClient serviceClient = new ServiceClient("SuperRAIDSvc");
                    serviceClient.Execute(ServiceCommand.CheckSystemIntegrity);

                    TimeSpan startTime, endTime;
                    DateTime timeNow = DateTime.Now;
                    startTime = TimeSpan.FromTicks(timeNow.Ticks);
                    while (true)
                    {
                        // The wait loop runs on the UI thread, so DoEvents keeps Loading painted
                        // and responsive.
                        System.Windows.Forms.Application.DoEvents();

                        //sync cross process is very expensive, so we add a timeout to avoid too pool performance.
                        if (syncObject.WaitOne(200))
                        {
                            endTime = TimeSpan.FromTicks(DateTime.Now.Ticks);
                            // The time test runs only after a successful 200 ms wait and reads the
                            // seconds component of the elapsed TimeSpan.
                            if ((endTime - startTime).Seconds >= 4)
                            {
                                break;
                            }
                        }
                    }

                    ui.Close();

                    this.ShutdownMode = ShutdownMode.OnLastWindowClose;
                }
            }
            catch (System.NullReferenceException)//Open cfg 失敗的話，程式則關閉
            {
                fUiNotification = true;
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                fUiNotification = true;
            }
            catch(Exception)
            {
                fUiNotification=true;
            }

            if (fUiNotification)
            {
                Environment.Exit(0);
            }

            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            SettingsManager.Instance.Save();
            SettingsManager.Instance.Dispose();

            // Failure to stop Acorn is only logged, and Clean always runs, so exit still reaches
            // base.OnExit.
            try
            {
                Acorn.Kill();
                Acorn.WaitForExit(2000);

            }
            catch(Exception ex)
            {
                EventLogManager.Instance.WriteEntry(ex.ToString());
            }
            finally
            {
                Acorn.Clean();
            }

            _mutex.Close();
            base.OnExit(e);
        }
    }
}
