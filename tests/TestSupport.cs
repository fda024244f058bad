using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace iTunesFolderWatch.Tests
{
    /// <summary>
    /// Starts the program as it runs and reads its log.
    /// </summary>
    static class TestSupport
    {
        static readonly string logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ITFW.log");

        public static long LogLength()
        {
            return File.Exists(logFile) ? new FileInfo(logFile).Length : 0;
        }

        /// <summary>
        /// What the log got after offset, once it holds the expected text or 30 seconds passed.
        /// </summary>
        public static string LogSince(long offset, string expected)
        {
            string log = "";
            for (int i = 0; i < 300 && !log.Contains(expected); i++, Thread.Sleep(100))
            {
                using (FileStream stream = new FileStream(logFile, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
                {
                    stream.Seek(offset, SeekOrigin.Begin);
                    log = new StreamReader(stream).ReadToEnd();
                }
            }
            return log;
        }

        /// <summary>
        /// Calls Program.Main in this process and closes its form once it shows.
        /// </summary>
        public static void RunMain()
        {
            EventHandler close = delegate
            {
                foreach (Form form in new ArrayList(Application.OpenForms))
                    form.Close();
            };
            Application.Idle += close;
            typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
            Application.Idle -= close;
        }

        /// <summary>
        /// Starts the built program through a copy of the Mono runtime named like it: Mono names
        /// another process after its executable, so only then does the single-copy check see it.
        /// </summary>
        public static Process StartProgram(string argument)
        {
            string exe = typeof(Program).Assembly.Location;
            string launcher = Path.ChangeExtension(exe, null);
            if (!File.Exists(launcher))
                File.Copy("/proc/self/exe", launcher);
            return Process.Start(new ProcessStartInfo(launcher, "\"" + exe + "\" " + argument) { UseShellExecute = false });
        }

        public static void End(Process process)
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
        }
    }
}
