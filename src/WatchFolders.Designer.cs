using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace iTunesFolderWatch
{
    partial class WatchFolders
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lstFolders = new ListBox();
            this.btnAddFolder = new Button();
            this.btnRemoveFolder = new Button();
            this.lstNewFiles = new ListBox();
            this.btnAddFiles = new Button();
            this.lstDeadTracks = new ListView();
            this.colArtist = new ColumnHeader();
            this.colName = new ColumnHeader();
            this.colPath = new ColumnHeader();
            this.btnRemoveDead = new Button();
            this.chkAutoAdd = new CheckBox();
            this.chkStartWithWindows = new CheckBox();
            this.lblEmail = new Label();
            this.txtEmail = new TextBox();
            this.lblLicenceKey = new Label();
            this.txtLicenceKey = new TextBox();
            this.btnRegister = new Button();
            this.lblFingerPrint = new Label();
            this.txtFingerPrint = new TextBox();
            this.lblStatus = new Label();
            this.SuspendLayout();
            this.lstFolders.Location = new Point(12, 12);
            this.lstFolders.Name = "lstFolders";
            this.lstFolders.Size = new Size(480, 69);
            this.btnAddFolder.Location = new Point(498, 12);
            this.btnAddFolder.Name = "btnAddFolder";
            this.btnAddFolder.Size = new Size(96, 23);
            this.btnAddFolder.Text = "Add Folder...";
            this.btnAddFolder.Click += new EventHandler(this.btnAddFolder_Click);
            this.btnRemoveFolder.Location = new Point(498, 41);
            this.btnRemoveFolder.Name = "btnRemoveFolder";
            this.btnRemoveFolder.Size = new Size(96, 23);
            this.btnRemoveFolder.Text = "Remove Folder";
            this.btnRemoveFolder.Click += new EventHandler(this.btnRemoveFolder_Click);
            this.lstNewFiles.Location = new Point(12, 90);
            this.lstNewFiles.Name = "lstNewFiles";
            this.lstNewFiles.Size = new Size(480, 95);
            this.btnAddFiles.Location = new Point(498, 90);
            this.btnAddFiles.Name = "btnAddFiles";
            this.btnAddFiles.Size = new Size(96, 23);
            this.btnAddFiles.Text = "Add New Files";
            this.btnAddFiles.Click += new EventHandler(this.btnAddFiles_Click);
            this.lstDeadTracks.Columns.AddRange(new ColumnHeader[] { this.colArtist, this.colName, this.colPath });
            this.lstDeadTracks.Location = new Point(12, 194);
            this.lstDeadTracks.Name = "lstDeadTracks";
            this.lstDeadTracks.Size = new Size(480, 95);
            this.lstDeadTracks.View = View.Details;
            this.colArtist.Text = "Artist";
            this.colArtist.Width = 100;
            this.colName.Text = "Name";
            this.colName.Width = 120;
            this.colPath.Text = "Path";
            this.colPath.Width = 250;
            this.btnRemoveDead.Location = new Point(498, 194);
            this.btnRemoveDead.Name = "btnRemoveDead";
            this.btnRemoveDead.Size = new Size(96, 23);
            this.btnRemoveDead.Text = "Remove Dead";
            this.btnRemoveDead.Click += new EventHandler(this.btnRemoveDead_Click);
            this.chkAutoAdd.AutoSize = true;
            this.chkAutoAdd.Location = new Point(12, 298);
            this.chkAutoAdd.Name = "chkAutoAdd";
            this.chkAutoAdd.Text = "Auto-Add";
            this.chkStartWithWindows.AutoSize = true;
            this.chkStartWithWindows.Location = new Point(150, 298);
            this.chkStartWithWindows.Name = "chkStartWithWindows";
            this.chkStartWithWindows.Text = "Start with Windows";
            this.lblEmail.AutoSize = true;
            this.lblEmail.Location = new Point(12, 329);
            this.lblEmail.Name = "lblEmail";
            this.lblEmail.Text = "Email";
            this.txtEmail.Location = new Point(100, 326);
            this.txtEmail.Name = "txtEmail";
            this.txtEmail.Size = new Size(392, 20);
            this.lblLicenceKey.AutoSize = true;
            this.lblLicenceKey.Location = new Point(12, 355);
            this.lblLicenceKey.Name = "lblLicenceKey";
            this.lblLicenceKey.Text = "Licence Key";
            this.txtLicenceKey.Location = new Point(100, 352);
            this.txtLicenceKey.Name = "txtLicenceKey";
            this.txtLicenceKey.Size = new Size(392, 20);
            this.btnRegister.Location = new Point(498, 350);
            this.btnRegister.Name = "btnRegister";
            this.btnRegister.Size = new Size(96, 23);
            this.btnRegister.Text = "Register";
            this.btnRegister.Click += new EventHandler(this.btnRegister_Click);
            this.lblFingerPrint.AutoSize = true;
            this.lblFingerPrint.Location = new Point(12, 381);
            this.lblFingerPrint.Name = "lblFingerPrint";
            this.lblFingerPrint.Text = "Machine";
            this.txtFingerPrint.Location = new Point(100, 378);
            this.txtFingerPrint.Name = "txtFingerPrint";
            this.txtFingerPrint.ReadOnly = true;
            this.txtFingerPrint.Size = new Size(392, 20);
            this.lblStatus.Location = new Point(12, 407);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new Size(578, 20);
            this.ClientSize = new Size(602, 434);
            this.Controls.AddRange(new Control[] {
                this.lstFolders, this.btnAddFolder, this.btnRemoveFolder,
                this.lstNewFiles, this.btnAddFiles,
                this.lstDeadTracks, this.btnRemoveDead,
                this.chkAutoAdd, this.chkStartWithWindows,
                this.lblEmail, this.txtEmail, this.lblLicenceKey, this.txtLicenceKey, this.btnRegister,
                this.lblFingerPrint, this.txtFingerPrint, this.lblStatus });
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "WatchFolders";
            this.Load += new EventHandler(this.WatchFolders_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private ListBox lstFolders;
        private Button btnAddFolder;
        private Button btnRemoveFolder;
        private ListBox lstNewFiles;
        private Button btnAddFiles;
        private ListView lstDeadTracks;
        private ColumnHeader colArtist;
        private ColumnHeader colName;
        private ColumnHeader colPath;
        private Button btnRemoveDead;
        private CheckBox chkAutoAdd;
        private CheckBox chkStartWithWindows;
        private Label lblEmail;
        private TextBox txtEmail;
        private Label lblLicenceKey;
        private TextBox txtLicenceKey;
        private Button btnRegister;
        private Label lblFingerPrint;
        private TextBox txtFingerPrint;
        private Label lblStatus;
    }
}
