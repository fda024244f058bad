/*
 * Checks start-up through the program's debug log. Each test records the log length, starts the
 * program as a process or runs its main path in-process, then reads the log from that offset until
 * a marker line appears. The cases are foreground and background starts that reach the form's
 * first scan, the licence check with a wrong key, a key taken from the machine registry and an
 * empty email, the one-time settings upgrade, and a second copy. Settings and registry values
 * written here stay in place for later tests and runs.
 */
using System.Diagnostics;
using Microsoft.Win32;
using iTunesFolderWatch.Properties;
using Xunit;

namespace iTunesFolderWatch.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void ForegroundAndBackgroundStartsRunTheWatchForm()
        {
            foreach (string mode in new string[] { "Foreground", "Background" })
            {
                // Starting from the recorded offset means only lines written by this start are
                // searched.
                long offset = TestSupport.LogLength();
                // Only Foreground passes the foreground argument; no argument must produce Mode =
                // Background.
                Process program = TestSupport.StartProgram(mode == "Foreground" ? "foreground" : "");
                string log = TestSupport.LogSince(offset, "Scan: ");
                TestSupport.End(program);
                // Every marker must be logged before the reading stops at the first Scan: line.
                foreach (string line in new string[] { "Version " + Program.Version, "Mode = " + mode, "Auto-Start = ", "Auto-Add = ", "Got blacklist", "RUN", "Scan: " })
                    Assert.Contains(line, log);
            }
        }

        [Fact]
        public void LicenceCheckRefusesWrongKeysAndEmptyEmail()
        {
            Settings.Default.email = "someone@example.com";
            Settings.Default.LicenceKey = "NOT-A-KEY";
            Settings.Default.Save();
            long offset = TestSupport.LogLength();
            TestSupport.RunMain();
            Assert.False(Program.Licenced);
            // The expected line also requires an unlicensed start to report the beta as expired.
            Assert.Contains("Unlicensed and past beta expiry", TestSupport.LogSince(offset, "RUN"));

            // an empty key in the settings is read from the machine's registry
            Settings.Default.LicenceKey = "";
            Settings.Default.Save();
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\iTunesFolderWatch", "LicenceKey", "MACHINE-KEY");
            TestSupport.RunMain();
            // The machine value is cleared before the asserts, so a failing assert does not leave
            // it set.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\iTunesFolderWatch", "LicenceKey", "");
            Assert.Equal("MACHINE-KEY", Program.LicenceKey);
            Assert.False(Program.Licenced);

            Settings.Default.email = "";
            Settings.Default.Save();
            offset = TestSupport.LogLength();
            TestSupport.RunMain();
            Assert.Contains("No email", TestSupport.LogSince(offset, "RUN"));
        }

        [Fact]
        public void UpgradeRunsOnceAndSavesTheFlag()
        {
            Settings.Default.UpgradeSettings = true;
            Settings.Default.Save();
            long offset = TestSupport.LogLength();
            TestSupport.RunMain();
            Assert.Contains("* Upgrade settings", TestSupport.LogSince(offset, "RUN"));
            // Reload reads the stored value, so this proves the program saved false rather than
            // only changing it in memory.
            Settings.Default.Reload();
            Assert.False(Settings.Default.UpgradeSettings);
        }

        [Fact]
        public void SecondCopyExitsOrSaysItIsRunning()
        {
            long offset = TestSupport.LogLength();
            Process first = TestSupport.StartProgram("");
            // Waiting for RUN ensures the first copy is running before the second one starts.
            TestSupport.LogSince(offset, "RUN");
            try
            {
                offset = TestSupport.LogLength();
                // A second background copy must exit by itself within 30 seconds; the foreground
                // one below logs ABORT and is then ended by the test.
                Assert.True(TestSupport.StartProgram("").WaitForExit(30000));
                Assert.Contains(". already running", TestSupport.LogSince(offset, ". already running"));

                offset = TestSupport.LogLength();
                Process foreground = TestSupport.StartProgram("foreground");
                string log = TestSupport.LogSince(offset, "ABORT");
                TestSupport.End(foreground);
                Assert.Contains("ABORT: iTunesFolderWatch is already running", log);
            }
            finally
            {
                // The first copy is ended even when an assert fails, so later tests do not find it
                // running.
                TestSupport.End(first);
            }
        }
    }
}
