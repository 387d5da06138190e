/*
 * Finds a printer and scanner driver package on disk, reads its model lists, detects connected
 * devices, and supplies registry, INI and logging helpers for an installer. initDriverPackage sets
 * printInf, scanInf and userGuide from a package folder and loads the Print and Scan model names.
 * It then calls examDriverPackage, which replaces those paths with real .inf files chosen by
 * language and Is64BitOs, and the .inf sections then replace the model lists. getConnectPrintUSB
 * and getConnectPrint rebuild ltConnectDevices as comma-separated records, and setConnectPrint
 * lines a port up against printDriverList. External writes caught errors to a daily log and
 * progress text to a message file.
 */
using System; 
using System.Text; 
using System.Text.RegularExpressions;
using System.Collections.Generic; 
using System.Management; 
using System.Runtime.InteropServices; 
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;
using System.IO; 

namespace InstallWCore
{
    /// <summary>
    /// Instance fields carry state between calls. Is64BitOs must be set before initDriverPackage,
    /// and setConnectPrint reads printDriverList as initDriverPackage left it. Most methods log
    /// errors through External.writeLog and return false, an empty string or an empty list instead
    /// of throwing.
    /// </summary>
    public class DriverInfo
    { 
        /// <summary>
        /// Used for single values. The byte-array import below is used for name lists, because
        /// those results hold null separators that a StringBuilder would cut off at the first one.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32")]
        private static extern uint GetPrivateProfileStringA(string section, string key, string def, Byte[] retVal, int size, string filePath);

        /// <summary>
        /// Values fall into the ranges 0 to 8, 11 to 15, 21 and 22, and 31 to 33. Numbers in the
        /// gaps between these ranges have no name.
        /// </summary>
        public enum EnumCmdResult
        {
            _ACK = 0,//ACK，只表示成功
            _CMD_invalid = 1,//不支援
            _Parameter_invalid = 2,
            _Do_not_support_this_function = 3,//同CMD_invalid 都是“#3 Not support” 表示装置不支援
            _Printer_busy = 4,//表示装置正等待使用者动作
            _Printer_error = 5,//表示装置发生Error
            _Set_parameter_error = 6,//设定Parameter失败（Service Mode）
            _Get_parameter_error = 7,//取得Parameter失败（Service Mode）
            _Printer_is_Sleeping = 8,//表示装置进入省电模式
            _SW_USB_OPEN_FAIL = 11,//USB Initial失败
            _SW_USB_ERROR_OTHER = 12,//USB传送失败
            _SW_USB_WRITE_TIMEOUT = 13,//USB Timeout
            _SW_USB_READ_TIMEOUT = 14,
            _SW_USB_DATA_FORMAT_ERROR = 15,
            //IullCmdAPI
            _SW_NET_DLL_LOAD_FAIL = 21,//连线错误
            _SW_NET_DATA_FORMAT_ERROR = 22,//回传资料错误
            _SW_UNKNOWN_PORT = 31,//Port错误，未知Port
            _SW_INVALID_PARAMETER = 32,	//CmdAPI传入的参数格式错误
            _SW_INVALID_RETURN_VALUE = 33//CmdAPI回传参数错误
        }
        /// <summary>
        /// Byte-backed, so each member converts directly to and from a single byte.
        /// </summary>
        public enum EnumMachineJob : byte
        {
            UnknowJob = 0x00,//未知
            PrintJob = 0x01,//打印
            NormalCopyJob = 0x02,//复印
            ScanJob = 0x03,//扫描
            FaxJob = 0x04,
            FaxJob2 = 0x05,
            ReportJob = 0x06,//报告
            Nin1CopyJob = 0x07,//复印
            IDCardCopyJob = 0x08,//复印
            PreIDCardCopyJob = 0x09,//复印
        }
        /// <summary>
        /// Members without an explicit value count up from the one before, so Ready through
        /// PrintCanceling are 0 to 4, and 5 and 6 have no name. SCAN_DRV_CALIB_FAIL and
        /// ScanDriverCalibrationFail share one value, so turning that byte back into a name may
        /// give either one.
        /// </summary>
        public enum EnumStatus : byte
        {

            Ready,//0x00
            Printing,
            PowerSaving,
            WarmingUp,
            PrintCanceling,
            Processing = 0x07,

            //copy
            CopyScanning = 0x60,
            CopyScanNextPage = 0x61,
            CopyPrinting = 0x62,
            CopyCanceling = 0x63,
            IDCardMode = 0x64,
            DuplexCopyMode = 0x65,

            //Scan
            ScanScanning = 0x6A,
            ScanSending = 0x6B,
            ScanCanceling = 0x6C,
            ScannerBusy = 0x6D,//109

