/*
 * Drives the service's control-code handler directly through the Service subclass. It checks the
 * effects on Work's BIOS settings and machine partitions, on the registry, and on the
 * diskpart-based lists in SuperRAID.Device. Any settings a code needs are first written to
 * SuperRAID.cfg through Service.Cfg. The BIOS codes only stage a value, and a later ScewinFlush
 * writes it.
 */
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SuperRAID.Common;
using SuperRAID.Device;
using SuperRAID.Utilities;
using Xunit;

namespace SuperRAID.Tests
{
    /// <summary>
    /// The SATA mode, BIOS flush, Rapid Start and BootStart control codes, and the diskpart listings they rest on.
    /// </summary>
    [Collection("Work")]
    public class RapidStartTests
    {
        const string SsdData = "Partition 1=07|1048576|120031993344|D:|Data|NTFS|";
        readonly Work _Work;
        /// <summary>
        /// xUnit gives each test a fresh instance, so each test has its own service object.
        /// </summary>
        readonly Service _Service = new Service();

        public RapidStartTests(Work work)
        {
            _Work = work;
            _Work.Machine();
        }

        [Fact]
        public void SataModeCodesStageTheModeAndScewinFlushCommitsIt()
        {
            _Service.Control(ServiceCommand.SataModeClear);
            // Before the flush the BIOS still holds the sample's IDE Mode; the flush then writes
            // RAID Mode.
            Assert.Equal("IDE Mode", _Work.Bios("SATA Mode Selection"));
            _Service.Control(ServiceCommand.ScewinFlush);
            Assert.Equal("RAID Mode", _Work.Bios("SATA Mode Selection"));

            _Service.Control(ServiceCommand.SataModeWrite);
            // SataModeWrite stages AHCI Mode, which again shows only after the flush.
            _Service.Control(ServiceCommand.ScewinFlush);
            Assert.Equal("AHCI Mode", _Work.Bios("SATA Mode Selection"));
        }

        [Fact]
        public void RstEnableTurnsOnRapidStartWithImmediateEntry()
        {
            _Service.Control(ServiceCommand.RSTEnable);
            Assert.Equal("Disabled", _Work.Bios("Intel(R) Rapid Start Technology"));
            _Service.Control(ServiceCommand.ScewinFlush);
            Assert.Equal("Enabled", _Work.Bios("Intel(R) Rapid Start Technology"));
            Assert.Equal("Immediately", _Work.Bios("Entry After"));
        }

        /// <summary>
        /// Points the shrink at disk 1, with the given count of lettered volumes and a Rapid Start
        /// size of 17 GB.
        /// </summary>
        static void ShrinkSettings(int letters)
        {
            IniFile cfg = Service.Cfg;
            cfg.WriteValue("SSDInfo", "Disk", 1);
            cfg.WriteValue("SSDInfo", "DriveLetter_Count", letters);
            cfg.WriteValue("RST", "Amount", 17);
        }

        [Fact]
        public void RstShrinkShrinksTheSsdsFirstLetteredVolumeIntoARapidStartPartitionOnce()
        {
            ShrinkSettings(1);
            // The new partition takes 17408 × 1048576 = 18253611008 bytes off D:'s end. D: becomes
            // 120031993344 − 18253611008 = 101778382336 bytes, and the new partition starts at
            // 1048576 + 101778382336 = 101779430912.
            _Service.Control(ServiceCommand.RSTShrink);
            // 17 GB is 17408 MB: the MBR type 0x84 partition takes what the shrink freed after D:.
            Assert.Contains("Partition 1=07|1048576|101778382336|D:|Data|NTFS|\nPartition 2=84|101779430912|18253611008||||", _Work.MachineText);
            Assert.True(HardDrive.Global.IsRapidStartPartition(@"\\.\PHYSICALDRIVE1"));

            string machine = _Work.MachineText;
            // A second shrink leaves the machine unchanged once the Rapid Start partition exists.
            _Service.Control(ServiceCommand.RSTShrink);
            Assert.Equal(machine, _Work.MachineText);
        }

