/*
 * Lists one disk's partitions by writing a diskpart script to script.txt, running the DiskPart
 * helper and parsing the table in info.txt into PartitionInformation entries. Clean deletes each
 * listed partition, with one script per partition. Both constructors call the virtual
 * InitializePartition, so a subclass override runs from the base constructor, after _DiskNumber is
 * set but before the subclass constructor body. Both files are opened by relative name, so they
 * sit in the working directory and are overwritten on each call.
 */
using System;
using System.IO;
using System.Text;
using SuperRAID.Common;

namespace SuperRAID.Device
{
    /// <summary>
    /// 磁碟分割區管理工具。
    /// </summary>
    class Partition : EnumerateBase<Partition.PartitionInformation>
    {
        /// <summary>
        /// 磁碟分割區描述。
        /// </summary>
        public struct PartitionInformation
        {
            /// <summary>
            /// 分割區編號。
            /// </summary>
            public string Partition;
            /// <summary>
            /// 類型。
            /// </summary>
            public string Type;
            /// <summary>
            /// 大小。
            /// </summary>
            public string Size;
            /// <summary>
            /// 起始位置。
            /// </summary>
            public string Offset;
        }

        /// <summary>
        /// 磁碟編號。
        /// </summary>
        protected int _DiskNumber;

        /// <summary>
        /// 初始化。
        /// </summary>
        public Partition() : base()
        {
            _DiskNumber = 0;
            InitializePartition();
        }

        /// <summary>
        /// 初始化。
        /// </summary>
        /// <param name="diskNumber">磁碟編號。</param>
        public Partition(int diskNumber) : base()
        {
            _DiskNumber = diskNumber;
            InitializePartition();
        }

        /// <summary>
        /// 初始化磁碟分割區列表。
        /// </summary>
        protected virtual void InitializePartition()
        {
            using (FileStream fileStream = new FileStream("script.txt", FileMode.Create))
            {
                StreamWriter script = new StreamWriter(fileStream, System.Text.Encoding.ASCII);

                script.WriteLine(String.Format("SELECT DISK {0}", _DiskNumber));
                script.WriteLine("LIST PARTITION");
                // Close flushes the script before DiskPart runs; it also closes fileStream, which
                // the using block then disposes again.
                script.Close();

                DiskPart diskpart = new DiskPart();
                diskpart.Run();
            }

            using (FileStream fileStream = new FileStream("info.txt", FileMode.Open))
            {
                using (StreamReader reader = new StreamReader(fileStream, System.Text.Encoding.Default))
                {
                    string text;

                    // Only rows after the dashed separator under the column titles are read; every
                    // line before it is skipped.
                    while ((text = reader.ReadLine()) != null)
                    {
                        //跳過前置文字訊息
                        if (0 < text.Length &&
                            text.Substring(2, 5) == "-----")
                        {
                            // Every line after the dashes, up to a blank one, is parsed as one
                            // partition row.
                            while ((text = reader.ReadLine()) != null && text.Trim() != "")
                            {
                                //計算每個資料欄位長度
                                int[] fieldLength = {15, 18, 9, 9};
                                // Starts from default widths of 15, 18, 9 and 9 characters, which
                                // CalculateLength may change to fit this line.
                                Global.CalculateLength(text, ref fieldLength);

                                //解析固定長度項目
                                PartitionInformation partitionInfo = new PartitionInformation();
                                // Fields are sliced from column 2. With the default widths,
                                // Partition is columns 2 to 16, Type 17 to 34, Size 35 to 43, and
                                // Offset is everything from column 44 on.
                                int fieldStartIndex = 2;
                                partitionInfo.Partition = text.Substring(fieldStartIndex, fieldLength[0]).Trim();
                                fieldStartIndex += fieldLength[0];
                                partitionInfo.Type = text.Substring(fieldStartIndex, fieldLength[1]).Trim();
                                fieldStartIndex += fieldLength[1];
                                partitionInfo.Size = text.Substring(fieldStartIndex, fieldLength[2]).Trim();
                                fieldStartIndex += fieldLength[2];
                                partitionInfo.Offset = text.Substring(fieldStartIndex).Trim();

                                _Items.Add(partitionInfo);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 清除磁碟上的分割區
        /// </summary>
        public void Clean()
        {
            // One DiskPart helper is reused for every run.
            DiskPart diskpart = new DiskPart();

            foreach (PartitionInformation partition in this)
            {
                // Takes the second word of the Partition column as the number, e.g. "Partition 2"
                // gives "2".
                String[] partitionSplits = partition.Partition.Split(' ');
                // script.txt is recreated for every partition, so each DiskPart run sees only that
                // partition's three commands.
                using (FileStream fileStream = new FileStream("script.txt", FileMode.Create))
                {
                    StreamWriter script = new StreamWriter(fileStream, System.Text.Encoding.ASCII);

                    script.WriteLine(String.Format("SELECT DISK {0}", _DiskNumber));
                    script.WriteLine(String.Format("SELECT PARTITION {0}", partitionSplits[1]));
                    script.WriteLine("DELETE PARTITION");
                    script.Close();

                    diskpart.Run();
                }
            }
        }
    }
}
