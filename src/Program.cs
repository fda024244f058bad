/*
 * Decides at startup whether the folder-watching application runs licensed, then starts its main
 * form. Main reads the stored email and key from user settings, falling back to the registry, and
 * compares the key with values computed from the email and from the machine. It then applies a
 * beta window, an embedded blacklist and, on some runs, an online list that also carries the
 * latest version number. The outcome is kept in public static fields, and each step is logged
 * through DoDebug, which appends to a log file and writes a session header on its first successful
 * call.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using MySecurity;
using Microsoft.Win32;
using CustomControlLibrary;

namespace iTunesFolderWatch
{
    static class Program
    {
        /// <summary>
        /// Set to "Foreground" only when the first argument is "foreground"; this changes how often
        /// the online list is fetched and whether dialogs are shown.
        /// </summary>
        public static string Mode = "Background";
        /// <summary>
        /// Version is written to the log header and compared as a plain string with the version
        /// from the online list.
        /// </summary>
        public static string LicenceKey, Email, Version = "2.1.08";
        public static bool Licenced = false;
        /// <summary>
        /// Cutoff for running unlicensed as a beta; Main allows one extra day after it.
        /// </summary>
        public static DateTime betaExpiry = new DateTime(2011, 08, 24);
        public static bool Beta = false;
        public static string bannedList = "";
        public static DateTime StartTime = DateTime.Now;
        public static bool DiagnosticsMode = false;
        public static string debugFolder = "";
        /// <summary>
        /// Because this starts true, Main always sets debugFile before the first DoDebug call that
        /// gets past the uninstall branch.
        /// </summary>
        public static bool debugMode = true;
        static FileInfo debugFile;
        static DateTime lastDT = DateTime.Now;
        /// <summary>
        /// Stays false until a header and line have been written, so the header is retried if an
        /// earlier write failed.
        /// </summary>
        static bool debugged = false;
        static private TimeSpan diff;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] argv)
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // hack for running an uninstaller
                if ((argv.Length > 0) && argv[0].ToLower().StartsWith("/u="))
                {
                    // An argument such as "/u={guid}" gives the text after the first '=', which is
                    // passed to msiexec with /x to uninstall and /qr for a reduced UI.
                    string guid = argv[0].Split('=')[1];
                    string windir = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    ProcessStartInfo psi = new ProcessStartInfo(windir + @"\msiexec.exe", "/x " + guid + " /qr");
                    Process.Start(psi);
                    return;
                }

                if (debugMode)
                {
                    debugFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    debugFile = new FileInfo(Path.Combine(debugFolder, "ITFW.log"));
                }

                if ((argv.Length > 0) && (argv[0].ToLower() == "foreground"))
                    Mode = "Foreground";

                // check the registry for a licence key
                DoDebug("Get Licence Key");
                try
                {
                    // Upgrade pulls values saved by an earlier build's settings store; clearing
                    // and saving the flag makes this happen only once.
                    if (Properties.Settings.Default.UpgradeSettings)
                    {
                        DoDebug("* Upgrade settings");
                        Properties.Settings.Default.Upgrade();
                        Properties.Settings.Default.UpgradeSettings = false;
                        Properties.Settings.Default.Save();
                    }

                    Email = Properties.Settings.Default.email.ToLower();
                    LicenceKey = Properties.Settings.Default.LicenceKey;

                    DoDebug("Email: " + Email);
                    // Only whether a key exists is logged, never the key itself.
                    DoDebug("Key: " + (String.IsNullOrEmpty(LicenceKey) ? "<none>" : "<set>"));

                    if (LicenceKey == "")
                    {
                        // 2.0.7 reset
                        try
                        {
                            // Registry.GetValue returns null when the key itself is missing, so
                            // ToString throws and the catch below tries to create it.
                            LicenceKey = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\iTunesFolderWatch", "LicenceKey", "").ToString();
                        }
                        catch
                        {
                            // can't read
                            try
                            {
                                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\iTunesFolderWatch", "LicenceKey", "");
                            }
                            catch
                            {
                                // not able to write either, so permissions don't allow the check to work on this os
                            }
                        }
                    }

                    // work out what the encryption of the current email address would be
                    MachineInfo mi = new MachineInfo();
                    // A key is accepted in four forms: the email or the machine fingerprint, each
                    // encrypted with either of the two second arguments used here.
                    string newkey = Encryption.Encrypt(Email, "");
                    string newkeyNew = Encryption.Encrypt(Email, "iTFW");
                    if (LicenceKey == newkey || LicenceKey == newkeyNew || LicenceKey == Encryption.Encrypt(mi.FingerPrint(), "iTFW") || LicenceKey == Encryption.Encrypt(mi.FingerPrint(), ""))
                        Licenced = true;
                }
                catch (Exception e)
                {
                    DoDebug("Exception in License Check: ");
                    DoDebug(e.Message);
                    DoDebug(e.StackTrace);
                }

                // check beta status
                if (!Licenced)
                {
                    // Adding a day keeps the whole expiry day inside the beta window; within it an
                    // unlicensed copy runs with Beta and Licenced both set.
                    if (DateTime.Now > betaExpiry.AddDays(1))
                    {
                        DoDebug("Unlicensed and past beta expiry");
                        Licenced = false;
                    }
                    else
                    {
                        DoDebug("Unlicensed but before beta expiry");
                        Beta = true;
                        Licenced = true;
                    }
                }
                else
                    DoDebug("Fully licensed");

                // load the banned email list (offline)
                try
                {
                    DoDebug("Get blacklist");
                    Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
                    // Embedded resource names join the assembly name, folder and file name with
                    // dots, so this finds vbl.txt under the HTML folder.
                    string file = string.Format("{0}.{1}.{2}", thisExe.GetName().Name, "HTML", "vbl.txt");
                    Stream stream = thisExe.GetManifestResourceStream(file);
                    // If the resource is missing, the null stream makes StreamReader throw; the
                    // catch logs it and bannedList stays empty, which skips the offline check.
                    using (StreamReader reader = new StreamReader(stream)) bannedList += reader.ReadToEnd();
                    DoDebug("Got blacklist");
                }
                catch (Exception e)
                {
                    DoDebug(e.Message);
                }

                if ((Licenced == true) && (bannedList != "") && (Email.Trim() != "") && (bannedList.ToLower().Contains('|' + Email.ToLower().Trim() + '|')))
                {
                    DoDebug("Banned email address (offline check): " + Email);
                    Licenced = false;
                    // Overwriting the saved key with a marker means the key comparison fails on
                    // every later start as well.
                    LicenceKey = "BANNED1";
                    Properties.Settings.Default.LicenceKey = "BANNED1";
                    Properties.Settings.Default.Save();
                }


                // online check
                if ((Licenced == true) && (Email.Trim() != ""))
                {
                    Random random = new Random(DateTime.Now.Millisecond);
                    // Next(7) gives 0 to 6: in the foreground only 2 triggers the fetch (1 in 7
                    // runs), in the background 2 to 6 do (5 in 7 runs).
                    int option = random.Next(7);
                    if ((option == 2) || ((Mode == "Background") && (option > 2)))
                    {

                        DoDebug("Check blacklist");
                        string res = "";
                        string updatecheck = WebStuff.GetWebContent("http://updates.example/vbl.txt", out res);
                        // The same '|'-delimited match as the offline check, applied to the
                        // downloaded text.
                        if ((updatecheck != "") && (updatecheck.ToLower().Contains('|' + Email.ToLower().Trim() + '|')))
                        {
                            DoDebug("Banned email address (online check): " + Email);
                            Licenced = false;
                            LicenceKey = "BANNED2";
                            Properties.Settings.Default.LicenceKey = "BANNED2";
                            Properties.Settings.Default.Save();
                        }

                        if ((Mode == "Foreground") && (updatecheck.Contains("|")))
                        {
                            DoDebug("Check Version");
                            // The version is taken from the first '|' field of the online list; a
                            // response without '|', such as an error page, is not checked.
                            string latestv = updatecheck.Split('|')[1];
                            DoDebug("current " + Version + " latest " + latestv);
                            // CompareTo compares the strings character by character, e.g. "2.1.08"
                            // against "2.1.10" differs at '0' versus '1', so it is lower and the
                            // upgrade prompt appears.
                            if ((!String.IsNullOrEmpty(latestv)) && (Version.CompareTo(latestv) < 0))
                            {
                                DialogResult dr = MessageBox.Show("A new version (" + latestv + ") of iTunes Folder Watch is now available.\n\nDo you want to go to the download page ?", "iTunes Folder Watch - Upgrade Advice", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                                if (dr == DialogResult.Yes)
                                {
                                    System.Diagnostics.Process.Start("http://updates.example/itfw.html");
                                }
                            }
                        }
                    }
                }

                // An empty email always ends unlicensed, even inside the beta window, because this
                // runs after all other checks.
                if (Email.Trim() == "")
                {
                    DoDebug("No email");
                    Licenced = false;
                }

                DoDebug("Check Process");
                // The list includes this process, so more than one entry means another copy is
                // already running.
                bool already = Process.GetProcessesByName("iTunesFolderWatch").Length > 1;
                if (already)
                {
                    DoDebug(". already running");
                    // In the background a duplicate exits silently; only the foreground mode shows
                    // a message.
                    if (Mode == "Foreground")
                    {
                        DoDebug("ABORT: iTunesFolderWatch is already running");
                        MessageBox.Show("iTunesFolderWatch is already running", "Already Running");

                    }
                    return;
                }

                DoDebug("RUN");
                Application.Run(new WatchFolders());
            }
            catch (Exception e)
            {
                DoDebug("EXCEPTION in startup:");
                DoDebug(e.Message);
                DoDebug(e.StackTrace);
                if (e.InnerException != null)
                {
                    DoDebug(e.InnerException.Message);
                    DoDebug(e.InnerException.StackTrace);

                }
                // After logging, the exception still leaves Main, so a startup failure ends the
                // process.
                throw (e);
            }
        }

        /// <summary>
        /// Returns the wall-clock time plus the gap since the previous call: 0 ms gives a blank
        /// bracket, 7 ms gives "[   .007] ", and 1.5 s gives "[001.500] ". It also moves lastDT
        /// forward, so each call measures only from the last log line.
        /// </summary>
        static string debugPrefix()
        {
            DateTime current = DateTime.Now;
            diff = current.Subtract(lastDT);
            lastDT = current;
            string elapsed;
            if (diff.TotalMilliseconds == 0)
                elapsed = "[       ] ";
            else if ((diff.TotalMilliseconds <= 20))
                elapsed = "[   ." + diff.TotalMilliseconds.ToString("000") + "] ";
            else
                elapsed = "[" + diff.TotalSeconds.ToString("000.000") + "] ";

            return current.ToLongTimeString() + " " + elapsed;
        }

        /// <summary>
        /// Appends one line to the log; the outer catch swallows every failure, so logging can
        /// never stop the caller.
        /// </summary>
        public static void DoDebug(string txt)
        {
            try
            {
                if (debugMode)
                {
                    StreamWriter f = debugFile.AppendText();
                    try
                    {
                        if (debugged == false)
                        {
                            f.WriteLine("===================== iTunes Folder Watch ========================");
                            f.WriteLine("Version " + Version);
                            f.WriteLine("Session Started " + StartTime.ToLongDateString() + " " + StartTime.ToLongTimeString());
                            f.WriteLine("Mode = " + Mode);
                            // A non-empty value under the user's Run key is reported as auto-start
                            // being on.
                            string exe = Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run", "iTunesFolderWatch", "").ToString();
                            bool autoStart = (exe != "");
                            f.WriteLine("Auto-Start = " + autoStart.ToString());
                            f.WriteLine("Auto-Add = " + Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\iTunesFolderWatch", "AutoAdd", "false").ToString());
                            f.WriteLine("==================================================================");
                        }
                        f.WriteLine(debugPrefix() + txt);
                    }
                    finally
                    {
                        // A header line can throw, so the file is closed either way.
                        f.Close();
                    }
                    // Reached only when the writes above succeeded, so the header is not repeated
                    // within a session.
                    debugged = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// Logs only when DiagnosticsMode is set, and then also only if debugMode is true, because
        /// DoDebug checks that itself.
        /// </summary>
        public static void DoDiagnostic(string txt)
        {
            if (DiagnosticsMode == true)
                DoDebug(txt);
        }
    }
}
