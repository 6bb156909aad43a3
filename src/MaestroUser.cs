/*
 * Keeps one user's connector settings as public string fields and saves them as XML files in a
 * Maestro folder under the common application data directory. LoadAction fills the fields from the
 * shared startup file. LoginAction writes that startup file and also a per-user copy.
 * logout_action rewrites only the per-user copy. The reader expects elements in exactly the order
 * the writers emit them, so the three methods must keep the same layout.
 */
using System;
using System.IO;
using System.Xml;
using System.Web;
using System.Windows.Forms;
using TagLib;

namespace MaestroConnector {
    /**
     * Class for a user
     */
    public class MaestroUser {
        public string username;
        public string user_id_key;
        public string user_client_key;
        public string sign_on_startup;
        public string run_on_startup;
        /// <summary>
        /// Port number stored as text; LoadAction falls back to "17771" when the startup file
        /// cannot be read.
        /// </summary>
        public string user_connector_port;
        public string upnp_enabled;
        public string user_username;
        public string user_avatar_url;
        public string connector_server_ip;
        public string connector_server_port;
        /// <summary>
        /// Exists only in memory; it is never written to or read from any file.
        /// </summary>
        public bool online;

        public MaestroUser() {}

        /**
         * Called to load a user
         */
        public void LoadAction() {

            // set up program data paths
            string programdataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Maestro";
            System.IO.Directory.CreateDirectory(programdataPath);
            string masterXml = programdataPath + "\\maestro_connector_startup.xml";

            // With no startup file, the fields keep whatever they already hold, which is null on a
            // fresh instance, and no defaults are applied.
            if (System.IO.File.Exists(masterXml) == false) {
                return;
            }

            XmlTextReader reader = null;

            try {
                reader = new XmlTextReader(masterXml);
                // With no resolver, the reader does not fetch external DTDs or entities named in
                // the file.
                reader.XmlResolver = null;
                // Read moves onto the first node; ReadStartElement then skips past the XML
                // declaration to reach the user element.
                reader.Read();
                reader.ReadStartElement("user");
                // Each ReadStartElement requires that exact element next, so a missing, renamed or
                // reordered element throws and control jumps to the catch.
                reader.ReadStartElement("username");  username = reader.ReadString();  reader.ReadEndElement();
                reader.ReadStartElement("user_id_key");  user_id_key = reader.ReadString();  reader.ReadEndElement();
                reader.ReadStartElement("user_client_key");  user_client_key = reader.ReadString();  reader.ReadEndElement();
                reader.ReadStartElement("sign_on_startup");  sign_on_startup = reader.ReadString();  reader.ReadEndElement();
                reader.ReadStartElement("run_on_startup");  run_on_startup = reader.ReadString();  reader.ReadEndElement();
                reader.ReadStartElement("user_connector_port");  user_connector_port = reader.ReadString();  if (user_connector_port == null) { user_connector_port = "17771"; }  reader.ReadEndElement();
                reader.ReadStartElement("upnp_enabled");  upnp_enabled = reader.ReadString();  if (upnp_enabled == null) { upnp_enabled = "1"; }  reader.ReadEndElement();
                reader.ReadEndElement();
                reader.Close();
            } catch {

                // Fields read before the failure keep their values and only the port and UPnP
                // fields are reset. For example, if upnp_enabled is missing, username through
                // user_connector_port are already set, then the port is forced back to "17771"
                // even though a value was read.
                if (reader != null) { reader.Close(); }
                this.user_connector_port = "17771";
                this.upnp_enabled = "1";
            }
        }

