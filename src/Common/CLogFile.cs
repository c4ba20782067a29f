namespace Alnovo.Common {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;


    /// <summary>
    /// <para mbr="G">
    /// Class <b>CLogFile</b> writes log messages to a daily text log file in a background thread.
    /// </para>
    /// </summary>
    public class CLogFile : IDisposable
    {
        #region Constructor(s) and destructor.

        #endregion

        #region Public methods.

        /// <summary>
        /// Append message to text file.
        /// </summary>
        /// <param name="sMsg"></param>
        public void Append(string sMsg)
        {
            // The queue lock is held only for the enqueue. Signaling the writer happens outside
            // it.
            lock (_lock_obj_txt_log)
            {
                _txt_log_queue.Enqueue(sMsg);
            }

            lock (_wait_obj)
            {
                // A stopped thread is thrown away and a new one is started below, so messages queued
                // after a crash are still written.
                if (_thread != null)
                {
                    if (_thread.ThreadState == ThreadState.Stopped)
                        _thread = null;
                    else
                    {
                        // Pulse wakes the writer only if it is already waiting. A writer that has not
                        // yet waited finds the queue not empty under this lock and does not wait.
                        System.Threading.Monitor.Pulse(_wait_obj);
                    }
                }

                // Clears the stop flag so a new writer is not told to stop by an earlier Dispose.
                if (_thread == null)
                {
                    _stop = false;

                    _thread = new Thread(new ThreadStart(this.DoWork));
                    _thread.Start();
                }
            }
        }

        /// <summary>
        /// Open log file to write log message.
        /// </summary>
        /// <returns></returns>
        private bool OpenLogFile()
        {
            // sRet is always empty here, so the file name built below is always used.
            string sRet = string.Empty;

            // If _log_file_date non value or log file date is different from the current date, that's meaning we need to close the current log file and open a new one.
            if (_log_file_date == DateTime.MinValue || _log_file_date != DateTime.Now.Date)
            {
                // Runs on the first call and whenever the date rolls over. On the same day the
                // method returns true without reopening.
                CloseLogFile();
                _log_file_date = DateTime.Now.Date;        // Reset the new date.
            }
            else
            {
                return true;
            }

            // Set log file name
            if (CFuncs.IsEmpty(sRet))
            {
                // The file name is BaseDirectory\log\<prefix>_<date>.log. BaseDirectory normally
                // ends in a backslash, so no separator is added before "log".
                sRet = string.Format("{0}log\\{1}_{2}.log", AppDomain.CurrentDomain.BaseDirectory, _file_name_prefix
                                     , CFuncs.FmtToSysDate(_log_file_date));
            }

            // If log file already open, but the log file name is different, close log file. Otherwise sRet is meaningless.
            if (_log_file != null && _sLog_file_name != sRet)
            {
                _log_file.Close();
                _log_file.Dispose();
                _log_file = null;
            }

            if (_log_file == null)
            {
                // Create the log folder.
                string sPath = string.Format("{0}\\log", AppDomain.CurrentDomain.BaseDirectory);
                // A folder that cannot be created makes the method return false. The writer then
                // runs with a null stream, and WriteToTextFile swallows the error.
                if (!Directory.Exists(sPath))
                {
                    try
                    {
                        Directory.CreateDirectory(sPath);
                    }
                    catch (Exception)
                    {
                        return false;   // Let's raise the silent error.
                    }
                }

                try
                {
                    // Opened in append mode, so restarts on the same day add to the existing file.
                    _log_file = new StreamWriter(sRet, true);
                    _sLog_file_name = sRet;

                    return true;
                }
                catch (Exception)
                {
                }
            }

            // Reached when the file could not be opened. _log_file_date is already updated, so no
            // retry happens until the next day.
            return false;
        }

        /// <summary>
        /// Close log file.
        /// </summary>
        public void CloseLogFile()
        {
            // Exceptions are swallowed so that closing during shutdown or date rollover cannot
            // stop the writer thread.
            try
            {
                if (_log_file != null)
                {
                    _log_file.Close();
                    _log_file = null;
                }
            }
            catch {}
        }

        #endregion

        #region Class level properties.

        /// <summary>
        /// Property <b>StackDump</b> indicates whether to do stack dump when appending log.
        /// </summary>
        public bool StackDump
        {
            set
            {
                _stack_dump = value;
            }
            get
            {
                return _stack_dump;
            }
        }

        /// <summary>
        /// Property <b>FileNamePrefix</b> is the prefix name of log file name.
        /// </summary>
        public string FileNamePrefix
        {
            set
            {
                // Empty or null falls back to "sys". The prefix is read only when a new file is
                // opened.
                if (CFuncs.IsEmpty(value))
                    _file_name_prefix = "sys";
                else
                    _file_name_prefix = value;
            }
            get
            {
                return _file_name_prefix;
            }
        }

        /// <summary>
        /// Append message to text file.
        /// </summary>
        /// <param name="sMsg"></param>
        private void WriteToTextFile(string sMsg)
        {
            try
            {
                // Each line is prefixed with the local time to the millisecond.
                string sTime = "DATE/TIME: " + DateTime.Now.ToString("d/MMM/yy @ HH:mm:ss.fff") + " => ";
                string sRet = sTime + sMsg;
                _log_file.WriteLine(sRet);

                // On by default. The stack comes from the writer thread, not from the thread that
                // logged the message.
                if (_stack_dump)
                {
                    sRet = "-- STACK DUMP --\n" + CFuncs.WhoCalledMe_FullStack();
                    _log_file.WriteLine(sRet);
                }
                // Flushed after every message so lines are kept if the process ends without
                // Dispose.
                _log_file.Flush();
            }
            catch {}
        }

        #endregion


        /// <summary>
        /// Write log msg to text file.
        /// </summary>
        private void DoWork()
        {
            // Runs until Dispose sets _stop. An exception ends the thread, and the next Append
            // starts a new one.
            try
            {
                string sMsg = null;
                // Opens or rolls the file when the thread starts and after each wait. While
                // messages keep arriving there is no wait, so the date is not checked again.
                OpenLogFile();

                while (!_stop)
                {
                    lock (_lock_obj_txt_log)
                    {
                        if (_txt_log_queue.Count > 0)
                        {
                            sMsg = _txt_log_queue.Dequeue();
                        }
                        else
                        {
                            sMsg = null;
                        }
                    }

                    // Empty or null messages are treated like an empty queue, so they are never
                    // written and they trigger a wait.
                    if (!CFuncs.IsEmpty(sMsg))
                    {
                        WriteToTextFile(sMsg);
                    }
                    else
                    {
                        lock (_wait_obj)
                        {
                            // Waits without a timeout. Only Append or Dispose wakes the thread.
                            bool bIdle;
                            lock (_lock_obj_txt_log)
                            {
                                bIdle = _txt_log_queue.Count == 0;
                            }
                            if (!_stop && bIdle)
                                Monitor.Wait(_wait_obj);
                        }

                        // If not terminated, reopen the log file.
                        if (!_stop)
                            OpenLogFile();
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors here go back into CLogEx. If the database path fails too, they come back
                // to the text log.
                CLogEx.AppendError(ex);     // Log error.
            }
            finally
            {
                // Closes the file on every exit path, including a stop requested through Dispose.
                CloseLogFile();
            }
        }

        #region IDisposable implementation.

        public void Dispose()
        {
            // The stop flag is set before the pulse so a waiting writer sees it as soon as it
            // wakes. Messages still in the queue are not written.
            _stop = true;
            lock (_wait_obj)
            {
                Monitor.Pulse(_wait_obj);
            }

            // Can run while the writer thread is still writing. The writer's own close in its
            // finally block then does nothing.
            CloseLogFile();

            _thread = null;
        }

        #endregion

        #region Member variables.

        /// <summary>
        /// Contains a queue of text log message.
        /// </summary>
        private Queue<string> _txt_log_queue = new Queue<string>();

        /// <summary>
        /// Lock object for textual logging.
        /// </summary>
        private object _lock_obj_txt_log = new object();

        /// <summary>
        /// Filename path under which the log file is opened.
        /// </summary>
        private string _sLog_file_name = string.Empty;

        /// <summary>
        /// Log file object.
        /// </summary>
        private StreamWriter _log_file = null;

        /// <summary>
        /// Thread to write log item to text file.
        /// </summary>
        private Thread _thread = null;

        /// <summary>
        /// Date of the currently opened log file.
        /// </summary>
        private DateTime _log_file_date = DateTime.MinValue;

        /// <summary>
        /// Lock object.
        /// </summary>
        private object _wait_obj = new object();

        /// <summary>
        /// Signal to stop thread.
        /// </summary>
        private bool _stop = false;

        /// <summary>
        /// Indicate whether to do stack dump when appending log.
        /// </summary>
        private bool _stack_dump = true;

        /// <summary>
        /// Member variable for Property FileNamePrefix.
        /// </summary>
        private string _file_name_prefix = "sys";



        #endregion
    }
}
