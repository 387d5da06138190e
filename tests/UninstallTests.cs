/*
 * Writes a Windows INF folder, a local INF folder, a driver store and WMI printer data, then
 * checks what UinstallInfo reports. It covers which INF files carry the print or scan search name,
 * the driver names in their model sections, the driver store folders, and the installed printers
 * and drivers. It also covers check-print, check-driver and cancel-jobs.
 */
using System.IO;
using Xunit;

namespace InstallWCore.Tests
{
    public class UninstallTests : TestHost
    {
        /// <summary>
        /// The catalog line holds EVPRN, which the print search finds once the name's 64.INF ending
        /// is dropped; the model section gives the driver names.
        /// </summary>
        const string printInf = "[Version]\nCatalogFile=EVPRN64.cat\n[Models.NTamd64]\n\"Model 100 PCL\" = M100, USBPRINT\\Model100\n\"Model 200 PCL\" = M200, USBPRINT\\Model200\n";
        /// <summary>
        /// Here the catalog line holds the scan search name whole.
        /// </summary>
        const string scanInf = "[Version]\nCatalogFile=EVSCAN.INF\n[Models.NTx86.5]\n\"Model 100 Scan\" = S100, USB\\VID_1234&PID_0100\n";

        static void printers()
        {
            // One printer per line; Office uses a driver from the print INF, while Lab's driver
            // appears in no INF.
            Write("wmi/Win32_Printer.txt", "Name=Office\tDriverName=Model 100 PCL\nName=Lab\tDriverName=Model 300 PS\n");
        }

        [Fact]
        public void UninstallInfoReportsOemInfsDriverStoreAndPrinters()
        {
            Write("win/INF/oem7.inf", printInf);
            // Holds neither search name, so it is left out of every list.
            Write("win/INF/oem8.inf", "; another maker's driver\n[Models.NTamd64]\n\"Other 1\" = O1, USBPRINT\\Other1\n");
            Write("win/INF/oem9.inf", scanInf);
            // The folder name, in lower case, is what gets reported, not the file.
            Write("win/system32/DriverStore/FileRepository/evprn64.inf_1/EVPRN64.INF", "");
            Write("win/system32/DriverStore/FileRepository/evscan.inf_2/EVSCAN.INF", "");
            printers();

            // The scan nick name keeps its quotes while the scan driver name is the hardware id;
            // printers and drivers follow the WMI file's order.
            Assert.Equal(new[] {
                "printOemInfName: oem7.inf",
                "printOemInfName_List: oem7.inf",
                "printOemInf_DriverName: Model 100 PCL, Model 200 PCL",
                "scanOemInfName: oem9.inf",
                "scanOemInfName_List: oem9.inf",
                "scanOemInf_DriverName: USB\\VID_1234&PID_0100",
                "scanOemInf_NickName: \"Model 100 Scan\"",
                "printFileRepositoryInfName: evprn64.inf_1",
                "scanFileRepositoryInfName: evscan.inf_2",
                "ltCurrentPrint: Office, Lab",
                "ltCurrentDriver: Model 100 PCL, Model 300 PS" }, Run("uninstall-info"));
        }

        [Fact]
        public void OemSearchTakesTheNewestMatchAndDropsThe64Suffix()
        {
            // The 32-bit name still matches, the newest file wins whatever its name, and a match at
            // the very first character is not counted.
            Write("win/INF/oem1.inf", printInf.Replace("EVPRN64", "EVPRN"), 1);
            // Five days old against one day for oem1.inf, so oem1.inf is the newest and is taken.
            Write("win/INF/oem2.inf", printInf, 5);
            // Holds the search name only at its first character, so it is missing from the list.
            Write("win/INF/oem3.inf", "EVPRN64.INF");
            UinstallInfo info = new UinstallInfo();
            info.getOemInfo();

            Assert.Equal("oem1.inf", info.printOemInfName);
            info.printOemInfName_List.Sort();
            Assert.Equal(new[] { "oem1.inf", "oem2.inf" }, info.printOemInfName_List.ToArray());
            Assert.Equal("", info.scanOemInfName);
        }

