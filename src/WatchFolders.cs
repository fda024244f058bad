/*
 * Shows the media files in the watched folders that the library lacks and the library's tracks
 * whose files are gone, and adds or removes them through the player. The constructor restores the
 * folder list and the Auto-Add flag from the user's registry key, reads the start-with-Windows
 * state from the Run key, and loads the licence fields from the settings. Load starts one watcher
 * per folder and then scans. Each scan, and each watcher event, adding or removing a folder,
 * adding files or removing dead tracks, goes through ReadLibrary, which rebuilds the shared
 * newFiles and deadTracks lists. The add and remove buttons act on those lists, so they act on
 * what the last scan found.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using iTunesLib;
using MySecurity;

namespace iTunesFolderWatch
{
    /// <summary>
    /// The watch form: lists the media files in the watched folders that the library lacks and
    /// the library's tracks whose files are gone, and adds or removes them through the player.
    /// </summary>
    public partial class WatchFolders : Form
    {
        /// <summary>
        /// Holds the folder list and the Auto-Add flag; GetValue returns null when this key is
        /// absent, so the defaults below apply on a first run.
        /// </summary>
        const string settingsKey = @"HKEY_CURRENT_USER\Software\iTunesFolderWatch";
        /// <summary>
        /// Start with Windows is a value named iTunesFolderWatch under this per-user Run key,
        /// holding the quoted executable path.
        /// </summary>
        const string runKey = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// The file's extension is lower-cased before lookup, so entries must stay lower case;
        /// Song.MP3 matches .mp3.
        /// </summary>
        static readonly string[] mediaExtensions = { ".mp3", ".m4a", ".m4b", ".m4p", ".m4v", ".mp4", ".mov", ".aac", ".aif", ".aiff", ".wav" };

        /// <summary>
        /// Filled by each ReadLibrary and read by AddNewFiles, so it holds what the last scan
        /// found.
        /// </summary>
        ArrayList newFiles = new ArrayList();
        /// <summary>
        /// Rows from the parser, read by position: 2, 4 and 0 fill the Artist, Name and Path
        /// columns, and 1 is the track ID matched when removing. Null until the first ReadLibrary.
        /// </summary>
        ArrayList deadTracks;

        public WatchFolders()
        {
            InitializeComponent();
            Text = "iTunes Folder Watch " + Program.Version + (Program.Beta ? " (Beta)" : "") + (Program.Licenced ? "" : " (Unlicensed)");
            if (Program.Mode == "Background")
                WindowState = FormWindowState.Minimized;

            // The folders are stored as a multi-string value, which GetValue returns as string[];
            // a missing value or any other type leaves the list empty.
            string[] folders = Registry.GetValue(settingsKey, "Folders", null) as string[];
            if (folders != null)
                lstFolders.Items.AddRange(folders);
            // The flag is stored as bool text, so only the exact string True ticks the box.
            chkAutoAdd.Checked = (Convert.ToString(Registry.GetValue(settingsKey, "AutoAdd", "False")) == "True");
            // Ticked whenever the Run value exists and is not empty, whatever path it holds.
            chkStartWithWindows.Checked = (Convert.ToString(Registry.GetValue(runKey, "iTunesFolderWatch", "")) != "");
            // The handlers are attached only after the boxes are set, so restoring the state does
            // not write it straight back to the registry.
            chkAutoAdd.CheckedChanged += new EventHandler(chkAutoAdd_CheckedChanged);
            chkStartWithWindows.CheckedChanged += new EventHandler(chkStartWithWindows_CheckedChanged);

            txtEmail.Text = Properties.Settings.Default.email;
            txtLicenceKey.Text = Properties.Settings.Default.LicenceKey;
            txtFingerPrint.Text = new MachineInfo().FingerPrint();
        }

        private void WatchFolders_Load(object sender, EventArgs e)
        {
            // The watchers raise events on this form's thread, so a file created during the first
            // scan is handled after that scan finishes, by a further scan.
            Watch();
            Scan();
        }

        /// <summary>
        /// Reads the library and lists the new files; with Auto-Add ticked a licensed copy adds
        /// them at once.
        /// </summary>
        private void Scan()
        {
            ReadLibrary();
            if (chkAutoAdd.Checked && (newFiles.Count > 0))
            {
                // An unlicensed copy only lists the files, and the note is appended to the status
                // line that ReadLibrary has just written.
                if (Program.Licenced)
                {
                    Program.DoDebug("Auto-add " + newFiles.Count + " files");
                    AddNewFiles();
                    // Rereading takes the added files off the new list and updates the counts.
                    ReadLibrary();
                }
                else
                    lblStatus.Text += " - auto-add needs a licence";
            }
        }

        private void ReadLibrary()
        {
            // All three lists are cleared first, so each scan replaces its results rather than
            // adding to them.
            newFiles.Clear();
            lstNewFiles.Items.Clear();
            lstDeadTracks.Items.Clear();

            // Without a library every media file is new; the parser's message stands in the
            // status line in place of the library's figures.
            LibraryParser parser = new LibraryParser(LibraryParser.getDefaultLibraryLocation());
            string status = null;
            try
            {
                parser.ParseLibrary(true);
            }
            catch (Exception e)
            {
                status = e.Message;
            }

            deadTracks = parser._deadTracks;
            foreach (object[] bits in deadTracks)
                lstDeadTracks.Items.Add(new ListViewItem(new string[] { (string)bits[2], (string)bits[4], (string)bits[0] }));

            foreach (string folder in lstFolders.Items)
            {
                try
                {
                    // AllDirectories walks every subfolder; a missing or unreadable folder throws,
                    // is logged below and contributes no files, while the other folders are still
                    // scanned.
                    foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                    {
                        // The library is matched by the hash code of the lower-cased path, so
                        // C:\Music\A.mp3 and c:\music\a.MP3 count as one file.
                        if ((Array.IndexOf(mediaExtensions, Path.GetExtension(file).ToLower()) >= 0) && !parser._tracksbyFile.ContainsKey(file.ToLower().GetHashCode()))
                        {
                            Program.DoDiagnostic("New file: " + file);
                            newFiles.Add(file);
                            lstNewFiles.Items.Add(file);
                        }
                    }
                }
                catch (Exception e)
                {
                    Program.DoDebug("Scan " + folder + ": " + e.Message);
                }
            }

            // For example, 120 tracks with 3 of them dead and 5 new files give "120 tracks in" the
            // music folder, then ", 3 dead, 5 new".
            if (status == null)
                status = parser.total + " tracks in " + parser.MusicFolder + ", " + deadTracks.Count + " dead";
            lblStatus.Text = status + ", " + newFiles.Count + " new";
            // The start-up tests wait for this Scan: log line.
            Program.DoDebug("Scan: " + lblStatus.Text);
        }

        private void AddNewFiles()
        {
            // Files are handed to the player one at a time; if one add throws, the later files are
            // not added and the caller's rescan does not run.
            iTunesAppClass itunes = new iTunesAppClass();
            foreach (string file in newFiles)
            {
                Program.DoDiagnostic("Add: " + file);
                itunes.LibraryPlaylist.AddFile(file);
            }
        }

        /// <summary>
        /// One watcher a folder, subfolders included, disposed with the form; a created file
        /// starts a scan on the form's thread.
        /// </summary>
        private void Watch()
        {
            // Disposing the old container disposes its watchers, so a removed folder stops being
            // watched; the form's Dispose releases the last set.
            if (components != null)
                components.Dispose();
            components = new Container();
            foreach (string folder in lstFolders.Items)
            {
                // A missing folder gets no watcher, but ReadLibrary still tries it and logs the
                // failure.
                if (!Directory.Exists(folder))
                    continue;
                FileSystemWatcher watcher = new FileSystemWatcher(folder);
                watcher.IncludeSubdirectories = true;
                watcher.SynchronizingObject = this;
                watcher.Created += new FileSystemEventHandler(watcher_Created);
                watcher.EnableRaisingEvents = true;
                components.Add(watcher);
            }
        }

        private void watcher_Created(object sender, FileSystemEventArgs e)
        {
            Program.DoDiagnostic("Created: " + e.FullPath);
            // Every created file of any type starts a full rescan, so copying ten files runs ten
            // scans.
            Scan();
        }

        private void FoldersChanged()
        {
            // Saved as a multi-string value, which is the form the constructor reads back.
            string[] folders = new string[lstFolders.Items.Count];
            lstFolders.Items.CopyTo(folders, 0);
            Registry.SetValue(settingsKey, "Folders", folders, RegistryValueKind.MultiString);
            Watch();
            Scan();
        }

        private void btnAddFolder_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            // Contains compares the exact text, so the same path is not added twice, but the same
            // folder spelled with different case is.
            if ((dialog.ShowDialog(this) == DialogResult.OK) && !lstFolders.Items.Contains(dialog.SelectedPath))
            {
                lstFolders.Items.Add(dialog.SelectedPath);
                FoldersChanged();
            }
        }

        private void btnRemoveFolder_Click(object sender, EventArgs e)
        {
            if (lstFolders.SelectedItem != null)
            {
                lstFolders.Items.Remove(lstFolders.SelectedItem);
                FoldersChanged();
            }
        }

        private void btnAddFiles_Click(object sender, EventArgs e)
        {
            AddNewFiles();
            Scan();
        }

        private void btnRemoveDead_Click(object sender, EventArgs e)
        {
            // ArrayList.Contains compares boxed values, so an ID only matches TrackDatabaseID if
            // the parser stored it as an int.
            ArrayList deadIds = new ArrayList();
            foreach (object[] bits in deadTracks)
            {
                Program.DoDiagnostic("Remove: " + bits[0]);
                deadIds.Add(bits[1]);
            }
            foreach (IITTrack track in new iTunesAppClass().LibraryPlaylist.Tracks)
            {
                if (deadIds.Contains(track.TrackDatabaseID))
                    track.Delete();
            }
            Scan();
        }

        private void chkAutoAdd_CheckedChanged(object sender, EventArgs e)
        {
            // Written as True or False, the text the constructor compares against.
            Registry.SetValue(settingsKey, "AutoAdd", chkAutoAdd.Checked.ToString());
        }

        private void chkStartWithWindows_CheckedChanged(object sender, EventArgs e)
        {
            // The quotes keep a path containing spaces in one piece when Windows runs it.
            if (chkStartWithWindows.Checked)
                Registry.SetValue(runKey, "iTunesFolderWatch", "\"" + Application.ExecutablePath + "\"");
            else
            {
                // A missing Run key is skipped, and passing false to DeleteValue means an already
                // absent value does not throw.
                using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true))
                {
                    if (run != null)
                        run.DeleteValue("iTunesFolderWatch", false);
                }
            }
        }

        private void btnRegister_Click(object sender, EventArgs e)
        {
            if (txtEmail.Text.Trim() == "")
            {
                lblStatus.Text = "Please enter the email address the licence was issued to.";
                return;
            }
            // The key is not checked here; the saved values are only read by a later start, as the
            // status text says.
            Properties.Settings.Default.email = txtEmail.Text.Trim();
            Properties.Settings.Default.LicenceKey = txtLicenceKey.Text.Trim();
            Properties.Settings.Default.Save();
            lblStatus.Text = "Registration saved; it is checked at the next start.";
        }
    }
}
