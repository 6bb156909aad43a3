/*
 * Runs a system-tray application. Main first checks for another running copy and, if one exists,
 * brings that copy's window forward and quits. Otherwise it builds the tray icon, its menu and its
 * click handlers, then starts a message loop that has no main form. Start shows a first-run
 * balloon tip unless a saved startup file holds a non-empty username, then restores the main
 * form's saved location, size and state and shows it. Icon clicks and menu items show the form
 * again, and ExitApp saves the form's layout, logs out, disposes the form and icon, and ends the
 * process.
 */
using System;
using System.Drawing;
using System.Xml;
using System.IO;
using System.Windows.Forms;

using System.Security.Cryptography;
using System.Diagnostics;
using System.Web;





namespace MaestroConnector
{
    public class App
    {

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern uint BringWindowToTop(uint hwnd);
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern uint SwitchToThisWindow(uint hwnd);
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern uint SetForegroundWindow(uint hwnd);


        /// <summary>
        /// FindWindow looks up windows by this caption, so the foreground calls only reach the main
        /// form when the form's title equals this text exactly.
        /// </summary>
        private const string mainWindowName = "Maestro Connector";
        public string[] Args;
        /// <summary>
        /// The one main form for the app's lifetime, created along with App. The handlers check
        /// IsDisposed because a disposed form cannot be shown again.
        /// </summary>
        MainMaestroConnector frmMainMaestroConnector = new MainMaestroConnector();
        private NotifyIcon appIcon = new NotifyIcon();

        private ContextMenu sysTrayMenu = new ContextMenu();
        MenuItem displayMaestroOnline = new MenuItem("www.tunehub.example");
        MenuItem displayMaestroConnector = new MenuItem("Maestro Connector");
        MenuItem exitApp = new MenuItem("Exit");

        

        //-Initial Startup of Maestro Connector
        [STAThread]
        public static void Main(string[] args)
        {
            // This must run before new App(), because App's field initialisers already create the
            // form and the menu controls.
            Application.EnableVisualStyles();

            //-Prevent multiple instances of application
            if (CheckProcess()) { return; }

            //Instantiate App() to prevent 'entry-point cannot be in'
            App MaestroConnectorStartUp = new App();
            // Application.Run() has no form argument, so closing the form does not end the loop.
            // Only ExitApp, through Environment.Exit, ends the process.
            MaestroConnectorStartUp.Start();

            //Message loop
            Application.Run();
        }


        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern uint SetActiveWindow(uint hwnd);

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern uint FindWindow(string lpClassName, string lpWindowName);

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern uint ShowWindow(uint hwnd, int showCommand);

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern uint UpdateWindow(uint hwnd);

        private static bool CheckProcess()
        {
            //-Prevent Multiple Instances of Maestro Connector being run
            Process currentProcess = Process.GetCurrentProcess();
            // Another instance is any process with the same name but a different id, so the
            // current process never matches itself.
            foreach (Process prc in Process.GetProcesses())
            {
                if (currentProcess.Id != prc.Id)
                {
                    if (currentProcess.ProcessName == prc.ProcessName)
                    {
                        // The running copy's window is found by that process's main window title.
                        // ShowWindow with 1 (SW_SHOWNORMAL) restores it before it is activated and
                        // brought to the front. Returning true makes Main exit before any tray
                        // icon is created.
                        uint hwnd = FindWindow(null, prc.MainWindowTitle);
                        ShowWindow(hwnd, 1);
                        SetActiveWindow(hwnd);
                        SetForegroundWindow(hwnd);
                        SwitchToThisWindow(hwnd);
                        UpdateWindow(hwnd);
                        return true;
                    }
                }
            }
            return false;
        }