        [Fact]
        public void LocalInfFillsOnlyTheKindTheInfFolderLacks()
        {
            Write("win/INF/oem1.inf", printInf);
            Write("local/a.inf", printInf.Replace("Model 100", "Local 100"));
            // Taken, since the INF folder has no scan INF; the local print INF is ignored because
            // oem1.inf already covers print.
            Write("local/b.inf", scanInf.Replace("Models.NTx86.5", "Models.NTamd64.5"));
            UinstallInfo info = new UinstallInfo();
            info.getOemInfo();

            Assert.Equal("oem1.inf", info.printOemInfName);
            Assert.Equal("Model 100 PCL", info.printOemInf_DriverName[0]);
            Assert.Equal("b.inf", info.scanOemInfName);
            Assert.Equal(new[] { "USB\\VID_1234&PID_0100" }, info.scanOemInf_DriverName.ToArray());
            Assert.Equal(new[] { "\"Model 100 Scan\"" }, info.scanOemInf_NickName.ToArray());
        }

        [Fact]
        public void ScanNamesComeFromTheSecondSectionWhenTheFirstIsEmpty()
        {
            // Only the second scan section is present.
            Write("win/INF/oem4.inf", scanInf.Replace("Models.NTx86.5", "Models.NTamd64.5"));
            UinstallInfo info = new UinstallInfo();
            info.getOemInfo();

            Assert.Equal(new[] { "USB\\VID_1234&PID_0100" }, info.scanOemInf_DriverName.ToArray());
            Assert.Equal(new[] { "\"Model 100 Scan\"" }, info.scanOemInf_NickName.ToArray());
        }

        [Fact]
        public void DriverStoreFolderCountsForOneKindAndTheNewestWins()
        {
            // A folder holding both files is not used for scan, and for print it loses to the
            // newer folder.
            Write("win/system32/DriverStore/FileRepository/both/EVPRN64.INF", "", 3);
            Write("win/system32/DriverStore/FileRepository/both/EVSCAN.INF", "", 3);
            Write("win/system32/DriverStore/FileRepository/newer/EVPRN64.INF", "", 1);
            UinstallInfo info = new UinstallInfo();
            info.getFileRepositoryInfo();

            Assert.Equal("newer", info.printFileRepositoryInfName);
            Assert.Equal("", info.scanFileRepositoryInfName);
        }

        [Fact]
        public void CheckPrintIgnoresCase()
        {
            printers();
            Assert.Equal(new[] { "True" }, Run("check-print", "office"));
            // A longer name is no match, so names compare whole.
            Assert.Equal(new[] { "False" }, Run("check-print", "Office 2"));
        }

        [Fact]
        public void CheckDriverFindsAnyListedDriver()
        {
            printers();
            // One listed driver found is enough; with none given the answer is False.
            Assert.Equal(new[] { "True" }, Run("check-driver", "Model 900 PCL", "model 300 ps"));
            Assert.Equal(new[] { "False" }, Run("check-driver", "Model 900 PCL"));
            Assert.Equal(new[] { "False" }, Run("check-driver"));
        }

        [Fact]
        public void CancelJobsDeletesOnlyThatPrintersJobs()
        {
            // Each job's Name is the printer, a comma and the job number; only jobs whose printer
            // is exactly Office go, so Office 2 stays.
            string jobs = Write("wmi/Win32_PrintJob.txt", "Name=Office, 12\nName=Lab, 3\nName=Office, 13\nName=Office 2, 4\n");
            Run("cancel-jobs", "Office");
            Assert.Equal(new[] { "Name=Lab, 3", "Name=Office 2, 4" }, File.ReadAllLines(jobs));
        }
    }
}
