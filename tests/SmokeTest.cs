using System;
using System.IO;
using Xunit;

namespace InstallWCore.Tests
{
    public class SmokeTest
    {
        [Fact]
        public void Utogb()
        {
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            Assert.Equal(0, Program.Main(new[] { "utogb", "%D6%D0%CE%C4" }));
            Assert.Equal("中文", output.ToString().Trim());
            Assert.Equal(new[] { "A", "B" }, DriverInfo.readSections("/tmp/try/x.ini").ToArray());
        }
    }
}
