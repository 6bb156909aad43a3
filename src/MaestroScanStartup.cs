/*
 * Brings a user's saved media list in line with the disk at startup and mirrors every change to a
 * web service. Entries whose files no longer exist are dropped and reported to the server. Audio
 * files found under the user's watched folders that have no entry yet are then tagged, registered
 * with the server and appended. The shared xml_media document is the list that gets saved; the two
 * passes each load their own copy of the file for lookups, so edits never touch the collection
 * being walked. Progress goes out as strings through the callback, ending with "complete" or
 * "add_complete".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Net;
using System.IO;
using System.Web;

namespace MaestroConnector
{
    /// <summary>
    /// Used for one startup pass: construct with the callback and user keys, set
    /// string_callback_ready when the listener is attached, then call BeginProcessing.
    /// </summary>
    class MaestroScanStartup
    {
        ////////////////////////////////////////////////////////////////////////////////////////////////
        //    external callback methods
        ////////////////////////////////////////////////////////////////////////////////////////////////
        private MaestroScanStartupCallBack CallBackMethod;

        /// <summary>
        /// Selects the per-user media and folder files by name.
        /// </summary>
        private string my_username;
        /// <summary>
        /// These two keys are sent to the server as the &lt;i&gt; and &lt;j&gt; elements of every
        /// request.
        /// </summary>
        private string my_user_id_key;
        private string my_user_client_key;

        ////////////////////////////////////////////////////////////////////////////////////////////////
        //    my instance variables - public
        ////////////////////////////////////////////////////////////////////////////////////////////////
        public bool is_running = false;
        /// <summary>
        /// Set from outside once the receiver of the callback is ready; BeginProcessing blocks
        /// until then.
        /// </summary>
        public bool string_callback_ready = false;

        ////////////////////////////////////////////////////////////////////////////////////////////////
        //    my instance variables - private
        ////////////////////////////////////////////////////////////////////////////////////////////////
        private string media_xml_file;
        /// <summary>
        /// The live media list: removals and additions are applied here and it is what gets saved
        /// back to disk.
        /// </summary>
        private XmlDocument xml_media = new XmlDocument();

        public MaestroScanStartup(
            MaestroScanStartupCallBack cb,
            string username,
            string user_id_key,
            string user_client_key)
        {
            CallBackMethod = cb;
            my_username = username;
            my_user_id_key = user_id_key;
            my_user_client_key = user_client_key;
        }

        /// <summary>
        /// Order matters: removals are saved and signalled before additions start, and the elapsed
        /// time covers the whole check including the wait for the handshake.
        /// </summary>
        public void BeginProcessing()
        {
            DateTime StartMedia = DateTime.Now;

            // Every 100 ms the callback receives "string_callback_ready" until the flag is set, so
            // this loops for as long as nobody sets it.
            while (string_callback_ready == false)
            {
                System.Threading.Thread.Sleep(100);
                CallBackMethod("string_callback_ready");
            }

            CallBackMethod("Media check started.");

            // Check if we have any file data.
            string data_dir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Maestro";
            System.IO.Directory.CreateDirectory(data_dir);

            media_xml_file = data_dir + "\\maestro_media_" + my_username + ".xml";

            // With no list yet there is nothing to check, so it reports zero seconds and
            // "complete" instead of "add_complete".
            if (File.Exists(media_xml_file) == false)
            {
                CallBackMethod("Startup check took 0 seconds.");
                CallBackMethod("complete");
                return;
            }

            // Must load before RemovingMissingMedia, which edits this document.
            xml_media.Load(media_xml_file);
            
            // Step 1:  Run through database file and make sure all elements' file paths exist.  Remove them if they do not.
            RemovingMissingMedia();
            // Saves after removals so they persist even if the addition pass fails.
            xml_media.Save(media_xml_file);
            CallBackMethod("remove_complete");
            
            // Step 2:  Scan to check for any NEW files.
            AddNewMedia();

            DateTime EndMedia = DateTime.Now;
            TimeSpan FinalMedia = EndMedia - StartMedia;
            // Rounds up, so 2.1 seconds is reported as 3.
            CallBackMethod("Startup check took " + Math.Ceiling(FinalMedia.TotalSeconds) + " seconds.");

            // Send complete signal
            CallBackMethod("add_complete");
        }

        /// <summary>
        /// Walks a fresh copy of the list and calls RemoveMedia for each entry whose decoded path
        /// is not on disk; RemoveMedia deletes from the field document, so the node list being
        /// enumerated never changes.
        /// </summary>
        private void RemovingMissingMedia()
        {
            string media_key = null;
            string media_path = null;

            // This local shadows the field on purpose: it is only read, never saved.
            XmlDocument xml_media = new XmlDocument();
            xml_media.Load(media_xml_file);

            XmlElement root = xml_media.DocumentElement;
            XmlNodeList list = root.GetElementsByTagName("file");

            IEnumerator enumerator = list.GetEnumerator();
            while (enumerator.MoveNext())
            {
                XmlNode node = (XmlNode)enumerator.Current;
                // Assumes the child order addFile writes: media_key at index 0, filename at 1,
                // path at 2.
                media_path = node.ChildNodes[2].InnerText;
                // InnerText removes one level of escaping and HtmlDecode the stored HtmlEncode,
                // giving the real file path.
                media_path = HttpUtility.HtmlDecode(media_path);

                if (!File.Exists(media_path))
                {
                    media_key = node.ChildNodes[0].InnerText;
                    RemoveMedia(media_key, media_path);
                }
            }

            // Drops the temporary copy's content; the field document is unaffected.
            xml_media.RemoveAll();
        }

        /// <summary>
        /// Deletes the entry with the given key from xml_media and tells the server. If no entry
        /// matches, the null node throws, nothing is sent, and an error message is reported
        /// instead.
        /// </summary>
        private void RemoveMedia(string media_key, string path)
        {
            try
            {
                XmlElement root = xml_media.DocumentElement;
                XmlNode delete_file = root.SelectSingleNode("descendant::file[media_key='" + media_key + "']");
                delete_file.RemoveAll();
                root.RemoveChild(delete_file);

                // remove that path from the list of files and send data to server.
                string xml_string = "<maestro><remove_file><i>" + this.my_user_id_key + "</i><j>" + this.my_user_client_key + "</j><media_key>" + media_key + "</media_key></remove_file></maestro>";
                XmlDocument xmlinput = new XmlDocument();
                xmlinput.LoadXml(xml_string);

                // The current time in the query string makes each request URL different, so a
                // cached response is not reused.
                string URL = "http://www.musichub.example/xml_remove_file.php?uncache=" + DateTime.Now.ToString();
                // The server's reply is not read; a failed request returns null without raising,
                // so the success message is still sent.
                SubmitDocument(xmlinput, URL);

                CallBackMethod("Removed " + path + " (file not found)");
            }
            catch (Exception e1)
            {
                CallBackMethod("Error when trying to remove: " + path);
            }
        }

        /// <summary>
        /// Reads the watched folders list and checks each folder for unlisted audio files. A
        /// missing folders file ends the pass quietly, and any exception here is swallowed.
        /// </summary>
        private void AddNewMedia()
        {
            // load maestro_media xml
            try
            {
                // Get the current media tree of the user.
                XmlDocument xml_doc_media = new XmlDocument();
                // A separate copy used only as a lookup index for already-listed paths.
                xml_doc_media.Load(media_xml_file);

                XPathNavigator xpmedia = xml_doc_media.CreateNavigator();

                // Get the current folders of the user.

                string data_dir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Maestro";
                System.IO.Directory.CreateDirectory(data_dir);

                string folder_xml_file = data_dir + "\\maestro_folders_" + my_username + ".xml";

                // If no folder data, just return
                if (File.Exists(folder_xml_file) == false)
                {
                    return;
                }

                // Every text node anywhere in the folders file is taken as a folder path, whatever
                // element encloses it.
                XmlTextReader xmlreader = new XmlTextReader(folder_xml_file);

                while (xmlreader.Read())
                {
                    if (xmlreader.NodeType == XmlNodeType.Text)
                    {
                        checkFolderForNewFiles(xmlreader.Value, ref xpmedia);
                    }
                }
                // Only reached when no exception occurs; otherwise the reader is left open.
                xmlreader.Close();
            }
            catch (Exception e1)
            {
            }

        }

        /// <summary>
        /// Recursively lists the folder, picks audio files by extension and adds any whose path is
        /// not in the lookup copy. An inaccessible or missing folder throws from GetFiles and the
        /// whole folder is skipped silently.
        /// </summary>
        private void checkFolderForNewFiles(string folder, ref XPathNavigator nav)
        {
            CallBackMethod("Checking " + folder + " for new media.");

            DirectoryInfo di = new DirectoryInfo(folder);

            try
            {
                // AllDirectories includes every subfolder, so nested watched folders list the same
                // files more than once.
                FileInfo[] rgFiles = di.GetFiles("*.*", SearchOption.AllDirectories);

                foreach (FileInfo fi in rgFiles)
                {
                    // Lowercased so ".MP3" and ".mp3" both match.
                    switch (fi.Extension.ToLower())
                    {
                        case ".mp3":
                        case ".wma":
                        case ".m4a":
                        case ".aac":
                        case ".ogg":
                        case ".flac":
                        case ".wav":
                            try
                            {
                                // Paths are stored HtmlEncoded, so the file's name is encoded the
                                // same way before being compared; a path containing a double quote
                                // breaks the XPath and lands in the catch, which adds it.
                                XPathNavigator path_nav = nav.SelectSingleNode("//file[path=\"" + HttpUtility.HtmlEncode(fi.FullName) + "\"]");
                                // A match is removed from the lookup copy only, so that copy
                                // shrinks as files are found. With no match, SelectSingleNode
                                // returns null and this throws, which is how a new file reaches
                                // the catch.
                                path_nav.DeleteSelf();
                            }
                            catch
                            {
                                // file isnt already in the xml, so lets add it
                                addFile(fi.FullName);
                                // Saved after every addition, so an interrupted scan keeps what it
                                // has already added.
                                xml_media.Save(media_xml_file);
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
            catch (System.Exception excpt)
            {
            }
        }

        /// <summary>
        /// Reads tags and audio properties, registers the file with the server to obtain a media
        /// key, then appends a complete file element to xml_media. Any failure, including an
        /// unreachable server, reports an error and adds nothing.
        /// </summary>
        private void addFile(string fileString)
        {
            // Create a new file element.
            FileInfo fi = new FileInfo(fileString);

            try
            {
                // TagLib throws for files it cannot parse, which skips the file with an error
                // message.
                TagLib.File media_file = TagLib.File.Create(fi.FullName);

                string filename1 = fi.Name;
                string path1 = fi.FullName;
                string ext1 = fi.Extension;
                string artist_name = "";
                string song_title = "";
                string genre = "";
                string comments = "";
                string album_name = "";
                string year = "";
                string track_number = "";
                string duration = "";
                string bit_rate = "";
                string is_protected = "";
                string sample_rate = "";
                string channels = "";

                // Each field is read in its own try so one unreadable value only leaves that field
                // empty.
                try
                {
                    artist_name = media_file.Tag.JoinedPerformers;
                }
                catch (Exception e2)
                {
                    artist_name = "";
                }

                try
                {
                    song_title = media_file.Tag.Title;
                }
                catch (Exception e10)
                {
                    song_title = "";
                }

                try
                {
                    genre = media_file.Tag.JoinedGenres;
                }
                catch (Exception e4)
                {
                    genre = "";
                }

                try
                {
                    comments = media_file.Tag.Comment;
                }
                catch (Exception e5)
                {
                    comments = "";
                }

                try
                {
                    album_name = media_file.Tag.Album;
                }
                catch (Exception e6)
                {
                    album_name = "";
                }

                try
                {
                    year = media_file.Tag.Year.ToString();
                }
                catch (Exception e7)
                {
                    year = "";
                }

                try
                {
                    track_number = media_file.Tag.Track.ToString();
                }
                catch (Exception e8)
                {
                    track_number = "";
                }

                try
                {
                    // TimeSpan text is cut at the first dot: "00:03:25.1234567" becomes
                    // "00:03:25". A duration with no fraction has no dot, Substring throws, and
                    // the field stays empty.
                    duration = media_file.Properties.Duration.ToString();
                    int dot_position = duration.IndexOf(".");
                    duration = duration.Substring(0, dot_position);
                }
                catch (Exception e9)
                {
                    duration = "";
                }

                try
                {
                    bit_rate = media_file.Properties.AudioBitrate.ToString();
                }
                catch (Exception e91)
                {
                    bit_rate = "";
                }

                try
                {
                    sample_rate = media_file.Properties.AudioSampleRate.ToString();
                }
                catch (Exception e92)
                {
                    sample_rate = "";
                }

                try
                {
                    channels = media_file.Properties.AudioChannels.ToString();
                }
                catch (Exception e93)
                {
                    channels = "";
                }
                try
                {
                    // Only WMA files are checked; finding any of the three descriptors marks the
                    // file "Yes", and a missing ASF tag falls into the catch as not protected.
                    if (ext1.ToLower() == ".wma")
                    {
                        TagLib.Asf.Tag wma_file = media_file.GetTag(TagLib.TagTypes.Asf) as TagLib.Asf.Tag;
                        if (wma_file.GetDescriptorString("WM/Is_Protected", "Is_Protected", "DigitallySecure") != null)
                        {
                            is_protected = "Yes";
                        }
                        else
                        {
                            is_protected = "";
                        }
                    }
                    else
                    {
                        is_protected = "";
                    }
                }
                catch (Exception e94)
                {
                    is_protected = "";
                }

                // Encoded so the concatenated request below stays well-formed XML; the same
                // encoded text is later stored as element content.
                filename1 = HttpUtility.HtmlEncode(filename1);
                path1 = HttpUtility.HtmlEncode(path1);
                ext1 = HttpUtility.HtmlEncode(ext1);
                artist_name = HttpUtility.HtmlEncode(artist_name);
                song_title = HttpUtility.HtmlEncode(song_title);
                genre = HttpUtility.HtmlEncode(genre);
                comments = HttpUtility.HtmlEncode(comments);
                album_name = HttpUtility.HtmlEncode(album_name);
                year = HttpUtility.HtmlEncode(year);
                track_number = HttpUtility.HtmlEncode(track_number);
                duration = HttpUtility.HtmlEncode(duration);
                bit_rate = HttpUtility.HtmlEncode(bit_rate);
                is_protected = HttpUtility.HtmlEncode(is_protected);
                sample_rate = HttpUtility.HtmlEncode(sample_rate);
                channels = HttpUtility.HtmlEncode(channels);

                string xml_string1 = "";
                xml_string1 += "<maestro>";
                xml_string1 += "<update_file>";
                xml_string1 += "<i>" + this.my_user_id_key + "</i>";
                xml_string1 += "<j>" + this.my_user_client_key + "</j>";
                xml_string1 += "<file>";
                xml_string1 += "<filename>" + filename1 + "</filename>";
                xml_string1 += "<path>" + path1 + "</path>";
                xml_string1 += "<ext>" + ext1 + "</ext>";

                // Empty fields are left out of the server request but still written locally below.
                if (artist_name != "") { xml_string1 += "<artist_name>" + artist_name + "</artist_name>"; }
                if (song_title != "") { xml_string1 += "<song_title>" + song_title + "</song_title>"; }
                if (genre != "") { xml_string1 += "<genre>" + genre + "</genre>"; }
                if (comments != "") { xml_string1 += "<comments>" + comments + "</comments>"; }
                if (album_name != "") { xml_string1 += "<album_name>" + album_name + "</album_name>"; }
                if (year != "") { xml_string1 += "<year>" + year + "</year>"; }
                if (track_number != "") { xml_string1 += "<track_number>" + track_number + "</track_number>"; }
                if (duration != "") { xml_string1 += "<duration>" + duration + "</duration>"; }
                if (bit_rate != "") { xml_string1 += "<bit_rate>" + bit_rate + "</bit_rate>"; }
                if (is_protected != "") { xml_string1 += "<protected>" + is_protected + "</protected>"; }
                if (sample_rate != "") { xml_string1 += "<sample_rate>" + sample_rate + "</sample_rate>"; }
                if (channels != "") { xml_string1 += "<channels>" + channels + "</channels>"; }

                xml_string1 += "</file>";

                xml_string1 += "</update_file>";
                xml_string1 += "</maestro>";

                XmlDocument xmlinput1 = new XmlDocument();
                xmlinput1.LoadXml(xml_string1);

                string URL1 = "http://www.musichub.example/xml_update_files.php";

                // Returns null on any transport failure; LoadXml then throws and the file is
                // reported as not added.
                String answer = SubmitDocument(xmlinput1, URL1);

                // Grab the media_key from the answer
                String new_media_key = "";
                XmlDocument myxmldoc = new XmlDocument();
                // Takes the first media_key element anywhere in the reply; if none exists the new
                // entry gets an empty key.
                myxmldoc.LoadXml(answer);
                XmlNodeReader nreader = new XmlNodeReader(myxmldoc);

                while (nreader.Read())
                {
                    XmlNodeType nType = nreader.NodeType;

                    if (nreader.Name == "media_key" && nType == XmlNodeType.Element)
                    {
                        new_media_key = nreader.ReadElementContentAsString();
                        break;
                    }
                }

                // Do xml element add
                XmlDocument xmldoc_new = new XmlDocument();

                // Built in a throwaway document and imported below, because a node can only be
                // appended to the document that created it.
                XmlNode new_song = xmldoc_new.CreateElement("file");

                XmlNode media_keyNode = xmldoc_new.CreateElement("media_key");
                media_keyNode.InnerText = new_media_key;
                // media_key first and path third: the media lookup in the streaming code and
                // RemovingMissingMedia both depend on this order.
                new_song.AppendChild(media_keyNode);

                XmlNode filename = xmldoc_new.CreateElement("filename");
                filename.InnerText = filename1;
                new_song.AppendChild(filename);

                XmlNode path = xmldoc_new.CreateElement("path");
                path.InnerText = path1;
                new_song.AppendChild(path);

                XmlNode ext = xmldoc_new.CreateElement("ext");
                ext.InnerText = ext1;
                new_song.AppendChild(ext);

                XmlNode artist_nameNode = xmldoc_new.CreateElement("artist_name");
                artist_nameNode.InnerText = artist_name;
                new_song.AppendChild(artist_nameNode);

                XmlNode song_titleNode = xmldoc_new.CreateElement("song_title");
                song_titleNode.InnerText = song_title;
                new_song.AppendChild(song_titleNode);

                XmlNode genreNode = xmldoc_new.CreateElement("genre");
                genreNode.InnerText = genre;
                new_song.AppendChild(genreNode);

                XmlNode commentsNode = xmldoc_new.CreateElement("comments");
                commentsNode.InnerText = comments;
                new_song.AppendChild(commentsNode);

                XmlNode album_nameNode = xmldoc_new.CreateElement("album_name");
                album_nameNode.InnerText = album_name;
                new_song.AppendChild(album_nameNode);

                XmlNode yearNode = xmldoc_new.CreateElement("year");
                yearNode.InnerText = year;
                new_song.AppendChild(yearNode);

                XmlNode track_numberNode = xmldoc_new.CreateElement("track_number");
                track_numberNode.InnerText = track_number;
                new_song.AppendChild(track_numberNode);

                XmlNode durationNode = xmldoc_new.CreateElement("duration");
                durationNode.InnerText = duration;
                new_song.AppendChild(durationNode);

                XmlNode bit_rateNode = xmldoc_new.CreateElement("bit_rate");
                bit_rateNode.InnerText = bit_rate;
                new_song.AppendChild(bit_rateNode);

                XmlNode protectedNode = xmldoc_new.CreateElement("protected");
                protectedNode.InnerText = is_protected;
                new_song.AppendChild(protectedNode);

                XmlNode sample_rateNode = xmldoc_new.CreateElement("sample_rate");
                sample_rateNode.InnerText = sample_rate;
                new_song.AppendChild(sample_rateNode);

                XmlNode channelsNode = xmldoc_new.CreateElement("channels");
                channelsNode.InnerText = channels;
                new_song.AppendChild(channelsNode);

                // Add the new element
                xml_media.DocumentElement.AppendChild(this.xml_media.ImportNode(new_song, true));

                // Nothing is saved here; checkFolderForNewFiles saves xml_media as soon as this
                // returns.
                CallBackMethod("Added " + fi.Name);
            }
            catch (Exception e1)
            {
                CallBackMethod("Error when trying to add: " + fi.FullName);
            }
        }

        ////////////////////////////////////////////////////////////////////////
        // Submit xml document and return xml response
        ////////////////////////////////////////////////////////////////////////
        private String SubmitDocument(XmlDocument xmlinput, string URL)
        {
            // Posts the document as text/xml and returns the reply as a string, or null if
            // anything fails.
            try
            {
                // Encoded as ASCII, so characters outside that range are not sent as written.
                byte[] byteArray = Encoding.ASCII.GetBytes(xmlinput.OuterXml);
                WebClient webClient = new WebClient();
                webClient.Headers.Add("Content-Type", "text/xml");
                // UploadData sends a POST and blocks until the full response arrives.
                byte[] responseArray = webClient.UploadData(URL, byteArray);
                string responseString = Encoding.ASCII.GetString(responseArray);

                return responseString;
            }
            catch
            {
                // Callers must handle null: RemoveMedia ignores it, addFile fails on it.
                return null;
            }
        }
    }
}
