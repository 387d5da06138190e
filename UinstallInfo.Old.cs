/*
 * Gathers what is needed to uninstall a printer driver on Windows. getOemInfo scans the INF folder
 * for oem*.inf files whose text contains the configured print name and keeps the newest match by
 * last write time. getFileRepositoryInfo picks the newest DriverStore subfolder holding a file
 * with that exact name. GetPrintList reads installed printers and their drivers through WMI.
 * getOemInfo and getLocalInfo share the bPrintFind flag, so once the OEM scan finds a match, the
 * local package scan skips its own print search. Results stay in public fields, and errors are
 * logged and swallowed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;

namespace InstallWCore
{
    /// <summary>
    /// Every result lives in public fields that the scan methods fill, so callers read the fields
    /// after running the scans.
    /// </summary>
    class UinstallInfo
    {
        public UinstallInfo()
        {
            
        }

        /// <summary>
        /// Expands the variable once at type load, for example to C:\Windows.
        /// </summary>
        public static readonly string systemRoot = Environment.ExpandEnvironmentVariables("%SystemRoot%");
        public static readonly string driverStoreFileRepository = Path.Combine(systemRoot, @"system32\DriverStore\FileRepository");
        /// <summary>
        /// The parent of the System32 folder, normalized by GetFullPath; for example
        /// C:\Windows\System32\.. becomes C:\Windows.
        /// </summary>
        public static string winFolder = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\..");
        /// <summary>
        /// Ends with a backslash so that a bare file name can be appended directly.
        /// </summary>
        public static string oemPath = winFolder + "\\INF\\";
        /// <summary>
        /// Taken once, from the working directory at type load, so a later directory change does
        /// not affect it.
        /// </summary>
        public static string localPath = (System.IO.Directory.GetCurrentDirectory() + "\\");
        /// <summary>
        /// Both search names are copied from Config when the instance is created.
        /// </summary>
        public string printSearchName = Config.printSearchName;
        public string scanSearchName = Config.scanSearchName;

        /// <summary>
        /// The single newest matching file, while the list beside it holds every match in
        /// enumeration order.
        /// </summary>
        public string printOemInfName = "";
        public List<string> printOemInfName_List = new List<string>();
        public string scanOemInfName = "";
        public List<string> scanOemInfName_List = new List<string>();

        /// <summary>
        /// Holds only the subfolder name, not a full path.
        /// </summary>
        public string printFileRepositoryInfName = "";
        public string scanFileRepositoryInfName = "";
        public List<string> printOemInf_DriverName = new List<string>();
        public List<string> scanOemInf_DriverName = new List<string>();

        /// <summary>
        /// Parallel to ltCurrentDriver: the same index gives a printer and its driver.
        /// </summary>
        public List<string> ltCurrentPrint = new List<string>();
        public List<string> ltCurrentDriver = new List<string>();
        public List<string> oemInfs = new List<string>();

        /********************************************
        更新路径信息,用于卸载
        getOemInfo,更新Oem*.inf
        getFileRepositoryInfo,更新FileRepository路径下的hash*.inf，用于删除
        ********************************************/
        public void initUnistallInfo()
        {
            // Each call appends to printOemInfName_List without clearing it, and the bPrintFind
            // flag stays set from any earlier call.
            getOemInfo();
            getFileRepositoryInfo();
            GetPrintList();
        }
        /// <summary>
        /// Never reset by any method here; getOemInfo sets it, and getLocalInfo then skips its
        /// print search.
        /// </summary>
        bool bPrintFind = false;
        bool bScanFind = false;


        //根据关键词，清空先前任务
        public void CancleJobs(string printerName)
        {
            try
            {
                ManagementObjectSearcher JobSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_PrintJob");
                foreach (ManagementObject Job in JobSearcher.Get())
                {
                    // The WMI Name of a print job has the form "printer, jobId". For example,
                    // "Office, 12" splits to "Office".
                    string jobName = Job.Properties["Name"].Value.ToString();

                    if (!string.IsNullOrEmpty(jobName))  //判断字符串是否为空，为空是返回ture
                    {
                        string[] jobNames = jobName.Split(',');
                        if (!string.IsNullOrEmpty(jobNames[0]))
                        {
                            // The comparison is exact and case-sensitive.
                            if (jobNames[0] == printerName)
                                Job.Delete();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception inside the loop ends it, so the remaining jobs are left alone.
                InstallWCore.External.writeLog(e.ToString());
            }
        }
        /********************************************
        更新路径信息,用于卸载
        getOemInfo,更新Oem*.inf
        ********************************************/
        public void getOemInfo()
        {
            try
            {
                if (Directory.Exists(oemPath))//判断文件夹是否存在
                {
                    //oem hash查找
                    DirectoryInfo folder = new DirectoryInfo(oemPath);
                    // This is only a placeholder; the first match overwrites it.
                    DateTime dtFirst = DateTime.Now;
                    foreach (FileInfo file in folder.GetFiles("oem*.inf"))
                    {
                        string fileToRead = oemPath + file.ToString();
                        if (File.Exists(fileToRead))
                        {
                            FileStream InfFile = new FileStream(fileToRead, FileMode.Open, FileAccess.Read);
                            StreamReader _textReader = new StreamReader(InfFile);
                            _textReader.BaseStream.Seek(0, SeekOrigin.Begin);
                            string myText = _textReader.ReadToEnd();
                            // Both sides are uppercased, and "64.INF" is removed from the search
                            // name. For example, "abc64.inf" becomes "ABC", so the 32- and 64-bit
                            // INF names match the same text.
                            if (myText.ToUpper().IndexOf(printSearchName.ToUpper().Replace("64.INF", "")) > 0)
                            {
                                printOemInfName_List.Add(file.ToString());
                                External.writeLog("getOemInfo-find print(list): " + file.ToString());
                                // The first match sets the baseline, and later files replace it
                                // only when strictly newer. For example, files written at 10:00,
                                // 12:00 and 11:00 leave the 12:00 file chosen, and a tie keeps the
                                // earlier one.
                                if (!bPrintFind)//第一次
                                {
                                    printOemInfName = file.ToString();
                                    dtFirst = file.LastWriteTime;
                                    bPrintFind = true;
                                    External.writeLog("getOemInfo-find print: " + printOemInfName);
                                }
                                else if (DateTime.Compare(file.LastWriteTime, dtFirst) > 0)
                                {
                                    printOemInfName = file.ToString();
                                    dtFirst = file.LastWriteTime;
                                    External.writeLog("getOemInfo-find print(update): " + printOemInfName);
                                }
                            }

                            _textReader.Close();
                            InfFile.Close();
                        }
                    }

                    if (bPrintFind)//读取print驱动型号
                    {
                        // The driver model names are read only from the chosen newest file.
                        printOemInf_DriverName = DriverInfo.ReadKeys(Config.infSectionKey, oemPath + printOemInfName);
                        External.writeLog("bPrintFind");
                    }
                }
            }
            catch (Exception e)
            {
                InstallWCore.External.writeLog(e.ToString());
            }
        }

        /********************************************
        更新路径信息,用于卸载
        getFileRepositoryInfo,更新FileRepository路径下的hash*.inf，用于删除
        ********************************************/
        public void getFileRepositoryInfo()
        {
            try
            {
                // This local variable hides the shared field, so this search starts fresh on each
                // call and leaves getLocalInfo unaffected.
                bool bPrintFind = false;
                if (Directory.Exists(driverStoreFileRepository))//判断文件夹是否存在
                {
                    //FileRepository HASH查找
                    DirectoryInfo folder = new DirectoryInfo(driverStoreFileRepository);
                    DateTime dtFirst = DateTime.Now;
                    foreach (DirectoryInfo subDir in folder.GetDirectories())//HASH路径枚举
                    {
                        // The file name must equal printSearchName exactly, with no "64.INF"
                        // stripping.
                        string inf_fullpath = subDir.FullName + "\\" + Config.printSearchName;
                        if (File.Exists(inf_fullpath))
                        {
                            FileInfo tinf = new FileInfo(inf_fullpath);
                            if (!bPrintFind)
                            {
                                printFileRepositoryInfName = subDir.Name;
                                dtFirst = tinf.LastWriteTime;
                                bPrintFind = true;
                                External.writeLog("getRepositoryInfo-find print: " + printFileRepositoryInfName);
                            }
                            else if (DateTime.Compare(tinf.LastWriteTime, dtFirst) > 0)
                            {
                                printFileRepositoryInfName = subDir.Name;
                                dtFirst = tinf.LastWriteTime;
                                External.writeLog("getRepositoryInfo-find print(update): " + printFileRepositoryInfName);
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                InstallWCore.External.writeLog(e.ToString());
            }
        }

        /********************************************
        更新路径信息,用于卸载
        getLocalInfo,本地安装包内所有inf型号
        ********************************************/
        public void getLocalInfo()
        {
            try
            {
                // Scans every INF file in the package folder for both the print and the scan
                // names.
                if (Directory.Exists(localPath))//判断文件夹是否存在
                {
                    DirectoryInfo folder = new DirectoryInfo(localPath);
                    foreach (FileInfo file in folder.GetFiles("*.inf"))
                    {
                        string fileToRead = localPath + file.ToString();
                        if (File.Exists(fileToRead))
                        {
                            FileStream InfFile = new FileStream(fileToRead, FileMode.Open, FileAccess.Read);
                            StreamReader _textReader = new StreamReader(InfFile);
                            _textReader.BaseStream.Seek(0, SeekOrigin.Begin);
                            string myText = _textReader.ReadToEnd();
                            // With no timestamp check, the first file in enumeration order that
                            // matches wins. If getOemInfo already matched, this search is skipped
                            // entirely.
                            if (!bPrintFind)
                            {
                                if (myText.ToUpper().IndexOf(printSearchName.ToUpper().Replace("64.INF", "")) > 0)
                                {
                                    printOemInfName = file.ToString();
                                    bPrintFind = true;
                                }
                            }
                            if (!bScanFind)
                            {
                                // The scan name is matched as given, without removing "64.INF".
                                if (myText.ToUpper().IndexOf(scanSearchName.ToUpper()) > 0)
                                {
                                    scanOemInfName = file.ToString();
                                    bScanFind = true;
                                }
                            }

                            _textReader.Close();
                            InfFile.Close();
                            // The loop stops early once both names are found.
                            if (bPrintFind && bScanFind)
                                break;

                        }
                    }
                    // Runs only when getOemInfo has not already filled the list. The path joins
                    // localPath with printOemInfName, whichever scan set it.
                    if (bPrintFind && printOemInf_DriverName.Count == 0)//读取print驱动型号
                    {
                        printOemInf_DriverName = DriverInfo.ReadKeys(Config.infSectionKey, localPath + printOemInfName);
                    }
                    if (bScanFind && scanOemInf_DriverName.Count == 0)//读取scan驱动型号
                    {
                        scanOemInf_DriverName = DriverInfo.ReadScanInf(Config.infScanSectionKey, localPath + scanOemInfName);
                        // Falls back to the alternate section key only when the first yields
                        // nothing and the alternate is non-empty.
                        if (scanOemInf_DriverName.Count == 0 && Config.infScanSectionKey1.Length > 0)
                        {
                            scanOemInf_DriverName = DriverInfo.ReadScanInf(Config.infScanSectionKey1, localPath + scanOemInfName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                InstallWCore.External.writeLog(e.ToString());
            }
        }

        public List<string> GetPrintList()
        {
            // Both lists are cleared first so that they show only the printers present now.
            ltCurrentPrint.Clear();
            ltCurrentDriver.Clear();
            try
            {
                ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM Win32_Printer");
                foreach (ManagementObject mo in query.Get())
                {
                    // A failure partway through leaves both lists holding only the printers read
                    // so far.
                    ltCurrentPrint.Add(mo["Name"].ToString());
                    ltCurrentDriver.Add(mo["DriverName"].ToString());
                }
            }
            catch (Exception e)
            {
                InstallWCore.External.writeLog(e.ToString());
            }
            // Returns the field itself, so the next call's Clear also empties any list a caller
            // still holds.
            return ltCurrentPrint;
        }

        /// <summary>
        /// Queries WMI afresh and compares full names without regard to case.
        /// </summary>
        public bool CheckInstalledPrint(string printName)
        {
            List<string> ltAllPrint = GetPrintList();
            if (ltAllPrint.Count > 0)
            {
                foreach (string s in ltAllPrint)
                {
                    if (s.ToUpper() == printName.ToUpper())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false without querying WMI when the list is empty. Otherwise it returns true as
        /// soon as any installed driver matches any given name, ignoring case.
        /// </summary>
        public bool CheckInstalledDriver(List<string> printDriverList)
        {
            if (printDriverList.Count > 0)
            {
                GetPrintList();
                if (ltCurrentDriver.Count > 0)
                {
                    foreach (string s in ltCurrentDriver)
                    {
                        foreach (string d in printDriverList)
                        {
                            if (s.ToUpper() == d.ToUpper())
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
