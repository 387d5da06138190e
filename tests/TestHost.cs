using System;
using System.IO;
using Microsoft.Win32;

namespace InstallWCore.Tests
{
    /// <summary>
    /// A fresh host for each test: a Windows folder (INF folder and driver store), a folder beside
    /// the program for local INF files, WMI data and a USB device list, all under one temporary
    /// folder; the registry keys the tests write are removed again.
    /// </summary>
    public class TestHost : IDisposable
    {
        public static readonly string root = Path.Combine(Path.GetTempPath(), "InstallWCoreTests");
        public static readonly string winFolder = Path.Combine(root, "win");
        public static readonly string store = Path.Combine(winFolder, "system32", "DriverStore", "FileRepository");

        static TestHost()
        {
            // Read once, when UinstallInfo is first used.
            Environment.SetEnvironmentVariable("SystemRoot", winFolder);
        }

        public TestHost()
        {
            if (Directory.Exists(root)) Directory.Delete(root, true);
            Directory.CreateDirectory(Path.Combine(root, "local"));
            Environment.SetEnvironmentVariable("WMI_DATA", Path.Combine(root, "wmi"));
            Environment.SetEnvironmentVariable("USB_DEVICES", Path.Combine(root, "usb.txt"));
            UinstallInfo.winFolder = winFolder;
            UinstallInfo.oemPath = Path.Combine(winFolder, "INF") + "/";
            UinstallInfo.localPath = Path.Combine(root, "local") + "/";
        }

        /// <summary>
        /// Writes a file under the temporary folder and returns its full path.
        /// </summary>
        public static string Write(string path, string text, int daysOld = 0)
        {
            path = Path.Combine(root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            File.SetLastWriteTime(path, DateTime.Now.AddDays(-daysOld));
            return path;
        }

        /// <summary>
        /// Runs the program with a command and returns what it prints, one entry a line.
        /// </summary>
        public static string[] Run(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Program.Main(args);
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\InstallW", false);
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\InstallW", false);
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\WOW6432Node\\InstallW", false);
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\InstallWTest", false);
        }
    }
}
