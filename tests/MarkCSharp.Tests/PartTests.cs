/*
 * Unit tests that call WriteLog, MarkJcz, RWxml and Form1's serial helpers directly. They observe
 * port and template state through files beside the test binary, and they use Station's log folder
 * and output reader.
 */
using System;
using System.IO;
using System.IO.Ports;
using LogTools;
using MarkEzd;
using ToolGroup;
using Xunit;

namespace MarkCSharp.Tests
{
    public class PartTests
    {
        public PartTests()
        {
            // Relative names such as MarkEzd-in.txt and the Log folder resolve against the current
            // directory, so it is set to the binary's folder.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        }

        [Fact]
        public void SettingsReadShippedValueAndEmptyForMissingKey()
        {
            RWxml xml = new RWxml();
            Assert.Equal("1", xml.ReadValue("标刻中信号OUT"));
            Assert.Equal("", xml.ReadValue("加载路径"));
            Assert.Equal("", xml.ReadValue("没有这个键"));
        }

        [Fact]
        public void SetSaveMonthDeletesOnlyOlderLogs()
        {
            Directory.CreateDirectory(Station.LogDir);
            // Seven months back is older than the six-month limit and five months back is newer,
            // so exactly one of the two files should be deleted.
            string old = Path.Combine(Station.LogDir, DateTime.Today.AddMonths(-7).ToString("yyyy-MM-dd") + ".log");
            string kept = Path.Combine(Station.LogDir, DateTime.Today.AddMonths(-5).ToString("yyyy-MM-dd") + ".log");
            File.WriteAllText(old, "");
            File.WriteAllText(kept, "");
            WriteLog.SetSaveMonth(6);
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(kept));
            File.Delete(kept);
        }

        [Fact]
        public void WritePortChangesOnlyItsOwnBit()
        {
            MarkJcz.WritePort(4, true);
            MarkJcz.WritePort(5, true);
            MarkJcz.WritePort(4, false);
            // The mask 0x30 keeps bits 4 and 5; after 4 on, 5 on and 4 off, only bit 5 (0x20)
            // should remain.
            Assert.Equal(0x20, Station.Outputs() & 0x30);
            MarkJcz.WritePort(5, false);
            Assert.Equal(0, Station.Outputs() & 0x30);
        }

        [Fact]
        public void ReadPortPicksItsBit()
        {
            // Input word 8 has only bit 3 set.
            File.WriteAllText("MarkEzd-in.txt", "8");
            try
            {
                Assert.True(MarkJcz.ReadPort(3));
                Assert.False(MarkJcz.ReadPort(0));
            }
            finally
            {
                File.Delete("MarkEzd-in.txt");
            }
        }

        [Fact]
        public void TemplateCallsFailForMissingFileAndUnknownName()
        {
            Assert.False(MarkJcz.LoadEzdFile("nothere.ezd", false));
            Assert.True(MarkJcz.LoadEzdFile("A.ezd", false));
            // Expects SN to be a text name in A.ezd and zz not to be one.
            Assert.False(MarkJcz.ChangeTextByName("zz", "1"));
            Assert.True(MarkJcz.ChangeTextByName("SN", "A0009"));
        }

        [Fact]
        public void SerialSettingsFollowTheirOrder()
        {
            Assert.Equal(Parity.Even, Form1.GetParityByName("EO"));
            Assert.Equal(Parity.None, Form1.GetParityByName("X"));
            Assert.Equal(StopBits.Two, Form1.GetStopBitByValue(3));
            Assert.Equal(StopBits.None, Form1.GetStopBitByValue(9));
        }
    }
}
