/*
 * Scans the chosen folders for audio files, reads each file's tags with TagLib, posts them one at
 * a time as XML to a remote endpoint, and writes the results to a per-user XML cache file.
 * BeginProcessing runs two passes: getTotalMedia counts the matching files, then addFiles walks
 * the same folders and hands each one to scanFile. scanFile sends the file's data through
 * SubmitDocument and reads back a media_key. It then adds a file element to the shared mediaXmlDoc
 * under rootNode. Progress and errors reach the caller only through the MaestroScanCallBack
 * delegate, which gets a count string and a message.
 */
using System;
using System.Text;

using System.IO;
using System.Xml;
using System.Web;
using System.Net;
using System.Windows.Forms;

namespace MaestroConnector
{
    class MaestroScan
    {
        private string username;
        private string user_id_key;
        private string user_client_key;
        
        /// <summary>
        /// Counts files that scanFile has handled, including those that failed. A file skipped
        /// because stop_scan is set is not counted. It is reset to zero at the start of each
        /// BeginProcessing run.
        /// </summary>
        private int files_scaned;
        /// <summary>
        /// Set by the counting pass before any file is scanned, so every progress message can show
        /// the full total as its denominator.
        /// </summary>
        private int total_media_count;

        /// <summary>
        /// The cache document is reused across runs. BeginProcessing clears it and adds a new root
        /// element before any file is appended, so scanFile relies on rootNode having been set
        /// first.
        /// </summary>
        private XmlDocument mediaXmlDoc = new XmlDocument();
        private XmlNode rootNode;
        private MaestroScanCallBack CallBackMethod;

        /// <summary>
        /// Checked at the start of each scanFile call. Setting it to true stops the work on each
        /// remaining file, but the directory listing still finishes, the cache is still saved and
        /// the "done" callback still fires.
        /// </summary>
        public bool stop_scan = false;
        /// <summary>
        /// The constructor replaces this 1000-slot array with the caller's array. Null entries in
        /// that array are skipped by both passes.
        /// </summary>
        private string[] foldersChecked = new string[1000];
        
        public MaestroScan(MaestroScanCallBack cb, string[] my_foldersChecked, string my_username, string my_user_id_key, string my_user_client_key){
            CallBackMethod = cb;
            foldersChecked = my_foldersChecked;
            
            username = my_username;
            user_id_key = my_user_id_key;
            user_client_key = my_user_client_key;
        }
        
        /// <summary>
        /// Runs the whole scan on the calling thread and returns only after every file has been
        /// handled and the cache has been written.
        /// </summary>
        public void BeginProcessing()
        {
            files_scaned = 0;
            total_media_count = 0;
            
            //create save directory
            string appPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Maestro";
            System.IO.Directory.CreateDirectory(appPath);
            // Each user gets their own cache file. For example, username "ann" gives
            // maestro_media_ann.xml inside the Maestro folder under CommonApplicationData.
            string file_path = appPath + "\\maestro_media_" + username + ".xml";
            
            //clear the old xml
            mediaXmlDoc.RemoveAll();
            rootNode = mediaXmlDoc.CreateElement("maestro_filelist");
            mediaXmlDoc.AppendChild(rootNode);
            
            // The counting pass must finish before the scan pass, because total_media_count is the
            // denominator in every progress message from scanFile.
            foreach(string current_export_path in foldersChecked){
                getTotalMedia(current_export_path);
            }
            
            // The first callback carries the total both as the count string and inside the message
            // text. This happens before any file is uploaded.
            CallBackMethod(total_media_count.ToString(), total_media_count.ToString() + " total files to scan");
            
            //loop through folders and build xml
            foreach(string current_export_path in foldersChecked){
                addFiles(current_export_path);
            }
            
            //save the file (cache)
            try{
                // If the save fails, the exception is swallowed. The "done" callback below still
                // runs, and the scanned data stays only in memory.
                mediaXmlDoc.Save(file_path);
            }catch(Exception e){
            }
            
            // The final callback reports files_scaned. This includes files that threw an exception
            // but excludes files skipped by stop_scan.
            CallBackMethod(files_scaned.ToString(), "done");
            
        }
        
