/*
 * Fills the same partition list from HardDrive.Partition instead of running a diskpart script,
 * copying each entry's four fields. The base constructor calls this override after setting
 * _DiskNumber, so Partition2(n) reads disk n and the empty constructors here add nothing.
 */
using System;

namespace SuperRAID.Device
{
    /// <summary>
    /// 磁碟分割區管理工具
    /// </summary>
    class Partition2 : Partition
    {
        /// <summary>
        /// 初始化。
        /// </summary>
        public Partition2() : base() { }

        /// <summary>
        /// 初始化。
        /// </summary>
        /// <param name="diskNumber">磁碟編號。</param>
        public Partition2(int diskNumber) : base(diskNumber) { }

        /// <summary>
        /// 初始化磁碟分割區列表。
        /// </summary>
        protected override void InitializePartition()
        {
            HardDrive.Partition partition;
            PartitionInformation info;

            partition = new HardDrive.Partition(_DiskNumber);
            foreach (HardDrive.Partition.PartitionInformation item in partition)
            {
                info = new PartitionInformation();
                info.Partition = item.Partition;
                info.Type = item.Type;
                info.Size = item.Size;
                info.Offset = item.Offset;
                _Items.Add(info);
            }
        }
    }
}
