// Stand-in for the USB device SDK (class dll). The devices come from the file named by the
// USB_DEVICES variable, one a line: PORT<TAB>DEVICE ID<TAB>STATUS<TAB>SERIAL, STATUS a number
// (0 ready, 241 offline).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace InstallWCore
{
    class dll
    {
        /// <summary>
        /// Every device line of the USB_DEVICES file, split at its tabs.
        /// </summary>
        public static List<string[]> readDevices()
        {
            List<string[]> devices = new List<string[]>();
            string file = Environment.GetEnvironmentVariable("USB_DEVICES");
            if (file != null && File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    string[] fields = line.Split('\t');
                    if (fields.Length >= 3) devices.Add(fields);
                }
            }
            return devices;
        }

        private static string[] findDevice(string port)
        {
            foreach (string[] device in readDevices())
            {
                if (device[0].Trim().ToUpper() == port.ToUpper()) return device;
            }
            return null;
        }

        public static bool GetPrintNameByViaUSB(string port, StringBuilder deviceId)
        {
            string[] device = findDevice(port);
            if (device == null) return false;
            deviceId.Append(device[1].Trim());
            return true;
        }

        public static bool GetPrinterStatusViaUSB(string port, ref byte status, ref byte errors, ref byte extStatus)
        {
            string[] device = findDevice(port);
            if (device == null) return false;
            status = byte.Parse(device[2].Trim());
            errors = 0;
            extStatus = 0;
            return true;
        }

        /// <summary>
        /// 0 when the serial number was read, 1 when no device is on the port.
        /// </summary>
        public static int GetSNInfo(string port, StringBuilder serial)
        {
            string[] device = findDevice(port);
            if (device == null) return 1;
            if (device.Length > 3) serial.Append(device[3].Trim());
            return 0;
        }
    }
}
