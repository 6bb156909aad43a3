/*
 * Tests MaestroConnection's socket protocol by playing the connector server. Each test opens a
 * listener on a free loopback port and starts a connection to it on a background thread. It then
 * checks the pipe-separated messages the connection writes and the statuses its callback reports.
 * Statuses arrive on the connection's thread and are read under a lock through Statuses(). The
 * stream tests also write the media cache that keys are looked up in, and the first test drives
 * the signed-in window instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Xunit;

namespace MaestroConnector.Tests
{
    public class ConnectionTests
    {
        /// <summary>
        /// Forty lowercase hex characters, the form of a media key a scan writes; Cache() files one
        /// song under it and the stream tests request it.
        /// </summary>
        private const string Key = "0123456789abcdef0123456789abcdef01234567";
        /// <summary>
        /// Filled by the callback on the connection's thread while the test thread polls it, so
        /// both sides lock it.
        /// </summary>
        private readonly List<string> statuses = new List<string>();
        /// <summary>
        /// Port 0 lets the system pick a free port; xUnit builds a new instance per test, so each
        /// test has its own listener.
        /// </summary>
        private readonly TcpListener server = new TcpListener(IPAddress.Loopback, 0);

        /// <summary>
        /// The window's status label and the given tray icon's text are expected to follow the
        /// connection state, and sign-out must not be logged as a failure.
        /// </summary>
        [Fact]
        public void AfterSignInTheWindowConnectsAndSignOutDisconnectsQuietly()
        {
            MainMaestroConnector window = Ui.SignIn("listener", "secret", false, false);
            NotifyIcon tray = new NotifyIcon();
            window.SetIconExitRef(tray);
            Ui.WaitFor(() => window.labelStatus.Text == "Connected");
            Assert.Equal("Maestro Connector (Connected)", tray.Text);

            window.buttonSignOut.PerformClick();
            // A fixed one-second pause rather than a condition, giving any failure report from the
            // dropped connection time to reach the log before the asserts.
            DateTime end = DateTime.Now.AddSeconds(1);
            Ui.WaitFor(() => DateTime.Now > end);

            Assert.Equal("Not Connected", window.labelStatus.Text);
            Assert.Equal("Maestro Connector (Not Connected)", tray.Text);
            Assert.DoesNotContain("Connection failed", window.listBoxLog.Items.Cast<string>());
            Ui.Close(window);
            tray.Dispose();
        }

        [Fact]
        public void TheConnectorSaysHelloAndAnswersHeartbeats()
        {
            // After the hello, a heartbeat "2|N|" is answered as "|2|N|", and the first one also
            // reports the server online.
            Socket connector = Connect();
            Send(connector, "2|7|");
            Assert.Equal("|2|7|", Receive(connector));
            Assert.Contains("Media Server Online", Statuses());

            // A heartbeat in two pieces, then the rest of it with two more behind it.
            connector.ReceiveTimeout = 10000;
            // "2|1" and "0|2|11|2|12|" join into three heartbeats, 10, 11 and 12, so the
            // connection must keep a partial message across reads; the 200 ms pause keeps the
            // first piece a read of its own, and the timeout above turns a missing answer into a
            // failure instead of a hang.
            Send(connector, "2|1");
            Thread.Sleep(200);
            Send(connector, "0|2|11|2|12|");
            string expected = "|2|10||2|11||2|12|", answers = "", answer;
            // Answers may come in one read or several, so they are joined until the expected
            // length is reached or a read is empty because the socket closed.
            while (answers.Length < expected.Length && (answer = Receive(connector)) != "") { answers += answer; }
            Assert.Equal(expected, answers);
        }

        [Fact]
        public void AStreamRequestSendsTheHeaderAndMp3DataToTheMediaBuffer()
        {
            string folder = Ui.NewFolder("stream");
            Ui.Mp3(folder + "/song.mp3", "Artist", "Title");
            Cache(folder + "/song.mp3");
            TcpListener buffer = new TcpListener(IPAddress.Loopback, 0);
            buffer.Start();
            Socket connector = Connect();

            // After the key come the buffer's host and port, then a second host and port that
            // reappear in the header.
            Send(connector, "1|" + Key + "|127.0.0.1|" + ((IPEndPoint)buffer.LocalEndpoint).Port + "|127.0.0.1|17783|");
            MemoryStream received = new MemoryStream();
            // CopyTo reads until the connection closes its side, so the test needs the buffer
            // socket closed once the file is sent.
            using (TcpClient client = buffer.AcceptTcpClient()) { client.GetStream().CopyTo(received); }

            byte[] stream = received.ToArray();
            string header = Encoding.ASCII.GetString(stream, 0, 1024);
            Assert.StartsWith("|2|ID|CLIENT|127.0.0.1|17783|HTTP/1.1 200 OK", header);
            // The header is padded with X to 1024 bytes; trimming the padding and appending
            // exactly four makes the check independent of the pad length while still requiring a
            // blank line and a pipe before it.
            Assert.EndsWith("\r\n\r\n|XXXX", header.TrimEnd('X') + "XXXX");
            // The file's bytes start right after the 1024-byte header.
            Assert.Equal("ID3", Encoding.ASCII.GetString(stream, 1024, 3));
            Assert.True(stream.Length > 5000);
        }

        [Fact]
        public void AStreamRequestForAnUnknownKeyAsksForARescan()
        {
            // The cached path does not exist, and the requested key differs from Key because every
            // '0' becomes 'f'.
            Cache("/nowhere/song.mp3");
            Socket connector = Connect();
            Send(connector, "1|" + Key.Replace('0', 'f') + "|127.0.0.1|1|127.0.0.1|17783|");
            Ui.WaitFor(() => Statuses().Contains("Requested media not found, please rescan your media."));
        }

        /// <summary>
        /// A command number the connection does not know, and the server closing the socket (null),
        /// must both end in "Connection failed".
        /// </summary>
        [Theory]
        [InlineData("9|unknown|")]
        [InlineData(null)]
        public void AnUnknownCommandOrAClosedServerFailsTheConnection(string message)
        {
            Socket connector = Connect();
            if (message != null) { Send(connector, message); } else { connector.Close(); }
            Ui.WaitFor(() => Statuses().Contains("Connection failed"));
        }

        [Fact]
        public void AnUnreachableServerIsReportedOffline()
        {
            // Starting and stopping the listener yields a port with nothing listening, so the
            // connection is refused.
            server.Start();
            string port = ((IPEndPoint)server.LocalEndpoint).Port.ToString();
            server.Stop();
            Start(port);
            Ui.WaitFor(() => Statuses().Contains("Media Server Offline"));
        }

        // A connection as the window starts it, to a connector server of the test's own.
        private Socket Connect()
        {
            server.Start();
            Start(((IPEndPoint)server.LocalEndpoint).Port.ToString());
            Socket connector = server.AcceptSocket();
            Assert.Equal("|0|ID|CLIENT|", Receive(connector));
            return connector;
        }

        private void Start(string port)
        {
            // "streamer" matches the cache file name Cache() writes, maestro_media_streamer.xml;
            // "ID" and "CLIENT" are the keys the hello must carry.
            MaestroConnection connection = new MaestroConnection(status => { lock (statuses) { statuses.Add(status); } }, "streamer", "ID", "CLIENT", "127.0.0.1", port);
            connection.is_running = true;
            connection.string_callback_ready = true;
            // A background thread, so a connection still running at the end does not keep the test
            // process alive.
            new Thread(connection.BeginProcessing) { IsBackground = true }.Start();
        }

        private string[] Statuses()
        {
            lock (statuses) { return statuses.ToArray(); }
        }

        // The cache as a scan writes it, with one file under Key.
        private static void Cache(string path)
        {
            // The path is HTML-encoded twice, once as XML text and once more because the scan
            // keeps paths encoded inside that text, as ScanTests sees &amp; in a loaded path.
            Directory.CreateDirectory(Ui.DataFolder);
            File.WriteAllText(Ui.DataFolder + "maestro_media_streamer.xml", "<maestro_filelist><file><media_key>" + Key + "</media_key><filename>song.mp3</filename><path>"
                + HttpUtility.HtmlEncode(HttpUtility.HtmlEncode(path)) + "</path></file></maestro_filelist>");
        }

        private static void Send(Socket socket, string message)
        {
            socket.Send(Encoding.ASCII.GetBytes(message));
        }

        /// <summary>
        /// One Receive of up to 256 bytes; the result may hold part of a message or several, and is
        /// empty once the peer has closed.
        /// </summary>
        private static string Receive(Socket socket)
        {
            byte[] buffer = new byte[256];
            return Encoding.ASCII.GetString(buffer, 0, socket.Receive(buffer));
        }
    }
}
