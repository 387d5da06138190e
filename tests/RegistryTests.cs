/*
 * Round-trips values through the reg-* commands and checks the language lookups, the key-name
 * search and the USB port lookup; TestHost deletes the keys afterwards.
 */
using Xunit;

namespace InstallWCore.Tests
{
    public class RegistryTests : TestHost
    {
        const string testKey = "SOFTWARE\\InstallWTest";

        [Fact]
        public void RegWriteReadDeleteRoundTrip()
        {
            Run("reg-write", testKey + "\\Setup", "Path", "C:\\Drivers", "LM");
            // A different case in the path and the hive word reaches the same key as the line
            // before.
            Run("reg-write", "Software\\InstallWTest\\Setup", "Model", "Model 100", "lm");
            Assert.Equal(new[] { "Model 100" }, Run("reg-read", testKey + "\\Setup", "Model", "LM"));
            Assert.Empty(Run("reg-read", testKey + "\\Setup", "Missing", "LM"));

            // Deleting the parent takes its Setup subkey with it.
            Run("reg-delete", testKey, "LM");
            Assert.Empty(Run("reg-read", testKey + "\\Setup", "Path", "LM"));

            // Paths outside SOFTWARE are not written.
            Run("reg-write", "SYSTEM\\InstallWTest", "Path", "x", "LM");
            Assert.Empty(Run("reg-read", "SYSTEM\\InstallWTest", "Path", "LM"));
        }

        [Fact]
        public void LanguageFallsBackWhenNoValueIsSet()
        {
            // With nothing set, both commands give 0x00000409.
            Assert.Equal(new[] { "0x00000409" }, Run("language"));
            Assert.Equal(new[] { "0x00000409" }, Run("language-plus"));

            Run("reg-write", Config.langRegKey, "Selectlanguage", "0x00000804", "CU");
            // language reads the CU value under langRegKey; language-plus reads the LM one under
            // the WOW6432Node path.
            Run("reg-write", Config.installTypePathX64, "Selectlanguage", "0x00000411", "LM");
            Assert.Equal(new[] { "0x00000804" }, Run("language"));
            Assert.Equal(new[] { "0x00000411" }, Run("language-plus"));

            // An LM value under installTypePath wins over the WOW6432Node one.
            Run("reg-write", Config.installTypePath, "Selectlanguage", "0x00000409", "LM");
            Assert.Equal(new[] { "0x00000409" }, Run("language-plus"));
        }

        [Fact]
        public void RegFindMatchesKeyNamesWithoutMakerImageAndUnderscores()
        {
            // Mono's registry keeps key names in lower case.
            Run("reg-write", testKey + "\\Printers\\Model_100", "x", "1", "LM");
            Run("reg-write", testKey + "\\Printers\\Model 200", "x", "1", "LM");
            // The maker name and the word Image are dropped and the underscore is ignored, so
            // "Evritra Model100 Image" matches model_100.
            Assert.Equal(new[] { "True", "model_100" }, Run("reg-find", "Evritra Model100 Image", testKey + "\\Printers"));
            Assert.Equal(new[] { "False" }, Run("reg-find", "Model 300", testKey + "\\Printers"));
            // A missing parent key gives False rather than an exception.
            Assert.Equal(new[] { "False" }, Run("reg-find", "Model100", testKey + "\\Missing"));
        }

        [Fact]
        public void UsbPortReadsThePortNameUnderDeviceParameters()
        {
            Run("reg-write", testKey + "\\USBPRINT\\dev1\\Device Parameters", "PortName", "USB001", "LM");
            // This PortName sits under Other, not Device Parameters, so it is not returned.
            Run("reg-write", testKey + "\\USBPRINT\\dev2\\Other", "PortName", "USB009", "LM");
            Assert.Equal(new[] { "USB001" }, Run("usb-port", testKey + "\\USBPRINT"));
        }
    }
}
