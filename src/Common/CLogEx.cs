namespace Alnovo.Common {
    using System;
    using System.Threading;

    using Alnovo.Threading;

    /// <summary>
    /// <para mbr="G">
    /// Class <b>CLogEx</b> provides the java.util.Logger equivalent with extended log functionality of CLog.
    /// Data will be logged to database. Logging can be done in synchronous or asynchronous mode.
    /// </para>
    /// </summary>
    /// <example>
    /// 1) How to use CLogEx, basic info:
    /// <code>
    /// <![CDATA[
    /// 
    ///     private void DoWorkSync()
    ///     {
    ///         CCallBackItem cb_item = new CCallBackItem(new WaitCallback(this.DoWorkSync), null);
    ///         cb_item.Execute();
    ///     }
    ///     
    ///     private void DoWorkAsync()
    ///     {
    ///         Thread thread = new Thread(new ThreadStart(this.DoWorkSync));
    ///         thread.Start();
    ///     }
    ///     
    ///     private void DoWorkSync()
    ///     {
    ///         System.Guid sess_guid = Guid.NewGuid();
    ///         
    ///         for (int i = 0; i < 10; i++)
    ///         {
    ///             CLogEx.AppendError("Hello World!0", 1, "ProcHelloWorld", 0, sess_guid, string.Empty);
    ///         }
    ///     }
    /// ]]>
    /// </code>
    /// 
    /// 2) Run in multiple threads
    /// <code>
    /// <![CDATA[
    /// 
    ///     private void DoWorkInMulitpleThreads()
    ///     {
    ///         CLogEx.ThreadCount = 20;      // Change thread count in the thread pool.
    ///         
    ///         for (int i = 0; i < 10; i++)
    ///         {
    ///             CCallBackItem cb_item = new CCallBackItem(new WaitCallback(this.DoWorkSync), null);
    ///             cb_item.Execute();
    ///         }
    ///     }
    /// ]]>
    /// </code>
    /// </example>
    /// 
    /// 
    public sealed class CLogEx
    {
        #region Private static/share objects.

        /// <summary>
        /// Guards only the creation of the thread pool in the static constructor. The shared
        /// database object uses _db_lock_obj instead.
        /// </summary>
        private static object _lock_obj = new object();
        
        /// <summary>
        /// When the pool is null the item is dropped without an error. The static constructor
        /// always sets the pool first, so this case is not expected.
        /// </summary>
        internal static void  AddItemToQueue(CLogExInfo info)
        {
            if (_thread_pool!=null)
            {
                _thread_pool.Add(new CCallBackItem(new WaitCallback(DoAddItemSync), info));
            }
        }

        /// <summary>
        /// Call to actually do the logging. 
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        private static void DoAddItemSync(object state)
        {
            // The 'as' cast leaves info null for any other state type. The outer null check then
            // skips the item without writing anything.
            CLogExInfo info = state as CLogExInfo;

            // The outer catch covers failures that happen before or around the inner try, such as
            // a failure while building the connection. It writes the exception text, not the log
            // item.
            try
            {
                if (info != null)
                {
                    // With one thread the wrapper hands out the shared CDb2, and Dispose leaves it
                    // open. With more threads each call gets its own CDb2, which is disposed when
                    // the using block ends.
                    using (MyDbConn db = new MyDbConn())
                    {
                        try
                        {
                            // No code shown here calls MarkFailed, so FailedCount is never raised
                            // in this class. While FailedCount stays below 10 the item goes to the
                            // database; from 10 on it goes only to the text file.
                            if (info.ShouldRetry())  // If log insertion failed less than X times, then try to insert log again.
                            {
                                // Wait for some random time.
                                if (info.FailedCount > 0)
                                {
                                    // A short wait is added only after a failure, so retries do
                                    // not fire back to back.
                                    CThreadFuncs.SleepAWhile();
                                }

                                // The shared DB object is used when we have 1 thread, need to lock it.
                                if (ThreadCount == 1)
                                {
                                    // With ThreadCount 1 every call uses the same shared
                                    // connection, so writes are serialized on _db_lock_obj. The
                                    // check reads ThreadCount again here, so a change made while
                                    // an item is in flight can leave the lock choice out of step
                                    // with the connection MyDbConn picked.
                                    CThreadFuncs.LockAndExecute(_db_lock_obj, delegate
                                    {
                                        CLog.DoAppendLog(db.DbInstance().DbConn, null, info);
                                    });
                                }
                                else
                                {
                                    // Each call has its own connection here, so no lock is taken.
                                    CLog.DoAppendLog(db.DbInstance().DbConn, null, info);
                                }
                            }
                            else
                            {
                                // When the retry limit is reached the item goes to the text file
                                // with all identifying fields, so it is not lost silently.
                                string sMsg = string.Format("Log Type Id={0}\nMachine Name={1}\nCurrent UID={2}\nProc={3}\nApp ID={4}\nModule ID={5}\nMsg={6}\n",
                                                info._iLog_type_id, info._sMachine_name, info._sCurrent_uid, info._sProc, info._iApp_id
                                                , info._iModule_id, info._sLogMsg);
                                CLog.LogMsgToTextFile(sMsg);
                            }
                        }
                        catch
                        {
                            // Any database failure takes the same text-file path as the
                            // exhausted-retry case. The item is not requeued.
                            string sMsg = string.Format("Log Type Id={0}\nMachine Name={1}\nCurrent UID={2}\nProc={3}\nApp ID={4}\nModule ID={5}\nMsg={6}\n",
                                                info._iLog_type_id, info._sMachine_name, info._sCurrent_uid, info._sProc, info._iApp_id
                                                , info._iModule_id, info._sLogMsg);
                            CLog.LogMsgToTextFile(sMsg);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This is the last fallback. Only the exception text is kept here, not the log
                // item fields.
                string sMsg = CLog.FmtException(ex);
                CLog.LogMsgToTextFile(sMsg);
            }
        }

        /// <summary>
        /// Class <b>CLogExInfo</b> contains info about a log item.
        /// </summary>
        public class CLogExInfo
        {
            /// <summary>
            /// Constructor.
            /// </summary>
            public CLogExInfo()
            {
            }


            /// <summary>
            /// Constructor.
            /// </summary>
            public CLogExInfo(string log_msg, int co_id)
            {
                // co_id is not set by the parameterless constructor and stays null there.
                _sLogMsg = log_msg;
                this.co_id = co_id;
            }

            /// <summary>
            /// Constructor.
            /// </summary>
            public CLogExInfo(Exception ex, int co_id)
            {
                // The exception is formatted into text once, here, so the stored item keeps only
                // the message text and not the exception object.
                _sLogMsg = CLog.FmtException(ex);
                this.co_id = co_id;
            }

            /// <summary>
            /// Make sure no values are default.
            /// </summary>
            public void ValidateOptionalProperties()
            {
                // Fills in only the fields the caller left empty. Call it after the log type is
                // set, because a type id of 0 becomes audit here.
                if (CFuncs.IsEmpty(_sCurrent_uid))
                    _sCurrent_uid = CFuncs.GetCurrentUidWithPcName();

                if (CFuncs.IsEmpty(_sess_uid))
                    _sess_uid = CFuncs.GetCurrentSecuritySessUid();

                if (CFuncs.IsEmpty(_sMachine_name))
                    _sMachine_name = System.Environment.MachineName;

                if (CFuncs.IsEmpty(_sProc))
                    _sProc = CFuncs.WhoCalledMe(3);

                // Default is audit log.
                if (_iLog_type_id == 0)
                    _iLog_type_id = 4;
            }

            /// <summary>
            /// Mark that this item has failed.
            /// </summary>
            public void MarkFailed()
            {
                // This is not synchronized. The count is only safe while a single thread handles a
                // given item.
                _failed_count++;
            }

            /// <summary>
            /// Return whether log item insertion of failed due to unknown reason, we can retry.
            /// </summary>
            /// <returns></returns>
            public bool ShouldRetry()
            {
                // The limit of 10 counts failures, not attempts. An item is written to the
                // database until it has failed 10 times.
                bool bRetry = (_failed_count < 10);
                return bRetry;
            }

            #region Public properties.

            /// <summary>
            /// Property <b>FailedCount</b> is the number of times that this log item has failed insertion.
            /// </summary>
            public int FailedCount
            {
                get { return _failed_count; }
            }


            /// <summary>
            /// Get/set sess_uid.
            /// </summary>
            public Guid _sess_uid;

            /// <summary>
            /// Get/set log msg.
            /// </summary>
            public string _sLogMsg;

            /// <summary>
            /// Get/set process name.
            /// </summary>
            public string _sProc;

            /// <summary>
            /// Get/set current UID.
            /// </summary>
            public string _sCurrent_uid;

            /// <summary>
            /// Get/set machine name.
            /// </summary>
            public string _sMachine_name;

            /// <summary>
            /// Get/set application ID.
            /// </summary>
            public int _iApp_id;

            /// <summary>
            /// Get/set module ID.
            /// </summary>
            public int _iModule_id;

            /// <summary>
            /// Get/set log type ID.
            /// </summary>
            public int _iLog_type_id;

            /// <summary>
            /// Get/set CO ID.
            /// </summary>
            public int? co_id;

            #endregion
       

            #region Member variables.

            /// <summary>
            /// Starts at 0, so a new item always passes ShouldRetry.
            /// </summary>
            private int _failed_count = 0;       // Number of times failed.

            #endregion
        }

            


        /// <summary>
        /// In memory database connection object for CLogEx. 
        /// </summary>
        private class MyDbConn : IDisposable
        {
            #region Constructor(s) and destructor.

            /// <summary>
            /// Chooses between the shared connection and a private one based on ThreadCount at the
            /// moment of construction.
            /// </summary>
            public MyDbConn() 
            {
                if (ThreadCount == 1)
                {
                    // Double-checked creation, so concurrent first calls build only one shared
                    // CDb2. The shared instance is never disposed by this class.
                    if (_shared_db == null)
                    {
                        lock (_db_lock_obj)
                        {
                            if (_shared_db == null)
                            {
                                _shared_db = new CDb2();
                            }
                        }
                    }
                }
                else
                {
                    // With more than one thread each wrapper owns its own connection. Dispose
                    // releases it.
                    _db2 = new CDb2();
                }
            }

            #endregion

            #region Public methods.

            /// <summary>
            /// Implement IDisposable.
            /// </summary>
            public void Dispose()
            {
                // Only the private connection is disposed. _shared_db is left open for reuse by
                // later calls.
                if (_db2 != null)
                    _db2.Dispose();
            }

            /// <summary>
            /// Return the instance of db object.
            /// </summary>
            public CDb2 DbInstance()
            {
                // Checks ThreadCount again instead of recording the mode picked in the
                // constructor. If ThreadCount changes in between, this can return null.
                if (ThreadCount == 1)
                {
                    return _shared_db;
                }
                else
                {
                    return _db2;
                }
            }

            #endregion

            #region Member variables.

            /// <summary>
            /// Database table or object.
            /// </summary>
            private CDb2 _db2 = null;

            #endregion
        }




        #endregion

        #region Constructor(s) and destructor.

        /// <summary>
        /// Static constructor.
        /// </summary>
        static CLogEx()
        {
            // Static constructors run once per AppDomain, so the check and lock are redundant but
            // harmless. Reading ThreadCount here loads it from config before the pool is built.
            if (_thread_pool == null)
            {
                lock (_lock_obj)
                {
                    if (_thread_pool == null)
                    {
                        _thread_pool = new CThreadPool("Alnovo App Log", ThreadCount);
                    }
                }
            }
        }


        #endregion

        #region Public methods.

        #region AppendError() methods.

        /// <summary>
        /// Log the given log item as error.
        /// </summary>
        public static void AppendError(CLogExInfo info)
        {
            // In debug builds the assert stops execution first. Release builds throw instead.
            System.Diagnostics.Debug.Assert(info!=null);
            if (info == null)
                throw new ArgumentNullException();

            // The type is set before validation, so the audit default in
            // ValidateOptionalProperties does not override it.
            info._iLog_type_id = CLogType.Error;
            info.ValidateOptionalProperties();

            // Async mode returns right away, and failures are only seen later in the text file.
            // Sync mode blocks on the database insert in the caller's thread.
            if (RunInAsyncMode)
            {
                AddItemToQueue(info);
            }
            else
            {
                DoAddItemSync(info);
            }
        }


        /// <summary>
        /// Log exception details.
        /// </summary>
        public static void AppendError(Exception ex, int iModule_id, string sProc)
        {
            // App id 0 and the current security session are the defaults for these overloads.
            AppendError(ex, iModule_id, sProc, 0, CFuncs.GetCurrentSecuritySessUid());
        }

        /// <summary>
        /// Log exception details.
        /// </summary>
        public static void AppendError(Exception ex)
        {
            // Depth 2 is meant to record the method that called AppendError as the procedure name.
            AppendError(ex, 0, CFuncs.WhoCalledMe(2), 0, CFuncs.GetCurrentSecuritySessUid());
        }

        /// <summary>
        /// Log exception details.
        /// </summary>
        public static void AppendError(Exception ex, int iModule_id, string sProc, string sCurrent_uid)
        {
            // Passes the caller's UID as is. The string overload replaces an empty one with "?".
            AppendError(ex, iModule_id, sProc, 0, CFuncs.GetCurrentSecuritySessUid(), sCurrent_uid);
        }

        /// <summary>
        /// Log exception details.
        /// </summary>
        public static void AppendError(Exception ex, int iModule_id, string sProc, Guid security_sess_guid)
        {
            AppendError(ex, iModule_id, sProc, 0, security_sess_guid);
        }

        /// <summary>
        /// Log exception details.
        /// </summary>
        public static void AppendError(Exception ex, int iModule_id, string sProc, int iApp_id, Guid security_sess_guid)
        {
            // Uses the plain current UID here, while the sErr_msg-only overload uses the UID with
            // the PC name.
            AppendError(ex, iModule_id, sProc, iApp_id, security_sess_guid, CFuncs.GetCurrentUid());      // We use the current UID form the security object.
        }

        /// <summary>
        /// Log exception details.
        /// </summary>
        public static void AppendError(Exception ex, int iModule_id, string sProc, int iApp_id, Guid security_sess_guid, string sCurrent_uid)
        {
            // Every exception overload ends here as formatted text. The CLogExInfo item itself is
            // built in the string overload.
            AppendError(CLog.FmtException(ex), iModule_id, sProc, iApp_id, security_sess_guid, sCurrent_uid);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sErr_msg">Error message.</param>
        public static void AppendError(string sErr_msg)
        {
            // Depth 2 records the caller of this method. The UID carries the PC name so the log
            // shows the machine.
            AppendError(sErr_msg, 0, CFuncs.WhoCalledMe(2), 0, CFuncs.GetCurrentSecuritySessUid(), CFuncs.GetCurrentUidWithPcName());     // We use the current UID with the PC name.
        }

        /// <summary>
        /// Log error message.
        /// </summary>
        public static void AppendError(string sErr_msg, int iModule_id, string sProc, int iApp_id, Guid security_sess_guid, string sCurrent_uid)
        {
            // This path does not call ValidateOptionalProperties, so every field is set by hand
            // below.
            CLogExInfo info = new CLogExInfo();
            info._iApp_id = iApp_id;
            // IsEmpty is called as an extension method here, so a null UID reaches it as a null
            // receiver rather than raising at the call.
            info._sCurrent_uid = sCurrent_uid;

            // If current UID is empty, set it to question mark '?'.
            if (info._sCurrent_uid.IsEmpty())
                info._sCurrent_uid = "?";

            // Machine name is always taken from this process, whatever the caller supplied.
            info._sess_uid = security_sess_guid;
            info._sMachine_name = System.Environment.MachineName;
            info._iModule_id = iModule_id;
            info._sLogMsg = sErr_msg;
            info._sProc = sProc;
            info._iLog_type_id = CLogType.Error;

            if (RunInAsyncMode)
            {
                AddItemToQueue(info);
            }
            else
            {
                DoAddItemSync(info);
            }
        }

        #endregion



        #region AppendWarning() methods.

        /// <summary>
        /// Log the given log item as warning.
        /// </summary>
        public static void AppendWarning(CLogExInfo info)
        {
            // Same contract as AppendError(CLogExInfo): the type is set first, then missing fields
            // are filled.
            System.Diagnostics.Debug.Assert(info!=null);
            if (info == null)
                throw new ArgumentNullException();

            info._iLog_type_id = CLogType.Warning;
            info.ValidateOptionalProperties();

            if (RunInAsyncMode)
            {
                AddItemToQueue(info);
            }
            else
            {
                DoAddItemSync(info);
            }
        }

        /// <summary>
        /// Log warning message.
        /// </summary>
        public static void AppendWarning(string sLogMsg)
        {
            // Depth 2 records the method that called AppendWarning.
            AppendWarning(sLogMsg, 0, CFuncs.WhoCalledMe(2), 0, CFuncs.GetCurrentSecuritySessUid());
        }

        /// <summary>
        /// Log warning message.
        /// </summary>
        public static void AppendWarning(string sLogMsg, int iModule_id, string sProc)
        {
            AppendWarning(sLogMsg, iModule_id, sProc, 0, CFuncs.GetCurrentSecuritySessUid());
        }

        /// <summary>
        /// Log warning message.
        /// </summary>
        public static void AppendWarning(string sLogMsg, int iModule_id, string sProc, string sCurrent_uid)
        {
            AppendWarning(sLogMsg, iModule_id, sProc, 0, CFuncs.GetCurrentSecuritySessUid(), sCurrent_uid);
        }

        /// <summary>
        /// Log warning message.
        /// </summary>
        public static void AppendWarning(string sLogMsg, int iModule_id, string sProc, Guid security_sess_guid)
        {
            AppendWarning(sLogMsg, iModule_id, sProc, 0, security_sess_guid);
        }

        /// <summary>
        /// Log warning message.
        /// </summary>
        public static void AppendWarning(string sLogMsg, int iModule_id, string sProc, int iApp_id, Guid security_sess_guid)
        {
            // An empty UID is passed on purpose, so the full overload substitutes the current UID
            // with the PC name.
            AppendWarning(sLogMsg, iModule_id, sProc, iApp_id, security_sess_guid, string.Empty);
        }

        /// <summary>
        /// Log warning message.
        /// </summary>
        public static void AppendWarning(string sLogMsg, int iModule_id, string sProc, int iApp_id, Guid security_sess_guid,
                                         string sCurrent_uid)
        {
            // Unlike AppendError, an empty UID becomes the UID with the PC name, not "?".
            CLogExInfo info = new CLogExInfo();
            info._iApp_id = iApp_id;

            // If current UID is empty, set it to PC name.
            if (CFuncs.IsEmpty(sCurrent_uid))
                info._sCurrent_uid = CFuncs.GetCurrentUidWithPcName();
            else
                info._sCurrent_uid = sCurrent_uid;

            info._sess_uid = security_sess_guid;
            info._sMachine_name = System.Environment.MachineName;
            info._iModule_id = iModule_id;
            info._sLogMsg = sLogMsg;
            info._sProc = sProc;
            info._iLog_type_id = CLogType.Warning;

            if (RunInAsyncMode)
            {
                AddItemToQueue(info);
            }
            else
            {
                DoAddItemSync(info);
            }
        }

        #endregion


        #region AppendAuditLog() methods.

        /// <summary>
        /// Log audit message.
        /// </summary>
        public static void AppendAuditLog(string sLogMsg, int iModule_id, string sProc)
        {
            // Defaults are app id 0 and the current security session.
            AppendAuditLog(sLogMsg, iModule_id, sProc, 0, CFuncs.GetCurrentSecuritySessUid());
        }

        /// <summary>
        /// Log audit message.
        /// </summary>
        public static void AppendAuditLog(string sLogMsg)
        {
            // Depth 2 records the method that called AppendAuditLog.
            AppendAuditLog(sLogMsg, 0, CFuncs.WhoCalledMe(2), 0, CFuncs.GetCurrentSecuritySessUid());
        }

        /// <summary>
        /// Log audit message.
        /// </summary>
        public static void AppendAuditLog(string sLogMsg, int iModule_id, string sProc, string sCurrent_uid)
        {
            AppendAuditLog(sLogMsg, iModule_id, sProc, 0, CFuncs.GetCurrentSecuritySessUid(), sCurrent_uid);
        }

        /// <summary>
        /// Log audit message.
        /// </summary>
        public static void AppendAuditLog(string sLogMsg, int iModule_id, string sProc, Guid security_sess_guid)
        {
            AppendAuditLog(sLogMsg, iModule_id, sProc, 0, security_sess_guid);
        }

        /// <summary>
        /// Log audit message.
        /// </summary>
        public static void AppendAuditLog(string sLogMsg, int iModule_id, string sProc, int iApp_id, Guid security_sess_guid)
        {
            // Passes the plain current UID. If it is empty, the full overload switches to the UID
            // with the PC name.
            AppendAuditLog(sLogMsg, iModule_id, sProc, iApp_id, security_sess_guid, CFuncs.GetCurrentUid());
        }

        /// <summary>
        /// Log audit message.
        /// </summary>
        public static void AppendAuditLog(string sLogMsg, int iModule_id, string sProc, int iApp_id, Guid security_sess_guid,
                                         string sCurrent_uid)
        {
            // Built by hand like the warning path, with the type fixed to audit.
            CLogExInfo info = new CLogExInfo();
            info._iApp_id = iApp_id;

            // If current UID is empty, set it to PC name.
            if (CFuncs.IsEmpty(sCurrent_uid))
                info._sCurrent_uid = CFuncs.GetCurrentUidWithPcName();
            else
                info._sCurrent_uid = sCurrent_uid;

            info._sess_uid = security_sess_guid;
            info._sMachine_name = System.Environment.MachineName;
            info._iModule_id = iModule_id;
            info._sLogMsg = sLogMsg;
            info._sProc = sProc;
            info._iLog_type_id = CLogType.AuditLog;

            if (RunInAsyncMode)
            {
                AddItemToQueue(info);
            }
            else
            {
                DoAddItemSync(info);
            }
        }

        /// <summary>
        /// Log the given log item as audit log.
        /// </summary>
        public static void AppendAuditLog(CLogExInfo info)
        {
            // Same contract as the other CLogExInfo overloads. The audit type is set before the
            // defaults are filled.
            System.Diagnostics.Debug.Assert(info!=null);
            if (info == null)
                throw new ArgumentNullException();

            info._iLog_type_id = CLogType.AuditLog;
            info.ValidateOptionalProperties();

            if (RunInAsyncMode)
            {
                AddItemToQueue(info);
            }
            else
            {
                DoAddItemSync(info);
            }
        }

        #endregion


        /// <summary>
        /// Property <b>RunInAsyncMode</b> indicates whether this CLogEx should use asynchornous or synchronous mode.
        /// </summary>
        public static bool RunInAsyncMode
        {
            // Defaults to true, so logging is async unless a caller turns it off.
            get
            {
                return _bRun_in_async_mode;
            }
            // Not synchronized. Calls already in flight keep whichever mode they read.
            set
            {
                _bRun_in_async_mode = value;
            }
        }

        #endregion

        #region Class level properties.

        /// <summary>
        /// Property <b>ThreadCount</b> is the number of threads for the thread pool.
        /// </summary>
        public static int ThreadCount
        {
            // Read lazily from config once and cached. A missing key gives 1, which means one
            // shared connection guarded by a lock.
            get
            {
                if (_thread_count.HasValue.IsFalse())
                {
                    string str = CFuncs.ReadConfig("Alnovo.Common.CLogEx.ThreadCount");
                    if (str.IsEmpty())
                        str = "1";      // Default is 1 thread.

                    // The config text is converted without a range check, and the value goes
                    // straight to the thread pool size.
                    _thread_count = str.ToInt();
                }

                return (int)_thread_count;
            }
            // The pool is resized first. The static constructor has already built _thread_pool by
            // the time any static member is used.
            set
            {
                _thread_pool.MaxThreadInPool = value;
                _thread_count = value;
            }
        }

        /// <summary>
        /// Property <b>GenerateLogID</b> should/should not generate the Log ID automatically when inserting a log item to the database.
        /// </summary>
        public static bool GenerateLogID
        {
            set
            {
                _generate_log_id = value;
            }
            // Cached after the first read. The app variable wins over config, and if both are
            // empty the default is true.
            get
            {
                if (_generate_log_id.HasValue.IsFalse())
                {
                    // Priority 1: Look at Application Variable.
                    string str = CAppVar.GetAppVar("Alnovo.Common.CLogEx.GenerateLogID").ToStr();

                    // Priority 2: Look at Module level.
                    if (str.IsEmpty())
                        str = CFuncs.ReadConfig("Alnovo.Common.CLogEx.GenerateLogID");

                    if (str.IsEmpty())
                        str = "1";      // Default is to generate the Log ID.

                    _generate_log_id = str.ToBool();
                }

                return (bool)_generate_log_id;
            }
        }


        /// <summary>
        /// Log log message to text file.
        /// </summary>
        /// <param name="sMsg"></param>
        public static void LogMsgToTextFile(string sMsg)
        {
            // Lazy creation is not locked. Concurrent first calls could each create a CLogFile,
            // and each one starts its own writer thread.
            if (_log_file == null)
                _log_file = new CLogFile();

            _log_file.Append(sMsg);
        }
        #endregion


        /// <summary>
        /// Indicator to run to log in asynrhounous or synchronous mode. Default is asynrhonous.
        /// </summary>
        private static bool _bRun_in_async_mode = true;

        /// <summary>
        /// Thread pool used to do logging.
        /// </summary>
        private static CThreadPool _thread_pool = null;

        /// <summary>
        /// Maximum number of thread in the thread pool.
        /// </summary>
        private static int? _thread_count = null;



        /// <summary>
        /// File object for logging msg to text file.
        /// </summary>
        private static CLogFile _log_file = null;


        /// <summary>
        /// Database object. Is shared when we have 1 thread.
        /// </summary>
        private static CDb2 _shared_db = null;

        /// <summary>
        /// Lock object for DB when shared DB object is used (i.e. we have 1 thread).
        /// </summary>
        private readonly static object _db_lock_obj = new object();

        /// <summary>
        /// Member variable for Property GenerateLogID.
        /// </summary>
        private static bool? _generate_log_id = null;
    }
}
