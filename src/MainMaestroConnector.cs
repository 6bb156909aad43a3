/*
 * Drives sign-in, the folder list, scanning and the server connection for one user. The
 * constructor loads the saved user, starts the update worker and, when automatic sign-in is on and
 * keys were saved, calls SignIn with those keys instead of a password. SignIn posts an XML login,
 * copies the reply into maestroUser, shows the signed-in panel and starts the startup scan;
 * Connect runs only once that scan's callback reports completion. Every worker runs on its own
 * background thread and reports through a callback that Post hands to the window's thread, so
 * controls are only touched there.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;

namespace MaestroConnector
{
    /// <summary>
    /// Main window: the sign-in panel, and once signed in the folders, the scan, the log, the
    /// connection status and the service's page. The workers call back on their own threads.
    /// </summary>
    public partial class MainMaestroConnector : Form
    {
        /// <summary>
        /// Holds the saved settings and the keys from the last sign-in; SignIn fills it, and
        /// Connect and every worker take their username and keys from it.
        /// </summary>
        private MaestroUser maestroUser = new MaestroUser();
        private NotifyIcon appIcon;
        /// <summary>
        /// Each worker field is replaced when its worker starts, and the callbacks reach the
        /// current worker through these fields.
        /// </summary>
        private MaestroUpdateGetFiles maestroUpdateGetFiles;
        private MaestroScanStartup maestroScanStartup;
        private MaestroScan maestroScan;
        private MaestroConnection maestroConnection;

        public MainMaestroConnector()
        {
            InitializeComponent();

            // The flags are stored as strings, and only "1" checks a box; any other value leaves
            // it unchecked.
            maestroUser.LoadAction();
            textBoxUsername.Text = maestroUser.username;
            checkBoxSignOnStartup.Checked = (maestroUser.sign_on_startup == "1");
            checkBoxRunOnStartup.Checked = (maestroUser.run_on_startup == "1");

            maestroUpdateGetFiles = new MaestroUpdateGetFiles(new MaestroUpdateGetFilesCallBack(UpdateGetFilesCallBack));
            StartWorker(maestroUpdateGetFiles.BeginProcessing);

            //-Sign in with the keys saved at the last sign in
            if (maestroUser.sign_on_startup == "1" && !String.IsNullOrEmpty(maestroUser.user_id_key))
            {
                // The saved keys go in i and j elements in place of a password, each HTML-encoded
                // so the login XML still parses; a key "a&b" is sent as "a&amp;b".
                SignIn(maestroUser.username, "<i>" + HttpUtility.HtmlEncode(maestroUser.user_id_key) + "</i><j>" + HttpUtility.HtmlEncode(maestroUser.user_client_key) + "</j>");
            }
        }

        /// <summary>
        /// Keeps the tray icon so that the connection status shows on it.
        /// </summary>
        public void SetIconExitRef(NotifyIcon icon)
        {
            appIcon = icon;
        }

        /// <summary>
        /// Stops a running scan by flag, closes the connection and logs out only if the user is
        /// online, so it can be called whether or not anyone is signed in.
        /// </summary>
        public void LogoutActionAutoExitNow()
        {
            if (maestroScan != null) { maestroScan.stop_scan = true; }
            StopConnection();
            if (maestroUser.online) { maestroUser.logout_action(); }
        }

        private void buttonSignIn_Click(object sender, EventArgs e)
        {
            // Only exactly empty fields are rejected; a username of spaces is still sent.
            if (textBoxUsername.Text == "" || textBoxPassword.Text == "")
            {
                labelMessage.Text = "Please enter your username and password.";
                return;
            }
            // The password is encoded here because SignIn inserts the credentials fragment without
            // encoding it; "p<1" becomes "p&lt;1".
            SignIn(textBoxUsername.Text, "<password>" + HttpUtility.HtmlEncode(textBoxPassword.Text) + "</password>");
        }

        private void SignIn(string username, string credentials)
        {
            XmlDocument request = new XmlDocument();
            request.LoadXml("<maestro><login><username>" + HttpUtility.HtmlEncode(username) + "</username>" + credentials + "</login></maestro>");
            string reply = MaestroScan.SubmitDocument(request, "http://www.musichub.example/xml_login.php");
            // A null reply means nothing came back, so no state changes and the sign-in panel
            // stays.
            if (reply == null)
            {
                labelMessage.Text = "The Maestro service could not be reached.";
                return;
            }

            XmlDocument answer = new XmlDocument();
            answer.LoadXml(reply);
            XmlNode user = answer.SelectSingleNode("/maestro/user");
            // Without a user element, the server's error text is shown and the user stays signed
            // out.
            if (user == null)
            {
                labelMessage.Text = answer.SelectSingleNode("/maestro/error").InnerText;
                return;
            }

            maestroUser.username = username;
            maestroUser.user_id_key = user["user_id_key"].InnerText;
            maestroUser.user_client_key = user["user_client_key"].InnerText;
            maestroUser.user_username = user["user_username"].InnerText;
            maestroUser.user_avatar_url = user["user_avatar_url"].InnerText;
            maestroUser.connector_server_ip = user["connector_server_ip"].InnerText;
            maestroUser.connector_server_port = user["connector_server_port"].InnerText;
            maestroUser.sign_on_startup = checkBoxSignOnStartup.Checked ? "1" : "0";
            maestroUser.run_on_startup = checkBoxRunOnStartup.Checked ? "1" : "0";
            // LoginAction is called only after every field, including both check box flags, has
            // been set.
            maestroUser.LoginAction();

            // A value under this per-user Run key makes Windows start the program at logon;
            // passing false to DeleteValue means a missing value is not an error.
            RegistryKey runKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
            if (checkBoxRunOnStartup.Checked)
            {
                runKey.SetValue("Maestro Connector", Application.ExecutablePath);
            }
            else
            {
                runKey.DeleteValue("Maestro Connector", false);
            }
            runKey.Close();

            labelMessage.Text = "";
            textBoxPassword.Text = "";
            labelUserUsername.Text = maestroUser.user_username;
            // The default avatar is set first, so a failed download leaves it showing; load errors
            // are swallowed.
            pictureBoxAvatar.Image = Properties.Resources.avatar_default;
            try
            {
                pictureBoxAvatar.Load(maestroUser.user_avatar_url);
            }
            catch
            {
            }
            // The folders file is named after maestroUser.username, so this must come after the
            // username is stored above.
            LoadFolders();
            webBrowser.Navigate("http://www.tunehub.example/");
            panelSignIn.Visible = false;
            panelSignedIn.Visible = true;

            //-Check the cached media against the disk, then connect
            maestroScanStartup = new MaestroScanStartup(new MaestroScanStartupCallBack(ScanStartupCallBack), maestroUser.username, maestroUser.user_id_key, maestroUser.user_client_key);
            // Connecting waits for this worker; ScanStartupCallBack calls Connect once it reports
            // completion.
            StartWorker(maestroScanStartup.BeginProcessing);
        }

        private void buttonSignOut_Click(object sender, EventArgs e)
        {
            // The connection is closed before logging out; SetConnected(false) is needed because
            // the closed socket is not reported back once is_running is false.
            StopConnection();
            maestroUser.logout_action();
            SetConnected(false);
            panelSignedIn.Visible = false;
            panelSignIn.Visible = true;
        }

        private void StopConnection()
        {
            // Nothing to stop if no connection was ever made; a stopped connection stays in the
            // field.
            if (maestroConnection == null) { return; }
            // is_running goes false first, so the closed socket is not reported as a failure.
            maestroConnection.is_running = false;
            if (maestroConnection.myConnectorServerSocket != null) { maestroConnection.myConnectorServerSocket.Close(); }
        }

        private void Connect()
        {
            maestroConnection = new MaestroConnection(new MaestroConnectionCallBack(ConnectionCallBack), maestroUser.username, maestroUser.user_id_key, maestroUser.user_client_key, maestroUser.connector_server_ip, maestroUser.connector_server_port);
            // is_running is set before the thread starts, so the worker sees it as running from
            // its first step.
            maestroConnection.is_running = true;
            StartWorker(maestroConnection.BeginProcessing);
        }

        private void SetConnected(bool connected)
        {
            labelStatus.Text = connected ? "Connected" : "Not Connected";
            if (appIcon == null) { return; }
            appIcon.Text = "Maestro Connector (" + labelStatus.Text + ")";
            // The icon files are opened by relative path, so they are looked up from the current
            // directory.
            appIcon.Icon = new Icon(connected ? @"online.ico" : @"offline.ico");
        }

        private string FoldersFile()
        {
            // One file per username: user "ann" gives
            // CommonApplicationData\Maestro\maestro_folders_ann.xml.
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Maestro\\maestro_folders_" + maestroUser.username + ".xml";
        }

        private void LoadFolders()
        {
            listBoxFolders.Items.Clear();
            if (!File.Exists(FoldersFile())) { return; }
            XmlTextReader reader = new XmlTextReader(FoldersFile());
            while (reader.Read())
            {
                // Every text node at any depth becomes a folder, matching what SaveFolders writes.
                if (reader.NodeType == XmlNodeType.Text) { listBoxFolders.Items.Add(reader.Value); }
            }
            reader.Close();
        }

        private void SaveFolders()
        {
            // The whole file is rewritten from the list each time; a null encoding makes
            // XmlTextWriter write UTF-8.
            XmlTextWriter writer = new XmlTextWriter(FoldersFile(), null);
            writer.WriteStartDocument();
            writer.WriteStartElement("folders");
            foreach (string folder in listBoxFolders.Items)
            {
                writer.WriteStartElement("folder");  writer.WriteString(folder);  writer.WriteEndElement();
            }
            writer.WriteEndDocument();
            writer.Close();
        }

        private void buttonAddFolder_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
            {
                AddFolder(folderBrowserDialog.SelectedPath);
            }
        }

        internal void AddFolder(string folder)
        {
            // Duplicates are skipped by exact, case-sensitive string match, so "C:\Music" and
            // "c:\music" would both be kept.
            if (listBoxFolders.Items.Contains(folder)) { return; }
            listBoxFolders.Items.Add(folder);
            SaveFolders();
        }

        private void buttonRemoveFolder_Click(object sender, EventArgs e)
        {
            if (listBoxFolders.SelectedItem == null) { return; }
            listBoxFolders.Items.Remove(listBoxFolders.SelectedItem);
            SaveFolders();
        }

        private void buttonScan_Click(object sender, EventArgs e)
        {
            // The folders are copied into an array so the scan thread never reads the ListBox.
            string[] folders = new string[listBoxFolders.Items.Count];
            listBoxFolders.Items.CopyTo(folders, 0);
            maestroScan = new MaestroScan(new MaestroScanCallBack(ScanCallBack), folders, maestroUser.username, maestroUser.user_id_key, maestroUser.user_client_key);
            // Scan stays disabled until ScanCallBack receives a "done" status.
            buttonScan.Enabled = false;
            pictureBoxLoading.Visible = true;
            StartWorker(maestroScan.BeginProcessing);
        }

        private void buttonStop_Click(object sender, EventArgs e)
        {
            // Only sets a flag; the Scan button is re-enabled only when the worker reports "done".
            if (maestroScan != null) { maestroScan.stop_scan = true; }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////
        //    worker callbacks: they come on the worker's thread and are handed to the window's
        ////////////////////////////////////////////////////////////////////////////////////////////////
        private void ScanCallBack(string progress, string status)
        {
            Post(delegate
            {
                // With progress "12/40" and status "done", the label reads "done: 12/40".
                labelProgress.Text = (status == "done") ? "done: " + progress : progress;
                Log(status.Trim());
                if (status == "done")
                {
                    buttonScan.Enabled = true;
                    pictureBoxLoading.Visible = false;
                }
            });
        }

        private void UpdateGetFilesCallBack(string status)
        {
            Post(delegate
            {
                // This status is a handshake, not a message: it sets the worker's flag on the
                // window's thread and is never logged.
                if (status == "string_callback_ready") { maestroUpdateGetFiles.string_callback_ready = true; return; }
                Log(status);
            });
        }

        private void ScanStartupCallBack(string status)
        {
            Post(delegate
            {
                if (status == "string_callback_ready") { maestroScanStartup.string_callback_ready = true; return; }
                Log(status);
                // The online check means a sign-out during the startup scan prevents connecting
                // afterwards.
                if ((status == "complete" || status == "add_complete") && maestroUser.online) { Connect(); }
            });
        }

        private void ConnectionCallBack(string status)
        {
            Post(delegate
            {
                if (status == "string_callback_ready") { maestroConnection.string_callback_ready = true; return; }
                Log(status);
                // Only these exact status strings change the connection display; all others are
                // just logged.
                if (status == "Media Server Online") { SetConnected(true); }
                if (status == "Media Server Offline" || status == "Connection failed" || status == "no longer connected") { SetConnected(false); }
            });
        }

        private void Post(MethodInvoker action)
        {
            // Before the window handle exists, BeginInvoke would throw, so such updates are
            // dropped; BeginInvoke also returns at once, so the worker never waits on the window.
            if (!IsHandleCreated) { return; }
            BeginInvoke(action);
        }

        private void Log(string message)
        {
            listBoxLog.Items.Add(message);
            // Scrolls so the newest entry is visible.
            listBoxLog.TopIndex = listBoxLog.Items.Count - 1;
        }

        private static void StartWorker(ThreadStart work)
        {
            Thread worker = new Thread(work);
            // Background threads do not keep the process alive once the program exits.
            worker.IsBackground = true;
            worker.Start();
        }

        private void MainMaestroConnector_FormClosing(object sender, FormClosingEventArgs e)
        {
            //-Closing the window keeps the program running in the tray
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Only a user close is cancelled; shutdown or an application exit still close the
                // window.
                e.Cancel = true;
                Hide();
            }
        }
    }
}
