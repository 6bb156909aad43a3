/*
 * Checks the scan behind the window's Scan and Stop buttons, and the saved folder list. Each test
 * builds a fresh folder with the Ui helpers, signs in as listener, adds the folder and waits for
 * the progress label to read "done: N". Results are read back from maestro_media_listener.xml for
 * songs and maestro_folders_listener.xml for folders.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace MaestroConnector.Tests
{
    public class ScanTests
    {
        [Fact]
        public void AScanCachesEachFilesKeyTagsAndPathAndCountsAFileItCannotRead()
        {
            string folder = Ui.NewFolder("scan");
            Ui.Mp3(folder + "/one.mp3", "Artist One", "Title One");
            Ui.Mp3(folder + "/two & more.mp3", "Artist Two", "Title Two");
            // An empty .mp3 that cannot be read and a .txt file: "done: 3" below counts the broken
            // .mp3 but not the text file, while only the two good songs reach the cache.
            File.WriteAllText(folder + "/broken.mp3", "");
            File.WriteAllText(folder + "/notes.txt", "not media");
            MainMaestroConnector window = Ui.SignIn("listener", "secret", false, false);
            window.AddFolder(folder);

            window.buttonScan.PerformClick();
            // Checked straight after the click, so the scan must still be running in the
            // background with the loading image shown.
            Assert.True(window.pictureBoxLoading.Visible);
            Ui.WaitFor(() => window.labelProgress.Text.StartsWith("done"));

            Assert.Equal("done: 3", window.labelProgress.Text);
            Assert.False(window.pictureBoxLoading.Visible);
            Assert.Contains(window.listBoxLog.Items.Cast<string>(), message => message.StartsWith("Media could not be scanned: broken.mp3"));
            XmlDocument cache = new XmlDocument();
            cache.Load(Ui.DataFolder + "maestro_media_listener.xml");
            Assert.Equal(2, cache.SelectNodes("/maestro_filelist/file").Count);
            XmlNode two = cache.SelectSingleNode("//file[song_title='Title Two']");
            Assert.Matches("^[0-9a-f]{40}$", two["media_key"].InnerText);
            Assert.Equal("Artist Two", two["artist_name"].InnerText);
            // The & is still &amp; after XML decoding, so the path is stored HTML-encoded within
            // the XML text.
            Assert.Equal(folder + "/two &amp; more.mp3", two["path"].InnerText);
            Ui.Close(window);
        }

        [Fact]
        public void StopEndsTheScanBeforeAllFilesAreDone()
        {
            string folder = Ui.NewFolder("stop");
            Ui.Mp3(folder + "/0.mp3", "Artist", "Title");
            // Five copies of one song give the scan several files to stop between.
            for (int i = 1; i < 5; i++) { File.Copy(folder + "/0.mp3", folder + "/" + i + ".mp3"); }
            MainMaestroConnector window = Ui.SignIn("listener", "secret", false, false);
            window.AddFolder(folder);

            window.buttonScan.PerformClick();
            window.buttonStop.PerformClick();
            Ui.WaitFor(() => window.labelProgress.Text.StartsWith("done"));

            // The scan may have begun a file before Stop was pressed; it stops before the next one.
            Assert.NotEqual("done: 5", window.labelProgress.Text);
            Ui.Close(window);
        }

        [Fact]
        public void TheFolderListIsKeptAcrossASignOutAndSignIn()
        {
            string kept = Ui.NewFolder("kept"), removed = Ui.NewFolder("removed");
            MainMaestroConnector window = Ui.SignIn("listener", "secret", false, false);
            window.AddFolder(kept);
            window.AddFolder(removed);
            // Only this folder should go; sign-out and sign-in must then reload the remaining one
            // from the folders file.
            window.listBoxFolders.SelectedItem = removed;
            window.buttonRemoveFolder.PerformClick();

            window.buttonSignOut.PerformClick();
            window.textBoxPassword.Text = "secret";
            window.buttonSignIn.PerformClick();

            Assert.Equal(new[] { kept }, window.listBoxFolders.Items.Cast<string>());
            Assert.Contains("<folders><folder>" + kept + "</folder></folders>", File.ReadAllText(Ui.DataFolder + "maestro_folders_listener.xml"));
            Ui.Close(window);
        }
    }
}
