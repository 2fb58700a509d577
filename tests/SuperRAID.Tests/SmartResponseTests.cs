/*
 * Each test restores the sample machine, patches lines of machine.ini to set the SATA mode, board,
 * partitions or RAID volumes, runs one code through Service.Control, and checks machine.ini, BIOS
 * values or the registry. CacheSettings writes the SSD, boot disk and amount into Service.Cfg and
 * must follow Work.Machine, which deletes SuperRAID.cfg. Disk1 narrows assertions to the text from
 * the [Disk 1] header on.
 */
using System.Linq;
using SuperRAID.Common;
using SuperRAID.Device;
using SuperRAID.ISRT;
using SuperRAID.Utilities;
using Xunit;

namespace SuperRAID.Tests
{
    /// <summary>
    /// The Smart Response, X79, FreeHDDSpace and RunOnceSetupRST control codes, and the RST command line they rest on.
    /// </summary>
    [Collection("Work")]
    public class SmartResponseTests
    {
        /// <summary>
        /// Passed as an (old, new) pair to Work.Machine, these two switch the sample machine's SATA
        /// mode from IDE to RAID.
        /// </summary>
        const string IdeMode = "SATA Configuration|IDE Mode|";
        const string RaidMode = "SATA Configuration|RAID Mode|";
        /// <summary>
        /// An ordinary data partition on the SSD; replacing it with a Cache line models an SSD that
        /// already caches.
        /// </summary>
        const string SsdData = "Partition 1=07|1048576|120031993344|D:|Data|NTFS|";
        readonly Work _Work;
        readonly Service _Service = new Service();

        public SmartResponseTests(Work work)
        {
            _Work = work;
            _Work.Machine();
        }

        string Disk1
        {
            // Substring keeps everything from the first [Disk 1] to the end, so later sections
            // count too; without the header IndexOf gives -1 and Substring throws.
            get { string text = _Work.MachineText; return text.Substring(text.IndexOf("[Disk 1]")); }
        }

        /// <summary>
        /// SuperRAID.cfg as the start checks leave it on a RAID-mode machine: the SSD for caching and the boot disk.
        /// </summary>
        static IniFile CacheSettings(int amount)
        {
            ATAPI.CheckDiskDrive();
            IniFile cfg = Service.Cfg;
            // The tests show Amount is held back from the SSD: 17 of 111.8 GB still leaves the 64
            // GB cache, while 60 leaves under 64 and an 18.6 cache results.
            cfg.WriteValue("SSDInfo", "SRTDisk", 1);
            cfg.WriteValue("BootStartDiskId", "Index", 0);
            cfg.WriteValue("RST", "Amount", amount);
            return cfg;
        }

        [Fact]
        public void SrtGuiEnableWipesTheSsdCreatesTheCacheAndAcceleratesTheBootDisk()
        {
            _Work.Machine(IdeMode, RaidMode);
            CacheSettings(17);
            Assert.Equal(AccelerateInformation.State.Available, AccelerateInformation.GetCurrentState());
            _Service.Control(ServiceCommand.SRTGuiEnable);
            Assert.Equal(AccelerateInformation.State.Enable, AccelerateInformation.GetCurrentState());
            // 111.8 GB less 17 leaves at least 64 for the cache; the boot disk is port 0.
            Assert.DoesNotContain("Partition 1=", Disk1);
            // Cache and Accelerated must sit on adjacent lines; 0-0-0-0 is the boot disk's RST ID.
            Assert.Contains("Cache=64\nAccelerated=0-0-0-0", Disk1);
        }

        [Fact]
        public void SrtGuiEnableMakesASmallCacheWhenRapidStartLeavesUnder64AndAcceleratesTheBootVolumeByName()
        {
            // Adds a [RAID] section naming Volume_0000 with member 0 ahead of [CDROM], matching
            // the boot volume name written below.
            _Work.Machine(IdeMode, RaidMode, "[CDROM]", "[RAID]\nVolume 0=Volume_0000|0\n\n[CDROM]");
            CacheSettings(60).WriteValue("BootStartDiskId", "BootVolumeName", "Volume_0000");
            _Service.Control(ServiceCommand.SRTGuiEnable);
            // With BootVolumeName set, the cache accelerates the volume by name rather than the
            // port ID.
            Assert.Contains("Cache=18.6\nAccelerated=Volume_0000", Disk1);
        }

