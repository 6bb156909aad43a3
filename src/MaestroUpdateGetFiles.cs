/*
 * Self-update for the application folder: fetches a remote manifest and, for each listed file,
 * downloads a new copy when the local one is missing or its MD5 differs from the manifest.
 * BeginProcessing waits for the caller to signal readiness, runs the update synchronously and then
 * reports "complete". Replaced files are renamed with a .old suffix and removed on the next run.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Security.Cryptography;
using System.IO;

namespace MaestroConnector
{
    /// <summary>
    /// Construct with the status callback, set string_callback_ready once the listener is attached,
    /// then call BeginProcessing.
    /// </summary>
    class MaestroUpdateGetFiles
    {
        ////////////////////////////////////////////////////////////////////////////////////////////////
        //    external callback methods
        ////////////////////////////////////////////////////////////////////////////////////////////////
        private MaestroUpdateGetFilesCallBack CallBackMethod;

        ////////////////////////////////////////////////////////////////////////////////////////////////
        //    my instance variables - public
        ////////////////////////////////////////////////////////////////////////////////////////////////
        public bool string_callback_ready = false;

        public MaestroUpdateGetFiles(MaestroUpdateGetFilesCallBack cb)
        {
            CallBackMethod = cb;
        }

        /// <summary>
        /// The update result is not passed on; "complete" is sent whether the update succeeded,
        /// changed files or failed.
        /// </summary>
        public void BeginProcessing()
        {
            // Repeats the "string_callback_ready" message every 100 ms until the flag is set from
            // outside.
            while (string_callback_ready == false)
            {
                System.Threading.Thread.Sleep(100);
                CallBackMethod("string_callback_ready");
            }

            UpdateFiles();
            CallBackMethod("complete");
        }

        /// <summary>
        /// Returns true when anything was downloaded, and also when any step fails, since the catch
        /// sets the same flag.
        /// </summary>
        private static bool UpdateFiles()
        {
            bool got_new = false;

            string update_dir = "http://www.musichub.example/updates/";

            string application_path = Application.StartupPath + "\\";

            string temp_file = "temp";

            WebClient webClient = new WebClient();

            try
            {
                // The manifest is a list of "name:version:hash" entries separated by ';'; line
                // breaks are removed so entries may span lines.
                string update_files = webClient.DownloadString(update_dir + "update.txt");

                update_files = update_files.Replace("\n", "");
                update_files = update_files.Replace("\r", "");
                update_files = update_files.Trim();
                // A trailing ';' yields an empty last item, which the check below skips.
                string[] files = update_files.Split(';');

                //update the files that need to be updated
                foreach (string file in files)
                {
                    if (file != "")
                    {
                        string[] file_parts = file.Split(':');
                        //[0] = file name
                        //[1] = version
                        //[2] = hash
                        string file_name = file_parts[0].Trim();
                        if (file_name.IndexOfAny(new char[] { '\\', '/' }) >= 0)//only files of the application folder itself are updated
                        {
                            continue;
                        }
                        // Only validates the version text: a malformed version, like an entry with
                        // fewer than three fields, throws and ends the whole update pass through
                        // the catch.
                        new Version(file_parts[1].Trim());
                        string file_hash = file_parts[2].Trim();

                        // Also needed because File.Move below throws if the .old name is already
                        // taken.
                        if (File.Exists(application_path + file_name + ".old"))//delete all old files so it wont stack up
                        {
                            File.Delete(application_path + file_name + ".old");
                        }

                        if (File.Exists(application_path + file_name))
                        {
                            //we got the file - check hash (not the version as there is no need for that...)
                            HashAlgorithm hashAlgorithm = HashAlgorithm.Create("MD5");

                            FileStream fs = new FileStream(application_path + file_name, System.IO.FileMode.Open, System.IO.FileAccess.Read);

                            // BitConverter gives uppercase hex pairs joined by dashes, so "0A-1B"
                            // becomes "0A1B"; the manifest hash must be uppercase to match.
                            string computed_hash = BitConverter.ToString(hashAlgorithm.ComputeHash(fs)).Replace("-", "");

                            //close the stream
                            fs.Close();

                            // Any difference, including case, triggers a download.
                            if (file_hash != computed_hash)
                            {
                                got_new = true;
                                // Downloaded to a temporary name first, so the current file is
                                // only moved aside after the new copy has arrived.
                                webClient.DownloadFile(update_dir + file_name, application_path + temp_file);

                                // The live file is renamed rather than overwritten, and the
                                // temporary download then takes its name.
                                File.Move(application_path + file_name, application_path + file_name + ".old");
                                File.Move(application_path + temp_file, application_path + file_name);
                            }
                        }
                        else//we didnt find the file - dl it anyway
                        {
                            got_new = true;
                            // New files are written straight to their final name, since nothing
                            // needs moving aside.
                            webClient.DownloadFile(update_dir + file_name, application_path + file_name);
                        }
                    }
                }

                return got_new;
            }
            catch (System.Exception excpt)
            {
                // Any network or file error ends the pass and is reported to the caller as if new
                // files were obtained.
                got_new = true;

                return got_new;
            }
        }
    }
}
