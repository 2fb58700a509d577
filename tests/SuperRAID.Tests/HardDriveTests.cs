/*
 * Checks the HardDrive volume, disk and partition lists and its Rapid Start partition check
 * against the sample machine that Work describes. xUnit builds a new instance for each test, so
 * the constructor's Machine() call runs before every test. A test makes its own variant of the
 * machine by passing pairs of text: a piece of the machine description and what replaces it. The
 * Row helper flattens a volume into one string so that whole lists can be compared.
 */
using System.Linq;
using HardDrive;
using Xunit;

namespace SuperRAID.Tests
{
    /// <summary>
    /// Tests in the Work collection run one at a time, together with the other classes that change
    /// the same machine.
    /// </summary>
    [Collection("Work")]
    public class HardDriveTests
    {
        /// <summary>
        /// An NTFS (type 07) partition at 1 MiB on disk 1. Its 120031993344 bytes are about 111.8
        /// GiB, which the lists show as 111 GB.
        /// </summary>
        const string Disk1Data = "Partition 1=07|1048576|120031993344|D:|Data|NTFS|";
        readonly Work _Work;

        public HardDriveTests(Work work)
        {
            _Work = work;
            _Work.Machine();
        }

        /// <summary>
        /// Missing values join as empty fields, so a row always has seven fields.
        /// </summary>
        static string Row(Volume.VolumeInformation v)
        {
            return string.Join("|", v.Volume, v.Ltr, v.Label, v.Fs, v.Type, v.Size, v.Info);
        }

        [Fact]
        public void VolumeListOfTheSampleMachineAllDisksThenOneDisk()
        {
            Volume all = new VolumeFactory().CreateInstance();
            Assert.IsType<Volume2>(all);
            Assert.Equal(new[]
            {
                "Volume 0|E|||DVD-ROM||",
                "Volume 1|C|Windows|NTFS|Partition|931 GB|Boot",
                "Volume 2||||||System",
                "Volume 3|D|Data|NTFS|Partition|111 GB|",
            }, all.Select(Row));

            // Given a disk number, the factory keeps only that disk's volumes, still numbered as
            // in the full list.
            Assert.Equal(new[] { "Volume 3|D|Data|NTFS|Partition|111 GB|" }, new VolumeFactory(1).CreateInstance().Select(Row));
        }

        [Fact]
        public void DiskAndPartitionListsAndTheRapidStartPartitionCheck()
        {
            Assert.Equal(new[] { "Disk 0|931 GB|0 B|*|ST1000DM003-1CH162 ATA Device", "Disk 1|111 GB|0 B||INTEL SSDSC2CW120A3 ATA Device" },
                new Disk().Select(d => string.Join("|", d.Disk, d.Size, d.Free, d.Gpt, d.Model)));
            // The offsets add up: 1024 KB, then 1 MB + 100 MB = 101 MB, then 101 MB + 128 MB = 229
            // MB.
            Assert.Equal(new[] { "Partition 1|System|100 MB|1024 KB", "Partition 2|Unknown|128 MB|101 MB", "Partition 3|Primary|931 GB|229 MB" },
                new Partition(0).Select(p => string.Join("|", p.Partition, p.Type, p.Size, p.Offset)));
            Assert.False(HardDrive.Global.IsRapidStartPartition(@"\\.\PHYSICALDRIVE1"));

            // MBR: type 0x84; GPT: the Rapid Start type GUID.
            _Work.Machine(Disk1Data, "Partition 1=07|1048576|100000000000|D:|Data|NTFS|\nPartition 2=84|100001048576|16000000000||||");
            Assert.True(HardDrive.Global.IsRapidStartPartition(@"\\.\PHYSICALDRIVE1"));
            Assert.False(HardDrive.Global.IsRapidStartPartition(@"\\.\PHYSICALDRIVE0"));
            // Retyping disk 0's second partition, the one listed as Unknown, to the Rapid Start
            // GUID makes that disk pass too.
            _Work.Machine("Partition 2=E3C9E316-0B5C-4DB8-817D-F92DF00215AE", "Partition 2=D3BFE2DE-3DAF-11DF-BA40-E3A556D89593");
            Assert.True(HardDrive.Global.IsRapidStartPartition(@"\\.\PHYSICALDRIVE0"));
        }

        [Fact]
        public void Windows8KeepsUnknownGptPartitionsAsHiddenBeforeTheSystemOne()
        {
            // Volume3 is what VolumeFactory picks on Windows 8; the machine here is not Windows, so it is made directly.
            Assert.Equal(new[] { "Volume 1|C|Windows|NTFS|Partition|931 GB|Boot", "Volume 2||||||Hidden", "Volume 3||||||System" },
                new Volume3(0).Select(Row));
        }

        [Fact]
        public void DisksFromTenOnAndADvdDriveWithoutALetterKeepTheirOwnVolumes()
        {
            // Disks 2 to 9 have no partitions; disk 10 holds F:.
            string disks = "";
            for (int i = 2; i <= 10; i++)
                disks += string.Format("\n\n[Disk {0}]\nModel=Disk {0}\nSerialNumber=S{0}\nInterfaceType=IDE\nSCSIBus={0}\nSize=1000204886016\nRotating=1\nStyle=MBR", i);
            // Removes the DVD drive's letter and appends disks 2 to 10 after disk 1, so the
            // trailing partition line lands in disk 10's section.
            _Work.Machine("Letter=E:\n", "", Disk1Data, Disk1Data + disks + "\nPartition 1=07|1048576|1000202838016|F:|Spare|NTFS|");
            Assert.Equal(new[]
            {
                "Volume 0||||DVD-ROM||",
                "Volume 1|C|Windows|NTFS|Partition|931 GB|Boot",
                "Volume 2||||||System",
                "Volume 3|D|Data|NTFS|Partition|111 GB|",
                "Volume 4|F|Spare|NTFS|Partition|931 GB|",
            }, new VolumeFactory().CreateInstance().Select(Row));
            // Disk 10 yields only F:, not disk 1's D:, although its number begins with 1.
            Assert.Equal(new[] { "Volume 4|F|Spare|NTFS|Partition|931 GB|" }, new VolumeFactory(10).CreateInstance().Select(Row));
            // Volume3 also lists disk 0's hidden partition.
            Assert.Equal(new[] { "Volume 5|F|Spare|NTFS|Partition|931 GB|" }, new Volume3(10).Select(Row));
        }

        [Fact]
        public void WithoutAGptSystemPartitionTheFactoryTakesThePlainVolumeList()
        {
            // Makes disk 0 MBR and turns its EFI system partition type into MBR type 27, so no GPT
            // system partition remains.
            _Work.Machine("Style=GPT", "Style=MBR", "Partition 1=C12A7328-F81F-11D2-BA4B-00A0C93EC93B", "Partition 1=27");
            Volume all = new VolumeFactory().CreateInstance();
            Assert.IsType<Volume>(all);
            // The plain list numbers C as 0 and D as 1, and it shows neither the DVD drive nor the
            // system partition.
            Assert.Equal(new[] { "Volume 0|C|Windows|NTFS|Partition|931 GB|Boot", "Volume 1|D|Data|NTFS|Partition|111 GB|" }, all.Select(Row));
            Assert.Equal(new[] { "Volume 1|D|Data|NTFS|Partition|111 GB|" }, new VolumeFactory(1).CreateInstance().Select(Row));
        }
    }
}
