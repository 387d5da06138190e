using System;
using System.Collections.Generic;
using System.IO;

namespace InstallWCore
{
    /// <summary>
    /// The installer's settings: search names, INF section keys, registry paths, the package list
    /// files, the manufacturer names, the log folder and message file, and the parsers for the
    /// install engine's answers.
    /// </summary>
    class Config
    {
        // The print search name ends in "64.INF": the searches drop that suffix so one name finds
        // the 32-bit and the 64-bit setup file.
        public const string printSearchName = "EVPRN64.INF";
        public const string scanSearchName = "EVSCAN.INF";

        public const string infSectionKey = "Models.NTamd64";//print INF 驱动型号节点
        public const string infScanSectionKey = "Models.NTx86.5";//scan INF 型号节点
        public const string infScanSectionKey1 = "Models.NTamd64.5";

        public const string langRegKey = "SOFTWARE\\InstallW";
        public const string installTypePath = "SOFTWARE\\InstallW";
        public const string installTypePathX64 = "SOFTWARE\\WOW6432Node\\InstallW";

        // The package's model lists, appended to the package folder.
        public const string printPackage_cfg = "\\PrintList.ini";
        public const string scanPackage_cfg = "\\ScanList.ini";

        // Upper case, as the device ids are compared after ToUpper.
        public const string driverManufactor1 = "EVRITRA";
        public const string driverManufactor2 = "ZX";
        public const string driverManufactor3 = "WELLAREL";

        public static readonly string logFolder = Path.Combine(Path.GetTempPath(), "InstallWLog");
        public static readonly string msgFile = Path.Combine(Path.GetTempPath(), "InstallWMsg.txt");

        /// <summary>
        /// The engine answers "find-connected-print" with "NAME,PORT" entries separated by ';'.
        /// This gives the names; isLog writes the answer to the log first.
        /// </summary>
        public static List<string> analysFindPrintCallbackString(string callbackString, Boolean isLog)
        {
            List<string> list = new List<string>();
            if (isLog)
            {
                External.writeLog("analysFindPrintCallbackString: " + callbackString);
            }
            foreach (string device in callbackString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                list.Add(device.Split(',')[0].Trim());
            }
            return list;
        }

        /// <summary>
        /// The ports of the same answer, in step with the names: "" for an entry with no port.
        /// </summary>
        public static List<string> analysFindPortCallbackString(string callbackString)
        {
            List<string> list = new List<string>();
            foreach (string device in callbackString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = device.Split(',');
                list.Add(parts.Length > 1 ? parts[1].Trim() : "");
            }
            return list;
        }
    }
}