        /// <summary>
        /// This uses the same extension filter as addFiles. The two lists must stay identical, or
        /// the "x / total" progress would not end at the total.
        /// </summary>
        private void getTotalMedia(string mediaDirectory)
        {
            if(mediaDirectory == null){
                return;
            }
            
            //search the folder and its subfolders
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(mediaDirectory);
            // SearchOption.AllDirectories searches the whole subtree in one call, so nested
            // folders are counted without recursion in this code.
            FileInfo[] rgFiles = di.GetFiles("*.*", SearchOption.AllDirectories);
            
            foreach(System.IO.FileInfo myFile in rgFiles){
            
                // ToLower makes the match case-insensitive, so ".MP3" counts. A file with no
                // extension has an empty Extension and falls to the default case.
                switch (myFile.Extension.ToLower()){
                    case ".mp3":
                        break;
                    case ".wma":
                        break;
                    case ".m4a":
                        break;
                    case ".aac":
                        break;
                    case ".ogg":
                        break;
                    case ".flac":
                        break;
                    case ".wav":
                        break;
                    // continue skips the counter. Only the seven listed audio extensions reach the
                    // increment below.
                    default:
                        continue;
                }
                
                total_media_count++;
                
            
            }
            
        }
        
        /// <summary>
        /// This is the second pass over the same folders. Each accepted file is scanned and
        /// uploaded in turn, in the order GetFiles returns them.
        /// </summary>
        private void addFiles(string mediaDirectory)
        {
            if(mediaDirectory == null){
                return;
            }
            
            //search the folder and its subfolders
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(mediaDirectory);
            FileInfo[] rgFiles = di.GetFiles("*.*", SearchOption.AllDirectories);
            
            foreach(System.IO.FileInfo myFile in rgFiles){
                
                switch (myFile.Extension.ToLower()){
                    case ".mp3":
                        break;
                    case ".wma":
                        break;
                    case ".m4a":
                        break;
                    case ".aac":
                        break;
                    case ".ogg":
                        break;
                    case ".flac":
                        break;
                    case ".wav":
                        break;
                    default:
                        continue;
                }
                
                // Each file is handled one at a time. scanFile waits for the HTTP response before
                // the next file is read.
                scanFile(myFile);
            }
        }
        
   

