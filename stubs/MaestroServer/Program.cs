// Stand-in for the servers the program talks to, so that it can be tried on one machine. It is not
// the real service. On 127.0.0.1 it runs:
//   17780  the Maestro web service, reached as an HTTP proxy (plain requests and CONNECT with TLS),
//   17781  the connector server, driven by commands on standard input,
//   17782  the media buffer, which saves each stream it is sent.
// Argument: the stubs/ folder (accounts.txt, updates/, cert/media-sync.pfx).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;

/// <summary>
/// Listen gives each port an accepting thread and each client its own thread, which runs ServeWeb,
/// ServeConnector or ServeBuffer, then prints any exception and closes the client. ServeWeb reads
/// the request head, wraps CONNECT tunnels in TLS with the loaded certificate, and passes the body
/// to Route: POSTs check keys (SHA-1 of "id:" or "client:" plus a username in accounts.txt), and
/// GETs serve updates or a generated avatar. The connector field holds the latest connector stream;
/// Send writes to it from the console loop and a 20-second timer. ServeBuffer drops a 1024-byte
/// header and saves the rest to a numbered file.
/// </summary>
class Program
{
    static string stubs;
    static X509Certificate2 certificate;
    static Dictionary<string, string> media = new Dictionary<string, string>();
    static NetworkStream connector;
    static int heartbeat, streams;

