/*
 * Checks the External helpers through the program (the progress message file, percent-escaped
 * GB2312 decoding, starting a program) and the INI readers on DriverInfo.
 */
using System.IO;
using System.Threading;
using Xunit;

namespace InstallWCore.Tests
{
    public class ExternalTests : TestHost
    {
        [Fact]
        public void ProgressWritesTheMessageFile()
        {
            Run("progress", "50", "Installing");
            // The file holds percent;text;Blocks: 105 is capped at 95, 0 is written alone and a
            // negative number as -1.
            Assert.Equal("50;Installing;Blocks", File.ReadAllText(Config.msgFile));
            Run("progress", "105", "Done");
            Assert.Equal("95;Done;Blocks", File.ReadAllText(Config.msgFile));
            Run("progress", "0", "x");
            Assert.Equal("0", File.ReadAllText(Config.msgFile));
            Run("progress", "-3", "x");
            Assert.Equal("-1", File.ReadAllText(Config.msgFile));
        }

        [Fact]
        public void UtogbDecodesGb2312()
        {
            Assert.Equal(new[] { "中文A" }, Run("utogb", "x%D6%D0%ce%c4%41"));
            // A cut-off escape prints nothing.
            Assert.Empty(Run("utogb", "%D6%D"));
        }

        [Fact]
        public void RunStartsTheProgramWithTheTitle()
        {
            string done = Path.Combine(root, "ran.txt");
            Run("run", "/usr/bin/touch", done);
            // Polls for up to 50 × 100 ms, as the file may appear only after run returns.
            for (int i = 0; i < 50 && !File.Exists(done); i++) Thread.Sleep(100);
            Assert.True(File.Exists(done));
        }

        [Fact]
        public void IniReadersListSectionsKeysAndValues()
        {
            string ini = Write("list.ini", "; models\n[Print]\n\"Model 100\" = Install, \\Print\\M100\nmodel 200=\\Print\\M200\n[Scan]\n");
            Assert.Equal(new[] { "Print", "Scan" }, DriverInfo.readSections(ini).ToArray());
            // Section names match in any case, and the keys come back without their quotes.
            Assert.Equal(new[] { "Model 100", "model 200" }, DriverInfo.ReadKeys("print", ini).ToArray());
            // ReadIniData wants the key exactly as written, quotes and case included, and returns
            // only what follows the comma; ReadIniDataAll matches the key in any case.
            Assert.Equal("\\Print\\M100", DriverInfo.ReadIniData("Print", "\"Model 100\"", ini));
            Assert.Equal("", DriverInfo.ReadIniData("Print", "Model 200", ini));
            Assert.Equal("\\Print\\M200", DriverInfo.ReadIniDataAll("Print", "MODEL 200", ini));
            Assert.Empty(DriverInfo.ReadKeys("Print", ini + ".missing"));
        }
    }
}
