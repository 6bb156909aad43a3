using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MaestroConnector.Tests
{
    /// <summary>
    /// Helpers for driving the program's window from a test, as the message loop would.
    /// </summary>
    static class Ui
    {
        public static readonly string DataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/Maestro/";

        /// <summary>Runs the window's messages until the condition holds, or fails after 30 s.</summary>
        public static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>A new window as a first start shows it, with no saved user, folders or media.</summary>
        public static MainMaestroConnector NewWindow()
        {
            Directory.CreateDirectory(DataFolder);
            foreach (string file in new[] { "maestro_connector_startup.xml", "maestro_folders_listener.xml", "maestro_media_listener.xml" })
            {
                File.Delete(DataFolder + file);
            }
            MainMaestroConnector window = new MainMaestroConnector();
            window.Show();
            return window;
        }

        /// <summary>A new window, signed in through its sign-in panel as a user does.</summary>
        public static MainMaestroConnector SignIn(string username, string password, bool signOnStartup, bool runOnStartup)
        {
            MainMaestroConnector window = NewWindow();
            window.textBoxUsername.Text = username;
            window.textBoxPassword.Text = password;
            window.checkBoxSignOnStartup.Checked = signOnStartup;
            window.checkBoxRunOnStartup.Checked = runOnStartup;
            window.buttonSignIn.PerformClick();
            return window;
        }

        /// <summary>An empty folder of the test's own.</summary>
        public static string NewFolder(string name)
        {
            string folder = Path.Combine(Path.GetTempPath(), "maestro_tests", name);
            if (Directory.Exists(folder)) { Directory.Delete(folder, true); }
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Makes a one-second tagged MP3 file with ffmpeg.</summary>
        public static void Mp3(string path, string artist, string title)
        {
            Process ffmpeg = Process.Start("ffmpeg", "-nostdin -loglevel error -y -f lavfi -i sine=duration=1 -metadata artist=\"" + artist + "\" -metadata title=\"" + title + "\" \"" + path + "\"");
            ffmpeg.WaitForExit();
            Assert.Equal(0, ffmpeg.ExitCode);
        }

        /// <summary>Ends a window as the tray's Exit does, so its workers stop.</summary>
        public static void Close(MainMaestroConnector window)
        {
            window.LogoutActionAutoExitNow();
            window.Dispose();
        }
    }
}
