/*
 * Gathers what is needed to uninstall a printer and scanner driver: the newest matching oem*.inf
 * in the Windows INF folder, the newest matching DriverStore FileRepository folder, and the
 * printers and driver names Windows reports through WMI. initUnistallInfo runs getOemInfo, then
 * getFileRepositoryInfo, then GetPrintList, and each fills public fields that callers read
 * afterwards. getOemInfo falls back to getLocalInfo, which scans INF files in the working
 * directory, when either kind was not found. The two share the bPrintFind and bScanFind fields, so
 * getLocalInfo only fills what getOemInfo left unfound. The scanning and WMI methods log and
 * swallow exceptions, leaving fields at their defaults or partly filled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;

namespace InstallWCore
{
    /// <summary>
    /// Holds scan results as public fields. No method here sets the found flags back to false, so
    /// they carry over between calls on the same instance.
    /// </summary>
    class UinstallInfo
    {
        /// <summary>
        /// These copies are what the INF text searches use, while getFileRepositoryInfo reads
        /// Config directly, so changing these fields does not affect the FileRepository scan.
        /// </summary>
        public string printSearchName = Config.printSearchName;
        public string scanSearchName = Config.scanSearchName;

        /// <summary>
        /// Static initializers run in text order, so systemRoot must stay above
        /// driverStoreFileRepository, which builds on it; the same holds for winFolder and oemPath
        /// below.
        /// </summary>
        public static readonly string systemRoot = Environment.ExpandEnvironmentVariables("%SystemRoot%");
        public static readonly string driverStoreFileRepository = Path.Combine(systemRoot, @"system32\DriverStore\FileRepository");
        
        /// <summary>
        /// The parent of the System folder, e.g. C:\Windows\System32 plus \.. resolves to
        /// C:\Windows, so oemPath becomes C:\Windows\INF\ with the trailing backslash that
        /// getOemInfo relies on when it appends file names.
        /// </summary>
        public static string winFolder = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\..");
        public static string oemPath = winFolder + @"\INF\";//oem INF 路径
        /// <summary>
        /// Captured once, from the process working directory, when the type is first used;
        /// getLocalInfo appends bare file names to it, hence the trailing backslash.
        /// </summary>
        public static string localPath = System.IO.Directory.GetCurrentDirectory() + @"\";//获取程序所在的路径

        public string printOemInfName = "";//oem INF 驱动文件名
        /// <summary>
        /// Every oem INF whose text matched, in the order GetFiles returned them, while
        /// printOemInfName keeps only the newest of them; scanOemInfName_List works the same way
        /// for scan INFs.
        /// </summary>
        public List<string> printOemInfName_List = new List<string>();
        public string scanOemInfName = "";//oem INF 驱动文件名
        public List<string> scanOemInfName_List = new List<string>();

        public string printFileRepositoryInfName = "";//FileRepository printer INF 文件夹名
        public string scanFileRepositoryInfName = "";//FileRepository scaner INF 文件夹名

        /// <summary>
        /// Filled by DriverInfo from the chosen INF, first from the oem file and otherwise from a
        /// local one; getLocalInfo only fills these lists while they are still empty.
        /// </summary>
        public List<string> printOemInf_DriverName = new List<string>();//oem printer INF 软链接节点
        public List<string> scanOemInf_DriverName = new List<string>();//oem scaner INF 软链接节点
        /// <summary>
        /// Read from the same INF section as scanOemInf_DriverName, so the two lists are always
        /// replaced together.
        /// </summary>
        public List<string> scanOemInf_NickName = new List<string>();//oem scaner INF 软链接节点描述

        //当前系统已安装打印机列表信息
        public List<string> ltCurrentPrint = new List<string>();//当前系统已安装的打印机列表
        /// <summary>
        /// Filled alongside ltCurrentPrint by GetPrintList, one entry per printer, so the same
        /// index in both lists refers to the same printer.
        /// </summary>
        public List<string> ltCurrentDriver = new List<string>();//当前系统已安装的打印机驱动列表

        public List<string> oemInfs = new List<string>();

        /// <summary>
        /// Shared by getOemInfo and getLocalInfo: set once a match of that kind is found, they tell
        /// getLocalInfo which kinds are still missing.
        /// </summary>
        bool bPrintFind = false;
        bool bScanFind = false;

        /// <summary>
        /// 获取卸载按钮各控制块状态
        /// </summary>
        public void initUnistallInfo()
        {
            //oem*.inf
            getOemInfo();
            //FileRepository
            getFileRepositoryInfo();
            //获取当前已安装打印机
            GetPrintList();
        }

        /// <summary>
        /// Deletes every queued job of the named printer through WMI. Any exception, such as
        /// Value.ToString on a null Name, ends the loop and is only logged, so jobs not yet reached
        /// stay queued.
        /// </summary>
        public void CancleJobs(string printerName)
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PrintJob");
                string jobName;

                foreach (ManagementObject job in searcher.Get())
                {
                    jobName = job.Properties["Name"].Value.ToString();
                    if (!string.IsNullOrEmpty(jobName))
                    {
                        // Win32_PrintJob names have the form printer name, comma, job id; e.g.
                        // "Office, 12" splits to "Office", which must equal printerName exactly,
                        // case included.
                        string[] jobNames = jobName.Split(',');
                        if (!string.IsNullOrEmpty(jobNames[0]) && jobNames[0] == printerName)
                        {
                            job.Delete();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                External.writeLog(ex.ToString());
            }
        }

        //获取oemPath下的INF文件夹下的文件信息

        public void getOemInfo()
        {
            //判断INF路径是否存在
            try
            {
                // When the INF folder is missing nothing runs, including the local fallback at the
                // end.
                if (Directory.Exists(oemPath))
                {
                    //读取oem开头inf
                    DirectoryInfo direcInfo = new DirectoryInfo(oemPath);
                    // Start values only; on a first call each is replaced by the first match's
                    // write time before any comparison, since that match takes the not-yet-found
                    // branch.
                    DateTime lastModifiedDate_print = DateTime.Now;
                    DateTime lastModifiedDate_scan = DateTime.Now;
                    // Each oem*.inf is read whole and may count as a print INF, a scan INF, or
                    // both.
                    foreach (FileInfo file in direcInfo.GetFiles("oem*.inf"))
                    {
                        string oemInfName = oemPath + file.Name;
                        if (File.Exists(oemInfName))
                        {
                            FileStream fs = new FileStream(oemInfName, FileMode.Open, FileAccess.Read);
                            StreamReader sr = new StreamReader(fs);
                            sr.BaseStream.Seek(0, SeekOrigin.Begin);
                            string infText = sr.ReadToEnd();
                            // Case-insensitive search for printSearchName with any 64.INF removed,
                            // e.g. a name X64.INF is searched as X, so text naming either X.INF or
                            // X64.INF matches.
                            if (infText.ToUpper().IndexOf(printSearchName.ToUpper().Replace("64.INF","")) > 0)//32位系统屏蔽64
                            {
                                //找到是print类型inf
                                printOemInfName_List.Add(file.Name);
                                External.writeLog("getOemInfo-find print(list): " + file.Name);
                                if (bPrintFind == false)
                                {
                                    printOemInfName = file.Name;//选出最新的打印机驱动
                                    lastModifiedDate_print = file.LastWriteTime;
                                    bPrintFind = true;
                                    External.writeLog("getOemInfo-find print: " + printOemInfName);
                                }
                                else
                                {
                                    // A later write time wins and equal times keep the file seen
                                    // first, e.g. oem5.inf at 10:00 then oem9.inf at 11:00 leaves
                                    // oem9.inf chosen.
                                    if (DateTime.Compare(file.LastWriteTime, lastModifiedDate_print) > 0)
                                    {
                                        //比较最后编辑时间
                                        printOemInfName = file.Name;//选出最新的打印机驱动
                                        lastModifiedDate_print = file.LastWriteTime;
                                        External.writeLog("getOemInfo-find print(update): " + printOemInfName);
                                    }
                                }
                            }
                            // The scan name is searched as given, without the 64.INF removal, in
                            // the same file text.
                            if (infText.ToUpper().IndexOf(scanSearchName.ToUpper()) > 0)
                            {
                                //找到是scan类型inf
                                scanOemInfName_List.Add(file.Name);
                                External.writeLog("getOemInfo-find scan(list): " + file.Name);
                                if (bScanFind == false)
                                {
                                    scanOemInfName = file.Name;
                                    lastModifiedDate_scan = file.LastWriteTime;
                                    bScanFind = true;
                                    External.writeLog("getOemInfo-find scan: " + scanOemInfName);
                                }
                                else
                                {
                                    if (DateTime.Compare(file.LastWriteTime, lastModifiedDate_scan) > 0)
                                    {
                                        scanOemInfName = file.Name;
                                        lastModifiedDate_scan = file.LastWriteTime;
                                        External.writeLog("getOemInfo-find scan(update): " + scanOemInfName);
                                    }

                                }
                            }
                            sr.Close();
                            fs.Close();
                        }
                    }
                    // Only the newest print INF is read for its section entries; the other matches
                    // stay in printOemInfName_List only.
                    if (bPrintFind == true)
                    {
                        //各组软链接信息
                        printOemInf_DriverName = DriverInfo.ReadKeys(Config.infSectionKey, oemPath + printOemInfName);
                        External.writeLog("bPrintFind");
                    }
                    if (bScanFind == true)
                    {
                        //各组软链接信息
                        scanOemInf_DriverName = DriverInfo.ReadScanInf(Config.infScanSectionKey, oemPath + scanOemInfName);
                        // Descriptions come from the same section and file as the driver names,
                        // read by a second DriverInfo call.
                        scanOemInf_NickName = DriverInfo.ReadScanInf_BeforeQqualsSign(Config.infScanSectionKey, oemPath + scanOemInfName);
                        
                        // Falls back to the second section key when the first yields no entries;
                        // both lists are re-read so names and descriptions still come from one
                        // section. An empty infScanSectionKey1 turns the fallback off.
                        if (scanOemInf_DriverName.Count == 0 && Config.infScanSectionKey1.Length > 0)
                        {
                            scanOemInf_DriverName = DriverInfo.ReadScanInf(Config.infScanSectionKey1, oemPath + scanOemInfName);
                            scanOemInf_NickName = DriverInfo.ReadScanInf_BeforeQqualsSign(Config.infScanSectionKey1, oemPath + scanOemInfName);
                        }
                        External.writeLog("bScanFind");
                    }

                    // If either kind is still missing the working-directory INFs are tried; kinds
                    // already found keep their oem results because getLocalInfo checks the same
                    // flags.
                    if (bPrintFind == false || bScanFind == false)
                    {
                        getLocalInfo();
                    }
                }
            }
            catch (Exception ex)
            {
                External.writeLog(ex.ToString());
            }
        }

        //获取FileRepository下各驱动文件夹的信息
        //从而查询出对应的 FileRepository 位置

        public void getFileRepositoryInfo()
        {
            try
            {
                // These locals hide the fields of the same name, so this scan neither reads nor
                // changes the state used by getOemInfo and getLocalInfo.
                bool bPrintFind = false;
                bool bScanFind = false;

                if (Directory.Exists(driverStoreFileRepository))
                {
                    DirectoryInfo direcInfo = new DirectoryInfo(driverStoreFileRepository);
                    DateTime lastModifiedDate_print = DateTime.Now;
                    DateTime lastModifiedDate_scan = DateTime.Now;
                    // Every subfolder is checked; their order only matters when two INFs have
                    // equal write times, where the first one seen is kept.
                    foreach (DirectoryInfo subDir in direcInfo.GetDirectories())
                    {
                        // Here the search names are exact file names inside each driver-store
                        // folder, with no 64.INF removal, unlike the text search over oem INFs.
                        string printInfPath = subDir.FullName + @"\" + Config.printSearchName;
                        string scanInfPath = subDir.FullName + @"\" + Config.scanSearchName;
                        if (File.Exists(printInfPath))
                        {
                            //打印机驱动特征文件       
                            FileInfo fi = new FileInfo(printInfPath);
                            if (bPrintFind == false)
                            {
                                printFileRepositoryInfName = subDir.Name;
                                lastModifiedDate_print = fi.LastWriteTime;
                                bPrintFind = true;
                                External.writeLog("getRepositoryInfo-find print: " + printFileRepositoryInfName);
                            }
                            else
                            {
                                // Keeps the folder whose INF has the latest write time; only the
                                // folder name, not its full path, is stored.
                                if (DateTime.Compare(fi.LastWriteTime, lastModifiedDate_print) > 0)
                                {
                                    //比较最后编辑时间
                                    printFileRepositoryInfName = subDir.Name;//选出最新的打印机驱动
                                    lastModifiedDate_print = fi.LastWriteTime;
                                    External.writeLog("getRepositoryInfo-find print(update): " + printFileRepositoryInfName);
                                }
                            }
                        }
                        else if (File.Exists(scanInfPath))
                        {
                            FileInfo fi = new FileInfo(scanInfPath);
                            if (bScanFind == false)
                            {
                                scanFileRepositoryInfName = subDir.Name;
                                lastModifiedDate_scan = fi.LastWriteTime;
                                bScanFind = true;
                                External.writeLog("getRepositoryInfo-find scan: " + scanFileRepositoryInfName);
                            }
                            else
                            {
                                if (DateTime.Compare(fi.LastWriteTime, lastModifiedDate_scan) > 0)
                                {
                                    scanFileRepositoryInfName = subDir.Name;
                                    lastModifiedDate_scan = fi.LastWriteTime;
                                    External.writeLog("getRepositoryInfo-find scan(update): " + scanFileRepositoryInfName);
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                External.writeLog(ex.ToString());
            }
        }

        /// <summary>
        /// Fallback used by getOemInfo: takes the first matching *.inf in localPath for each kind
        /// not yet found, with no write-time comparison. It stores the name in the same
        /// printOemInfName and scanOemInfName fields, so those names then refer to files under
        /// localPath rather than oemPath.
        /// </summary>
        public void getLocalInfo()
        {
            //判断程序所在路径是否存在
            try
            {
                if (Directory.Exists(localPath))
                {
                    //读取inf
                    DirectoryInfo direcInfo = new DirectoryInfo(localPath);
                    foreach (FileInfo file in direcInfo.GetFiles("*.inf"))
                    {
                        string localInfName = localPath + file.Name;
                        if (File.Exists(localInfName))
                        {
                            FileStream fs = new FileStream(localInfName, FileMode.Open, FileAccess.Read);
                            StreamReader sr = new StreamReader(fs);
                            sr.BaseStream.Seek(0, SeekOrigin.Begin);
                            string infText = sr.ReadToEnd();
                            // Same text tests as getOemInfo, but gated by the shared flags, so a
                            // kind already found among oem INFs keeps its name.
                            if (bPrintFind == false && infText.ToUpper().IndexOf(printSearchName.ToUpper().Replace("64.INF", "")) > 0)//32位系统屏蔽64
                            {
                                printOemInfName = file.Name;
                                bPrintFind = true;
                            }
                            if (bScanFind == false && infText.ToUpper().IndexOf(scanSearchName.ToUpper()) > 0)
                            {
                                //找到是scan类型inf
                                scanOemInfName = file.Name;
                                bScanFind = true;
                            }
                            sr.Close();
                            fs.Close();
                            // Stops scanning once both kinds are known, whichever method found
                            // them.
                            if (bPrintFind == true && bScanFind == true)
                            {
                                break;
                            }
                        }
                    }

                    if (bPrintFind == true)
                    {
                        // Entries already read by getOemInfo are kept; the local file is read only
                        // when the list is still empty.
                        if (printOemInf_DriverName.Count == 0)
                        {
                            //各组软链接信息
                            printOemInf_DriverName = DriverInfo.ReadKeys(Config.infSectionKey, localPath + printOemInfName);
                        }
                    }
                    if (bScanFind == true)
                    {
                        if (scanOemInf_DriverName.Count == 0)
                        {
                            //各组软链接信息
                            scanOemInf_DriverName = DriverInfo.ReadScanInf(Config.infScanSectionKey, localPath + scanOemInfName);
                            scanOemInf_NickName = DriverInfo.ReadScanInf_BeforeQqualsSign(Config.infScanSectionKey, localPath + scanOemInfName);
                            // Same fallback to the second scan section key as in getOemInfo, again
                            // replacing names and descriptions together.
                            if (scanOemInf_DriverName.Count == 0 && Config.infScanSectionKey1.Length > 0)
                            {
                                scanOemInf_DriverName = DriverInfo.ReadScanInf(Config.infScanSectionKey1, localPath + scanOemInfName);
                                scanOemInf_NickName = DriverInfo.ReadScanInf_BeforeQqualsSign(Config.infScanSectionKey1, localPath + scanOemInfName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                External.writeLog(ex.ToString());
            }
        }


        /// <summary>
        /// Refreshes both printer lists from WMI Win32_Printer and returns ltCurrentPrint itself,
        /// not a copy, so a later call changes the list a caller holds. On an exception the lists
        /// keep whatever was added before it.
        /// </summary>
        public List<string> GetPrintList()
        {
            try
            {
                // Cleared first so repeated calls do not append duplicates.
                ltCurrentPrint.Clear();
                ltCurrentDriver.Clear();

                ManagementObjectSearcher printSearch = new ManagementObjectSearcher("SELECT * FROM Win32_Printer");
                foreach (ManagementObject printer in printSearch.Get())
                {
                    ltCurrentPrint.Add(printer["Name"].ToString());
                    ltCurrentDriver.Add(printer["DriverName"].ToString());
                }
            }
            catch (Exception ex)
            {
                External.writeLog(ex.ToString());
            }
            return ltCurrentPrint;
        }

        //检测是否已安装
        public bool CheckInstalledPrint(string printName)
        {
            // Compares against freshly queried printer names, ignoring case, e.g. "office" matches
            // "OFFICE"; an empty list gives false.
            List<string> ltAllPrint = GetPrintList();
            if (ltAllPrint.Count > 0)
            {
                foreach(string p in ltAllPrint)
                {
                    if(p.ToUpper() == printName.ToUpper())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        //检测是否已安装
        public bool CheckInstalledDriver(List<string> printDriverList)
        {
            // An empty input list returns false without querying WMI; otherwise this returns true
            // as soon as any installed driver name equals any given name, ignoring case.
            if (printDriverList.Count > 0)
            {
                GetPrintList();
                if (ltCurrentDriver.Count > 0)
                {
                    foreach (string p in ltCurrentDriver)
                    {
                        foreach (string d in printDriverList)
                        {
                            if (p.ToUpper() == d.ToUpper())
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