        /**
         * Called when a user logs in
         */
        public void LoginAction() {

            // Set before any file is written, so it stays true even if a write below throws.
            this.online = true;

            // set up program data paths
            string programdataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Maestro";
            System.IO.Directory.CreateDirectory(programdataPath);

            // make master startup xml file
            string masterXml = programdataPath + "\\maestro_connector_startup.xml";

            // A null encoding gives UTF-8 output; an existing file at this path is replaced.
            XmlTextWriter writer = new XmlTextWriter(masterXml, null);
            writer.WriteStartDocument();
            writer.WriteStartElement("user");
            // A null field writes nothing, so the element comes out empty and later reads back as
            // empty text.
            writer.WriteStartElement("username");  writer.WriteString(this.username);  writer.WriteEndElement();
            writer.WriteStartElement("user_id_key");  writer.WriteString(this.user_id_key);  writer.WriteEndElement();
            writer.WriteStartElement("user_client_key");  writer.WriteString(this.user_client_key);  writer.WriteEndElement();
            writer.WriteStartElement("sign_on_startup");  writer.WriteString(this.sign_on_startup);  writer.WriteEndElement();
            writer.WriteStartElement("run_on_startup");  writer.WriteString(this.run_on_startup);  writer.WriteEndElement();
            writer.WriteStartElement("user_connector_port");  writer.WriteString(this.user_connector_port);  writer.WriteEndElement();
            writer.WriteStartElement("upnp_enabled");  writer.WriteString(this.upnp_enabled);  writer.WriteEndElement();
            // Also closes the still-open user element, so no explicit end call is needed for it.
            writer.WriteEndDocument();
            writer.Close();

            // append username to file name
            masterXml = programdataPath + "\\maestro_user_" + this.username + ".xml";

            writer = new XmlTextWriter(masterXml, null);
            writer.WriteStartDocument();
            writer.WriteStartElement("user");
            writer.WriteStartElement("username");  writer.WriteString(this.username);  writer.WriteEndElement();
            writer.WriteStartElement("user_id_key");  writer.WriteString(this.user_id_key);  writer.WriteEndElement();
            writer.WriteStartElement("user_client_key");  writer.WriteString(this.user_client_key);  writer.WriteEndElement();
            writer.WriteStartElement("sign_on_startup");  writer.WriteString(this.sign_on_startup);  writer.WriteEndElement();
            writer.WriteStartElement("run_on_startup");  writer.WriteString(this.run_on_startup);  writer.WriteEndElement();
            writer.WriteStartElement("user_connector_port");  writer.WriteString(this.user_connector_port);  writer.WriteEndElement();
            writer.WriteStartElement("upnp_enabled");  writer.WriteString(this.upnp_enabled);  writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Close();
        }

        /**
         * Called when the user logs out
         */
        public void logout_action() {

            // Only the per-user file is rewritten; the startup file is left as is, so LoadAction
            // still loads this user's settings on the next run.
            this.online = false;

            // set up program data paths
            string programdataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Maestro";
            System.IO.Directory.CreateDirectory(programdataPath);

            // append username to file name
            string masterXml = programdataPath + "\\maestro_user_" + this.username + ".xml";

            // Same element order as LoginAction writes, so LoadAction's layout applies to this
            // file too.
            XmlTextWriter writer = new XmlTextWriter(masterXml, null);
            writer.WriteStartDocument();
            writer.WriteStartElement("user");
            writer.WriteStartElement("username");  writer.WriteString(this.username);  writer.WriteEndElement();
            writer.WriteStartElement("user_id_key");  writer.WriteString(this.user_id_key);  writer.WriteEndElement();
            writer.WriteStartElement("user_client_key");  writer.WriteString(this.user_client_key);  writer.WriteEndElement();
            writer.WriteStartElement("sign_on_startup");  writer.WriteString(this.sign_on_startup);  writer.WriteEndElement();
            writer.WriteStartElement("run_on_startup");  writer.WriteString(this.run_on_startup);  writer.WriteEndElement();
            writer.WriteStartElement("user_connector_port");  writer.WriteString(this.user_connector_port);  writer.WriteEndElement();
            writer.WriteStartElement("upnp_enabled");  writer.WriteString(this.upnp_enabled);  writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Close();
        }
    }
}
