/*
 * Drives the sign-in panel through Ui.SignIn and checks what the window shows and what it leaves
 * behind. That covers the per-user XML files in the data folder, the startup file and the current
 * user's Run registry value. The refused cases check the message label, the unreachable case swaps
 * the default web proxy, and the last two cover signing in at the next start and signing out.
 */
using System.IO;
using System.Net;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace MaestroConnector.Tests
{
    public class SignInTests
    {
        [Fact]
        public void SigningInWithAnAccountShowsTheSignedInPanelAndSavesTheUser()
        {
            // Deleted first, so the existence check below proves this sign-in wrote the file.
            File.Delete(Ui.DataFolder + "maestro_user_listener.xml");
            MainMaestroConnector window = Ui.SignIn("listener", "secret", true, true);

            Assert.True(window.panelSignedIn.Visible);
            Assert.False(window.panelSignIn.Visible);
            Assert.Equal("listener", window.labelUserUsername.Text);
            // The test web server draws avatars 48 pixels wide, so this shows the avatar from the
            // sign-in reply was fetched and shown.
            Assert.Equal(48, window.pictureBoxAvatar.Image.Width);
            Assert.True(File.Exists(Ui.DataFolder + "maestro_user_listener.xml"));
            Assert.Contains("<sign_on_startup>1</sign_on_startup>", File.ReadAllText(Ui.DataFolder + "maestro_connector_startup.xml"));
            // With both flags set, the Run value must hold this program's own path.
            Assert.Equal(Application.ExecutablePath, Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").GetValue("Maestro Connector"));
            Ui.Close(window);

            // Unchecked, "Run on startup" removes the value again.
            Ui.Close(Ui.SignIn("listener", "secret", false, false));
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").GetValue("Maestro Connector"));
        }

        /// <summary>
        /// A wrong password is refused by the service; an empty username or password gets its own
        /// message.
        /// </summary>
        [Theory]
        [InlineData("listener", "wrong", "Wrong username or password.")]
        [InlineData("", "secret", "Please enter your username and password.")]
        [InlineData("listener", "", "Please enter your username and password.")]
        public void ARefusedSignInStaysOnTheSignInPanelWithAMessage(string username, string password, string message)
        {
            MainMaestroConnector window = Ui.SignIn(username, password, false, false);
            Assert.True(window.panelSignIn.Visible);
            Assert.Equal(message, window.labelMessage.Text);
            Ui.Close(window);
        }

        [Fact]
        public void WithNoServiceTheSignInSaysItCouldNotBeReached()
        {
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // Nothing is expected to listen on port 9 here, so requests through this proxy fail;
            // the old proxy is restored in finally so later tests can reach the service.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
            try
            {
                MainMaestroConnector window = Ui.SignIn("listener", "secret", false, false);
                Assert.Equal("The Maestro service could not be reached.", window.labelMessage.Text);
                Ui.Close(window);
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
            }
        }

        [Fact]
        public void SignInAutomaticallySignsInAtTheNextStartWithTheSavedKeys()
        {
            // Signed in with the first flag set and closed, so a new window finds the saved keys
            // when it starts.
            Ui.Close(Ui.SignIn("listener", "secret", true, false));

            MainMaestroConnector window = new MainMaestroConnector();
            window.Show();
            Assert.True(window.panelSignedIn.Visible);
            Assert.Equal("listener", window.labelUserUsername.Text);
            // An empty password box shows the sign-in used the saved keys rather than a typed
            // password.
            Assert.Equal("", window.textBoxPassword.Text);
            Ui.Close(window);
        }

        [Fact]
        public void SignOutReturnsToTheSignInPanelAndRewritesTheUserFile()
        {
            MainMaestroConnector window = Ui.SignIn("listener", "secret", false, false);
            // Deleted after sign-in, so the assertion below passes only if sign-out writes the
            // file again.
            File.Delete(Ui.DataFolder + "maestro_user_listener.xml");

            window.buttonSignOut.PerformClick();

            Assert.True(window.panelSignIn.Visible);
            Assert.False(window.panelSignedIn.Visible);
            Assert.Contains("<username>listener</username>", File.ReadAllText(Ui.DataFolder + "maestro_user_listener.xml"));
            Ui.Close(window);
        }
    }
}
