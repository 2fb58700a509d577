/*
 * Prints a diskpart-style report: each disk from Disk with its model, sizes and partition style,
 * that disk's partitions and whether Global finds a Rapid Start partition on the matching physical
 * drive, then the volumes of the instance VolumeFactory returns, headed by its runtime type name.
 */
using System;
using HardDrive;

namespace HardDriveExample
{
    /// <summary>
    /// Prints each disk of the system, its partitions, whether it holds a Rapid Start partition, and
    /// its volumes.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            foreach (Disk.DiskInformation disk in new Disk())
            {
                // Disk is built as "Disk " plus the WMI index, so Substring(5) recovers the
                // number, e.g. "Disk 1" gives 1, which is used both as Partition's disk number and
                // as the PHYSICALDRIVE suffix.
                int number = Convert.ToInt32(disk.Disk.Substring(5));
                Console.WriteLine("{0}  {1}  Size {2}  Free {3}  {4}", disk.Disk, disk.Model, disk.Size, disk.Free, disk.Gpt == "*" ? "GPT" : "MBR");
                foreach (Partition.PartitionInformation partition in new Partition(number))
                    Console.WriteLine("    {0,-12} {1,-8} {2,8}  at {3}", partition.Partition, partition.Type, partition.Size, partition.Offset);
                Console.WriteLine("    Rapid Start partition: {0}", Global.IsRapidStartPartition(@"\\.\PHYSICALDRIVE" + number) ? "yes" : "no");
            }

            Volume volumes = new VolumeFactory().CreateInstance();
            Console.WriteLine("Volumes ({0}):", volumes.GetType().Name);
            foreach (Volume.VolumeInformation v in volumes)
                Console.WriteLine("    {0,-9} {1,-2} {2,-8} {3,-6} {4,-10} {5,8}  {6}", v.Volume, v.Ltr, v.Label, v.Fs, v.Type, v.Size, v.Info);
        }
    }
}