        /// <summary>
        /// For one file, this reads its tags, posts them, parses the reply for a media_key, and
        /// appends a record to mediaXmlDoc. An exception anywhere in the outer try is reported
        /// through the callback, and the file is still counted.
        /// </summary>
        private void scanFile(System.IO.FileInfo myFile)
        {
            //stop scan
            if(stop_scan){
                return;
            }
            
            
            try{
                // If TagLib cannot open or parse the file, the outer catch reports "Media could
                // not be scanned" and no record is added for that file.
                TagLib.File tlFile = TagLib.File.Create(myFile.FullName);

                string filename = myFile.Name;
                string path = myFile.FullName;
                string extention = myFile.Extension;
                string artist_name = "";
                string song_title = "";
                string song_genre = "";
                string song_comments = "";
                string song_album = "";
                string song_year = "";
                string song_track_number = "";
                string song_duration = "";
                string song_bitrate = "";
                string song_is_protected = "";
                string song_frequency = "";
                string song_channels = "";
                
                
                //media info
                try{
                    artist_name = tlFile.Tag.JoinedPerformers;
                }catch(Exception e){
                    artist_name = "";
                }
                try{
                    song_title = tlFile.Tag.Title;
                }catch(Exception e){
                    song_title = "";
                }
                try{
                    song_genre = tlFile.Tag.JoinedGenres;
                }catch(Exception e){
                    song_genre = "";
                }
                try{
                    song_comments = tlFile.Tag.Comment;
                }catch(Exception e){
                    song_comments = "";
                }
                try{
                    song_album = tlFile.Tag.Album;
                }catch(Exception e){
                    song_album = "";
                }
                try{
                    // Year and Track are numeric, so a tag without them gives "0" rather than an
                    // empty string. The element is therefore still sent.
                    song_year = tlFile.Tag.Year.ToString();
                }catch(Exception e){
                    song_year = "";
                }
                try{
                    song_track_number = tlFile.Tag.Track.ToString();
                }catch(Exception e){
                    song_track_number = "";
                }
                try{
                    // The duration is a TimeSpan. "00:03:25.1230000" is cut at the dot to
                    // "00:03:25". A whole-second value such as "00:03:25" has no dot, which is why
                    // msPos is checked before Substring.
                    song_duration = tlFile.Properties.Duration.ToString();
                    //remove milliseconds
                    int msPos = song_duration.IndexOf(".");
                    if(msPos >= 0)
                    song_duration = song_duration.Substring(0, msPos);
                }catch(Exception e){
                    song_duration = "";
                }
                try{
                    song_bitrate = tlFile.Properties.AudioBitrate.ToString();
                }catch(Exception e){
                    song_bitrate = "";
                }
                try{
                    song_frequency = tlFile.Properties.AudioSampleRate.ToString();
                }catch(Exception e){
                    song_frequency = "";
                }
                try{
                    song_channels = tlFile.Properties.AudioChannels.ToString();
                }catch(Exception e){
                    song_channels = "";
                }
                try{
                    // This field is always empty, so the protected element is never added to the
                    // request. The cache still gets an empty protected node.
                    song_is_protected = "";
                }catch(Exception e){
                    song_is_protected = "";
                }
                
                // The values are encoded before they are joined into the request string. This
                // keeps characters such as & and < in paths or tags from breaking the XML that
                // LoadXml parses below.
                filename = HttpUtility.HtmlEncode(filename);
                path = HttpUtility.HtmlEncode(path);
                extention = HttpUtility.HtmlEncode(extention);
                artist_name = HttpUtility.HtmlEncode(artist_name);
                song_title = HttpUtility.HtmlEncode(song_title);
                song_genre = HttpUtility.HtmlEncode(song_genre);
                song_comments = HttpUtility.HtmlEncode(song_comments);
                song_album = HttpUtility.HtmlEncode(song_album);
                song_year = HttpUtility.HtmlEncode(song_year);
                song_track_number = HttpUtility.HtmlEncode(song_track_number);
                song_duration = HttpUtility.HtmlEncode(song_duration);
                song_bitrate = HttpUtility.HtmlEncode(song_bitrate);
                song_is_protected = HttpUtility.HtmlEncode(song_is_protected);
                song_frequency = HttpUtility.HtmlEncode(song_frequency);
                song_channels = HttpUtility.HtmlEncode(song_channels);
                
                //submit as xml
                string xmlsend = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                xmlsend += "<maestro>";
                xmlsend += "<update_file>";
                // The user_id_key and user_client_key values are inserted without encoding, inside
                // the i and j elements.
                xmlsend += "<i>" + user_id_key + "</i>";
                xmlsend += "<j>" + user_client_key + "</j>";
                xmlsend += "<file>";
                xmlsend += "<filename>" + filename + "</filename>";
                xmlsend += "<path>" + path + "</path>";
                xmlsend += "<ext>" + extention + "</ext>";
                // Optional fields are left out of the request when empty, while filename, path and
                // ext are always sent. The cached record below includes every element, even empty
                // ones.
                if(artist_name != "")
                xmlsend += "<artist_name>" + artist_name + "</artist_name>";
                if(song_title != "")
                xmlsend += "<song_title>" + song_title + "</song_title>";
                if(song_genre != "")
                xmlsend += "<genre>" + song_genre + "</genre>";
                if(song_comments != "")
                xmlsend += "<comments>" + song_comments + "</comments>";
                if(song_album != "")
                xmlsend += "<album_name>" + song_album + "</album_name>";
                if(song_year != "")
                xmlsend += "<year>" + song_year + "</year>";
                if(song_track_number != "")
                xmlsend += "<track_number>" + song_track_number + "</track_number>";
                if(song_duration != "")
                xmlsend += "<duration>" + song_duration + "</duration>";
                if(song_bitrate != "")
                xmlsend += "<bit_rate>" + song_bitrate + "</bit_rate>";
                if(song_is_protected != "")
                xmlsend += "<protected>" + song_is_protected + "</protected>";
                if(song_frequency != "")
                xmlsend += "<sample_rate>" + song_frequency + "</sample_rate>";
                if(song_channels != "")
                xmlsend += "<channels>" + song_channels + "</channels>";
                xmlsend += "</file>";
                xmlsend += "</update_file>";
                xmlsend += "</maestro>";
                
                
                XmlDocument xmldoc = new XmlDocument();
                // Parsing the built string checks that it is well-formed before it is sent. A
                // parse error falls into the outer catch.
                xmldoc.LoadXml(xmlsend);
                string myUrl = "https://www.media-sync.example/xml_update_files.php";
                // SubmitDocument returns null on any network failure. LoadXml below then throws,
                // and the outer catch reports the file.
                string result = SubmitDocument(xmldoc, myUrl);
                
                // files_scaned has not been incremented yet, so the first file reports "0 / N".
                // For 12 files, the messages run from "0 / 12" to "11 / 12".
                CallBackMethod((files_scaned).ToString() + " / " + total_media_count.ToString(), " " + filename + "");
                
                
                //add to media xml
                string media_key_returned = "";
                
                XmlDocument result_xmldoc = new XmlDocument();
                result_xmldoc.LoadXml(result);
                
                
                XmlNodeReader xr = new XmlNodeReader(result_xmldoc);
                XmlNodeType nt;
                
                
                //look for the returned media key
                while(xr.Read()){
                    nt = xr.NodeType;
                    if(xr.Name=="media_key" && nt == XmlNodeType.Element){
                        media_key_returned = xr.ReadElementContentAsString();
                        break;
                    }
                }
                
                
                // The record is built in the same order and with the same element names as the
                // request, with media_key first. These strings have already been HTML-encoded, and
                // InnerText encodes them again when the document is saved.
                XmlNode fileNode = mediaXmlDoc.CreateElement("file");
                
                XmlNode media_key = mediaXmlDoc.CreateElement("media_key");
                media_key.InnerText = media_key_returned;
                fileNode.AppendChild(media_key);
                
                XmlNode filename_node = mediaXmlDoc.CreateElement("filename");
                filename_node.InnerText = filename;
                fileNode.AppendChild(filename_node);
                
                XmlNode path_node = mediaXmlDoc.CreateElement("path");
                path_node.InnerText = path;
                fileNode.AppendChild(path_node);
                
                XmlNode extention_node = mediaXmlDoc.CreateElement("ext");
                extention_node.InnerText = extention;
                fileNode.AppendChild(extention_node);
                
                XmlNode artist_name_node = mediaXmlDoc.CreateElement("artist_name");
                artist_name_node.InnerText = artist_name;
                fileNode.AppendChild(artist_name_node);
                
                XmlNode song_title_node = mediaXmlDoc.CreateElement("song_title");
                song_title_node.InnerText = song_title;
                fileNode.AppendChild(song_title_node);
                
                XmlNode song_genre_node = mediaXmlDoc.CreateElement("genre");
                song_genre_node.InnerText = song_genre;
                fileNode.AppendChild(song_genre_node);
                
                XmlNode song_comments_node = mediaXmlDoc.CreateElement("comments");
                song_comments_node.InnerText = song_comments;
                fileNode.AppendChild(song_comments_node);
                
                XmlNode song_album_node = mediaXmlDoc.CreateElement("album_name");
                song_album_node.InnerText = song_album;
                fileNode.AppendChild(song_album_node);
                
                XmlNode song_year_node = mediaXmlDoc.CreateElement("year");
                song_year_node.InnerText = song_year;
                fileNode.AppendChild(song_year_node);
                
                XmlNode song_track_number_node = mediaXmlDoc.CreateElement("track_number");
                song_track_number_node.InnerText = song_track_number;
                fileNode.AppendChild(song_track_number_node);
                
                XmlNode song_duration_node = mediaXmlDoc.CreateElement("duration");
                song_duration_node.InnerText = song_duration;
                fileNode.AppendChild(song_duration_node);
                
                XmlNode song_bitrate_node = mediaXmlDoc.CreateElement("bit_rate");
                song_bitrate_node.InnerText = song_bitrate;
                fileNode.AppendChild(song_bitrate_node);
                
                XmlNode song_is_protected_node = mediaXmlDoc.CreateElement("protected");
                song_is_protected_node.InnerText = song_is_protected;
                fileNode.AppendChild(song_is_protected_node);
                
                XmlNode song_frequency_node = mediaXmlDoc.CreateElement("sample_rate");
                song_frequency_node.InnerText = song_frequency;
                fileNode.AppendChild(song_frequency_node);
                
                XmlNode song_channels_node = mediaXmlDoc.CreateElement("channels");
                song_channels_node.InnerText = song_channels;
                fileNode.AppendChild(song_channels_node);
                
                // The record is appended to the in-memory cache only. It reaches disk when
                // BeginProcessing saves after all files are done.
                rootNode.AppendChild(fileNode);
                
                
            }catch (Exception e){
                // The full exception text goes to the caller in the message. The count string is
                // the value before this file's increment.
                CallBackMethod(files_scaned.ToString(), " Media could not be scanned: " + myFile.Name + "\nException:\n" + e.ToString());
            }
            
            // This runs after both success and caught failure, so counting is the same either way.
            files_scaned++;
            
        }
        
        //http send back
        internal static string SubmitDocument(XmlDocument xmlinput, string URL)
        {
            try
            {
                byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(xmlinput.OuterXml);
                
                WebClient webClient = new WebClient();
                webClient.Headers.Add("Content-Type", "text/xml");
                byte[] responseArray = webClient.UploadData(URL, byteArray);
                
                // The response is decoded as ASCII, so any non-ASCII byte in the reply becomes "?"
                // before the caller parses it.
                return System.Text.Encoding.ASCII.GetString(responseArray);
                
            }
            catch
            {
               
                return null;
            }

        }


    }



}
