/*
 * Checks the settings readers and small helpers of CommonData, ComData, FlowData and
 * Common_LogHelper. The profile case writes Profile.config into the current directory and seeds
 * earlier values, so it shows which settings are taken and which are kept. Other cases cover
 * matching special-agreement types, the SCCM conversion, hex text, and log lines written from many
 * threads at once.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace SmartFlow.Tests
{
    public class SettingsTests : TempFolder
    {
        [Fact]
        public void InitConfig_TakesValidValuesFromProfile()
        {
            // The path the program builds: current directory, a backslash, then the name.
            File.WriteAllText(Work + @"\Profile.config",
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                "<add key=\"Interval\" value=\"200\"/><add key=\"MinInterval\" value=\"60\"/>" +
                "<add key=\"System Timeout\" value=\"900\"/><add key=\"Special Agreement\" value=\"A, B\"/>" +
                "<add key=\"RTS电信号\" value=\"true\"/><add key=\"COM Port Baud Rate\" value=\"19200\"/>" +
                "</appSettings></configuration>");
            // Known earlier values show which settings are taken: interval 200 and minimum
            // interval 60 replace them, while timeout 900 is not taken, so 5000 stays.
            CommonData._iInterval = 50;
            CommonData._iMinInterval = 100;
            CommonData._iTimeout = 5000;

            CommonData.InitConfig();

            Assert.Equal(200, CommonData._iInterval);
            Assert.Equal(60, CommonData._iMinInterval);
            Assert.Equal(5000, CommonData._iTimeout);
            Assert.Equal("A, B", CommonData._Str_SpecialAgreement);

            // The port settings come from the same file; the signal reaches the port on the first read.
            ComData.InitConfig();
            // RTS follows the profile setting, and DTR stays off.
            Assert.True(ComData._SerialPort1.RtsEnable);
            Assert.False(ComData._SerialPort1.DtrEnable);
            Assert.Equal(19200, ComData._SerialPort1.BaudRate);
        }

        [Fact]
        public void CheckAgreement_MatchesListedTypesOnly()
        {
            CommonData._Str_SpecialAgreement = "A, B";
            // Matching ignores case and surrounding spaces, and even the whole list text "a, b"
            // matches.
            Assert.True(CommonData.CheckAgreement(" b "));
            Assert.True(CommonData.CheckAgreement("a, b"));
            Assert.False(CommonData.CheckAgreement("93"));

            CommonData._Str_SpecialAgreement = "";
            // An empty list matches nothing and leaves _bIsSpecialAgreement false.
            Assert.False(CommonData.CheckAgreement("A"));
            Assert.False(CommonData._bIsSpecialAgreement);
        }

        [Fact]
        public void FlowDataSccmRule_AndHexText()
        {
            // With true the value is kept, and with false it is multiplied by 1000.
            Assert.Equal(1.5m, new FlowData(1.5m, true).ISCCMFlow);
            Assert.Equal(1500m, new FlowData(1.5m, false).ISCCMFlow);
            // Bytes 16 and 170 give "10" and "AA", uppercase with no separators, and null gives an
            // empty string.
            Assert.Equal("10AA", CommonData.byteToHexStr(new byte[] { 16, 170 }));
            Assert.Equal("", CommonData.byteToHexStr(null));
        }

        [Fact]
        public void LogHelper_KeepsEveryLineFromConcurrentWriters()
        {
            // The file name is unique per run, so writers from other runs cannot add lines.
            Common_LogHelper.Init_LogHelper("test-" + Path.GetFileName(Root));
            try
            {
                // 40 writers run at once, and each must end up as its own whole line.
                Parallel.For(0, 40, i => Common_LogHelper.WriteLine("line " + i));

                string[] lines = File.ReadAllLines(Common_LogHelper.LogFile);
                Assert.Equal(40, lines.Length);
                Assert.Contains(lines, l => l.EndsWith("] line 7"));
            }
            finally
            {
                // The log file is deleted even when an assertion fails.
                File.Delete(Common_LogHelper.LogFile);
            }
        }
    }
}