        [Fact]
        public void SrtGuiEnableOnlySetsTheAccelerationWhenTheCacheAcceleratesNothing()
        {
            // The SSD's data partition becomes an existing 18.6 cache with no Accelerated line,
            // which GetCurrentState reports as Disable.
            _Work.Machine(IdeMode, RaidMode, SsdData, "Cache=18.6");
            CacheSettings(17);
            Assert.Equal(AccelerateInformation.State.Disable, AccelerateInformation.GetCurrentState());
            _Service.Control(ServiceCommand.SRTGuiEnable);
            Assert.Equal(AccelerateInformation.State.Enable, AccelerateInformation.GetCurrentState());
            // The cache keeps its 18.6 size instead of being rebuilt at 64.
            Assert.Contains("Cache=18.6\nAccelerated=0-0-0-0", Disk1);
        }

        [Fact]
        public void SrtAndX79GuiEnableCacheNothingWhenTheBootDiskIsNoRstDevice()
        {
            foreach (ServiceCommand command in new[] { ServiceCommand.SRTGuiEnable, ServiceCommand.X79GuiEnable })
            {
                // Work.Machine also deletes SuperRAID.cfg, so the second command starts from the
                // same state as the first.
                _Work.Machine(IdeMode, RaidMode, "Product=Z87 Extreme6", "Product=X79 Extreme6");
                // The boot disk is on port 7, where the RST command line lists no device, and no boot volume is named.
                CacheSettings(17).WriteValue("Disk Drive", "0", "IDE,0,ST1000DM003-1CH162 ATA Device,1,7,1,1");
                _Service.Control(command);
                Assert.DoesNotContain("Cache=", Disk1);
            }
        }

        [Fact]
        public void TheCpuFamilyRuleReadsWmisFamilyAsANumber()
        {
            // The stub machine's CPU family must come back as the integer 198.
            Assert.Equal(198, SuperRAID.Global.GetCPUFamily());
        }

        /// <summary>
        /// Reads and removes what the installer recorded: Mono keeps a key it has read, so the next install
        /// (another process) must find none.
        /// </summary>
        static string LastKitInstalled()
        {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Intel\IRST");
            // If no setup ran, key is null and this line throws, failing the test.
            string kit = (string)key.GetValue("LastKitInstalled");
            key.Close();
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Intel\IRST");
            return kit;
        }

        [Fact]
        public void SrtDriverRunsTheSetupOfTheDriverVersionOrOfTheBoard()
        {
            IniFile cfg = Service.Cfg;
            cfg.WriteValue("Product", "Value", "Z87 Extreme6");
            _Service.Control(ServiceCommand.SRTDriver);
            // With no DriverVer in the cfg, the Z87 board name selects the 12.8 kit.
            Assert.Equal("12.8", LastKitInstalled());

            // A DriverVer of 13_2 overrides the board and is recorded with a dot, as 13.2.
            cfg.WriteValue("RST", "DriverVer", "13_2");
            _Service.Control(ServiceCommand.SRTDriver);
            Assert.Equal("13.2", LastKitInstalled());
        }

        /// <summary>
        /// The current Rapid Storage option after the code and a flush, on an X79 board in IDE mode at that option.
        /// </summary>
        string X79Option(ServiceCommand command, string option)
        {
            // Renames the board to X79 and rewrites the RST line so its current value is option,
            // followed by the choices RSTe 3.50, RSTe 3.5 and RST 11.6.
            _Work.Machine("Product=Z87 Extreme6", "Product=X79 Extreme6", "SATA Configuration|RST 12.8|RST 12.8", "SATA Configuration|" + option + "|RSTe 3.50|RSTe 3.5|RST 11.6");
            _Service.Control(command);
            _Service.Control(ServiceCommand.ScewinFlush);
            return _Work.Bios("Intel Rapid Storage Technology");
        }

        [Fact]
        public void X79EnableAndSrtEnableChooseTheFirstOptionOtherThanRste35OnX79Boards()
        {
            // RSTe 3.50 is passed over along with RSTe 3.5, so the pick from RSTe 3.50 lands on
            // RST 11.6.
            Assert.Equal("RST 11.6", X79Option(ServiceCommand.X79Enable, "RSTe 3.50"));
            Assert.Equal("RST 11.6", X79Option(ServiceCommand.SRTEnable, "RSTe 3.50"));
            // A board already at RSTe 3.5 keeps it.
            Assert.Equal("RSTe 3.5", X79Option(ServiceCommand.X79Enable, "RSTe 3.5"));
            Assert.Equal("RSTe 3.5", X79Option(ServiceCommand.SRTEnable, "RSTe 3.5"));
        }

