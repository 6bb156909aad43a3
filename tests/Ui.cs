using System;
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

        /// <summary>A new window as a first start shows it, with no saved user.</summary>
        public static MainMaestroConnector NewWindow()
        {
            Directory.CreateDirectory(DataFolder);
            File.Delete(DataFolder + "maestro_connector_startup.xml");
            MainMaestroConnector window = new MainMaestroConnector();
            window.Show();
            return window;
        }
    }
}
