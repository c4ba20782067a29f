/*
 * Writes diagnostics in two ways. LogMsgToTextFile appends timestamped lines to a per-day file
 * under the log folder, while DoAppendLog inserts a CLogEx.CLogExInfo record into tb_log. The
 * insert command comes from CreateCmd, using SQL text that GetCmdText builds once and caches, with
 * or without a co_id column. DoAppendLog runs the insert under a static lock with up to three
 * attempts; on failure it marks the record failed and returns it to CLogEx's queue. When the
 * database reports co_id as an unknown column, a static flag moves all later inserts to the form
 * without it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Web;
using System.Data;
using Alnovo.Threading;  // for CThreadFuncs.LockAndExecute()
using CDbFuncsExten = Alnovo.Common.CDbFuncsExtension;

namespace Alnovo.Common
{
    // tb_log.module_id: mod_id from tb_module
    // tb_log.log_type_id: lt_id from tb_log_type
    public class CLog
    {
        protected int _iApp_id = 0;
        public int AppId
        {
            get
            {
                return _iApp_id;
            }
            set
            {
                _iApp_id = value;
            }
        }

        public CLog()
        {
        }

        public CLog(int iApp_id)
        {
            _iApp_id = iApp_id;
        }

        // If successful, return 0.
        // Sample file name: sys_20091210.log
        // Usage: CLog.LogMsgToTextFile("An simple Exception occurred." + ex.Message + " " + ex.StackTrace);
        public static int LogMsgToTextFile(string sMsg)
        {
            return LogMsgToTextFile(sMsg, true);
        }

        /// <summary>
        /// Opens the day's file for append on each call and closes it in finally. Returns 0 on
        /// success, or 1 when the folder cannot be created, the file cannot be opened or the write
        /// fails; these failures do not throw.
        /// </summary>
        public static int LogMsgToTextFile(string sMsg, bool log_stack_trace)
        {
            StreamWriter swLog = null;
            string sLast_file = string.Empty;
            string sCurrent_file = AppDomain.CurrentDomain.BaseDirectory + "\\log\\sys_" + 
                CFuncs.FmtToSysDate(DateTime.Now) + ".log";
            if (swLog != null && sLast_file!=sCurrent_file)
            {
                swLog.Close();
                swLog.Dispose();
                swLog = null;
            }
            if (swLog == null)
            {
                string sFolder = AppDomain.CurrentDomain.BaseDirectory + "\\log";
                if (!Directory.Exists(sFolder))
                {
                    try
                    {
                        Directory.CreateDirectory(sFolder);
                    }
                    catch
                    {
                        return 1;
                    }
                }
                try
                {
                    // The true argument opens in append mode, so earlier entries of the same day
                    // are kept.
                    swLog = new StreamWriter(sCurrent_file, true);
                    sLast_file = sCurrent_file;
                }
                catch
                {
                    return 1;
                }
            }

            try
            {
                // Each entry is one DATE/TIME line with millisecond time, optionally followed by
                // the full call stack.
                string sDate = DateTime.Now.ToString("d/MMM/yy @ HH:mm:ss.fff");
                string sMessage = string.Format("DATE/TIME: {0} => {1}",
                    sDate, sMsg);
                swLog.WriteLine(sMessage);
                if (log_stack_trace)
                {
                    sMessage = "-- STACK DUMP --\n" + CFuncs.WhoCalledMe_FullStack();
                    swLog.WriteLine(sMessage);
                }
                swLog.Flush();
            }
            catch
            {
                return 1;
            }
            finally
            {
                if (swLog != null) swLog.Close();
                swLog = null;   // Otherwise it is nice to remove the object reference
            }
            return 0;
        }

        /// <summary>
        /// Returns the log folder path with a trailing backslash, creating the folder first if it
        /// is absent.
        /// </summary>
        public static string GetLogFolder()
        {
            var sLog_folder = string.Format("{0}\\log\\", AppDomain.CurrentDomain.BaseDirectory);
            if (!CFuncs.IsFolderExists(sLog_folder))
            {
                CFuncs.CreateFolder(sLog_folder);
            }
            return sLog_folder;
        }

        public static string FmtException(Exception ex)
        {
            return FmtException(ex, true);
        }

        /// <summary>
        /// Builds multi-line text: the raw URL when called during an HTTP request, then the
        /// message, and with log_stack_trace also the source, target method and stack trace.
        /// </summary>
        public static string FmtException(Exception ex, bool log_stack_trace)
        {
            StringBuilder sb = new StringBuilder(2000);

            if (HttpContext.Current != null && HttpContext.Current.Request != null)
            {
                sb.AppendFormat("Page Location: {0}\n", Convert.ToString(HttpContext.Current.Request.RawUrl));
            }

            sb.AppendFormat("Message: {0}\n", ex.Message);

            if (log_stack_trace)
            {
                sb.AppendFormat("Source: {0}\n", ex.Source);
                sb.AppendFormat("Method: {0}\n", ex.TargetSite);
                sb.AppendFormat("Stack Trace: {0}\n", ex.StackTrace);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Set once the database rejects co_id as an unknown column. From then on, every insert in
        /// the process uses the command without co_id; nothing resets it.
        /// </summary>
        static bool _disable_co_id_due_to_missing_field = false;
        internal static int DoAppendLog(
            System.Data.Common.DbConnection cn,
            System.Data.Common.DbTransaction tx,
            CLogEx.CLogExInfo info)
        {
            // A null connection returns -1; every other path returns 0, failures included, with
            // the record requeued instead.
            if (cn == null)
            {
                return -1;
            }
            try
            {
                // co_id is included only when the record carries one and the column has not been
                // found missing.
                var cmd = CreateCmd(cn,
                    info.co_id != null && _disable_co_id_due_to_missing_field.IsFalse() ? true : false
                    );
                try
                {
                    cmd.Transaction = tx;
                    cmd.Parameters["@log_type_id"].Value = info._iLog_type_id;
                    cmd.Parameters["@workstation"].Value = CDbFuncsExten.ToDbValue(info._sMachine_name);
                    cmd.Parameters["@uid"].Value = CDbFuncsExten.ToDbValue(info._sCurrent_uid);
                    cmd.Parameters["@msg"].Value = CDbFuncsExten.ToDbValue(info._sLogMsg);

                    string app_code = null;

                    try
                    {
                        // Remarks become the procedure name, then =>, then the app_code app var.
                        // When that is blank, the file name from the executing assembly's path is
                        // used instead. Errors here are swallowed so the insert still goes ahead,
                        // with the procedure name alone if no code was found.
                        app_code = CFuncsExtension.ToStr(CAppVar.GetAppVar("app_code"));

                        if (string.IsNullOrWhiteSpace(app_code))
                        {
                            string assemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
                            app_code = CFuncs.GetFileName(assemblyLocation, true);
                        }
                    }
                    catch
                    {
                    }

                    if (string.IsNullOrWhiteSpace(app_code))
                    {
                        app_code = info._sProc;
                    }
                    else
                    {
                        app_code = info._sProc + "=>" + app_code;
                    }

                    // Cut to 255 characters to fit the size of the remarks parameter.
                    if (app_code.Length > 255)
                    {
                        app_code = app_code.Left(255);
                    }

                    cmd.Parameters["@remarks"].Value = app_code.ToDbValue();

                    // Every new record starts with is_sent 0.
                    cmd.Parameters["@is_sent"].Value = 0;
                    cmd.Parameters["@app_id"].Value = info._iApp_id;
                    cmd.Parameters["@module_id"].Value = info._iModule_id;
                    if (info.co_id != null && _disable_co_id_due_to_missing_field == false)
                    {
                        cmd.Parameters["@co_id"].Value = info.co_id;
                    }

                    cmd.Parameters["@modified_on"].Value = DateTime.Now;
                    cmd.Parameters["@modified_by"].Value = info._sCurrent_uid.ToDbValue();
                    cmd.Parameters["@created_on"].Value = DateTime.Now;
                    cmd.Parameters["@created_by"].Value = info._sCurrent_uid.ToDbValue();
                    // The connection is opened only if it is not already open, and it is not
                    // closed here.
                    if (cn.State != ConnectionState.Open)
                    {
                        cn.Open();
                    }
                    // The static lock makes inserts run one at a time across threads, including
                    // the log ID draw for each insert.
                    CThreadFuncs.LockAndExecute(_log_lock
                        , () => 
                        {
                            // Up to three attempts. With GenerateLogID set, each attempt draws a
                            // fresh ID from CLastID on the same connection and transaction.
                            int retry = 0;
                            bool succ = false;
                            while (retry < 3)
                            {
                                try
                                {
                                    if (CLogEx.GenerateLogID)
                                    {
                                        cmd.Parameters["@log_id"].Value = CLastID.GetNewID(cn, tx, "tb_log");
                                    }
                                    int iActRecsAffected = cmd.ExecuteNonQuery();
                                    succ = true;
                                }
                                catch (Exception ex)
                                {
                                    // If there is no co_id in the schema, do not retry.
                                    if (_disable_co_id_due_to_missing_field == false && 
                                        ex.Message.ToLower().Contains("invalid column name 'co_id'."))
                                    {
                                        // A missing co_id column is not retried with this command,
                                        // which still carries co_id. The flag makes later calls
                                        // build the command without it, and this record goes back
                                        // to the queue.
                                        _disable_co_id_due_to_missing_field = true;
                                        info.MarkFailed();
                                        CLogEx.AddItemToQueue(info);
                                        break;
                                    }
                                    else
                                    {
                                        // Any other error counts as one attempt; after the third,
                                        // the loop ends with succ still false.
                                        retry++;                                    
                                    }
                                    continue;
                                }
                                // Reached only after a successful insert, leaving the loop.
                                break;
                            }
                            // A record that no attempt stored is marked failed and handed back to
                            // CLogEx's queue.
                            if (!succ)
                            {
                                info.MarkFailed();
                                CLogEx.AddItemToQueue(info);
                            }
                        });
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                // If there is no co_id in the schema, do not retry.
                if (_disable_co_id_due_to_missing_field == false && 
                    ex.Message.ToLower().Contains("invalid column name 'co_id'."))
                {
                    // Same co_id check for errors thrown outside the retry loop, such as while
                    // building or binding the command. This case is not written to the text log.
                    _disable_co_id_due_to_missing_field = true;
                }
                else
                {
                    CLog.LogMsgToTextFile("Failed to append the log. Error: " + ex.Message);
                }
                info.MarkFailed();
                CLogEx.AddItemToQueue(info);
            }
            return 0;
        }

        /// <summary>
        /// Cached insert texts, one without co_id and one with it. Each is built on first use and
        /// reused for the life of the process, with GenerateLogID read only at that first build.
        /// </summary>
        static string _cmd_text;
        static string _cmd_text_with_co_id;
        static readonly object _cmd_text_lock = new object();

        static string GetCmdText(System.Data.Common.DbConnection cn, 
            bool create_co_id_param = false)
        {
            if (create_co_id_param)
            {
                if (_cmd_text_with_co_id == null)
                {
                    // Checked again inside the lock so threads arriving together build the text
                    // only once.
                    lock (_cmd_text_lock)
                    {
                        if (_cmd_text_with_co_id == null)
                        {
                            var strBuf = new StringBuilder(2000);
                            var strP = "?";
                            // SQL Server gets named @ placeholders, and other providers get
                            // positional ? markers bound by order. The column list here and the
                            // parameter order in CreateCmd must therefore match.
                            if (cn is System.Data.SqlClient.SqlConnection)
                            {
                                strP = "@";
                                strBuf.Append("INSERT INTO tb_log (");
                                if (CLogEx.GenerateLogID)
                                {
                                    strBuf.Append(" log_id,");
                                }
                                strBuf.Append(" log_type_id, workstation, uid, ");
                                strBuf.Append(" msg, remarks, is_sent, ");
                                strBuf.Append(" app_id, module_id, co_id, ");
                                strBuf.Append(" modified_on, modified_by, created_on, created_by ");
                                strBuf.Append(") VALUES (");
                                if (CLogEx.GenerateLogID)
                                {
                                    strBuf.Append(strP).Append("log_id,");
                                }
                                strBuf.Append(strP).Append("log_type_id,").Append(strP).Append("workstation,").Append(strP).Append("uid,");
                                strBuf.Append(strP).Append("msg,").Append(strP).Append("remarks,").Append(strP).Append("is_sent,");
                                strBuf.Append(strP).Append("app_id,").Append(strP).Append("module_id,").Append(strP).Append("co_id,");
                                strBuf.Append(strP).Append("modified_on,").Append(strP).Append("modified_by,").Append(strP).Append("created_on,").Append(strP).Append("created_by");
                                strBuf.Append(")");
                            }
                            else
                            {
                                strP = "?";
                                strBuf.Append("INSERT INTO tb_log (");
                                if (CLogEx.GenerateLogID)
                                {
                                    strBuf.Append(" log_id, ");
                                }
                                strBuf.Append(" log_type_id, workstation, uid, ");
                                strBuf.Append(" msg, remarks, is_sent, ");
                                strBuf.Append(" app_id, module_id, co_id, ");
                                strBuf.Append(" modified_on, modified_by, created_on, created_by ");
                                strBuf.Append(") VALUES (");
                                if (CLogEx.GenerateLogID)
                                {
                                    strBuf.Append(strP).Append(",");
                                }
                                strBuf.Append(strP).Append(",").Append(strP).Append(",").Append(strP).Append(",");
                                strBuf.Append(strP).Append(",").Append(strP).Append(",").Append(strP).Append(",");
                                strBuf.Append(strP).Append(",").Append(strP).Append(",").Append(strP).Append(",");
                                strBuf.Append(strP).Append(",").Append(strP).Append(",").Append(strP).Append(",").Append(strP);
                                strBuf.Append(")");
                            }

                            _cmd_text_with_co_id = strBuf.ToString();
                        }
                    }
                }

                return _cmd_text_with_co_id;
            }
            else
            {
                // Same layout without co_id: 12 columns, or 13 with log_id, against 13 or 14 in
                // the co_id form.
                if (_cmd_text == null)
                {
                    lock (_cmd_text_lock)
                    {
                        if (_cmd_text == null)
                        {
                            var strBuf = new StringBuilder(2000);
                            var strP = "?";
                            if (cn is System.Data.SqlClient.SqlConnection)
                            {
                                strP = "@";
                                strBuf.Append("INSERT INTO tb_log (");
                                if (CLogEx.GenerateLogID)
                                {
                                    strBuf.Append(" log_id, ");
                                }
                                strBuf.Append(" log_type_id, workstation, uid, ");
                                strBuf.Append(" msg, remarks, is_sent, ");
                                strBuf.Append(" app_id, module_id, ");
                                strBuf.Append(" modified_on, modified_by, created_on, created_by ");
                                strBuf.Append(") VALUES (");
                                if (CLogEx.GenerateLogID)
                                {
                                    strBuf.Append(strP).Append("log_id,");
                                }
                                strBuf.Append(strP).Append("log_type_id,").Append(strP).Append("workstation,").Append(strP).Append("uid,");
                                strBuf.Append(strP).Append("msg,").Append(strP).Append("remarks,").Append(strP).Append("is_sent,");
                                strBuf.Append(strP).Append("app_id,").Append(strP).Append("module_id,");
                                strBuf.Append(strP).Append("modified_on,").Append(strP).Append("modified_by,").Append(strP).Append("created_on,").Append(strP).Append("created_by");
                                strBuf.Append(")");
                            }
                            else
                            {
                                strP = "?";
                                strBuf.Append("INSERT INTO tb_log (");
                                if (CLogEx.GenerateLogID)
                                {
                                    strBuf.Append(" log_id, ");
                                }
                                strBuf.Append(" log_type_id, workstation, uid, ");
                                strBuf.Append(" msg, remarks, is_sent, ");
                                strBuf.Append(" app_id, module_id, ");
                                strBuf.Append(" modified_on, modified_by, created_on, created_by ");
                                strBuf.Append(") VALUES (");
                                if (CLogEx.GenerateLogID)
                                {
                                    strBuf.Append(strP).Append(",");
                                }
                                strBuf.Append(strP).Append(",").Append(strP).Append(",").Append(strP).Append(",");
                                strBuf.Append(strP).Append(",").Append(strP).Append(",").Append(strP).Append(",");
                                strBuf.Append(strP).Append(",").Append(strP).Append(",");
                                strBuf.Append(strP).Append(",").Append(strP).Append(",").Append(strP).Append(",").Append(strP);
                                strBuf.Append(")");
                            }

                            _cmd_text = strBuf.ToString();
                        }
                    }
                }

                return _cmd_text;
            }
        }

        /// <summary>
        /// Adds parameters in the same order as the columns in GetCmdText: log_id first only when
        /// GenerateLogID is set, and co_id only when requested. DoAppendLog fills in the values.
        /// </summary>
        protected static System.Data.Common.DbCommand CreateCmd(System.Data.Common.DbConnection cn,
            bool create_co_id_param = false)
        {
            var cmd = cn.CreateCommand();
            cmd.Connection = cn;
            cmd.CommandText = GetCmdText(cn, create_co_id_param);
            cmd.CommandType = CommandType.Text;

            System.Data.Common.DbParameter pm;
            if (CLogEx.GenerateLogID)
            {
                pm = CDbFuncs.AddParam_Int64(cmd, "log_id");
            }
            pm = CDbFuncs.AddParam_Int32(cmd, "log_type_id");
            pm = CDbFuncs.AddParam_String(cmd, "workstation", 255);
            pm = CDbFuncs.AddParam_String(cmd, "uid", 255);
            pm = CDbFuncs.AddParam_Memo(cmd, "msg");
            pm = CDbFuncs.AddParam_String(cmd, "remarks", 255);
            pm = CDbFuncs.AddParam_Int32(cmd, "is_sent");
            pm = CDbFuncs.AddParam_Int32(cmd, "app_id");
            pm = CDbFuncs.AddParam_Int32(cmd, "module_id");
            if (create_co_id_param)
            {
                pm = CDbFuncs.AddParam_Int32(cmd, "co_id");
            }
            pm = CDbFuncs.AddParam_DateTime(cmd, "modified_on");
            pm = CDbFuncs.AddParam_String(cmd, "modified_by", 255);
            pm = CDbFuncs.AddParam_DateTime(cmd, "created_on");
            pm = CDbFuncs.AddParam_String(cmd, "created_by", 255);
            return cmd;
        }

        /// <summary>
        /// Lock shared by every DoAppendLog call in the process.
        /// </summary>
        static readonly object _log_lock = new object();
        /// <summary>
        /// The connection argument is ignored; only the exception, module ID and procedure name
        /// reach CLogEx.
        /// </summary>
        public void AppendError(System.Data.Common.DbConnection cn,
            Exception ex, int iModule_id, string sProc)
        {
            CLogEx.AppendError(ex, iModule_id, sProc);
        }

        /// <summary>
        /// The transaction is ignored as well, so the log entry does not take part in it.
        /// </summary>
        public void AppendError(System.Data.Common.DbConnection cn,
            System.Data.Common.DbTransaction tx,
            Exception ex, int iModule_id, string sProc)
        {
            CLogEx.AppendError(ex, iModule_id, sProc);
        }

        /// <summary>
        /// Append Log
        /// </summary>
        public void AppendAuditLog(System.Data.Common.DbConnection cn,
            string sMsg, int iModule_id, string sProc)
        {
            CLogEx.AppendAuditLog(sMsg, iModule_id, sProc);
        }

        public void AppendAuditLog(System.Data.Common.DbConnection cn,
            System.Data.Common.DbTransaction tx,
            string sMsg, int iModule_id, string sProc)
        {
            CLogEx.AppendAuditLog(sMsg, iModule_id, sProc);
        }

        /// <summary>
        /// Info messages go through AppendAuditLog, so they are recorded the same way as audit
        /// entries.
        /// </summary>
        public void AppendInfo(System.Data.Common.DbConnection cn,
            System.Data.Common.DbTransaction tx,
            string sMsg, int iModule_id, string sProc)
        {
            CLogEx.AppendAuditLog(sMsg, iModule_id, sProc);
        }
    }
}
