/*
 * Streams one audio file from the user's media library to a remote buffer over TCP. The file is
 * located in the per-user media XML by its media key, then transcoded by an ffmpeg child process
 * writing to standard output. The output is copied onto a socket behind a fixed 1024-byte
 * preamble. Every outcome is reported as a status string through the callback passed to the
 * constructor. The constructor only stores values, so BeginProcessing does all the work in one
 * blocking call.
 */
using System;
using System.Text;
using System.Xml;
using System.Web;
using System.Net.Sockets;
using System.Diagnostics;

namespace MaestroConnector
{
    /// <summary>
    /// Each instance serves one request: the constructor fixes the media key, destination and
    /// format, and BeginProcessing runs once to completion on the caller's thread.
    /// </summary>
    class MaestroConnectionSendFile
    {
        ////////////////////////////////////////////////////////////////////////////////////////////////
        //    external callback methods
        ////////////////////////////////////////////////////////////////////////////////////////////////
        private MaestroConnectionSendFileCallBack CallBackMethod;
        
        ////////////////////////////////////////////////////////////////////////////////////////////////
        //	my instance variables
        ////////////////////////////////////////////////////////////////////////////////////////////////
        private string media_key;
        /// <summary>
        /// Sent as-is at the very start of the TCP stream, ahead of the generated HTTP header and
        /// the '|' separator.
        /// </summary>
        private string request_header;
        /// <summary>
        /// Host and port of the media buffer are kept as strings; the port is parsed only when the
        /// connection is opened.
        /// </summary>
        private string request_media_buffer_ip;
        private string request_media_buffer_port;
        private string my_username;
        /// <summary>
        /// Only "1" and "3" are handled; the same value selects both the HTTP header and the ffmpeg
        /// arguments, so the two switches below must stay in step.
        /// </summary>
        private string my_media_type;

        public MaestroConnectionSendFile(
            MaestroConnectionSendFileCallBack cb,
            string my_media_key,
            string my_request_header,
            string my_request_media_buffer_ip,
            string my_request_media_buffer_port,
            string username,
            string media_type)
        {
            CallBackMethod = cb;
            media_key = my_media_key;
            my_media_type = media_type;
            request_header = my_request_header;
            request_media_buffer_ip = my_request_media_buffer_ip;
            request_media_buffer_port = my_request_media_buffer_port;
            my_username = username;
        }