        [Fact]
        public void RstShrinkOnAnSsdWithoutLettersUsesFreeSpaceAndTheGptTypeOnGpt()
        {
            // Removes the SSD's data partition and changes its MBR style to GPT. The space is then
            // unallocated, and the new partition gets the GPT type GUID.
            _Work.Machine(SsdData + "\n", "", "Style=MBR", "Style=GPT");
            ShrinkSettings(0);
            _Service.Control(ServiceCommand.RSTShrink);
            // With no lettered volume, the partition starts at the first MiB and has the same
            // 18253611008 bytes.
            Assert.Contains("Partition 1=D3BFE2DE-3DAF-11DF-BA40-E3A556D89593|1048576|18253611008||||", _Work.MachineText);
            Assert.True(HardDrive.Global.IsRapidStartPartition(@"\\.\PHYSICALDRIVE1"));
        }

        [Fact]
        public void RstDriverInstallsRapidStart()
        {
            _Service.Control(ServiceCommand.RSTDriver);
            // As MainWindow.CheckRegIRST reads it.
            RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{3D073343-CEEB-4ce7-85AC-A69A7631B5D6}");
            // The installer records Rapid Start under this uninstall key; only a non-empty
            // DisplayVersion is checked.
            Assert.NotEqual("", (string)key.GetValue("DisplayVersion", ""));
        }

        [Fact]
        public void BootStartSchedulesTheSetupStageForTheNextStart()
        {
            Service.Cfg.WriteValue("RST", "Value", 18);
            _Service.Control(ServiceCommand.BootStart);
            RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce");
            // The RST Value written above comes back as the -R argument. RunOnce entries run at
            // the next logon.
            Assert.Equal(_Work.Folder + "\\BootStartSuperRAID.exe -R18", key.GetValue("BootStartSuperRAID"));
        }

        [Fact]
        public void DiskpartListingsParseAsTheWmiListsDo()
        {
            // Disk2 and Disk must give the same rows in every column compared.
            Assert.Equal(new Disk2().Cast<Disk.DiskInformation>().Select(d => string.Join("|", d.Disk, d.Status, d.Size, d.Free, d.Dyn, d.Gpt, d.Model)),
                new Disk().Cast<Disk.DiskInformation>().Select(d => string.Join("|", d.Disk, d.Status, d.Size, d.Free, d.Dyn, d.Gpt, d.Model)));
            // This list names disk 0's second partition Reserved, where the HardDrive list says
            // Unknown.
            Assert.Equal(new[] { "Partition 1|System|100 MB|1024 KB", "Partition 2|Reserved|128 MB|101 MB", "Partition 3|Primary|931 GB|229 MB" },
                new Partition(0).Cast<Partition.PartitionInformation>().Select(p => string.Join("|", p.Partition, p.Type, p.Size, p.Offset)));
            // Unlike the HardDrive lists, these rows carry Status and fill in the system volume's
            // label, file system and size.
            Assert.Equal(new[]
            {
                "Volume 0|E|||DVD-ROM|0 B|No Media|",
                "Volume 1|C|Windows|NTFS|Partition|931 GB|Healthy|Boot",
                "Volume 2||SYSTEM|FAT32|Partition|100 MB|Healthy|System",
                "Volume 3|D|Data|NTFS|Partition|111 GB|Healthy|",
            }, new Volume().Cast<Volume.VolumeInformation>().Select(v => string.Join("|", v.Volume, v.Ltr, v.Label, v.Fs, v.Type, v.Size, v.Status, v.Info)));
            Assert.Equal(new[] { "Volume 3|D" }, new Volume(1).Cast<Volume.VolumeInformation>().Select(v => v.Volume + "|" + v.Ltr));

            // A row that ends before its last column, as diskpart prints a volume without Info.
            System.Data.DataTable table = DiskPart.CreateDriveInfoTable(string.Join(System.Environment.NewLine,
                "  Volume ###  Ltr  Label        Fs     Type        Size     Status     Info",
                "  ----------  ---  -----------  -----  ----------  -------  ---------  --------",
                "  Volume 3     D   Data         NTFS   Partition    111 GB  Healthy"));
            // The missing Info column comes back as an empty last field, so the row still has
            // eight values.
            Assert.Equal("Volume 3|D|Data|NTFS|Partition|111 GB|Healthy|", string.Join("|", table.Rows[0].ItemArray));
        }
    }
}
