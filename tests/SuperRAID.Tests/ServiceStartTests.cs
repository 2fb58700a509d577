/*
 * Runs the service's start checks and its CheckSSD and CheckSystemIntegrity codes against the
 * sample machine and variants of it, then reads what they wrote to SuperRAID.cfg. The first test
 * starts the service the way a control manager would. It swaps Mono's private RunService hook for
 * Captured, runs the service's Main, and calls OnStart by reflection. SyncObject is reset before a
 * run and waited on afterwards, because the checks signal it when they end.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using SuperRAID.Common;
using SuperRAID.Device;
using SuperRAID.Utilities;
using Xunit;

namespace SuperRAID.Tests
{
    [Collection("Work")]
    public class ServiceStartTests
    {
        const string HardDiskModel = "Model=ST1000DM003-1CH162 ATA Device";
        readonly Work _Work;
        /// <summary>
        /// Captured fills this when the service's Main reaches ServiceBase.Run. It is static
        /// because the hook is bound to a static method.
        /// </summary>
        static ServiceBase[] _Services;

        public ServiceStartTests(Work work)
        {
            _Work = work;
            _Work.Machine();
        }

        /// <summary>
        /// Seeds values the checks must overwrite, so a stale 1 cannot pass for a result.
        /// </summary>
        static void Seed(IniFile cfg)
        {
            cfg.WriteValue("RST", "SsdSize", 1);
            cfg.WriteValue("IRST", "Value", 1);
            cfg.WriteValue("ISRT", "Value", 1);
        }

        static void Captured(ServiceBase[] services)
        {
            _Services = services;
        }

        [Fact]
        public void StartChecksFromMainRecordTheSampleMachineToTheEnd()
        {
            IniFile cfg = Service.Cfg;
            Seed(cfg);
            // As the service control manager does: Main hands its services to Mono's RunService hook.
            FieldInfo hook = typeof(ServiceBase).GetField("RunService", BindingFlags.NonPublic | BindingFlags.Static);
            hook.SetValue(null, Delegate.CreateDelegate(hook.FieldType, typeof(ServiceStartTests).GetMethod("Captured", BindingFlags.NonPublic | BindingFlags.Static)));
            typeof(SuperRAIDSvc.MainService).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            // Main must hand over exactly one service.
            ServiceBase service = Assert.Single(_Services);
            Assert.Equal("SuperRAIDSvc", service.ServiceName);

            new SyncObject().Reset();
            typeof(ServiceBase).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] { new string[0] });
            // The checks wait for explorer first (30 s here), then signal Sync.cfg when they end.
            Assert.True(new SyncObject().WaitOne());
            // Disk 0 holds the boot partition on the sample machine.
            Assert.Equal(0, cfg.GetInt32("BootStartDiskId", "Index", -1));
            // Keys 0 to 2 list the modes, Current holds the BIOS's IDE Mode, and Count is 3.
            Assert.Equal("IDE Mode,AHCI Mode,RAID Mode,IDE Mode,3", string.Join(",", new[] { "0", "1", "2", "Current", "Count" }.Select(key => cfg.GetString("SATA Mode", key, ""))));
            // Empty on the sample machine; the RAID-mode variant below records 12_8.
            Assert.Equal("", cfg.GetString("RST", "DriverVer", ""));
            Assert.Equal(2, cfg.GetInt32("Disk Drive", "Count", 0));
            Assert.Equal(1, cfg.GetInt32("Chipset", "Value", 0));
            Assert.Equal("Z87 Extreme6", cfg.GetString("Product", "Value", ""));
            Assert.Equal(1, cfg.GetInt32("ISCT", "Value", 0));
            // RAM is 16 GB from two 8 GiB modules, and Amount is one above that.
            Assert.Equal(16, cfg.GetInt32("RST", "RAM", 0));
            Assert.Equal(17, cfg.GetInt32("RST", "Amount", 0));
            // 114472 is the SSD's 120033041920 bytes in MiB, rounded down from 114472.4; it
            // replaces the seeded 1.
            Assert.Equal(114472, cfg.GetInt32("RST", "SsdSize", 0));
            Assert.Equal(1, cfg.GetInt32("SSDInfo", "Disk", -1));
            Assert.Equal(1, cfg.GetInt32("IRST", "Value", 0));
            // The sample machine has no RAID volume, so Smart Response stays off and the seeded 1
            // is cleared.
            Assert.Equal(0, cfg.GetInt32("ISRT", "Value", -1));
            Assert.Equal(1, cfg.GetInt32("IRST Setting", "Value", 0));
            Assert.Equal(0, cfg.GetInt32("SRT enablement", "Status", -1));
        }

        [Fact]
        public void CheckSystemIntegrityRunsTheStartChecksWithoutWaitingAndRecordsTheRaidDisks()
        {
            // Moves the boot partition to disk 1, sets the BIOS to RAID mode, and replaces the
            // SSD's data partition with cache settings.
            _Work.Machine("\\Device\\Harddisk0\\Partition3", "\\Device\\Harddisk1\\Partition1", "SATA Configuration|IDE Mode|", "SATA Configuration|RAID Mode|",
                "Partition 1=07|1048576|120031993344|D:|Data|NTFS|", "Cache=64\nAccelerated=0-0-0-0");
            IniFile cfg = Service.Cfg;
            new SyncObject().Reset();
            new Service().Control(ServiceCommand.CheckSystemIntegrity);
            // WaitOne(0) does not wait: unlike on the OnStart path, the signal is already set when
            // the code returns.
            Assert.True(new SyncObject().WaitOne(0));
            Assert.Equal(1, cfg.GetInt32("BootStartDiskId", "Index", -1));
            Assert.Equal("RAID Mode", cfg.GetString("SATA Mode", "Current", ""));
            // The SATA controller's driver 12.8.0.1016 has its tools in INTEL SRT\12_8.
            Assert.Equal("12_8", cfg.GetString("RST", "DriverVer", ""));
            Assert.Equal("ST1000DM003-1CH162,0,0,1", cfg.GetString("RAID Disk Drive", "0", ""));
            Assert.Equal("INTEL SSDSC2CW120A3,1,1,1", cfg.GetString("RAID Disk Drive", "1", ""));
            Assert.Equal(1, cfg.GetInt32("SRT enablement", "Status", 0));
        }

        /// <summary>
        /// [Disk Drive] as the start checks write it, then CheckSSD.
        /// </summary>
        static IniFile CheckSsd()
        {
            ATAPI.CheckDiskDrive();
            new Service().Control(ServiceCommand.CheckSSD);
            return Service.Cfg;
        }

        [Fact]
        public void CheckSsdRecordsTheSsdAndEnablesRapidStartOnTheSampleMachine()
        {
            IniFile cfg = CheckSsd();
            Assert.Equal("IDE,1,INTEL SSDSC2CW120A3 ATA Device,1,1,1,0", cfg.GetString("Disk Drive", "1", ""));
            Assert.Equal(114472, cfg.GetInt32("RST", "SsdSize", 0));
            Assert.Equal(1, cfg.GetInt32("SSDInfo", "Disk", -1));
            // D: is the SSD's one lettered volume.
            Assert.Equal(1, cfg.GetInt32("SSDInfo", "DriveLetter_Count", -1));
            Assert.Equal(1, cfg.GetInt32("IRST", "Value", 0));
            Assert.Equal(0, cfg.GetInt32("ISRT", "Value", 0));
        }

        [Fact]
        public void CheckSsdRapidStartNeedsAnSsdLargerThanRamPlusOneGigabyte()
        {
            // 112 GB of RAM needs more than 112 * 1024 + 1024 = 115712 MB; the SSD has 114472.
            _Work.Machine("Memory=8589934592|8589934592", "Memory=60129542144|60129542144");
            // Each module is 60129542144 bytes, which is 56 GiB.
            Assert.Equal(0, CheckSsd().GetInt32("IRST", "Value", 0));
        }

        [Fact]
        public void CheckSsdSmartResponseNeedsARaidVolumeAnSsdOf20GbAndASupportedCpu()
        {
            // Renaming the hard disk's model to an Intel RAID volume is what lets Smart Response
            // turn on.
            _Work.Machine(HardDiskModel, "Model=Intel Raid 0 Volume");
            IniFile cfg = CheckSsd();
            Assert.Equal("IDE,0,Intel Raid 0 Volume,0,0,1,1", cfg.GetString("Disk Drive", "0", ""));
            Assert.Equal(1, cfg.GetInt32("ISRT", "Value", 0));
            Assert.Equal(1, cfg.GetInt32("SSDInfo", "SRTDisk", -1));

            // Changing the processor family from 198 to 200 makes the CPU check fail.
            _Work.Machine(HardDiskModel, "Model=Intel Raid 0 Volume", "ProcessorFamily=198", "ProcessorFamily=200");
            Assert.Equal(0, CheckSsd().GetInt32("ISRT", "Value", 0));

            // 18 GB is 18432 MB, under the 19050 the rule asks for.
            _Work.Machine(HardDiskModel, "Model=Intel Raid 0 Volume", "Size=120033041920", "Size=19327352832", "120031993344", "19326304256");
            Assert.Equal(0, CheckSsd().GetInt32("ISRT", "Value", 0));
        }

        [Fact]
        public void CheckSsdClearsSmartResponseWhenAtMostOneDiskIsRecorded()
        {
            IniFile cfg = Service.Cfg;
            cfg.WriteValue("ISRT", "Value", 1);
            cfg.WriteValue("Disk Drive", "Count", 1);
            // Runs without CheckDiskDrive, so only the seeded count of 1 decides.
            new Service().Control(ServiceCommand.CheckSSD);
            Assert.Equal(0, cfg.GetInt32("ISRT", "Value", -1));
        }
    }
}
