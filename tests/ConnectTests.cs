/*
 * Checks the two connected-printer commands against devices written to the usb.txt list, and the
 * parsers that split "NAME,PORT;" answers. Each output line reads name, status, port, serial.
 */
using System.Threading;
using Xunit;

namespace InstallWCore.Tests
{
    public class ConnectTests : TestHost
    {
        [Fact]
        public void FindConnectedPrintListsEachPrinterWithItsPort()
        {
            // Both devices are listed whatever their status, the port comes out upper case, and
            // the serial is left blank.
            Write("usb.txt", "usb001\tEvritraP100\t0\tSN1\nUSB002\tModel 9\t241\t\n");
            Assert.Equal(new[] { "Evritra P100,0,USB001,", "Model 9,0,USB002," }, Run("find-connected-print"));
        }

        [Fact]
        public void FindConnectedPrintSearchesAgainWhenNoneIsFound()
        {
            // The list appears only after a second, so the command must search again instead of
            // stopping at the first empty result.
            Thread late = new Thread(() =>
            {
                Thread.Sleep(1000);
                Write("usb.txt", "USB003\tZX200\t0\tSN3\n");
            });
            late.Start();
            Assert.Equal(new[] { "ZX 200,0,USB003," }, Run("find-connected-print"));
            late.Join();
        }

        [Fact]
        public void PortsStayInStepWithNames()
        {
            Assert.Equal(new[] { "Model 1", "Model 2" }, Config.analysFindPrintCallbackString("Model 1,USB001;Model 2;", false).ToArray());
            Assert.Equal(new[] { "USB001", "" }, Config.analysFindPortCallbackString("Model 1,USB001;Model 2;").ToArray());
        }

        [Fact]
        public void FindConnectedPrintUsbKeepsTheMakersReadyDevicesWithASerial()
        {
            // The maker name is matched in any case, and status 0 and a serial are both required.
            // USB002, USB003 and USB004 each fail one of these rules.
            Write("usb.txt", "USB001\tEvritraP100\t0\tsn1\n"
                + "USB002\tOther 5\t0\tSN2\n"
                + "USB003\twellarel 7\t241\tSN3\n"
                + "USB004\tZX200\t0\t\n"
                + "USB120\tZX300\t0\tSN120\n");
            Assert.Equal(new[] { "Evritra P100,0,USB001,SN1", "ZX 300,0,USB120,SN120" }, Run("find-connected-print-usb"));
        }
    }
}
