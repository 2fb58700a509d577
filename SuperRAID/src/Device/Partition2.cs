using System;
using Utils = HardDrive;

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
            // The base constructor sets _DiskNumber and then calls this override, so it runs
            // before the Partition2 constructor body. Each HardDrive entry is copied field by
            // field so enumeration and Clean see the same struct as the base.
            Utils.Partition partition;
            PartitionInformation partition2;

            partition = new Utils.Partition(_DiskNumber);
            foreach (Utils.Partition.PartitionInformation partitionItem in partition)
            {
                partition2 = new PartitionInformation();
                partition2.Partition = partitionItem.Partition;
                partition2.Type = partitionItem.Type;
                partition2.Size = partitionItem.Size;
                partition2.Offset = partitionItem.Offset;
                _Items.Add(partition2);
            }
        }
    }
}