        /// <summary>
        /// Look up the path, report it, connect, start ffmpeg, send the preamble, then pump ffmpeg
        /// output to the socket until it ends. A lookup miss returns before any connection is
        /// attempted.
        /// </summary>
        public void BeginProcessing()
        {
            //get the actual path of the media
            string media_path = "";
            XmlDocument xml_media = new XmlDocument();

            // The same CommonApplicationData\Maestro folder holds the media list written by the
            // startup scan; CreateDirectory does nothing if it already exists.
            string data_dir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Maestro";
            System.IO.Directory.CreateDirectory(data_dir);

            // One list per user, so the username decides which library is searched.
            string media_xml_file = data_dir + "\\maestro_media_" + my_username + ".xml";
            try
            {
                xml_media.Load(media_xml_file);
            }
            catch (Exception)
            {
                // A missing or malformed list file both end up here, and the user is told to
                // rescan rather than shown the exception.
                CallBackMethod("Requested media not found, please rescan your media.");
                return;
            }

            XmlNodeReader nreader = new XmlNodeReader(xml_media);

            // Forward-only scan: stops at the first file entry whose media_key matches, leaving
            // media_path empty if none does.
            while (nreader.Read())
            {
                if (nreader.NodeType == XmlNodeType.Element && nreader.LocalName == "file")
                {
                    nreader.Read();
                    if (nreader.NodeType == XmlNodeType.Element && nreader.LocalName == "media_key")
                    {
                        // ReadInnerXml also moves the reader past the media_key element, so the
                        // inner loop continues from the following siblings.
                        if (nreader.ReadInnerXml() == media_key)
                        {
                            while (nreader.Read())
                            {
                                if (nreader.NodeType == XmlNodeType.Element && nreader.LocalName == "path")
                                {
                                    // The stored path is encoded twice: an ampersand is saved as
                                    // &amp; and then escaped again in the file, so ReadInnerXml
                                    // returns &amp;amp;; the Replace yields &amp; and HtmlDecode
                                    // yields the plain &.
                                    media_path = nreader.ReadInnerXml();
                                    media_path = media_path.Replace("&amp;", "&");
                                    media_path = HttpUtility.HtmlDecode(media_path);
                                    break;
                                }
                            }
                            // Ends the outer scan once the matching entry has been handled,
                            // whether or not a path element was found inside it.
                            break;
                        }
                    }
                }
            }

            TcpClient tcpmedia = null;
            try
            {
                
                nreader.Close();

                // An empty path means either no entry matched or the entry had no path element.
                if (media_path == null || media_path == "")
                {
                    CallBackMethod("Requested media not found, please rescan your media.");
                    return;
                }
                else
                {
                    CallBackMethod("Transcoding and streaming " + media_path);
                }

                string http_header = null;

                // Builds the HTTP response header that the buffer passes on; any other media type
                // leaves it null, which contributes nothing to the concatenation below.
                switch (my_media_type)
                {
                    case "1":
                        //mp3
                        http_header = "HTTP/1.1 200 OK";
                        http_header += "\r\nServer: Maestro Connector 2.0.11";
                        http_header += "\r\nAccept-Ranges: bytes";
                        http_header += "\r\nContent-Length: 100000000";
                        http_header += "\r\nConnection: close";
                        http_header += "\r\nContent-Type: audio/mpeg";
                        http_header += "\r\nX-Pad: avoid browser bug";
                        http_header += "\r\n";
                        http_header += "\r\n";
                        break;

                    case "3":
                        //wma
                        http_header = "HTTP/1.0 200 OK";
                        http_header += "\r\nContent-Type: audio/x-ms-wma";
                        http_header += "\r\nServer: Maestro";
                        http_header += "\r\nCache-Control: no-cache";
                        http_header += "\r\nPragma: no-cache";
                        http_header += "\r\nPragma: client-id=3423";
                        http_header += "\r\nPragma: features=\"broadcast\"";
                        http_header += "\r\n";
                        http_header += "\r\n";
                        break;
                }

                //connect to media buffer
                tcpmedia = new TcpClient(request_media_buffer_ip, Int32.Parse("0" + request_media_buffer_port)); //connect to media buffer ip/port
                // The port was read as Int32.Parse("0" + port) so an empty string parses as 0
                // instead of throwing, and "8080" becomes "08080", which is still 8080. Buffer
                // sizes match the 20480-byte copy buffer below.
                tcpmedia.SendBufferSize = 20480;
                tcpmedia.ReceiveBufferSize = 20480;

                //set the ffmpeg-arguments
                string arguments = null;
                switch (my_media_type)
                {
                    case "1":
                        // Quotes in the path are backslash-escaped so it stays one quoted
                        // argument; the trailing "-" makes ffmpeg write the encoded stream to
                        // standard output.
                        arguments = "-i \"" + media_path.Replace("\"", "\\\"") + "\" -f mp3 -ab 128 -";
                        break;
                    case "3":
                        arguments = "-i \"" + media_path.Replace("\"", "\\\"") + "\" -f asf -acodec wmav2 -";
                        break;
                }

                //run ffmpeg
                Process ffmpeg = new Process();
                // Resolved through the process search rules, so ffmpeg.exe must sit beside the
                // application or on the PATH.
                ffmpeg.StartInfo.FileName = "ffmpeg.exe";
                ffmpeg.StartInfo.Arguments = arguments;
                ffmpeg.StartInfo.UseShellExecute = false;
                ffmpeg.StartInfo.CreateNoWindow = true;
                // Redirection needs UseShellExecute false and is what lets the loop below read the
                // encoded audio.
                ffmpeg.StartInfo.RedirectStandardOutput = true;
                ffmpeg.Start();

                //begin sending data to media buffer
                try
                {
                    NetworkStream networkStream = tcpmedia.GetStream();

                    // Preamble part one: caller header, HTTP header and the '|' separator, all as
                    // ASCII.
                    byte[] sendBytes1 = Encoding.ASCII.GetBytes(request_header + http_header + "|");
                    byte[] sendBytes2 = Encoding.ASCII.GetBytes("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX");
                    // The preamble is always exactly 1024 bytes: if part one is 300 bytes, 724
                    // padding bytes follow it. Part one must stay at or under 1024 bytes.
                    int bytes_remaining = 1024 - sendBytes1.Length;

                    networkStream.Write(sendBytes1, 0, sendBytes1.Length);
                    networkStream.Write(sendBytes2, 0, bytes_remaining);

                    byte[] readBuffer = new byte[20480];
                    int numBytesRead;
                    // Read returns 0 only when ffmpeg closes its output, so the loop runs until
                    // transcoding finishes; each chunk is forwarded at its actual length.
                    while ((numBytesRead = ffmpeg.StandardOutput.BaseStream.Read(readBuffer, 0, readBuffer.Length)) > 0)
                    {
                        networkStream.Write(readBuffer, 0, numBytesRead);
                    }

                    // Closing the socket marks the end of the stream for the buffer.
                    networkStream.Close();
                    tcpmedia.Close();
                }
                catch (Exception ex1)
                {
                }

                // Close releases the Process handles; it does not stop ffmpeg if it is still
                // running.
                ffmpeg.StandardOutput.Close();
                ffmpeg.Close();
            }
            catch (Exception ex)
            {
                // Reached when connecting or starting ffmpeg fails; errors while streaming were
                // already swallowed by the inner catch.
                CallBackMethod("Connection failed");
            }
            finally
            {
                // Runs on every exit path, including the early return for a missing path, so the
                // connection is never left open.
                if (tcpmedia != null) { tcpmedia.Close(); }
            }
        }
    }
}
