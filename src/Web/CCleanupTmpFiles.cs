/*
 * Deletes aged files from a set of folders under the application directory, on a background timer.
 * Init subscribes to each request's BeginRequest. The first request that finds the static timer
 * unset starts it, and DomainUnload disposes it. On each tick, DeleteTmpFiles builds the folder
 * list from the "temp_folders" setting plus "temp\doc" and "output". DoDeleteTmpFiles then removes
 * the top-level files in each folder that were last written at least PROCESS_INTERVAL_HOURS ago.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Threading;

using System.Diagnostics;

using Alnovo.Common;

namespace Alnovo.Web
{
    public class CCleanupTmpFiles : IHttpModule
    {
        public void Dispose()
        {
        }
        public void Init(HttpApplication context)
        {
            context.BeginRequest += new EventHandler(context_BeginRequest);
        }
        /// <summary>
        /// Serves as both the timer period and the minimum file age, in hours, for deletion.
        /// </summary>
        private const int PROCESS_INTERVAL_HOURS = 1;
        int MAX_DAYS = 2;//2 days
        public int MaxDays
        {
            get { return MAX_DAYS; }
            set { MAX_DAYS = value; }
        }
        /// <summary>
        /// Static so that one timer serves every instance of this module in the AppDomain; the null
        /// check in context_BeginRequest is what starts it.
        /// </summary>
        private static Timer _timer = null;
        public void context_BeginRequest(object sender, EventArgs e)
        {
            if (_timer == null)
            {
                TimeSpan once_in_half_seconds = new TimeSpan(0, 0, 1);
                // The first run comes one second after creation, then one every
                // PROCESS_INTERVAL_HOURS; the callback runs on a thread-pool thread, not the
                // request thread.
                _timer = new Timer(new TimerCallback(DeleteTmpFiles), null, once_in_half_seconds, new TimeSpan(PROCESS_INTERVAL_HOURS, 0, 0));
                AppDomain.CurrentDomain.DomainUnload += new EventHandler(CurrentDomain_DomainUnload);
            }
        }
        private void CurrentDomain_DomainUnload(object sender, EventArgs e)
        {
            try
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
            catch (Exception ex)
            {
                CLogEx.AppendError(ex);
            }
        }

        private void DeleteTmpFiles(object state)
        {
            Debug.WriteLine("executing.." + CFuncs.WhoCalledMe());
            // The app variable takes precedence; the config entry is read only when the app
            // variable is empty.
            string temp_folders_name = CFuncsExtension.ToStr(CAppVar.GetAppVar("temp_folders"));
            if (CFuncsExtension.IsEmpty(temp_folders_name))
            {
                //this promotion from web.config is to support both web and winform apps connecting to the same database.
                temp_folders_name = CFuncs.ReadConfig("temp_folders");
            }

            // When neither source gives a value, nothing is deleted, not even the default folders
            // added below.
            if (!CFuncs.IsEmpty(temp_folders_name))
            {
                // Entries are separated by ';'; a trailing ';' yields an empty entry, which the
                // loop below skips.
                string[] temp_folders = temp_folders_name.Split(new char[] { ';'});
                string app_dir = CFuncs.GetAppDir();

                //the folder name should be able to contain multiple directories
                //adding temp\\doc and output
                List<string> all_folders = new List<string>();
                if (CFuncsExtension.IsNotEmpty(temp_folders))
                {
                    all_folders.AddRange(temp_folders);
                }
                // The default folder is added only if the list doesn't already hold it, so it is
                // not cleaned twice per tick.
                int cnt = all_folders.Where(n => CFuncsExtension.IsEqual(n, "temp\\doc")).Count();
                if (cnt == 0)
                {
                    //merchant portal needs to be able to delete generated pdf doc from this folder
                    all_folders.Add("temp\\doc");
                }
                cnt = all_folders.Where(n => CFuncsExtension.IsEqual(n, "output")).Count();
                if (cnt == 0)
                {
                    //merchant portal needs to be able to delete generated pdf doc from this folder
                    all_folders.Add("output");
                }

                for (int i = 0; i < all_folders.Count; i++)
                {
                    if (CFuncs.IsEmpty(all_folders[i]))
                    {
                        continue;
                    }
                    // The folder is appended to app_dir with no separator inserted, so C:\site\
                    // plus output gives C:\site\output.
                    DoDeleteTmpFiles(app_dir + all_folders[i]);
                }

            }
        }
        private void DoDeleteTmpFiles(string path)
        {
            try
            {
                // A missing folder is skipped quietly, without an audit entry.
                if (!Directory.Exists(path))
                {
                    return;
                }
                CLogEx.AppendAuditLog(CDbFuncsExtension.FormatString("Deleting files in '{0}'", path));

                // Only files directly in the folder are listed; subfolders and their files are
                // left alone.
                string[] files = Directory.GetFiles(path);
                if (files == null || files.Length == 0)
                {
                    return;
                }
                else
                {
                    DateTime last_write_time;
                    DateTime now = DateTime.Now;
                    TimeSpan span;

                    //this is fast enough without using paralle extension
                    for (int i = 0; i < files.Length; i++)
                    {
                        // Per-file failures, such as a locked file, are ignored so that the
                        // remaining files are still processed.
                        try
                        {
                            if (File.Exists(files[i]))
                            {
                                last_write_time = File.GetLastWriteTime(files[i]);
                                span = now - last_write_time;
                                // Example: a file last written at 10:00 is kept by a pass at 10:59
                                // and deleted by a pass at 11:00 or later, since now is captured
                                // once per pass.
                                if (span.TotalHours >= PROCESS_INTERVAL_HOURS)
                                {
                                    File.Delete(files[i]);
                                }
                            }
                        }
                        catch
                        { }
                    }
                }
            }
            catch
            {
                return;
            }
        }
    }
}