        private void Start()
        {
            Icon appMaestroConnectorOfflineIcon = new Icon(@"offline.ico");
            appIcon.Icon = appMaestroConnectorOfflineIcon;
            appIcon.Text = "Maestro Connector (Not Connected)";


            sysTrayMenu.MenuItems.Add(displayMaestroOnline);
            sysTrayMenu.MenuItems.Add(displayMaestroConnector);
            sysTrayMenu.MenuItems.Add(exitApp);
            appIcon.ContextMenu = sysTrayMenu;


            displayMaestroOnline.Click += new EventHandler(DisplayMaestroOnline);
            displayMaestroConnector.Click += new EventHandler(DisplayMaestroConnector);
            exitApp.Click += new EventHandler(ExitApp);

            appIcon.MouseDoubleClick += new MouseEventHandler(this.appIcon_DoubleClick);
            appIcon.MouseClick += new MouseEventHandler(this.appIcon_SingleClick);

            appIcon.Visible = true;



            // The folder sits under the machine-wide application data path. CreateDirectory does
            // nothing if the folder already exists, so this is safe to repeat on every start.
            string tempFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Maestro";
            Directory.CreateDirectory(tempFolder);
            string loginFile = tempFolder + "\\maestro_connector_startup.xml";

            // The balloon tip appears in three cases: the file is missing, the username is empty,
            // or the file can't be read. For example, <user><username></username></user> reads as
            // "" and shows the tip.
            if (!File.Exists(loginFile))
            {
                //-First time running Maestro Connector, inform user the application is running in the background
                appIcon.ShowBalloonTip(100, mainWindowName, "The Maestro Connector will continue to run in the background. " + "Right-Click Exit in the system tray icon to close the application.", ToolTipIcon.None);
            }
            else
            {
                XmlTextReader tempReader = null;
                try
                {
                    tempReader = new XmlTextReader(loginFile);
                    // After this first Read, each ReadStartElement requires <user> and then
                    // <username> as the next elements. Any other layout throws and falls to the
                    // catch below.
                    tempReader.Read(); //read <?xml... 
                    tempReader.ReadStartElement("user");
                    tempReader.ReadStartElement("username");
                    string tempUsername = tempReader.ReadString();
                    if (tempUsername == "")
                    {
                        appIcon.ShowBalloonTip(100, mainWindowName, "The Maestro Connector will continue to run in the background. " + "Right-Click Exit in the system tray icon to close the application.", ToolTipIcon.None);
                    }
                    tempReader.Close();
                }
                catch
                {
                    // The reader is closed on both the success and failure paths so the startup
                    // file isn't left open.
                    if (tempReader != null) { tempReader.Close(); }
                    appIcon.ShowBalloonTip(100, mainWindowName, "The Maestro Connector will continue to run in the background. " + "Right-Click Exit in the system tray icon to close the application.", ToolTipIcon.None);
                }
            }

            //Form size and location are dependent on application window layout so it shouldnt be hardcoded
            try
            {
                // A negative X or Y skips the saved location, so the form keeps its default
                // position.
                if (Properties.Settings.Default.Location.X >= 0 && Properties.Settings.Default.Location.Y >= 0)
                {
                    this.frmMainMaestroConnector.DesktopLocation = Properties.Settings.Default.Location;
                }
                this.frmMainMaestroConnector.Size = Properties.Settings.Default.Size;
                // WindowState is stored as the enum's name and parsed back here. An unknown name
                // throws, and the empty catch then skips Show and SetIconExitRef, leaving the form
                // hidden until the tray icon is clicked.
                this.frmMainMaestroConnector.WindowState = (FormWindowState)Enum.Parse(typeof(FormWindowState), Properties.Settings.Default.WindowState);
                this.frmMainMaestroConnector.Show();
                frmMainMaestroConnector.SetIconExitRef(appIcon);



                // The form is found by its caption after Show so it can be pulled in front of
                // other windows.
                uint hwnd = FindWindow(null, mainWindowName);
                SetForegroundWindow(hwnd);

            }
            catch
            {
            }
        }

        private void appIcon_DoubleClick(Object sender, MouseEventArgs e)
        {
            // Returns early once ExitApp has disposed the form, because showing a disposed form
            // throws.
            if (frmMainMaestroConnector.IsDisposed) { return; }
            try
            {
                // Only the left button acts here. A right click is left to the tray's context
                // menu.
                if (e.Button == MouseButtons.Left)
                {
                    this.frmMainMaestroConnector.Show();
                    this.frmMainMaestroConnector.WindowState = FormWindowState.Normal;


                    uint hwnd = FindWindow(null, mainWindowName);
                    SetForegroundWindow(hwnd);

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Does the same as the double-click handler, so one left click is enough to restore the
        /// form.
        /// </summary>
        private void appIcon_SingleClick(Object sender, MouseEventArgs e)
        {
            if (frmMainMaestroConnector.IsDisposed) { return; }
            try
            {
                //Single left click
                if (e.Button == MouseButtons.Left)
                {
                    this.frmMainMaestroConnector.Show();
                    this.frmMainMaestroConnector.WindowState = FormWindowState.Normal;

                    uint hwnd = FindWindow(null, mainWindowName);
                    SetForegroundWindow(hwnd);

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The layout is read before Close and Dispose while the form still exists. The next Start
        /// reads these same settings back.
        /// </summary>
        private void ExitApp(Object sender, EventArgs e)
        {

            //Save Desktop Loccation
            Properties.Settings.Default.Location = frmMainMaestroConnector.DesktopLocation;
            Properties.Settings.Default.Size = frmMainMaestroConnector.DesktopBounds.Size;
            // Saved as the enum's name so the Enum.Parse call in Start can read it back.
            Properties.Settings.Default.WindowState = Enum.GetName(typeof(FormWindowState), frmMainMaestroConnector.WindowState);
            Properties.Settings.Default.Save();

            this.frmMainMaestroConnector.LogoutActionAutoExitNow();
            this.frmMainMaestroConnector.Close();
            this.frmMainMaestroConnector.Dispose();

            // The icon is hidden before it is disposed so it leaves the tray at once, rather than
            // lingering until the pointer passes over it.
            this.appIcon.Visible = false;
            this.appIcon.Dispose();

            // Ends the process directly, because the message loop was started without a form that
            // could close it.
            Environment.Exit(0);
        }



        private void DisplayMaestroConnector(Object sender, EventArgs e)
        {
            // Same disposed-form guard as the click handlers.
            if (frmMainMaestroConnector.IsDisposed) { return; }
            this.frmMainMaestroConnector.Show();
        }

        private void DisplayMaestroOrganizer(Object sender, EventArgs e)
        {
            if (frmMainMaestroConnector.IsDisposed) { return; }
            this.frmMainMaestroConnector.Show();
        }

        private void DisplayMaestroOnline(Object sender, EventArgs e)
        {
            // The URL is handed to the shell, which opens it in the default browser.
            System.Diagnostics.Process.Start("http://www.tunehub.example/");
        }

    }

}
