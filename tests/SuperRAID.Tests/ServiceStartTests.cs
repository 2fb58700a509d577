using System;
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
        static ServiceBase[] _Services;

        public ServiceStartTests(Work work)
        {
            _Work = work;
            _Work.Machine();
        }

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
        public void StartChecksFromMainZeroTheRstValuesAndRecordTheBootDiskUntilTheSataOptionList()
        {
            IniFile cfg = Service.Cfg;
            Seed(cfg);
            // As the service control manager does: Main hands its services to Mono's RunService hook.
            FieldInfo hook = typeof(ServiceBase).GetField("RunService", BindingFlags.NonPublic | BindingFlags.Static);
            hook.SetValue(null, Delegate.CreateDelegate(hook.FieldType, typeof(ServiceStartTests).GetMethod("Captured", BindingFlags.NonPublic | BindingFlags.Static)));
            typeof(SuperRAIDSvc.MainService).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            ServiceBase service = Assert.Single(_Services);
            Assert.Equal("SuperRAIDSvc", service.ServiceName);

            new SyncObject().Reset();
            typeof(ServiceBase).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] { new string[0] });
            // The checks wait for explorer first (30 s here), then signal Sync.cfg when they end.
            Assert.True(new SyncObject().WaitOne());
            Assert.Equal(0, cfg.GetInt32("IRST", "Value", -1));
            Assert.Equal(0, cfg.GetInt32("RST", "SsdSize", -1));
            Assert.Equal(0, cfg.GetInt32("ISRT", "Value", -1));
            Assert.Equal(0, cfg.GetInt32("BootStartDiskId", "Index", -1));
            Assert.Equal("", cfg.GetString("SATA Mode", "Current", ""));
        }

        [Fact]
        public void CheckSystemIntegrityRunsTheStartChecksWithoutWaiting()
        {
            _Work.Machine("\\Device\\Harddisk0\\Partition3", "\\Device\\Harddisk1\\Partition1");
            IniFile cfg = Service.Cfg;
            Seed(cfg);
            new SyncObject().Reset();
            new Service().Control(ServiceCommand.CheckSystemIntegrity);
            Assert.True(new SyncObject().WaitOne(0));
            Assert.Equal(0, cfg.GetInt32("IRST", "Value", -1));
            Assert.Equal(1, cfg.GetInt32("BootStartDiskId", "Index", -1));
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
            Assert.Equal(1, cfg.GetInt32("SSDInfo", "DriveLetter_Count", -1));
            Assert.Equal(1, cfg.GetInt32("IRST", "Value", 0));
            Assert.Equal(0, cfg.GetInt32("ISRT", "Value", 0));
        }

        [Fact]
        public void CheckSsdRapidStartNeedsAnSsdLargerThanRamPlusOneGigabyte()
        {
            // 112 GB of RAM needs more than 112 * 1024 + 1024 = 115712 MB; the SSD has 114472.
            _Work.Machine("Memory=8589934592|8589934592", "Memory=60129542144|60129542144");
            Assert.Equal(0, CheckSsd().GetInt32("IRST", "Value", 0));
        }

        [Fact]
        public void CheckSsdSmartResponseNeedsARaidVolumeAnSsdOf20GbAndASupportedCpu()
        {
            _Work.Machine(HardDiskModel, "Model=Intel Raid 0 Volume");
            IniFile cfg = CheckSsd();
            Assert.Equal("IDE,0,Intel Raid 0 Volume,0,0,1,1", cfg.GetString("Disk Drive", "0", ""));
            Assert.Equal(1, cfg.GetInt32("ISRT", "Value", 0));
            Assert.Equal(1, cfg.GetInt32("SSDInfo", "SRTDisk", -1));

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
            new Service().Control(ServiceCommand.CheckSSD);
            Assert.Equal(0, cfg.GetInt32("ISRT", "Value", -1));
        }
    }
}
