/*
 * Keeps a TCP session with a connector server and acts on the pipe-delimited messages it sends.
 * BeginProcessing connects and sends a login message carrying the id and client keys, then calls
 * ReceiveRequests once per message while is_running is true. Stream (1) and artwork (3) requests
 * each start a MaestroConnectionSendFile on its own thread, heartbeats (2) are echoed back, and
 * any other type ends the session. Two timers share is_running and the socket with the loop:
 * ping_timer closes the session if a read cycle lasts a minute, and connection_timer closes it
 * when the machine reports no connection. Status reaches the caller only as plain strings through
 * CallBackMethod.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;
using System.IO;

namespace MaestroConnector
{
    class MaestroConnection
    {
        private MaestroConnectionCallBack CallBackMethod;
        private string my_username;
        private string my_user_id_key;
        private string my_user_client_key;
        private string my_connector_server_ip;
        private string my_connector_server_port;
        /// <summary>
        /// Imported from WININET: returns true when the system reports a connection and fills the
        /// flags with its kind; only the returned bool is used here.
        /// </summary>
        [DllImport("WININET", CharSet = CharSet.Auto)]
        public static extern bool InternetGetConnectedState(
            ref InternetConnectionState lpdwFlags,
            int dwReserved);
        public Socket myConnectorServerSocket;

        /// <summary>
        /// One-shot 60-second watchdog, restarted before every read cycle in BeginProcessing.
        /// </summary>
        private System.Timers.Timer ping_timer = new System.Timers.Timer();
        private System.Timers.Timer connection_timer = new System.Timers.Timer();
        /// <summary>
        /// The receive loop runs only while this is true, and every error path clears it; nothing
        /// in this class sets it to true.
        /// </summary>
        public bool is_running;
        /// <summary>
        /// BeginProcessing will not connect until the caller sets this to true.
        /// </summary>
        public bool string_callback_ready;
        /// <summary>
        /// Text received after the end of the last complete message, carried over as the start of
        /// the next ReceiveRequests call.
        /// </summary>
        private string pending_data = "";

        /// <summary>
        /// Bit flags, so the value InternetGetConnectedState writes can combine several of them.
        /// </summary>
        public enum InternetConnectionState : int
        {
            INTERNET_CONNECTION_MODEM = 0x1,
            INTERNET_CONNECTION_LAN = 0x2,
            INTERNET_CONNECTION_PROXY = 0x4,
            INTERNET_RAS_INSTALLED = 0x10,
            INTERNET_CONNECTION_OFFLINE = 0x20,
            INTERNET_CONNECTION_CONFIGURED = 0x40
        }

        public MaestroConnection(MaestroConnectionCallBack cb, string username, string user_id_key, string user_client_key, string connector_server_ip, string connector_server_port)
        {
            CallBackMethod = cb;
            my_username = username;
            my_user_id_key = user_id_key;
            my_user_client_key = user_client_key;
            my_connector_server_ip = connector_server_ip;
            my_connector_server_port = connector_server_port;
            ping_timer.Elapsed += new ElapsedEventHandler(ping_timer_event);
            ping_timer.Interval = 60000;
            ping_timer.AutoReset = false;
            connection_timer.Elapsed += new ElapsedEventHandler(connection_timer_event);
            connection_timer.Interval = 10000;
            connection_timer.AutoReset = true;
        }

        /// <summary>
        /// Fires every ten seconds; when the system reports no connection, closing the socket makes
        /// a blocked Receive throw, and because is_running is already false the catch in
        /// ReceiveRequests reports nothing more.
        /// </summary>
        private void connection_timer_event(Object source, ElapsedEventArgs Eargs)
        {
            InternetConnectionState flags = 0;
            bool Conn = InternetGetConnectedState(ref flags, 0);
            if (Conn == true)
            {
                return;
            }
            else
            {
                is_running = false;
                myConnectorServerSocket.Close();
                connection_timer.Stop();
                CallBackMethod("Connection timeout");
                ping_timer.Stop();
                CallBackMethod("no longer connected");
            }
        }

        private void ping_timer_event(Object source, ElapsedEventArgs Eargs)
        {
            // Still running after 60 seconds means the current read cycle has not finished;
            // closing the socket unblocks Receive.
            if (is_running == true)
            {
                CallBackMethod("Connection timeout");
                ping_timer.Stop();
                is_running = false;
                myConnectorServerSocket.Close();
                CallBackMethod("Connection failed");
            }
            else
            {
                ping_timer.Enabled = false;
            }
        }

        private delegate void MaestroConnectionSendFileLocalCallBack(string status);
        /// <summary>
        /// Send threads report through this, so CallBackMethod may be called from those threads as
        /// well as this one.
        /// </summary>
        private void MaestroConnectionSendFileLocal(string status)
        {
            CallBackMethod(status);
        }

        public void BeginProcessing()
        {
            // Polls every 100 ms, sending "string_callback_ready" on each pass so the receiver can
            // respond by setting the flag.
            while (string_callback_ready == false) { Thread.Sleep(100); CallBackMethod("string_callback_ready"); }
            // int.Parse throws on a port string that is not a number, and nothing here catches it.
            if (ConnectorServerConnect(my_connector_server_ip, int.Parse(my_connector_server_port)))
            {
                CallBackMethod("Media Server Online");
                while (is_running)
                {
                    // Stop followed by Start restarts the 60-second countdown from zero for each
                    // message.
                    ping_timer.Stop();
                    ping_timer.Start();
                    connection_timer.Start();
                    ReceiveRequests();
                }
            }
            else
            {
                ping_timer.Enabled = false;
                is_running = false;
                CallBackMethod("Media Server Offline");
            }
        }

        private bool ConnectorServerConnect(string server, int port)
        {
            // Login message, for example "|0|abc|xyz|" for id key "abc" and client key "xyz".
            string connection_string = "|0|" + my_user_id_key + "|" + my_user_client_key + "|";
            Byte[] SendBytes = Encoding.ASCII.GetBytes(connection_string);
            
            myConnectorServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            
            // Establish the remote endpoint for the socket.
            IPEndPoint remoteEP = new IPEndPoint(IPAddress.Parse(server), port);
            // Connect to a remote device.
            try
            {
                // Connect to the remote endpoint.
                myConnectorServerSocket.Connect(remoteEP);
            }
            catch (Exception)
            {
                // A failed connect returns false, which makes BeginProcessing report "Media Server
                // Offline".
                myConnectorServerSocket.Close();
                return false;
            }
            if (myConnectorServerSocket != null)
            {
                myConnectorServerSocket.Send(SendBytes, SendBytes.Length, 0);
                return true;
            }
            else
            {
                is_running = false;
                ping_timer.Enabled = false;
                CallBackMethod("Connection failed");
            }
            return false;
        }

        /// <summary>
        /// Returns a connected socket, or null when Connect throws.
        /// </summary>
        private Socket ConnectSocket(string server, int port)
        {
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // Establish the remote endpoint for the socket.
            IPEndPoint remoteEP = new IPEndPoint(IPAddress.Parse(server), port);
            // Connect to a remote device.
            try
            {
                // Connect to the remote endpoint.
                s.Connect(remoteEP);
            }
            catch (Exception)
            {
                s.Close();
                return null;
            }
            return s;
        }

        private void ReceiveRequests()
        {
            try
            {
                int myConnectorServerBytes = 0;
                string RecvData = pending_data;
                string SongName = "";
                string MediaBufferIp = "";
                string MediaBufferPort = "";
                string IpAddress = "";
                string MediaServerPort = "";
                byte[] MyConnectorServerBuffer = new byte[256];

                // A message can come in pieces, or with the next one behind it: read up to the '|'
                // after its last field (the sixth for a stream or artwork request, the second for a
                // heartbeat) and keep what follows for the next call.
                string[] Split = RecvData.Split('|');
                int fields;
                // The field count is recomputed each pass because Split[0] can change as data
                // arrives. Example: with "2|17|1|a" buffered, Split has 4 parts, more than 2, so
                // no read is made; with only "1|song" buffered, 2 parts is at most 6, so reading
                // continues until a '|' follows the sixth field.
                while (Split.Length <= (fields = Split[0] == "2" ? 2 : (Split[0] == "1" || Split[0] == "3") ? 6 : 1))
                {
                    myConnectorServerBytes = myConnectorServerSocket.Receive(MyConnectorServerBuffer);
                    // Zero bytes means the peer closed; the partial message then falls through to
                    // default, or throws on a missing field and is handled by the catch.
                    if (myConnectorServerBytes == 0) { break; }
                    RecvData += Encoding.ASCII.GetString(MyConnectorServerBuffer, 0, myConnectorServerBytes);
                    Split = RecvData.Split('|');
                }
                // Continuing the example, "2|17|1|a" leaves pending_data as "1|a"; when the loop
                // ended on a close, the count can be too small and the remainder is cleared.
                pending_data = Split.Length > fields ? String.Join("|", Split, fields, Split.Length - fields) : "";
                switch (Split[0])
                {
                    case "1": //file stream
                        SongName = Split[1];
                        MediaBufferIp = Split[2];
                        MediaBufferPort = Split[3];
                        IpAddress = Split[4];
                        MediaServerPort = Split[5];

                        // Substring throws when the name is shorter than 40 characters; the catch
                        // below then ends the session.
                        string song_id = SongName.Substring(0, 40);
                        // The type-2 message, built from the request's address and port, is handed
                        // to the sender thread.
                        string buffer_connect_string = "|2|" + my_user_id_key + "|" + my_user_client_key + "|" + IpAddress + "|" + MediaServerPort + "|";
                        MaestroConnectionSendFileCallBack send_file_callback = new MaestroConnectionSendFileCallBack(MaestroConnectionSendFileLocal);
                        MaestroConnectionSendFile SendFile = new MaestroConnectionSendFile(send_file_callback, song_id, buffer_connect_string, MediaBufferIp, MediaBufferPort, my_username, Split[0]);
                        // Each transfer runs on its own thread, so the read loop goes on while
                        // files are sent.
                        Thread send_file_thread = new Thread(new
                        ThreadStart(SendFile.BeginProcessing));
                        send_file_thread.Start();
                        break;
                    case "2": //heartbeat
                        // Echoes the heartbeat token: receiving "2|17|" sends "|2|17|".
                        string return_string = "|2|" + Split[1] + "|";
                        Byte[] SendBytes = Encoding.ASCII.GetBytes(return_string);
                        myConnectorServerSocket.Send(SendBytes);
                        break;
                    case "3": //artwork
                        SongName = Split[1];
                        MediaBufferIp = Split[2];
                        MediaBufferPort = Split[3];
                        IpAddress = Split[4];
                        MediaServerPort = Split[5];

                        string artwork_id = SongName.Substring(0, 40);
                        string artwork_buffer_connect_string = "|2|" + my_user_id_key + "|" + my_user_client_key + "|" + IpAddress + "|" + MediaServerPort + "|";
                        MaestroConnectionSendFileCallBack artwork_callback = new MaestroConnectionSendFileCallBack(MaestroConnectionSendFileLocal);
                        MaestroConnectionSendFile SendArtwork = new MaestroConnectionSendFile(artwork_callback, artwork_id, artwork_buffer_connect_string, MediaBufferIp, MediaBufferPort, my_username, Split[0]);
                        Thread artwork_thread = new Thread(new
                        ThreadStart(SendArtwork.BeginProcessing));
                        artwork_thread.Start();
                        break;
                    default:
                        // An unknown message type ends the session just as a socket error does.
                        myConnectorServerSocket.Close();
                        is_running = false;
                        ping_timer.Enabled = false;
                        CallBackMethod("Connection failed");
                        break;
                }
            }

            catch (Exception r)
            {
                if (is_running) // if the user simply closed the connector, don't think of this as an unexpected connection closure.
                {
                    // Reports the full exception text before the usual "Connection failed" status.
                    CallBackMethod("connection error= " + r.ToString());
                    myConnectorServerSocket.Close();
                    is_running = false;
                    ping_timer.Enabled = false;
                    CallBackMethod("Connection failed");
                }
            }
        }
    }
}
