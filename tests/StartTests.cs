/*
 * Starts the program two ways. In-process, App's non-public Start is invoked to check where the
 * window opens and that closing only hides it. As two real processes, it checks that a second
 * start exits with code 0 while the first keeps running.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MaestroConnector.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheWindowWhereTheSettingsPlaceItAndClosingHidesIt()
        {
            // The saved placement the window must take when Start shows it.
            Properties.Settings.Default.Location = new Point(40, 30);
            Properties.Settings.Default.Size = new Size(700, 520);
            Properties.Settings.Default.WindowState = "Normal";
            // Start runs with the working directory at the folder holding the program assembly.
            Environment.CurrentDirectory = Path.GetDirectoryName(typeof(App).Assembly.Location);

            App app = new App();
            // Start and the window field are not public, so they are reached by reflection.
            typeof(App).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(app, null);
            MainMaestroConnector window = (MainMaestroConnector)typeof(App).GetField("frmMainMaestroConnector", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app);

            Assert.True(window.Visible);
            Assert.Equal("Maestro Connector", window.Text);
            Assert.Equal(new Point(40, 30), window.DesktopLocation);
            Assert.Equal(new Size(700, 520), window.Size);

            // Closing must hide the window and leave it undisposed.
            window.Close();
            Ui.WaitFor(() => !window.Visible);
            Assert.False(window.IsDisposed);
            window.Dispose();
            // Disposed here, not by the finalizer after the display connection is gone.
            ((NotifyIcon)typeof(App).GetField("appIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app)).Dispose();
        }

        [Fact]
        public void ASecondStartExitsAtOnceWhileTheFirstRuns()
        {
            // build.sh puts a copy of mono named MaestroConnector beside the program, as start.sh runs it.
            ProcessStartInfo start = new ProcessStartInfo("./MaestroConnector", "MaestroConnector.exe");
            start.UseShellExecute = false;
            using (Process first = Process.Start(start))
            {
                // Two seconds for the first process to start before the second one begins.
                Thread.Sleep(2000);
                using (Process second = Process.Start(start))
                {
                    Assert.True(second.WaitForExit(10000));
                    Assert.Equal(0, second.ExitCode);
                }
                // The first is still running after the second exits, then is killed so it outlives
                // no test.
                Assert.False(first.HasExited);
                first.Kill();
            }
        }
    }
}
