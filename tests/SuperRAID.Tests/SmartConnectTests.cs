/*
 * Runs the Smart Connect control codes through Service.Control against the Work fixture's
 * machine.ini and registry, then reads the results back. The constructor restores the sample
 * machine, which also deletes SuperRAID.cfg, and removes the Smart Connect key tree, so each test
 * starts with the BIOS setting Disabled and nothing installed. BIOS edits from ISCTEnable appear
 * in machine.ini only after ScewinFlush.
 */
using System.Linq;
using Microsoft.Win32;
using SuperRAID.Common;
using Xunit;

namespace SuperRAID.Tests
{
    [Collection("Work")]
    public class SmartConnectTests
    {
        /// <summary>
        /// Bios returns the field after the first '|', so this line reads as Disabled; the second
        /// test swaps it for an Auto line.
        /// </summary>
        const string Isct = "Intel(R) Smart Connect Technology=Intel(R) Smart Connect Configuration|Disabled|";
        readonly Work _Work;
        readonly Service _Service = new Service();

        public SmartConnectTests(Work work)
        {
            _Work = work;
            _Work.Machine();
            // Passing false makes the delete a no-op when the key is absent, and without it keys
            // written by one test would carry into the next.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Intel\Intel Smart Connect Technology", false);
        }

        [Fact]
        public void IsctEnableTurnsSmartConnectOnAtTheNextFlush()
        {
            _Service.Control(ServiceCommand.ISCTEnable);
            Assert.Equal("Disabled", _Work.Bios("Intel(R) Smart Connect Technology"));
            _Service.Control(ServiceCommand.ScewinFlush);
            Assert.Equal("Enabled", _Work.Bios("Intel(R) Smart Connect Technology"));
        }

        [Fact]
        public void IsctEnableTriesTheTwoSpaceNameAndChangesOnlyDisabled()
        {
            // After this only the two-space spelling exists, so Enabled can come only from that
            // name.
            _Work.Machine("Intel(R) Smart Connect Technology=", "Intel(R)  Smart Connect Technology=");
            _Service.Control(ServiceCommand.ISCTEnable);
            _Service.Control(ServiceCommand.ScewinFlush);
            Assert.Equal("Enabled", _Work.Bios("Intel(R)  Smart Connect Technology"));

            _Work.Machine(Isct, "Intel(R) Smart Connect Technology=Intel(R) Smart Connect Configuration|Auto|Auto|");
            string machine = _Work.MachineText;
            _Service.Control(ServiceCommand.ISCTEnable);
            _Service.Control(ServiceCommand.ScewinFlush);
            // Auto is not Disabled, so the flush must leave machine.ini exactly as it was.
            Assert.Equal(machine, _Work.MachineText);
        }

        static object PeriodicWakeEnabled()
        {
            // As MainWindow.CheckRegISCTSettings reads it.
            RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                .OpenSubKey(@"SOFTWARE\Intel\Intel Smart Connect Technology\Always Updated");
            // Null for a missing key or value lets tests tell an uninstalled product from a
            // written setting.
            return key == null ? null : key.GetValue("PeriodicWakeEnabled", null);
        }

        [Fact]
        public void IsctDriverInstallsSmartConnectAndRecordsItsVersion()
        {
            _Service.Control(ServiceCommand.ISCTDriver);
            Assert.NotNull(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Intel\Intel Smart Connect Technology"));
            Assert.Equal("5.0.10.2636", Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\PELRAVEL\Drivers\Intel Smart Connect Technology").GetValue("Version"));
            // The driver install alone writes no PeriodicWakeEnabled; the next test shows
            // ISCTGuiEnable writing it.
            Assert.Null(PeriodicWakeEnabled());
        }

        [Fact]
        public void IsctGuiEnableWritesTheSettingsOnceSmartConnectIsInstalled()
        {
            // Before the driver the key is missing: the handler fails and the service goes on.
            _Service.Control(ServiceCommand.ISCTGuiEnable);
            Assert.Null(PeriodicWakeEnabled());
            _Service.Control(ServiceCommand.ISCTDriver);
            _Service.Control(ServiceCommand.ISCTGuiEnable);
            Assert.Equal(1, PeriodicWakeEnabled());
        }
    }
}