            TonerEnd1 = 0x7F,
            TonerEnd2 = 0x80,
            TonerNearEnd = 0x81,
            OPCNearEnd = 0x86,
            OPCEnd = 0xCC,
            ManualFeedRequired = 0x85,
            PaperNotReachDuplexEntrySensor = 0xBA,
            DuplexTrayNoFeedJam = 0xBB,
            InitializeJam = 0xBC,
            NofeedJam = 0xBD,
            JamAtRegistStayOn = 0xBE,
            JamAtExitNotReach = 0xBF,
            JamAtExitStayOn = 0xC0,
            CoverOpen = 0xC1,
            NoTonerCartridge = 0xC5,
            WasteTonerFull = 0xC6,
            PDLMemoryOver = 0xC2,
            FWUpdate = 0xc7,
            OverHeat = 0xC8,
            PolygomotorOnTimeoutError = 0xCD,
            PolygomotorOffTimeoutError = 0xCE,
            PolygomotorLockSignalError = 0xCF,//207
            BeamSynchronizeError = 0xd1,//209
            BiasLeak = 0xD2,
            PlateActionError = 0xD3,
            MainmotorError = 0xD4,
            MainFanMotorEorror = 0xD5,
            JoinerThermistorError = 0xD6,
            JoinerReloadError = 0xD7,
            HighTemperatureErrorSoft = 0xD8,
            HighTemperatureErrorHard = 0xD9,
            JoinerFullHeaterError = 0xDA,
            Joiner3timesJamError = 0xDB,
            LowVoltageJoinerReloadError = 0xDC,
            MotorThermistorError = 0xDD,
            EEPROMCommunicationError = 0xDE,
            CTL_PRREQ_NSignalNoCome = 0xDF,//223
            SCAN_USB_Disconnect = 0xE1,
            SCAN_NET_Disconnect = 0xE4,
            ScanMotorError = 0xE5,
            SCAN_DRV_CALIB_FAIL = 0xE9,//233
            NetWirelessDongleCfgFail = 0xE8,
            ScanDriverCalibrationFail = 0xE9,//233
            OCPIICCommError = 0xEA,
            DMAError = 0xEF,
            Unknown = 0xF0,
            Offline = 0xF1,//241
            PowerOff = 0xF2//242
        }

        /// <summary>
        /// The "\.." is resolved by GetFullPath, so a system folder of C:\Windows\System32 gives
        /// C:\Windows.
        /// </summary>
        public static string winFolder = Path.GetFullPath(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System) + "\\..");
        private string typeRegKey = "";
        /// <summary>
        /// The registry path under HKEY_CURRENT_USER where getLanguage looks for the Selectlanguage
        /// value.
        /// </summary>
        private string langRegKey = Config.langRegKey; 
        /// <summary>
        /// Starts as the package's print configuration file and becomes the resolved print .inf
        /// path in examDriverPackage. initDriverPackage tests for ".inf" in this string to tell the
        /// two states apart.
        /// </summary>
        public string printInf = ""; 
        /// <summary>
        /// Same life cycle as printInf, for the scanner side. It keeps the configuration file path
        /// when the model has no scanner entry.
        /// </summary>
        public string scanInf = ""; 
        public string installType = ""; 
        public string installLang = ""; 
        /// <summary>
        /// Holds the package base folder. examDriverPackage appends the relative paths read from
        /// the Print and Scan sections to it.
        /// </summary>
        public string userGuide = "";
        /// <summary>
        /// Model names, first the keys of the configuration file's Print section, then the entries
        /// of the print .inf section.
        /// </summary>
        public List<string> printDriverList = new List<string>();
        /// <summary>
        /// Filled in step with printDriverList by setConnectPrint, so index i holds the port for
        /// model i, or "".
        /// </summary>
        public List<string> printUsbPortList = new List<string>();
        public List<string> scanDeviceList = new List<string>();
        /// <summary>
        /// Scanner hardware ids containing NON_PNP, split off from scanDeviceList by
        /// initDriverPackage.
        /// </summary>
        public List<string> scanDeviceList_Net = new List<string>();
        public string wow64 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
        /// <summary>
        /// Defaults to false, in which case examDriverPackage picks files from x32 folders.
        /// </summary>
        public Boolean Is64BitOs = false;
        public Boolean bWindowsXP = false;
        private string printRegKey = "SYSTEM\\ControlSet01\\Enum\\USBPRINT\\";
        public Boolean isMPF = true;
        /// <summary>
        /// Each entry is "name,0,PORT,SERIAL". getConnectPrint leaves the serial field empty.
        /// </summary>
        public List<string> ltConnectDevices = new List<string>();
        public string path = "";
         
        public string getLanguage()
        {
            string lang = "0x00000409";
            try
            {
                External.writeLog("getLanguage start");
                External.writeLog(langRegKey);
                // getRegeditValue returns "" when the key or value is missing, which leads to the
                // culture fallback below.
                lang = getRegeditValue(langRegKey, "Selectlanguage", "CU");
                
                if ( string.IsNullOrEmpty(lang))
                {
                    External.writeLog("IsNullOrEmpty");
                    // The installed UI culture decides the default: zh-CN gets 0x00000804, and
                    // every other culture gets 0x00000409.
                    if (System.Globalization.CultureInfo.InstalledUICulture.Name != "zh-CN")
                    {
                        lang = "0x00000409";
                    }
                    else
                    {
                        lang = "0x00000804";
                    }
                }

                External.writeLog("getLanguage end");
            }
            catch (Exception e)
            {
                External.writeLog(e.ToString());
            }
            return lang;
        }

