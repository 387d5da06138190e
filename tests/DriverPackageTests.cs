/*
 * Builds a small driver package on disk and checks how driver-package resolves a model to its
 * print and scan INF files by language and bitness, and what it reads from them.
 */
using System.IO;
using Xunit;

namespace InstallWCore.Tests
{
    public class DriverPackageTests : TestHost
    {
        static readonly string package = Path.Combine(root, "pkg");
        static readonly string sep = Path.DirectorySeparatorChar.ToString();

        static void writePackage()
        {
            // One key is quoted and one is not; the values are folder paths relative to the
            // package.
            Write("pkg/PrintList.ini", "[Print]\nModel 100=\\Print\\M100\n\"Model 200\"=\\Print\\M200\n");
            Write("pkg/ScanList.ini", "[Scan]\nModel 100=\\Scan\\S100\n");
            foreach (string folder in new[] { "English/x64", "English/x32", "SimplifiedChinese/x32" })
            {
                // Each copy names its first driver after its own folder, so the chosen INF shows
                // in printDriverList.
                Write("pkg/Print/M100/" + folder + "/m100.inf", "[Models.NTamd64]\n\"Model 100 PCL " + folder + "\" = M100, USBPRINT\\Model100\n\"Model 200 PCL\" = M200, USBPRINT\\Model200\n");
            }
            // The USB id is expected in scanDeviceList and the NON_PNP id in scanDeviceList_Net.
            Write("pkg/Scan/S100/x64/s100.inf", "[Models.NTx86.5]\n\"Model 100 Scan\" = S100, USB\\VID_1234&PID_0100\n\"Model 100 Net\" = S100N, NON_PNP\\Model100\n");
        }

        [Fact]
        public void DriverPackageResolvesTheInfsAndTheirDevices()
        {
            writePackage();
            // Expects the English x64 INF, so it assumes a 64-bit host. The printer name matches
            // "Model 200 PCL" in any case, which puts USB002 second in printUsbPortList and leaves
            // the first entry empty.
            Assert.Equal(new[] {
                "result: True",
                "printInf: " + package + "/Print/M100/English/x64/m100.inf".Replace("/", sep),
                "scanInf: " + package + "/Scan/S100/x64/s100.inf".Replace("/", sep),
                "printDriverList: Model 100 PCL English/x64, Model 200 PCL",
                "scanDeviceList: USB\\VID_1234&PID_0100",
                "scanDeviceList_Net: NON_PNP\\Model100",
                "printUsbPortList: , USB002" }, Run("driver-package", package, "Model 100", "EN", "model 200 pcl", "USB002"));

            // An unlisted model gives False, and printDriverList then holds the list's model names
            // with their quotes removed.
            string[] missing = Run("driver-package", package, "Model 300", "EN");
            Assert.Equal("result: False", missing[0]);
            Assert.Equal("printDriverList: Model 100, Model 200", missing[3]);
        }

        [Fact]
        public void PackageFolderFollowsLanguageAndBitness()
        {
            writePackage();
            DriverInfo driverInfo = new DriverInfo();
            // "cn" selects SimplifiedChinese, where only an x32 folder exists.
            Assert.True(driverInfo.initDriverPackage("Model 100", package, "cn"));
            Assert.EndsWith("SimplifiedChinese" + sep + "x32" + sep + "m100.inf", driverInfo.printInf);

            // An INF outside any x32 or x64 folder is taken on either system, and a scan INF
            // without the first scan section gives the second section's devices.
            Write("pkg/Scan/S100/x64/s100.inf", "[Models.NTamd64.5]\n\"Model 100 Scan\" = S100, USB\\VID_1234&PID_0100\n");
            Directory.Delete(Path.Combine(package, "Print", "M100", "English", "x32"), true);
            Write("pkg/Print/M100/English/m100.inf", "[Models.NTamd64]\n\"Model 100 Any\" = M100, USBPRINT\\Model100\n");
            Assert.True(driverInfo.initDriverPackage("Model 100", package, "en"));
            Assert.Equal(new[] { "Model 100 Any" }, driverInfo.printDriverList.ToArray());
            Assert.Equal(new[] { "USB\\VID_1234&PID_0100" }, driverInfo.scanDeviceList.ToArray());
        }
    }
}
