// Stand-in for the native install engine behind Core.callInstall. It answers
// "find-connected-print" with the printers on the USB_DEVICES file's ports (see UsbSdk.cs), as
// "NAME,PORT" entries separated by ';', the text that Config's two callback parsers split.
using System.Text;

namespace InstallWCore
{
    class Core
    {
        public static string callInstall(string command, string arg1, string arg2, string arg3, string arg4, string arg5)
        {
            StringBuilder result = new StringBuilder();
            if (command == "find-connected-print")
            {
                foreach (string[] device in dll.readDevices())
                {
                    result.Append(device[1].Trim() + "," + device[0].Trim() + ";");
                }
            }
            return result.ToString();
        }
    }
}
