/*
 * Deletes server-side view state files once they are an hour old, on a background timer started by
 * the first request. On each tick, DeleteOldViewStateFiles gets from CPageBase.GetViewStatePath
 * the folder that CPageBase writes its .view_state files into. It removes the top-level files
 * there that were last written at least MAX_HOURS ago, and the timer is disposed when the
 * AppDomain unloads.
 */
namespace Alnovo.Web
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Web;
    using System.Diagnostics;

    using Alnovo.Common;

    public class CCleanupViewStateFiles : IHttpModule
    {
        //make the timer static so that it doesn't get multiple runs 
        //if the class is called by multiple pages. 
        //Basically it makes sure that the timer only exists once 
        //in this appdomain.
        private static Timer _timer = null;

        public void Dispose()
        {
        }
        /// <summary>
        /// Minimum age in hours. CPageBase rewrites a page's file on each save, so a page left idle
        /// longer than this finds no file on its next postback and loads null.
        /// </summary>
        private const int MAX_HOURS = 1;

        public void Init(HttpApplication context)
        {
            context.BeginRequest += new EventHandler(context_BeginRequest);
        }
        public void context_BeginRequest(object sender, EventArgs e)
        {
            if (_timer == null)
            {
                // The first run comes one minute after start, then one every hour.
                _timer = new Timer(new TimerCallback(DeleteOldViewStateFiles), null, new TimeSpan(0, 1, 0), new TimeSpan(1, 0, 0));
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

        private void DeleteOldViewStateFiles(object state)
        {
            Debug.WriteLine("executing.." + CFuncs.WhoCalledMe());
            try
            {
                // GetViewStatePath creates the folder when it is missing, so the existence check
                // below normally passes.
                string dir = CPageBase.GetViewStatePath();

                if (!Directory.Exists(dir))
                {
                    CLogEx.AppendAuditLog("viewstate folder does not exist.. exiting.");
                    return;
                }
                CLogEx.AppendAuditLog("deleting files from viewstate folder...");

                // Only files directly in the folder are checked.
                string[] files = Directory.GetFiles(dir);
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
                        // An error on one file is logged, and the loop continues with the next
                        // file.
                        try
                        {
                            if (File.Exists(files[i]))
                            {
                                last_write_time = File.GetLastWriteTime(files[i]);
                                span = now - last_write_time;
                                if (span.TotalHours >= MAX_HOURS)
                                {
                                    File.Delete(files[i]);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // ThreadAbortException is not logged; the runtime raises it again at
                            // the end of the catch block anyway.
                            if (!(ex is System.Threading.ThreadAbortException))
                            {
                                CLogEx.AppendError(ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!(ex is System.Threading.ThreadAbortException))
                {
                    CLogEx.AppendError(ex);
                }
            }
        }
    }
}