    static void Main(string[] args)
    {
        stubs = args.Length > 0 ? args[0] : "..";
        certificate = new X509Certificate2(Path.Combine(stubs, "cert/media-sync.pfx"), "maestro");
        Listen(17780, ServeWeb);
        Listen(17781, ServeConnector);
        Listen(17782, ServeBuffer);
        Console.WriteLine("listening on 127.0.0.1:17780 (web), 17781 (connector), 17782 (media buffer)");
        new Timer(delegate { Send("2|" + (++heartbeat) + "|"); }, null, 20000, 20000);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] command = line.Trim().Split(' ');
            if (command[0] == "stream" && command.Length == 2) { Send("1|" + command[1] + "|127.0.0.1|17782|127.0.0.1|17783|"); }
            else if (command[0] == "artwork" && command.Length == 2) { Send("3|" + command[1] + "|127.0.0.1|17782|127.0.0.1|17783|"); }
            else if (command[0] == "heartbeat") { Send("2|" + (++heartbeat) + "|"); }
            else if (command[0] == "drop" && connector != null) { connector.Close(); connector = null; Console.WriteLine("connector: dropped"); }
            else { Console.WriteLine("commands: stream KEY, artwork KEY, heartbeat, drop"); }
        }
        Thread.Sleep(Timeout.Infinite);
    }

    static void Listen(int port, Action<TcpClient> serve)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(delegate ()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(delegate ()
                {
                    try { serve(client); }
                    catch (Exception e) { Console.WriteLine(port + ": " + e.Message); }
                    finally { client.Close(); }
                }).Start();
            }
        }).Start();
    }

    // ---- the web service ----

    static void ServeWeb(TcpClient client)
    {
        Stream stream = client.GetStream();
        List<string> head = ReadHead(stream);
        if (head.Count == 0) { return; }
        string[] request = head[0].Split(' ');
        if (request[0] == "CONNECT")
        {
            Write(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
            SslStream tls = new SslStream(stream);
            tls.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
            stream = tls;
            head = ReadHead(stream);
            request = head[0].Split(' ');
        }

        int length = 0;
        foreach (string header in head)
        {
            if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) { length = int.Parse(header.Substring(15).Trim()); }
            if (header.StartsWith("Expect: 100-continue", StringComparison.OrdinalIgnoreCase)) { Write(stream, "HTTP/1.1 100 Continue\r\n\r\n"); }
        }
        byte[] body = new byte[length];
        for (int read = 0; read < length; ) { read += stream.Read(body, read, length - read); }

        string path = request[1].StartsWith("http") ? new Uri(request[1]).AbsolutePath : request[1].Split('?')[0];
        string type = "text/xml";
        byte[] reply = Route(request[0], path, body, ref type);
        Console.WriteLine(request[0] + " " + path + (reply == null ? " -> 404" : " -> " + reply.Length + " bytes"));
        if (reply == null)
        {
            Write(stream, "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
        }
        else
        {
            Write(stream, "HTTP/1.1 200 OK\r\nContent-Type: " + type + "\r\nContent-Length: " + reply.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(reply, 0, reply.Length);
        }
        stream.Flush();
        stream.Close();
    }

    static byte[] Route(string method, string path, byte[] body, ref string type)
    {
        if (method == "POST")
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Encoding.UTF8.GetString(body));
            string user = UserOfKeys(Value(doc, "i"), Value(doc, "j"));
            switch (path)
            {
                case "/xml_login.php":
                    string username = Value(doc, "username");
                    if (doc.SelectSingleNode("//password") != null ? Array.IndexOf(Accounts(), username + ":" + Value(doc, "password")) < 0 : user != username)
                    {
                        return Xml("<error>Wrong username or password.</error>");
                    }
                    return Xml("<user><user_id_key>" + Sha1("id:" + username) + "</user_id_key><user_client_key>" + Sha1("client:" + username) + "</user_client_key>"
                        + "<user_username>" + username + "</user_username><user_avatar_url>http://www.musichub.example/avatars/" + username + ".png</user_avatar_url>"
                        + "<connector_server_ip>127.0.0.1</connector_server_ip><connector_server_port>17781</connector_server_port></user>");
                case "/xml_update_files.php":
                    if (user == null) { return Xml("<error>Unknown user keys.</error>"); }
                    string file = Value(doc, "path"), key = Sha1(Value(doc, "i") + file);
                    lock (media) { media[key] = file; }
                    Console.WriteLine("  " + key + " " + file);
                    return Xml("<media_key>" + key + "</media_key>");
                case "/xml_remove_file.php":
                    if (user == null) { return Xml("<error>Unknown user keys.</error>"); }
                    string forgotten = Value(doc, "media_key");
                    lock (media) { media.Remove(forgotten); }
                    Console.WriteLine("  forgot " + forgotten);
                    return Xml("<removed>" + forgotten + "</removed>");
            }
            return null;
        }

        string updates = Path.Combine(stubs, "updates");
        type = "application/octet-stream";
        if (path == "/updates/update.txt")
        {
            StringBuilder list = new StringBuilder();
            foreach (string file in Directory.GetFiles(updates))
            {
                using (MD5 md5 = MD5.Create()) { list.Append(Path.GetFileName(file) + ":1.0.0.0:" + BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file))).Replace("-", "") + ";"); }
            }
            type = "text/plain";
            return Encoding.ASCII.GetBytes(list.ToString());
        }
        if (path.StartsWith("/updates/") && File.Exists(Path.Combine(updates, Path.GetFileName(path))))
        {
            return File.ReadAllBytes(Path.Combine(updates, Path.GetFileName(path)));
        }
        if (path.StartsWith("/avatars/") && path.EndsWith(".png"))
        {
            using (Bitmap avatar = new Bitmap(48, 48))
            using (MemoryStream png = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(avatar)) { g.Clear(Color.SteelBlue); }
                avatar.Save(png, ImageFormat.Png);
                type = "image/png";
                return png.ToArray();
            }
        }
        return null;
    }

    static string[] Accounts()
    {
        return File.ReadAllLines(Path.Combine(stubs, "accounts.txt"));
    }

    // The name of the account whose issued keys these are, or null.
    static string UserOfKeys(string i, string j)
    {
        foreach (string account in Accounts())
        {
            string username = account.Split(':')[0];
            if (username != "" && i == Sha1("id:" + username) && j == Sha1("client:" + username)) { return username; }
        }
        return null;
    }

    static string Value(XmlDocument doc, string name)
    {
        XmlNode node = doc.SelectSingleNode("//" + name);
        return node == null ? null : node.InnerText;
    }

    static byte[] Xml(string inner)
    {
        return Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?><maestro>" + inner + "</maestro>");
    }

    static string Sha1(string text)
    {
        using (SHA1 sha1 = SHA1.Create()) { return BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLower(); }
    }

    static List<string> ReadHead(Stream stream)
    {
        List<string> lines = new List<string>();
        StringBuilder line = new StringBuilder();
        int b;
        while ((b = stream.ReadByte()) >= 0)
        {
            if (b == '\n')
            {
                if (line.Length == 0) { break; }
                lines.Add(line.ToString());
                line.Clear();
            }
            else if (b != '\r') { line.Append((char)b); }
        }
        return lines;
    }

    static void Write(Stream stream, string text)
    {
        byte[] bytes = Encoding.ASCII.GetBytes(text);
        stream.Write(bytes, 0, bytes.Length);
    }

    // ---- the connector server ----

    static void ServeConnector(TcpClient client)
    {
        NetworkStream stream = client.GetStream();
        connector = stream;
        byte[] buffer = new byte[256];
        int read;
        while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
        {
            Console.WriteLine("connector: " + Encoding.ASCII.GetString(buffer, 0, read));
        }
        Console.WriteLine("connector: closed");
    }

    static void Send(string message)
    {
        NetworkStream stream = connector;
        if (stream == null) { return; }
        try
        {
            Write(stream, message);
            Console.WriteLine("connector <- " + message);
        }
        catch (Exception e) { Console.WriteLine("connector: " + e.Message); }
    }

    // ---- the media buffer ----

    static void ServeBuffer(TcpClient client)
    {
        NetworkStream stream = client.GetStream();
        byte[] header = new byte[1024];
        for (int read = 0, n = 1; read < header.Length && n > 0; read += n) { n = stream.Read(header, read, header.Length - read); }
        Console.WriteLine("buffer: header " + Encoding.ASCII.GetString(header).TrimEnd('X', '\0'));
        string file = Path.GetFullPath("maestro_stream_" + Interlocked.Increment(ref streams) + ".bin");
        using (FileStream saved = File.Create(file)) { stream.CopyTo(saved); }
        Console.WriteLine("buffer: saved " + new FileInfo(file).Length + " bytes to " + file);
    }
}