        public string getLanguagePlus()
        {
            string lang = "0x00000409";
            try
            {
                External.writeLog("getLanguagePlus start");
                // Unlike getLanguage, this reads HKEY_LOCAL_MACHINE. The X64 path is tried only
                // when the first path yields an empty string.
                lang = getRegeditValue(Config.installTypePath, "Selectlanguage", "LM");
                if (lang.Length == 0)
                {
                    lang = getRegeditValue(Config.installTypePathX64, "Selectlanguage", "LM");
                }

                if (string.IsNullOrEmpty(lang))
                {
                    lang = "0x00000409";
                }

                External.writeLog("getLanguagePlus end");
            }
            catch (Exception e)
            {
                External.writeLog(e.ToString());
            }
            return lang;
        }

        public Boolean initDriverPackage(string print, string path, string lan)
        {
            try
            {
                External.writeLog("path: " + path); 
                // path is prefixed directly, so it must already end with a separator for these
                // file names to land inside the folder.
                printInf = path + Config.printPackage_cfg;
                scanInf = path + Config.scanPackage_cfg;
                userGuide = path;
                printDriverList.Clear();
                scanDeviceList.Clear();
                scanDeviceList_Net.Clear();
                // Both configuration files must exist. If either is missing, the lists stay
                // cleared and the method returns false.
                if (File.Exists(printInf) && File.Exists(scanInf))
                {
                    printDriverList = ReadKeys("Print", printInf);
                    scanDeviceList = ReadKeys("Scan", scanInf);
                    // examDriverPackage needs printInf, scanInf, userGuide and both lists as set
                    // just above, so these steps cannot be reordered.
                    if (examDriverPackage(print, lan))
                    { 
                        // Still holding the configuration file name means no .inf was found. True
                        // is returned only after the .inf section has replaced printDriverList.
                        if (printInf.Contains(".inf"))
                        {
                            printDriverList = ReadKeys(Config.infSectionKey, printInf);
                            scanDeviceList.Clear();
                            if (scanInf.Contains(".inf"))
                            {
                                // Entries whose hardware id contains NON_PNP go to the network
                                // scanner list, and all others go to the USB scanner list. The
                                // second scan section is read when the first gives no entries.
                                List<string> list =  ReadScanInf(Config.infScanSectionKey, scanInf);
                                if (list.Count == 0 && Config.infScanSectionKey1.Length > 0)
                                {
                                    list = ReadScanInf(Config.infScanSectionKey1, scanInf);
                                }
                                foreach (var item in list)
                                {
                                    if (item.ToUpper().Contains("NON_PNP"))
                                    {
                                        scanDeviceList_Net.Add(item);
                                    }
                                    else
                                    {
                                        scanDeviceList.Add(item);
                                    }
                                }
                            } 
                            // The return is true even when scanInf did not resolve to an .inf
                            // file; in that case both scanner lists are left empty.
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                External.writeLog(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// 检查当前输入的驱动型号是否在支持的列表里面，如果在，更新输入的驱动文件路径
        /// </summary>
        /// <param name="print">输入的打印机型号</param>
        /// <param name="lan">语言</param>
        /// <returns></returns>
        public Boolean examDriverPackage(string print, string lan)
        {
            try
            {
                // Directory names are matched as substrings of full paths, with a leading
                // separator so that only folder names starting with x32 or x64 count.
                string x86 = Path.DirectorySeparatorChar + "x32";
                string x64 = Path.DirectorySeparatorChar + "x64";

                string bit = x64;
                if (Is64BitOs) bit = x64;
                else bit = x86;

                string language = Path.DirectorySeparatorChar + "Chinese";
                string language2 = Path.DirectorySeparatorChar + "SimplifiedChinese";
                // Only the exact spellings "EN" and "en" switch to English folders. Any other
                // value, including "", keeps the Chinese folders.
                if (lan.Length > 0)
                {
                    if (lan == "EN" || lan == "en")
                    {
                        language = Path.DirectorySeparatorChar + "English";
                        language2 = Path.DirectorySeparatorChar + "English";
                    }
                }

                //exam print driver
                if (printDriverList.Contains(print))
                {
                    // This local path hides the field of the same name. The value read is a folder
                    // relative to userGuide.
                    string path = ReadIniDataAll("Print", print, printInf);
                    printInf = userGuide + path;
                    if (Directory.Exists(printInf))
                    {
                        DirectoryInfo di = new DirectoryInfo(printInf);
                        // Among files under a language folder, the first one either outside both
                        // bit folders or inside the current one wins. The order of GetFiles
                        // decides ties. If nothing matches, printInf keeps the folder path.
                        foreach (var fi in di.GetFiles("*.inf", SearchOption.AllDirectories))
                        { 
                            if (fi.FullName.Contains(language) || fi.FullName.Contains(language2))
                            {
                                if (!fi.FullName.Contains(x86) && !fi.FullName.Contains(x64))
                                {
                                    printInf = fi.FullName;
                                    break;
                                }
                                if (fi.FullName.Contains(bit))
                                {
                                    printInf = fi.FullName;
                                    break;
                                }
                            }
                        }
                    }
                    //exam scanner driver
                    if (scanDeviceList.Contains(print))
                    {
                        // The scanner entry is looked up by the same model name as the printer.
                        // Any .inf anywhere below its folder is accepted, and the first one listed
                        // is used.
                        path = ReadIniDataAll("Scan", print, scanInf);
                        scanInf = userGuide + path;
                        if (Directory.Exists(scanInf))
                        {
                            DirectoryInfo di = new DirectoryInfo(scanInf);
                            foreach (var fi in di.GetFiles("*.inf", SearchOption.AllDirectories))
                            {
                                scanInf = fi.FullName;
                                break;
                            }
                        }
                    }
                    // Being on the Print list is enough for success; whether an .inf was actually
                    // found is judged later by initDriverPackage.
                    return true;
                }
                else
                { 
                    return false;
                }
            }
            catch (Exception e)
            {
                External.writeLog(e.ToString()); 
                return false;
            } 
        }

        /// <summary>
        /// Get Connected Printer Device URI, parse Details: make, model, serial, Interface = 7TCP; 6 USB; 5 Parallel; 4 Serial
        /// </summary> 
        public void getConnectPrintUSB(Boolean isOutput)
        { 
            // Probes USB ports and records supported devices that are online and report a serial.
            // The list is rebuilt on every call, and nothing is returned.
            int size = 256; 
            StringBuilder sbSN = new StringBuilder(size);
            StringBuilder deviceid = new StringBuilder(size); 
 
            byte errors = 0;
            byte status = (byte)EnumStatus.Offline;
            byte extStatus = 0;
            string usb = "";
            ltConnectDevices.Clear();
            try
            { 
                // Port names are padded to three digits: 7 gives USB007, 42 gives USB042 and 150
                // gives USB150. The try encloses the loop, so one exception ends probing of all
                // higher ports.
                for (int i = 1; i <= 300; i++)
                {
                    string port = "USB";
                    if (i < 10)  port += "00" + i.ToString();
                    else if (i < 100) port += "0" + i.ToString(); 
                    else port += i.ToString();

                    // The StringBuilders are reused across ports, so each is emptied before the
                    // call that fills it.
                    deviceid.Remove(0, deviceid.Length);//清空
                    if (dll.GetPrintNameByViaUSB(port, deviceid))
                    {
                        if (!string.IsNullOrEmpty(deviceid.ToString()))
                        {
                            // The Config manufacturer strings are compared against the uppercased
                            // device id, so only their uppercase forms can match.
                            if (deviceid.ToString().ToUpper().IndexOf(Config.driverManufactor1) >= 0 || deviceid.ToString().ToUpper().IndexOf(Config.driverManufactor2) >= 0 || deviceid.ToString().ToUpper().IndexOf(Config.driverManufactor3) >= 0)
                            {
                                if (dll.GetPrinterStatusViaUSB(port, ref status, ref errors, ref extStatus))
                                {
                                    // Offline devices and devices whose serial read returns
                                    // nothing are not reported.
                                    if (status != (byte)EnumStatus.Offline)
                                    {
                                        sbSN.Remove(0, sbSN.Length);//清空
                                        // A return of 0 is taken as success, and an empty serial
                                        // also excludes the port.
                                        if (dll.GetSNInfo(port, sbSN) == 0 && sbSN.Length != 0)
                                        {
                                            usb = port;
                                            string name = deviceid.ToString();

                                            //必须要有空格，才能区分打印驱动
                                            if (name.Contains("Evritra") && !name.Contains("Evritra ")) name = name.Replace("Evritra", "Evritra ");
                                            else if (name.Contains("ZX") && !name.Contains("ZX ")) name = name.Replace("ZX", "ZX ");
                                            else if (name.Contains("wellarel") && !name.Contains("wellarel ")) name = name.Replace("wellarel", "wellarel ");

                                            // For example, a name of "ABC 100", port USB003 and
                                            // serial x12 give "ABC 100,0,USB003,X12".
                                            string detail = name + ",0," + usb.ToUpper() + "," + sbSN.ToString().ToUpper();

                                            ltConnectDevices.Add(detail);
                                            if (isOutput)
                                            {
                                                Console.WriteLine(detail);
                                            }
                                        }
                                    }
                                }
                            }
                        }//不为空
                    }

                }
            }
            catch (Exception e)
            {
                External.writeLog(e.ToString());
            }
        }


        public void getConnectPrint(Boolean isOutput)
        {
            string cur = "";
            try
            {
                string strGetConnectedPrintNam = "";
                // The external call returns one string, and both the name list and the port list
                // are parsed from it.
                strGetConnectedPrintNam = Core.callInstall("find-connected-print", "", "", "", "", "");
                External.writeLog("callBackPrint(search)");

                List<string> printNames = Config.analysFindPrintCallbackString(strGetConnectedPrintNam, true);
                List<string> printPorts = Config.analysFindPortCallbackString(strGetConnectedPrintNam);
                ltConnectDevices.Clear();

                // Finding no names leads to a single retry after three seconds. The retry parses
                // names with the second argument set to false, and no further attempts follow.
                if (printNames.Count == 0)
                {
                    Thread.Sleep(3000);
                    strGetConnectedPrintNam = "";
                    printNames.Clear();
                    printPorts.Clear(); 

                    strGetConnectedPrintNam = Core.callInstall("find-connected-print", "", "", "", "", "");
                    External.writeLog("callBackPrint(search again): " + strGetConnectedPrintNam); 

                    printNames = Config.analysFindPrintCallbackString(strGetConnectedPrintNam, false);
                    printPorts = Config.analysFindPortCallbackString(strGetConnectedPrintNam);
                }

                for (int i = 0; i < printNames.Count; i++)
                {
                    // printPorts is indexed in step with printNames, so it must hold at least as
                    // many entries; a shorter list throws, and the error is logged.
                    if (!string.IsNullOrEmpty(printPorts[i]))
                    {
                        //必须要有空格，才能区分打印驱动
                        if (printNames[i].Contains("Evritra") && !printNames[i].Contains("Evritra ")) printNames[i] = printNames[i].Replace("Evritra", "Evritra ");
                        else if (printNames[i].Contains("ZX") && !printNames[i].Contains("ZX ")) printNames[i] = printNames[i].Replace("ZX", "ZX ");
                        else if (printNames[i].Contains("wellarel") && !printNames[i].Contains("wellarel ")) printNames[i] = printNames[i].Replace("wellarel", "wellarel ");

                        // Same layout as getConnectPrintUSB, but the serial field after the last
                        // comma stays empty.
                        string detail = printNames[i] + ",0," + printPorts[i].ToUpper() + ",";
                        ltConnectDevices.Add(detail);
                        if (isOutput)
                        {
                            Console.WriteLine(detail);
                        }

                        ltConnectDevices.Add(cur);
                    }
                }
            }
            catch (Exception e)
            {
                External.writeLog(e.ToString());
            }
        }

        /// <summary>
        /// Appends one entry per printDriverList model, matched without regard to case. With models
        /// A, B and C, a connected "b" and port USB001, it appends "", "USB001" and "". The list is
        /// never cleared here, so a repeated call adds another full run.
        /// </summary>
        public void setConnectPrint(string connectedPrint, string connectedPortUSB)
        {
            try
            { 
                foreach (string s in printDriverList)
                {
                    if (s.ToUpper() == connectedPrint.ToUpper())
                    {
                        printUsbPortList.Add(connectedPortUSB);
                    }
                    else
                    {
                        printUsbPortList.Add("");
                    }
                }
            }
            catch (Exception e)
            {
                External.writeLog(e.ToString());
            }
        }

        #region regedit
        /// <summary>
        /// Checks for a direct subkey under HKEY_LOCAL_MACHINE\searchReg, ignoring case. A missing
        /// searchReg makes OpenSubKey return null; the exception that follows is logged and false
        /// is returned.
        /// </summary>
        public Boolean isRegeditItemExist(string deviceKey, string searchReg)
        {
            try
            {
                RegistryKey rk = Registry.LocalMachine;
                RegistryKey rkdir = rk.OpenSubKey(searchReg);
                foreach (string str in rkdir.GetSubKeyNames())
                {
                    if (deviceKey.ToUpper() == str.ToUpper())
                    {
                        rk.Close();
                        rkdir.Close();
                        return true;
                    }
                }
                rkdir.Close();
            }
            catch (Exception e)
            {
                External.writeLog(e.ToString());
            }
            return false;
        }

        /// <summary>
        /// In HKLM\SYSTEM\CurrentControlSet\Control\Print\Printers， to get printer has been installed
        /// </summary>
        /// <param name="deviceKey">printer navigation information</param>
        /// <param name="searchReg">regedit path</param>
        /// <returns></returns>
        public Boolean isRegeditItemExist(string deviceKey, string searchReg, ref string subRegKey)
        {
            // Both sides drop "Evritra", "Image" and underscores before comparing, ignoring case,
            // so "Evritra_ABC Image" and "ABC" count as the same printer. subRegKey receives the
            // registry name as it is actually written.
            string deviceKey2 = deviceKey.Replace("Evritra", "").Replace("Image", "").Replace("_", "").Trim();

            try
            {
                RegistryKey rk = Registry.LocalMachine;
                RegistryKey rkdir = rk.OpenSubKey(searchReg);
                foreach (string str in rkdir.GetSubKeyNames())
                {
                    string str2 = str.Replace("Evritra", "").Replace("Image", "").Replace("_", "").Trim();

                    if (str2.ToUpper() == deviceKey2.ToUpper())
                    {
                        subRegKey = str;
                        rk.Close();
                        rkdir.Close();
                        return true;
                    }
                }
                rkdir.Close();
            }
            catch (Exception e)
            {
                External.writeLog(e.ToString());
            }

            return false;
        }

        /// <summary>
        /// Only paths containing "SOFTWARE\" are written, and any other path returns silently. root
        /// must be "LM" or "CU", in any case. The value is stored as a string.
        /// </summary>
        public void writeRegeditValue(string pathReg, string key, string value, string root)
        {
            RegistryKey reg = null;
            try
            {
                if (pathReg.ToUpper().IndexOf("SOFTWARE\\") >= 0)
                {
                    if (root.ToUpper() == "LM")
                    {
                        reg = Registry.LocalMachine;
                    }
                    else if (root.ToUpper() == "CU")
                    {
                        reg = Registry.CurrentUser;
                    }
                    reg = reg.OpenSubKey("SOFTWARE", RegistryKeyPermissionCheck.ReadWriteSubTree);

                    // Every "SOFTWARE\" is removed regardless of case. For example,
                    // "Software\Vendor\App" becomes "Vendor\App" and is walked as Vendor, then
                    // App.
                    pathReg = Regex.Replace(pathReg, @"SOFTWARE\\", "", RegexOptions.IgnoreCase);
                    string[] regPath = pathReg.Split('\\');
                    for (int jj = 0; jj < regPath.Length; jj++)
                    {
                        // Each missing level is created, then reopened writable. The key one level
                        // up is closed, so reg always holds just the deepest key reached.
                        RegistryKey subReg = reg.OpenSubKey(regPath[jj]);
                        if (subReg == null)
                        {
                            subReg = reg.CreateSubKey(regPath[jj], RegistryKeyPermissionCheck.ReadWriteSubTree);
                        }
                        subReg.Close();
                        RegistryKey parentReg = reg;
                        reg = reg.OpenSubKey(regPath[jj], RegistryKeyPermissionCheck.ReadWriteSubTree);
                        parentReg.Close();
                    }
                    // The value lands on the last path segment, and the finally block closes that
                    // key.
                    reg.SetValue(key, value);
                }
            }
            catch (Exception e)
            {
                External.writeLog(e.ToString());
            }
            finally
            {
                if (reg != null) reg.Close();
            }
        }

        public void deleteRegeditValue(string regPathTree, string root)
        {
            RegistryKey reg = null;
            try
            {
                // The key is deleted with all its subkeys. A root other than "LM" or "CU" leaves
                // reg null, and a missing key throws; either error is logged.
                if (root.ToUpper() == "LM")
                {
                    reg = Registry.LocalMachine;
                }
                else if (root.ToUpper() == "CU")
                {
                    reg = Registry.CurrentUser;
                }
                reg.DeleteSubKeyTree(regPathTree);
            }
            catch (Exception e)
            {
                External.writeLog(e.ToString());
            }
            finally
            {
                if (reg != null) reg.Close();
            }
        }

        /// <summary>
        /// Roots are "LM" or "CU" in any case. A missing key or value throws inside the try, which
        /// is logged, so "" is returned.
        /// </summary>
        public static string getRegeditValue(string regPath, string name, string root)
        {
            string value = "";
            RegistryKey pReg = null;
            if (root.ToUpper() == "LM")
            {
                pReg = Registry.LocalMachine;
            }
            else if (root.ToUpper() == "CU")
            {
                pReg = Registry.CurrentUser;
            }
            try
            {
                using (RegistryKey subReg = pReg.OpenSubKey(regPath))
                {
                    value = subReg.GetValue(name).ToString();
                }
            }
            catch (Exception e)
            {
                External.writeLog(e.ToString());
            }
            finally
            {
                pReg.Close();
            }
            return value;
        }

        /// <summary>
        /// Walks each subkey of HKEY_LOCAL_MACHINE\regPath and reads PortName from its "Device
        /// Parameters" child. Each hit overwrites value, so the last subkey in enumeration order
        /// wins. A child without PortName ends the walk, and the value found so far is returned.
        /// </summary>
        public string getRegeditKeyValue(string regPath, string name)
        {
            string value = "";
            RegistryKey pReg = Registry.LocalMachine;
            try
            {
                string[] subPrintReg;
                using (RegistryKey printReg = pReg.OpenSubKey(regPath))
                {
                    subPrintReg = printReg.GetSubKeyNames();
                }
                foreach (string str in subPrintReg)
                {
                    string deviceParametersKey = "Device Parameters";
                    string subRegPath = regPath + "\\" + str;
                    if (isRegeditItemExist(deviceParametersKey, subRegPath))
                    {
                        subRegPath = subRegPath + "\\" + deviceParametersKey;
                        using (RegistryKey portReg = pReg.OpenSubKey(subRegPath))
                        {
                            value = portReg.GetValue("PortName").ToString();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                External.writeLog(e.ToString());
            }
            finally
            {
                pReg.Close();
            }
            return value;
        }
        #endregion

        ///<summary> 
        /// Get INI section Name List 
        ///</summary> 
        ///<param name="iniFilename">File Path</param>
        ///<returns>Section list</returns>   
        public static List<string> readSections(string iniFilename)
        {
            List<string> lpAppName = new List<string>();
            try
            {
                Byte[] buffer = new Byte[65536];
                // With both section and key null, the API fills the buffer with every section
                // name, each followed by a null character. The returned count leaves out the final
                // extra null.
                uint bufLen = GetPrivateProfileStringA(null, null, null, buffer, buffer.Length, iniFilename);

                int j = 0;
                // Each null closes one name. For example, "Print\0Scan\0" with a count of 11
                // yields Print and Scan. A missing file gives a count of 0 and an empty list.
                for (int i = 0; i < bufLen; i++)
                {
                    if (buffer[i] == 0)
                    {
                        lpAppName.Add(Encoding.Default.GetString(buffer, j, i - j));
                        j = i + 1;
                    }
                }
            }
            catch (Exception e)
            {
                External.writeLog(e.ToString());
            }
            return lpAppName;
        }

        /// <summary> 
        /// Get key list from File 
        /// </summary>
        /// <param name="SectionName">Section Name</param>
        /// <param name="iniFilename">File Path</param> 
        /// <returns>Key list</returns>
        public static List<string> ReadKeys(string SectionName, string iniFilename)
        {
            List<string> ls_Key = new List<string>();
            try
            {
                Byte[] buffer = new Byte[65536];
                // A null key asks for every key name in the section, laid out the same way as the
                // section list in readSections.
                uint bufLen = GetPrivateProfileStringA(SectionName, null, null, buffer, buffer.Length, iniFilename);
                int j = 0;
                for (int i = 0; i < bufLen; i++)
                {
                    if (buffer[i] == 0)
                    {
                        // Double quotes are stripped, so a key written as "Model A" in quotes
                        // comes back as Model A.
                        ls_Key.Add(Encoding.Default.GetString(buffer, j, i - j).Replace("\"", ""));
                        j = i + 1;
                    }
                }
            }
            catch (Exception e)
            {
                External.writeLog(e.ToString());
            }
            return ls_Key;
        }

        /// <summary>
        /// Get Value of Key from File 
        /// </summary>
        /// <param name="Section">The Section Name</param>
        /// <param name="Key">Key Name</param>
        /// <param name="iniFilePath">File Path</param>
        /// <returns>Key Value</returns>
        public static string ReadIniData(string Section, string Key, string iniFilePath)
        {
            try
            {
                StringBuilder temp = new StringBuilder(1024);
                // Values longer than the 1024-character buffer come back cut short. A missing key
                // gives the "" default.
                GetPrivateProfileString(Section, Key, "", temp, 1024, iniFilePath);
                string[] s = temp.ToString().Split(',');
                // Returns the second comma-separated field, trimmed. For example, "a, b ,c" gives
                // "b", while a value without a comma gives "".
                if (s.Length > 1)
                {
                    return s[1].Trim();
                }
            }
            catch (Exception e)
            {
                External.writeLog(e.ToString());
                return "";
            }
            return "";
        }

        public static string ReadIniDataAll(string Section, string Key, string iniFilePath)
        {
            try
            {
                StringBuilder temp = new StringBuilder(1024);
                // Unlike ReadIniData, the whole value is returned, trimmed.
                GetPrivateProfileString(Section, Key, "", temp, 1024, iniFilePath);
                if (temp.Length > 0)
                {
                    return temp.ToString().Trim();
                }
            }
            catch (Exception e)
            {
                External.writeLog(e.ToString());
            }
            return "";
        }

        public static List<string> ReadScanInf(string SectionName, string iniFilename)
        {
            List<string> list = new List<string>();
            try
            { 
                // The file is decoded with Encoding.Default, and a missing file is logged and
                // gives an empty list.
                StreamReader sr = new StreamReader(iniFilename, Encoding.Default);
                Boolean sectionRead = false;
                String line;
                // The loop condition checks sectionRead only after reading the next line, so at
                // most one more line is consumed after the section ends.
                while ((line = sr.ReadLine()) != null && !sectionRead)
                {
                    // A section header is matched only at the very start of a line and without
                    // regard to case, so an indented header is not found. sectionRead stops the
                    // outer loop after the first matching section.
                    if (line.ToUpper().IndexOf("[" + SectionName.ToUpper() + "]") == 0)
                    {
                        while ((line = sr.ReadLine()) != null && line.IndexOf("[") != 0)
                        {
                            // Lines of 10 characters or fewer, such as blank lines, and comment
                            // lines are skipped. For a longer line only the text after its
                            // last comma is kept; for example "Model A = Install, USB\VID_1234"
                            // gives "USB\VID_1234".
                            if (line.Length > 10 && !line.Trim().StartsWith(";"))
                            {
                                list.Add(line.Remove(0, line.LastIndexOf(',') + 1).Trim());
                            }
                        }
                        sectionRead = true;
                    }
                }
                sr.Close();
            }
            catch (Exception e)
            {
                External.writeLog(e.ToString());
            }
            // A line with no comma gives LastIndexOf of -1, so the whole trimmed line is kept.
            return list;
        }

        /// <summary>
        /// Like ReadScanInf, but each entry is the text before the "=", the model's description,
        /// trimmed.
        /// </summary>
        public static List<string> ReadScanInf_BeforeQqualsSign(string SectionName, string iniFilename)
        {
            List<string> list = new List<string>();
            try
            {
                string[] lines = File.ReadAllLines(iniFilename, Encoding.Default);
                // FindIndex gives -1 when the header is missing, and the start >= 0 test then
                // keeps the loop from running.
                int start = Array.FindIndex(lines, l => l.ToUpper().IndexOf("[" + SectionName.ToUpper() + "]") == 0);
                for (int i = start + 1; start >= 0 && i < lines.Length && lines[i].IndexOf("[") != 0; i++)
                {
                    if (lines[i].Length > 10 && !lines[i].Trim().StartsWith(";"))
                    {
                        // A line without "=" is returned whole, trimmed.
                        list.Add(lines[i].Split('=')[0].Trim());
                    }
                }
            }
            catch (Exception e)
            {
                External.writeLog(e.ToString());
            }
            return list;
        }
       
    }

    /// <summary>
    /// Static helpers for logging, the installer message file and GB2312 decoding, plus instance
    /// methods that start the program in exe.
    /// </summary>
    class External
    {
        /// <summary>
        /// Path of the program that execRun starts. It must be set before either execRun overload
        /// has any effect.
        /// </summary>
        public static string exe = "";
       
        /// <summary>
        /// Starts exe with winTitle as its argument line and returns without waiting. A path that
        /// does not exist does nothing.
        /// </summary>
        public void execRun(string winTitle)
        {
            try
            {
                if (File.Exists(exe))
                {
                    Process process = new Process();
                    process.StartInfo.FileName = exe;
                    process.StartInfo.Arguments = winTitle;
                    process.Start();
                }
            }
            catch (Exception e)
            {
                writeLog(e.ToString());
            }
        }

        public void execRun()
        {
            try
            {
                if (File.Exists(exe))
                {
                    Process process = new Process();
                    process.StartInfo.FileName = exe;
                    process.Start();
                }
            }
            catch (Exception e) { writeLog(e.ToString()); }
        }

        public void writeMsgFile(string content)
        {  
            try
            {
                // The message file holds only the latest message; the installer's dialog reads it.
                File.WriteAllText(Config.msgFile, content);
            }
            catch (Exception e) { writeLog(e.ToString()); }
        }

        /// <summary>
        /// Write Line
        /// </summary>
        /// <param name="num"> Progress</param>
        /// <param name="text">In next dialog</param>
        public void WriteLine(int num, string text)
        {
            // Progress values above 100 are lowered by 10, so 105 is sent as 95 and 101 as 91.
            if (num > 100)
            {
                num = num - 10;
            }
            string content = "";
            // Positive progress gives "num;text;Blocks", zero gives "0" and any negative value
            // gives "-1". The text is dropped in the last two cases.
            if (num > 0) content = num.ToString() + ";" + text + ";Blocks";
            else if (num == 0) content = "0";
            else content = "-1";
            
            writeMsgFile(content);
        }

        /// <summary>
        /// Decodes percent-escaped GB2312 bytes. For example, "%41%42" splits into "", "41" and
        /// "42", giving bytes 0x41 and 0x42, which decode to "AB". Text before the first "%" is
        /// ignored.
        /// </summary>
        public static string UtoGB(string str)
        {
            string[] sUTF = str.Split('%');
            byte[] bytes = new byte[sUTF.Length - 1];
            for (int i = 1; i < sUTF.Length; i++)
            {
                // Each piece after a "%" must be exactly two characters. Otherwise Convert2Hex
                // returns "", Convert.ToByte throws, and the exception is not caught here.
                bytes[i - 1] = Convert.ToByte(Convert2Hex(sUTF[i]));
            }
            char[] chars = Encoding.GetEncoding("GB2312").GetChars(bytes);//GB2312

            string result = "";
            for (int i = 0; i < chars.Length; i++)
            {
                result += chars[i];
            }
            return result;
        }
        
        /// <summary>
        /// Converts a two-character hex pair to its decimal value as a string. For example, "4f"
        /// becomes "4F", then 4 × 16 + 15 gives "79".
        /// </summary>
        private static string Convert2Hex(string pstr)
        {
            if (pstr.Length == 2)
            {
                pstr = pstr.ToUpper();
                string HEX = @"0123456789ABCDEF";

                int nNum1 = HEX.IndexOf(pstr.Substring(0, 1));
                int nNum2 = HEX.IndexOf(pstr.Substring(1, 1));
                return (nNum1 * 16 + nNum2).ToString();
            }
            return "";
        }

        /// <summary>
        /// Appends one UTF-8 line per call to a file named after the current date, prefixed with
        /// the time as "HH mm ss: ". Every error is swallowed, because the other methods in this
        /// file report their own errors through this method.
        /// </summary>
        public static void writeLog(string content)
        {
            try
            {
                if (!Directory.Exists(Config.logFolder))
                {
                    Directory.CreateDirectory(Config.logFolder);
                }

                // FileShare.Read lets other readers open the log while this call holds it for
                // appending.
                FileStream f1 = new FileStream(Config.logFolder + "\\" + DateTime.Now.ToString("yyyy-MM-dd") + ".log", FileMode.Append, FileAccess.Write, FileShare.Read);

                //把字符串转成字节数组 
                byte[] bs = Encoding.UTF8.GetBytes(DateTime.Now.ToString("HH mm ss: ") + content + "\r\n");
                f1.Write(bs, 0, bs.Length);
                f1.Flush();
                f1.Close();
            }
            catch { }
        }
    }
}
