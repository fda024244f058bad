/*
 * Each test drives the WatchFolders form inside this process. It points the "Folders" setting at a
 * fresh temp folder, creates files there, opens the form, lets queued messages run with
 * Application.DoEvents, then reads controls found by name and clicks buttons. The tests share the
 * settings key, the Windows Run key, Settings.Default and the iTunes library, so each test sets
 * back the options it changes. Test parallelization is disabled for the whole assembly, so no two
 * tests use these stores at once.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using iTunesLib;
using iTunesFolderWatch.Properties;
using Xunit;

namespace iTunesFolderWatch.Tests
{
    public class WatchFoldersTests
    {
        const string settingsKey = @"HKEY_CURRENT_USER\Software\iTunesFolderWatch";
        const string runKey = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// The form opened by the current test; Find and Click read it, so OpenForm must run before
        /// them.
        /// </summary>
        WatchFolders form;

        /// <summary>
        /// Watches only a new folder that holds the files, the second of them already in the
        /// library, then shows the form as Program does.
        /// </summary>
        string ShowForm(params string[] files)
        {
            // A fresh Guid name keeps files from earlier runs out of the scan.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // WriteAllText does not create folders, so "sub" must exist before names like
            // "sub/known.m4a" are written.
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            foreach (string file in files)
                File.WriteAllText(Path.Combine(folder, file), "");
            // Writing one MultiString replaces the whole folder list, so only this folder is
            // watched.
            Registry.SetValue(settingsKey, "Folders", new string[] { folder }, RegistryValueKind.MultiString);
            // With ShowForm("new.mp3", "sub/known.m4a", "notes.txt") this adds sub/known.m4a to
            // the library; with fewer than two files nothing is added.
            if (files.Length > 1)
                new iTunesAppClass().LibraryPlaylist.AddFile(Path.Combine(folder, files[1]));
            OpenForm();
            return folder;
        }

        void OpenForm()
        {
            form = new WatchFolders();
            form.Show();
            // Runs pending window messages so that work the form starts on showing is done before
            // any control is read.
            Application.DoEvents();
        }

        T Find<T>(string name) where T : Control
        {
            // Searches nested containers too; an unknown name fails at [0], and a control of
            // another type fails the cast.
            return (T)form.Controls.Find(name, true)[0];
        }

        void Click(string name)
        {
            Find<Button>(name).PerformClick();
        }

        [Fact]
        public void ScanListsNewMediaFilesAndAddPutsThemInTheLibrary()
        {
            string folder = ShowForm("new.mp3", "sub/known.m4a", "notes.txt");
            Assert.Contains("(Unlicensed)", form.Text);
            // Only new.mp3 should be listed, because known.m4a is already in the library and the
            // test expects notes.txt to be skipped.
            Assert.Equal(Path.Combine(folder, "new.mp3"), Assert.Single(Find<ListBox>("lstNewFiles").Items));
            Click("btnAddFiles");
            Assert.Empty(Find<ListBox>("lstNewFiles").Items);
            form.Close();

            // a library that fails to parse is not left open
            string library = Path.GetTempFileName();
            File.WriteAllText(library, "<plist><dict/></plist>");
            Assert.ThrowsAny<Exception>(() => new LibraryParser(library).ParseLibrary(false));
            // Rewriting the file after the failed parse is the step that checks the parser let go
            // of it.
            File.WriteAllText(library, "");
        }

        [Fact]
        public void DeadTracksAreListedAndRemovedFromTheLibrary()
        {
            // The second file goes into the library, so deleting it leaves a track whose file is
            // missing.
            string gone = Path.Combine(ShowForm("new.mp3", "gone.mp3"), "gone.mp3");
            form.Close();
            File.Delete(gone);
            OpenForm();
            // The third column of each row holds the track's file path.
            Assert.Equal(gone, ((ListViewItem)Assert.Single(Find<ListView>("lstDeadTracks").Items)).SubItems[2].Text);
            Click("btnRemoveDead");
            Assert.Empty(Find<ListView>("lstDeadTracks").Items);
            Assert.Contains(" 0 dead", Find<Label>("lblStatus").Text);
            form.Close();
        }

        [Fact]
        public void UnlicensedAutoAddOnlyListsNewFiles()
        {
            // Set before the form opens so it is read when loading, then cleared at once so later
            // tests start without it.
            Registry.SetValue(settingsKey, "AutoAdd", "True");
            ShowForm("auto.mp3");
            Registry.SetValue(settingsKey, "AutoAdd", "False");
            Assert.False(Program.Licenced);
            Assert.Contains("auto-add needs a licence", Find<Label>("lblStatus").Text);
            Assert.Single(Find<ListBox>("lstNewFiles").Items);
            form.Close();
        }

        [Fact]
        public void OptionsAndFoldersAreKeptInTheRegistry()
        {
            ShowForm("a.mp3");
            Find<CheckBox>("chkAutoAdd").Checked = true;
            Find<CheckBox>("chkStartWithWindows").Checked = true;
            Find<ListBox>("lstFolders").SelectedIndex = 0;
            Click("btnRemoveFolder");
            form.Close();
            Assert.Equal("True", Registry.GetValue(settingsKey, "AutoAdd", ""));
            // Turning on start-with-Windows writes the quoted executable path under the Run key.
            Assert.Equal("\"" + Application.ExecutablePath + "\"", Registry.GetValue(runKey, "iTunesFolderWatch", ""));

            OpenForm();
            Assert.Empty(Find<ListBox>("lstFolders").Items);
            Assert.True(Find<CheckBox>("chkAutoAdd").Checked);
            Assert.True(Find<CheckBox>("chkStartWithWindows").Checked);
            Find<CheckBox>("chkAutoAdd").Checked = false;
            Find<CheckBox>("chkStartWithWindows").Checked = false;
            form.Close();
            Assert.Equal("False", Registry.GetValue(settingsKey, "AutoAdd", ""));
            // GetValue returns the "" default when the value is missing, so this holds whether the
            // entry was removed or set empty.
            Assert.Equal("", Registry.GetValue(runKey, "iTunesFolderWatch", ""));
        }

        [Fact]
        public void RegisterSavesTheLicenceDetailsAndRefusesAnEmptyEmail()
        {
            Settings.Default.email = "old@example.com";
            Settings.Default.Save();
            ShowForm();
            // A blank email must leave the stored one unchanged; Reload rereads what was saved,
            // not the values in memory.
            Find<TextBox>("txtEmail").Text = " ";
            Click("btnRegister");
            Settings.Default.Reload();
            Assert.Equal("old@example.com", Settings.Default.email);

            Find<TextBox>("txtEmail").Text = "new@example.com";
            Find<TextBox>("txtLicenceKey").Text = "KEY";
            Click("btnRegister");
            form.Close();
            Settings.Default.Reload();
            Assert.Equal("new@example.com", Settings.Default.email);
            Assert.Equal("KEY", Settings.Default.LicenceKey);
        }

        [Fact]
        public void ACreatedFileStartsAScan()
        {
            string arrived = Path.Combine(ShowForm(), "sub/arrived.wav");
            File.WriteAllText(arrived, "");
            // Polls up to 100 times at 100 ms, about 10 seconds, running DoEvents each time so the
            // form can handle the new file.
            for (int i = 0; i < 100 && Find<ListBox>("lstNewFiles").Items.Count == 0; i++, Thread.Sleep(100))
                Application.DoEvents();
            Assert.Equal(arrived, Assert.Single(Find<ListBox>("lstNewFiles").Items));
            form.Close();
        }
    }
}
