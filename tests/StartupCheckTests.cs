/*
 * Covers two checks that run without a button press. After a sign-in, a media check drops cached
 * songs whose files are gone, adds new ones and has the web service forget the gone keys. When a
 * window starts, an update check compares local update files with the list served from
 * stubs/updates. Both tests wait for log entries, "add_complete" and "complete", that mark the end
 * of each check.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace MaestroConnector.Tests
{
    public class StartupCheckTests
    {
        [Fact]
        public void AfterASignInTheCheckRemovesGoneFilesAndAddsNewOnes()
        {
            string folder = Ui.NewFolder("startup");
            Ui.Mp3(folder + "/gone.mp3", "Gone", "Gone");
            Ui.Mp3(folder + "/kept.mp3", "Kept", "Kept");
            MainMaestroConnector window = Ui.SignIn("listener", "secret", false, false);
            // The check that follows this first sign-in has ended once the window is connected.
            Ui.WaitFor(() => window.labelStatus.Text == "Connected");
            // One scan so the cache holds gone.mp3 and kept.mp3 before the files change.
            window.AddFolder(folder);
            window.buttonScan.PerformClick();
            Ui.WaitFor(() => window.labelProgress.Text.StartsWith("done"));
            // Noted now because the check should ask the service to forget this key, and the
            // server log is searched for it.
            string goneKey = Cache().SelectSingleNode("//file[filename='gone.mp3']/media_key").InnerText;
            File.Delete(folder + "/gone.mp3");
            Ui.Mp3(folder + "/new.mp3", "New", "New");

            // Signing in again runs the check that should find gone.mp3 missing and new.mp3 new.
            window.buttonSignOut.PerformClick();
            window.textBoxPassword.Text = "secret";
            window.buttonSignIn.PerformClick();
            Ui.WaitFor(() => window.listBoxLog.Items.Contains("add_complete"));

            Assert.Contains("Removed " + folder + "/gone.mp3 (file not found)", window.listBoxLog.Items.Cast<string>());
            Assert.Contains("Added new.mp3", window.listBoxLog.Items.Cast<string>());
            XmlDocument cache = Cache();
            // The gone file is dropped and the new one follows the kept one, with a key shaped
            // like a scan's.
            Assert.Equal(new[] { "kept.mp3", "new.mp3" }, cache.SelectNodes("//file/filename").Cast<XmlNode>().Select(name => name.InnerText));
            Assert.Matches("^[0-9a-f]{40}$", cache.SelectSingleNode("//file[filename='new.mp3']/media_key").InnerText);
            // build.sh keeps the stand-in's output in tests/bin/server.log.
            Assert.Contains("forgot " + goneKey, File.ReadAllText(Application.StartupPath + "/../../server.log"));
            // The check has let go of the folders file, so Add Folder and Remove save the list shown.
            string added = Ui.NewFolder("added");
            window.AddFolder(added);
            window.listBoxFolders.SelectedItem = folder;
            window.buttonRemoveFolder.PerformClick();
            Assert.Equal(new[] { added }, window.listBoxFolders.Items.Cast<string>());
            Assert.Contains("<folders><folder>" + added + "</folder></folders>", File.ReadAllText(Ui.DataFolder + "maestro_folders_listener.xml"));
            Ui.Close(window);
        }

        [Fact]
        public void AtStartTheUpdateCheckFetchesMissingAndChangedFilesAndLeavesMatchingOnes()
        {
            // stubs/updates lies four levels above the program folder; the test web server lists
            // each of its files in update.txt with an MD5 of the contents.
            string app = Application.StartupPath + "/", served = app + "../../../../stubs/updates/";
            // Earlier tests' windows may still be in their own update checks of this folder: let them end.
            System.DateTime quiet = System.DateTime.Now.AddSeconds(1);
            Ui.WaitFor(() => System.DateTime.Now > quiet);
            // One update file missing and one whose contents differ from the served copy.
            File.Delete(app + "maestro_update_info.txt");
            File.WriteAllText(app + "maestro_update_notes.txt", "old notes");

            MainMaestroConnector window = Ui.NewWindow();
            Ui.WaitFor(() => window.listBoxLog.Items.Contains("complete"));
            Ui.Close(window);

            Assert.Equal(File.ReadAllText(served + "maestro_update_info.txt"), File.ReadAllText(app + "maestro_update_info.txt"));
            Assert.Equal(File.ReadAllText(served + "maestro_update_notes.txt"), File.ReadAllText(app + "maestro_update_notes.txt"));
            // The replaced local file is kept beside the new one with .old appended.
            Assert.Equal("old notes", File.ReadAllText(app + "maestro_update_notes.txt.old"));
            // Saved so the second start can be shown to leave the matching notes file unwritten.
            System.DateTime written = File.GetLastWriteTimeUtc(app + "maestro_update_notes.txt");

            window = Ui.NewWindow();
            Ui.WaitFor(() => window.listBoxLog.Items.Contains("complete"));
            Ui.Close(window);

            Assert.Equal(written, File.GetLastWriteTimeUtc(app + "maestro_update_notes.txt"));
            // A start with nothing changed must also leave no .old copy behind.
            Assert.False(File.Exists(app + "maestro_update_notes.txt.old"));
        }

        private static XmlDocument Cache()
        {
            XmlDocument cache = new XmlDocument();
            cache.Load(Ui.DataFolder + "maestro_media_listener.xml");
            return cache;
        }
    }
}
