/*
 * Round-trips values through an IniFile on a fresh temporary path, then reads them back through a
 * second instance so that they come from the file.
 */
using System.IO;
using SuperRAID.Utilities;
using Xunit;

namespace SuperRAID.Tests
{
    public class IniFileTests
    {
        [Fact]
        public void MissingFileSectionAndKeyGiveTheDefaultAndWritingCreatesThem()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            IniFile ini = new IniFile(path);
            Assert.Equal("x", ini.GetString("RST", "Value", "x"));
            Assert.Equal(-1, ini.GetInt32("BootStartDiskId", "Index", -1));

            ini.WriteValue("RST", "Value", (short)34);
            ini.WriteValue("RST", "SsdSize", "122104");
            ini.WriteValue("SATA Mode", "Current", "RAID Mode");
            // Section and key names match regardless of case, so this overwrites the 34 written
            // above.
            ini.WriteValue("rst", "value", 35);

            IniFile again = new IniFile(path);
            Assert.Equal(35, again.GetInt16("RST", "Value", 0));
            // 122104 / 1024 = 119.24, which rounds to 119.2.
            Assert.Equal(119.2, System.Math.Round(again.GetDouble("RST", "SsdSize", 0) / 1024, 1));
            Assert.Equal("RAID Mode", again.GetString("SATA Mode", "Current", ""));
            // A value that is not a number gives 0, the default passed.
            Assert.Equal(0, again.GetInt32("SATA Mode", "Current", 0));

            again.DeleteSection("RST");
            Assert.Equal("", again.GetString("RST", "SsdSize", ""));
            Assert.Equal("RAID Mode", again.GetString("SATA Mode", "Current", ""));
            File.Delete(path);
        }
    }
}
