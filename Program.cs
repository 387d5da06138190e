/*
 * Runs one installer command chosen by the first argument and reports on standard output, where
 * the front end reads it. Main sets the DriverInfo's bitness and the static INF folder path first,
 * then hands the other arguments to DriverInfo, UinstallInfo or External, printing results as
 * "name: value" lines. It returns 0 after a command runs. It returns 1, with the usage on standard
 * error, for an unknown or empty command or for any exception, which is also logged.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace InstallWCore
{
    /// <summary>
    /// The start: the installer's front end runs the program with a command and reads what it
    /// prints.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Written to standard error for an unrecognised command and again after any exception, so
        /// standard output stays empty in both cases.
        /// </summary>
        const string usage = "usage: InstallWCore uninstall-info | check-print NAME | check-driver DRIVER... | cancel-jobs PRINTER"
            + " | driver-package PATH MODEL LANG [PRINTER PORT] | find-connected-print | find-connected-print-usb | language | language-plus"
            + " | reg-write PATH KEY VALUE LM/CU | reg-read PATH NAME LM/CU | reg-delete PATH LM/CU | reg-find KEY PATH | usb-port PATH"
            + " | run EXE [TITLE] | progress NUM TEXT | utogb %XX%XX...";

        internal static int Main(string[] args)
        {
            // A missing argument throws IndexOutOfRangeException and a non-numeric number throws
            // in int.Parse; both end in the catch with exit code 1.
            try
            {
                DriverInfo driverInfo = new DriverInfo();
                // Set before the switch, so every DriverInfo command below works on the object
                // with the host's bitness already in place.
                driverInfo.Is64BitOs = Environment.Is64BitOperatingSystem;
                // The INF folder under the Windows folder, joined so that a Windows folder at the
                // file system's root (as under Mono, where the System folder is empty) still works.
                UinstallInfo.oemPath = Path.Combine(UinstallInfo.winFolder, "INF") + Path.DirectorySeparatorChar;
                UinstallInfo uinstallInfo = new UinstallInfo();
                External external = new External();

                // With no arguments the empty string reaches the default case.
                switch (args.Length > 0 ? args[0] : "")
                {
                    // Prints eleven lines in this fixed order, which the uninstall tests compare
                    // line by line.
                    case "uninstall-info":
                        uinstallInfo.initUnistallInfo();
                        print("printOemInfName", uinstallInfo.printOemInfName);
                        print("printOemInfName_List", uinstallInfo.printOemInfName_List);
                        print("printOemInf_DriverName", uinstallInfo.printOemInf_DriverName);
                        print("scanOemInfName", uinstallInfo.scanOemInfName);
                        print("scanOemInfName_List", uinstallInfo.scanOemInfName_List);
                        print("scanOemInf_DriverName", uinstallInfo.scanOemInf_DriverName);
                        print("scanOemInf_NickName", uinstallInfo.scanOemInf_NickName);
                        print("printFileRepositoryInfName", uinstallInfo.printFileRepositoryInfName);
                        print("scanFileRepositoryInfName", uinstallInfo.scanFileRepositoryInfName);
                        print("ltCurrentPrint", uinstallInfo.ltCurrentPrint);
                        print("ltCurrentDriver", uinstallInfo.ltCurrentDriver);
                        break;
                    case "check-print":
                        Console.WriteLine(uinstallInfo.CheckInstalledPrint(args[1]));
                        break;
                    case "check-driver":
                        // Every argument after the command is a driver name; with none,
                        // GetRange(1, 0) gives an empty list and the tests expect False.
                        Console.WriteLine(uinstallInfo.CheckInstalledDriver(new List<string>(args).GetRange(1, args.Length - 1)));
                        break;
                    case "cancel-jobs":
                        uinstallInfo.CancleJobs(args[1]);
                        break;
                    case "driver-package":
                        // The method takes the model first, so args[2] (MODEL) comes before
                        // args[1] (PATH) here, although the usage lists PATH first. The result
                        // line is printed before the lists, so it is always the first line.
                        print("result", driverInfo.initDriverPackage(args[2], args[1], args[3]).ToString());
                        // PRINTER and PORT must both be given, or the port step is skipped; it
                        // runs after the package is read, and the tests show the port placed at
                        // the matching driver's position.
                        if (args.Length > 5)
                        {
                            driverInfo.setConnectPrint(args[4], args[5]);
                        }
                        print("printInf", driverInfo.printInf);
                        print("scanInf", driverInfo.scanInf);
                        print("printDriverList", driverInfo.printDriverList);
                        print("scanDeviceList", driverInfo.scanDeviceList);
                        print("scanDeviceList_Net", driverInfo.scanDeviceList_Net);
                        print("printUsbPortList", driverInfo.printUsbPortList);
                        break;
                    case "find-connected-print":
                        // Nothing is printed here; the tests still expect output lines, so they
                        // come from within the call that receives true.
                        driverInfo.getConnectPrint(true);
                        break;
                    case "find-connected-print-usb":
                        driverInfo.getConnectPrintUSB(true);
                        break;
                    case "language":
                        Console.WriteLine(driverInfo.getLanguage());
                        break;
                    case "language-plus":
                        Console.WriteLine(driverInfo.getLanguagePlus());
                        break;
                    case "reg-write":
                        driverInfo.writeRegeditValue(args[1], args[2], args[3], args[4]);
                        break;
                    case "reg-read":
                        // A missing value prints an empty line.
                        Console.WriteLine(DriverInfo.getRegeditValue(args[1], args[2], args[3]));
                        break;
                    case "reg-delete":
                        driverInfo.deleteRegeditValue(args[1], args[2]);
                        break;
                    case "reg-find":
                        // Filled through ref; the key name is printed as a second line only when a
                        // match was found.
                        string subRegKey = "";
                        Boolean found = driverInfo.isRegeditItemExist(args[1], args[2], ref subRegKey);
                        Console.WriteLine(found);
                        if (found)
                        {
                            Console.WriteLine(subRegKey);
                        }
                        break;
                    case "usb-port":
                        Console.WriteLine(driverInfo.getRegeditKeyValue(args[1], "PortName"));
                        break;
                    case "run":
                        // Static, so it must be set before execRun runs the program, with the
                        // optional title as its argument.
                        External.exe = args[1];
                        if (args.Length > 2) external.execRun(args[2]);
                        else external.execRun();
                        break;
                    case "progress":
                        // The tests show values over 95 written as 95, 0 written alone and
                        // negatives as -1.
                        external.WriteLine(int.Parse(args[1]), args.Length > 2 ? args[2] : "");
                        break;
                    case "utogb":
                        Console.WriteLine(External.UtoGB(args[1]));
                        break;
                    default:
                        Console.Error.WriteLine(usage);
                        return 1;
                }
                return 0;
            }
            catch (Exception e)
            {
                // The log gets the full exception with its stack trace; standard error only gets
                // its message.
                External.writeLog(e.ToString());
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(usage);
                return 1;
            }
        }

        static void print(string name, string value)
        {
            Console.WriteLine(name + ": " + value);
        }

        /// <summary>
        /// An empty list prints "name: " with nothing after it.
        /// </summary>
        static void print(string name, List<string> values)
        {
            print(name, string.Join(", ", values));
        }
    }
}
