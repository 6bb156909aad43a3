namespace MaestroConnector
{
    partial class MainMaestroConnector
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this.pictureBoxLogoTop = new System.Windows.Forms.PictureBox();
            this.pictureBoxLogoBottom = new System.Windows.Forms.PictureBox();
            this.panelSignIn = new System.Windows.Forms.Panel();
            this.labelUsername = new System.Windows.Forms.Label();
            this.textBoxUsername = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.checkBoxSignOnStartup = new System.Windows.Forms.CheckBox();
            this.checkBoxRunOnStartup = new System.Windows.Forms.CheckBox();
            this.buttonSignIn = new System.Windows.Forms.Button();
            this.labelMessage = new System.Windows.Forms.Label();
            this.panelSignedIn = new System.Windows.Forms.Panel();
            this.pictureBoxAvatar = new System.Windows.Forms.PictureBox();
            this.labelUserUsername = new System.Windows.Forms.Label();
            this.labelStatus = new System.Windows.Forms.Label();
            this.buttonSignOut = new System.Windows.Forms.Button();
            this.listBoxFolders = new System.Windows.Forms.ListBox();
            this.buttonAddFolder = new System.Windows.Forms.Button();
            this.buttonRemoveFolder = new System.Windows.Forms.Button();
            this.buttonScan = new System.Windows.Forms.Button();
            this.buttonStop = new System.Windows.Forms.Button();
            this.pictureBoxLoading = new System.Windows.Forms.PictureBox();
            this.labelProgress = new System.Windows.Forms.Label();
            this.listBoxLog = new System.Windows.Forms.ListBox();
            this.webBrowser = new MaestroConnector.DerivedWebBrowser();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogoTop)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogoBottom)).BeginInit();
            this.panelSignIn.SuspendLayout();
            this.panelSignedIn.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxAvatar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLoading)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxLogoTop
            // 
            this.pictureBoxLogoTop.BackColor = System.Drawing.Color.Transparent;
            this.pictureBoxLogoTop.Image = global::MaestroConnector.Properties.Resources.logo_top;
            this.pictureBoxLogoTop.Location = new System.Drawing.Point(0, 0);
            this.pictureBoxLogoTop.Name = "pictureBoxLogoTop";
            this.pictureBoxLogoTop.Size = new System.Drawing.Size(240, 60);
            this.pictureBoxLogoTop.TabIndex = 0;
            this.pictureBoxLogoTop.TabStop = false;
            // 
            // pictureBoxLogoBottom
            // 
            this.pictureBoxLogoBottom.BackColor = System.Drawing.Color.Transparent;
            this.pictureBoxLogoBottom.Image = global::MaestroConnector.Properties.Resources.logo_bottom;
            this.pictureBoxLogoBottom.Location = new System.Drawing.Point(0, 412);
            this.pictureBoxLogoBottom.Name = "pictureBoxLogoBottom";
            this.pictureBoxLogoBottom.Size = new System.Drawing.Size(240, 40);
            this.pictureBoxLogoBottom.TabIndex = 3;
            this.pictureBoxLogoBottom.TabStop = false;
            // 
            // panelSignIn
            // 
            this.panelSignIn.BackColor = System.Drawing.Color.Transparent;
            this.panelSignIn.Controls.Add(this.labelUsername);
            this.panelSignIn.Controls.Add(this.textBoxUsername);
            this.panelSignIn.Controls.Add(this.labelPassword);
            this.panelSignIn.Controls.Add(this.textBoxPassword);
            this.panelSignIn.Controls.Add(this.checkBoxSignOnStartup);
            this.panelSignIn.Controls.Add(this.checkBoxRunOnStartup);
            this.panelSignIn.Controls.Add(this.buttonSignIn);
            this.panelSignIn.Controls.Add(this.labelMessage);
            this.panelSignIn.Location = new System.Drawing.Point(166, 80);
            this.panelSignIn.Name = "panelSignIn";
            this.panelSignIn.Size = new System.Drawing.Size(300, 260);
            this.panelSignIn.TabIndex = 1;
            // 
            // labelUsername
            // 
            this.labelUsername.AutoSize = true;
            this.labelUsername.Location = new System.Drawing.Point(10, 10);
            this.labelUsername.Name = "labelUsername";
            this.labelUsername.Size = new System.Drawing.Size(58, 13);
            this.labelUsername.TabIndex = 0;
            this.labelUsername.Text = "Username:";
            // 
            // textBoxUsername
            // 
            this.textBoxUsername.Location = new System.Drawing.Point(10, 28);
            this.textBoxUsername.Name = "textBoxUsername";
            this.textBoxUsername.Size = new System.Drawing.Size(280, 20);
            this.textBoxUsername.TabIndex = 1;
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(10, 58);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(56, 13);
            this.labelPassword.TabIndex = 2;
            this.labelPassword.Text = "Password:";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(10, 76);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(280, 20);
            this.textBoxPassword.TabIndex = 3;
            // 
            // checkBoxSignOnStartup
            // 
            this.checkBoxSignOnStartup.AutoSize = true;
            this.checkBoxSignOnStartup.Location = new System.Drawing.Point(10, 106);
            this.checkBoxSignOnStartup.Name = "checkBoxSignOnStartup";
            this.checkBoxSignOnStartup.Size = new System.Drawing.Size(130, 17);
            this.checkBoxSignOnStartup.TabIndex = 4;
            this.checkBoxSignOnStartup.Text = "Sign in automatically";
            // 
            // checkBoxRunOnStartup
            // 
            this.checkBoxRunOnStartup.AutoSize = true;
            this.checkBoxRunOnStartup.Location = new System.Drawing.Point(10, 130);
            this.checkBoxRunOnStartup.Name = "checkBoxRunOnStartup";
            this.checkBoxRunOnStartup.Size = new System.Drawing.Size(98, 17);
            this.checkBoxRunOnStartup.TabIndex = 5;
            this.checkBoxRunOnStartup.Text = "Run on startup";
            // 
            // buttonSignIn
            // 
            this.buttonSignIn.Location = new System.Drawing.Point(10, 158);
            this.buttonSignIn.Name = "buttonSignIn";
            this.buttonSignIn.Size = new System.Drawing.Size(100, 26);
            this.buttonSignIn.TabIndex = 6;
            this.buttonSignIn.Text = "Sign In";
            this.buttonSignIn.Click += new System.EventHandler(this.buttonSignIn_Click);
            // 
            // labelMessage
            // 
            this.labelMessage.ForeColor = System.Drawing.Color.DarkRed;
            this.labelMessage.Location = new System.Drawing.Point(10, 194);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(280, 56);
            this.labelMessage.TabIndex = 7;
            // 
            // panelSignedIn
            // 
            this.panelSignedIn.BackColor = System.Drawing.Color.Transparent;
            this.panelSignedIn.Controls.Add(this.pictureBoxAvatar);
            this.panelSignedIn.Controls.Add(this.labelUserUsername);
            this.panelSignedIn.Controls.Add(this.labelStatus);
            this.panelSignedIn.Controls.Add(this.buttonSignOut);
            this.panelSignedIn.Controls.Add(this.listBoxFolders);
            this.panelSignedIn.Controls.Add(this.buttonAddFolder);
            this.panelSignedIn.Controls.Add(this.buttonRemoveFolder);
            this.panelSignedIn.Controls.Add(this.buttonScan);
            this.panelSignedIn.Controls.Add(this.buttonStop);
            this.panelSignedIn.Controls.Add(this.pictureBoxLoading);
            this.panelSignedIn.Controls.Add(this.labelProgress);
            this.panelSignedIn.Controls.Add(this.listBoxLog);
            this.panelSignedIn.Controls.Add(this.webBrowser);
            this.panelSignedIn.Location = new System.Drawing.Point(8, 66);
            this.panelSignedIn.Name = "panelSignedIn";
            this.panelSignedIn.Size = new System.Drawing.Size(616, 340);
            this.panelSignedIn.TabIndex = 2;
            this.panelSignedIn.Visible = false;
            // 
            // pictureBoxAvatar
            // 
            this.pictureBoxAvatar.Image = global::MaestroConnector.Properties.Resources.avatar_default;
            this.pictureBoxAvatar.Location = new System.Drawing.Point(0, 0);
            this.pictureBoxAvatar.Name = "pictureBoxAvatar";
            this.pictureBoxAvatar.Size = new System.Drawing.Size(64, 64);
            this.pictureBoxAvatar.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBoxAvatar.TabIndex = 0;
            this.pictureBoxAvatar.TabStop = false;
            // 
            // labelUserUsername
            // 
            this.labelUserUsername.AutoSize = true;
            this.labelUserUsername.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.labelUserUsername.Location = new System.Drawing.Point(72, 6);
            this.labelUserUsername.Name = "labelUserUsername";
            this.labelUserUsername.Size = new System.Drawing.Size(0, 17);
            this.labelUserUsername.TabIndex = 1;
            // 
            // labelStatus
            // 
            this.labelStatus.AutoSize = true;
            this.labelStatus.Location = new System.Drawing.Point(72, 32);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(79, 13);
            this.labelStatus.TabIndex = 2;
            this.labelStatus.Text = "Not Connected";
            // 
            // buttonSignOut
            // 
            this.buttonSignOut.Location = new System.Drawing.Point(210, 0);
            this.buttonSignOut.Name = "buttonSignOut";
            this.buttonSignOut.Size = new System.Drawing.Size(90, 26);
            this.buttonSignOut.TabIndex = 3;
            this.buttonSignOut.Text = "Sign Out";
            this.buttonSignOut.Click += new System.EventHandler(this.buttonSignOut_Click);
            // 
            // listBoxFolders
            // 
            this.listBoxFolders.HorizontalScrollbar = true;
            this.listBoxFolders.Location = new System.Drawing.Point(0, 72);
            this.listBoxFolders.Name = "listBoxFolders";
            this.listBoxFolders.Size = new System.Drawing.Size(300, 95);
            this.listBoxFolders.TabIndex = 4;
            // 
            // buttonAddFolder
            // 
            this.buttonAddFolder.Image = global::MaestroConnector.Properties.Resources.setup_folders;
            this.buttonAddFolder.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonAddFolder.Location = new System.Drawing.Point(0, 174);
            this.buttonAddFolder.Name = "buttonAddFolder";
            this.buttonAddFolder.Size = new System.Drawing.Size(100, 26);
            this.buttonAddFolder.TabIndex = 5;
            this.buttonAddFolder.Text = "Add Folder";
            this.buttonAddFolder.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonAddFolder.Click += new System.EventHandler(this.buttonAddFolder_Click);
            // 
            // buttonRemoveFolder
            // 
            this.buttonRemoveFolder.Location = new System.Drawing.Point(106, 174);
            this.buttonRemoveFolder.Name = "buttonRemoveFolder";
            this.buttonRemoveFolder.Size = new System.Drawing.Size(80, 26);
            this.buttonRemoveFolder.TabIndex = 6;
            this.buttonRemoveFolder.Text = "Remove";
            this.buttonRemoveFolder.Click += new System.EventHandler(this.buttonRemoveFolder_Click);
            // 
            // buttonScan
            // 
            this.buttonScan.Location = new System.Drawing.Point(0, 208);
            this.buttonScan.Name = "buttonScan";
            this.buttonScan.Size = new System.Drawing.Size(80, 26);
            this.buttonScan.TabIndex = 7;
            this.buttonScan.Text = "Scan";
            this.buttonScan.Click += new System.EventHandler(this.buttonScan_Click);
            // 
            // buttonStop
            // 
            this.buttonStop.Location = new System.Drawing.Point(86, 208);
            this.buttonStop.Name = "buttonStop";
            this.buttonStop.Size = new System.Drawing.Size(80, 26);
            this.buttonStop.TabIndex = 8;
            this.buttonStop.Text = "Stop";
            this.buttonStop.Click += new System.EventHandler(this.buttonStop_Click);
            // 
            // pictureBoxLoading
            // 
            this.pictureBoxLoading.Image = global::MaestroConnector.Properties.Resources.loading1;
            this.pictureBoxLoading.Location = new System.Drawing.Point(172, 213);
            this.pictureBoxLoading.Name = "pictureBoxLoading";
            this.pictureBoxLoading.Size = new System.Drawing.Size(16, 16);
            this.pictureBoxLoading.TabIndex = 9;
            this.pictureBoxLoading.TabStop = false;
            this.pictureBoxLoading.Visible = false;
            // 
            // labelProgress
            // 
            this.labelProgress.Location = new System.Drawing.Point(194, 214);
            this.labelProgress.Name = "labelProgress";
            this.labelProgress.Size = new System.Drawing.Size(106, 16);
            this.labelProgress.TabIndex = 10;
            // 
            // listBoxLog
            // 
            this.listBoxLog.HorizontalScrollbar = true;
            this.listBoxLog.Location = new System.Drawing.Point(0, 240);
            this.listBoxLog.Name = "listBoxLog";
            this.listBoxLog.Size = new System.Drawing.Size(300, 95);
            this.listBoxLog.TabIndex = 11;
            // 
            // webBrowser
            // 
            this.webBrowser.Location = new System.Drawing.Point(310, 0);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(306, 336);
            this.webBrowser.TabIndex = 12;
            // 
            // MainMaestroConnector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AcceptButton = this.buttonSignIn;
            this.BackgroundImage = global::MaestroConnector.Properties.Resources.maestro_background;
            this.ClientSize = new System.Drawing.Size(632, 452);
            this.Controls.Add(this.pictureBoxLogoTop);
            this.Controls.Add(this.panelSignIn);
            this.Controls.Add(this.panelSignedIn);
            this.Controls.Add(this.pictureBoxLogoBottom);
            this.Name = "MainMaestroConnector";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Maestro Connector";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainMaestroConnector_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogoTop)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogoBottom)).EndInit();
            this.panelSignIn.ResumeLayout(false);
            this.panelSignIn.PerformLayout();
            this.panelSignedIn.ResumeLayout(false);
            this.panelSignedIn.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxAvatar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLoading)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBoxLogoTop;
        private System.Windows.Forms.PictureBox pictureBoxLogoBottom;
        internal System.Windows.Forms.Panel panelSignIn;
        private System.Windows.Forms.Label labelUsername;
        internal System.Windows.Forms.TextBox textBoxUsername;
        private System.Windows.Forms.Label labelPassword;
        internal System.Windows.Forms.TextBox textBoxPassword;
        internal System.Windows.Forms.CheckBox checkBoxSignOnStartup;
        internal System.Windows.Forms.CheckBox checkBoxRunOnStartup;
        internal System.Windows.Forms.Button buttonSignIn;
        internal System.Windows.Forms.Label labelMessage;
        internal System.Windows.Forms.Panel panelSignedIn;
        internal System.Windows.Forms.PictureBox pictureBoxAvatar;
        internal System.Windows.Forms.Label labelUserUsername;
        internal System.Windows.Forms.Label labelStatus;
        internal System.Windows.Forms.Button buttonSignOut;
        internal System.Windows.Forms.ListBox listBoxFolders;
        private System.Windows.Forms.Button buttonAddFolder;
        internal System.Windows.Forms.Button buttonRemoveFolder;
        internal System.Windows.Forms.Button buttonScan;
        internal System.Windows.Forms.Button buttonStop;
        internal System.Windows.Forms.PictureBox pictureBoxLoading;
        internal System.Windows.Forms.Label labelProgress;
        internal System.Windows.Forms.ListBox listBoxLog;
        private MaestroConnector.DerivedWebBrowser webBrowser;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
    }
}