        [Fact]
        public void X79GuiEnableCachesThroughTheRst116CommandLine()
        {
            _Work.Machine(IdeMode, RaidMode, "Product=Z87 Extreme6", "Product=X79 Extreme6");
            CacheSettings(17);
            _Service.Control(ServiceCommand.X79GuiEnable);
            // The X79 path ends at the same 64 GB cache accelerating port 0 as SRTGuiEnable on the
            // Z87 board.
            Assert.Contains("Cache=64\nAccelerated=0-0-0-0", Disk1);
        }

        [Fact]
        public void X79GuiEnableOnRste35BuildsAVolumeOfTheSystemAndCacheDisks()
        {
            // Without CacheSettings, at RSTe 3.5 the code yields Volume_0000 over members 0 and 1.
            _Work.Machine(IdeMode, RaidMode, "Product=Z87 Extreme6", "Product=X79 Extreme6", "SATA Configuration|RST 12.8|RST 12.8", "SATA Configuration|RSTe 3.5|RSTe 3.5|RST 11.6");
            _Service.Control(ServiceCommand.X79GuiEnable);
            Assert.Contains("[RAID]\nVolume 0=Volume_0000|0|1", _Work.MachineText);
        }

        [Fact]
        public void FreeHddSpaceShrinksTheBootDisksLastDataVolumeWhenSmartResponseIsOff()
        {
            IniFile cfg = Service.Cfg;
            // Status 1 marks Smart Response as on, and the first call must leave machine.ini
            // unchanged.
            cfg.WriteValue("SRT enablement", "Status", 1);
            string machine = _Work.MachineText;
            _Service.Control(ServiceCommand.FreeHDDSpace);
            Assert.Equal(machine, _Work.MachineText);

            cfg.WriteValue("SRT enablement", "Status", 0);
            _Service.Control(ServiceCommand.FreeHDDSpace);
            // C: gives up 15 MB; the EFI system volume is left alone.
            Assert.Contains("Partition 3=EBD0A0A2-B9E5-4433-87C0-68B6B72699C7|240123904|999946420736|C:|Windows|NTFS|Boot", _Work.MachineText);
        }

        [Fact]
        public void RunOnceSetupRstRunsProgram1AtTheNextLogon()
        {
            _Service.Control(ServiceCommand.RunOnceSetupRST);
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce");
            // The tests run from Work.Folder, so the RunOnce value points to Program1.exe there.
            Assert.Equal(_Work.Folder + "\\Program1.exe", key.GetValue("SetupRST"));
        }

        [Fact]
        public void RstCommandLineParsersReadDevicesAndTheDiskTypeOfVolumeMembers()
        {
            // Volume 0 spans members 0 (SATA HDD) and 1 (SATA SSD) and reads as mixed, -1; Volume
            // 1 holds only the SSD, 1; Volume 2 only the HDD, 0.
            _Work.Machine(IdeMode, RaidMode, "[CDROM]", "[RAID]\nVolume 0=Volume_0000|0|1\nVolume 1=Volume_0001|1\nVolume 2=Volume_0002|0\n\n[CDROM]");
            rstcli4 cli4 = new rstcli4();
            Assert.Equal(new[] { "0-0-0-0|SATA HDD|Z1D5A1B2|ST1000DM003-1CH162", "0-1-0-0|SATA SSD|CVCV2345012A120BGN|INTEL SSDSC2CW120A3" },
                cli4._DeviceInfo.Select(d => string.Join("|", d.ID, d.DiskType, d.SerialNumber, d.Model)));
            // 1: all members SSD, 0: none, -1: mixed.
            Assert.Equal(new[] { "Volume_0000|-1", "Volume_0001|1", "Volume_0002|0" }, cli4._RAIDVolumeInfo.Select(v => v.Name + "|" + v.DiskType));

            // Through rstcli3 only 0-0-0-0 reports as the system disk.
            Assert.Equal(new[] { "0-0-0-0|True", "0-1-0-0|False" }, new rstcli3().Cast<rstcli3.DeviceInformation>().Select(d => d.ID + "|" + d.SystemDisk));
            rstcli cli = new rstcli();
            // Both disks sit in a volume, so rstcli reports each as an array member, and its
            // volume disk types match rstcli4's.
            Assert.Equal(new[] { "0-0-0-0|Array member", "0-1-0-0|Array member" }, cli.Cast<rstcli.DeviceInformation>().Select(d => d.ID + "|" + d.Usage));
            Assert.Equal(new[] { "-1", "1", "0" }, cli._RAIDVolumeInfo.Select(v => v.DiskType));
        }
    }
}
