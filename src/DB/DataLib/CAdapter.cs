/*
 * Maps objects to database rows and runs create, read, update and delete statements for them, with
 * per-type triggers, optional backup rows and a separate write for binary fields. CAdapter either
 * adopts an external connection and transaction or falls back to an internal CDb2 connection.
 * Insert, Update, Delete and BackupData start and finish their own transaction only when none is
 * held, so calls made inside an outer transaction join it. Unless turned off by settings, Update
 * and Delete first re-read the stored rows so BEFORE and AFTER triggers see old and new values.
 * SQL text comes from one shared CSqlStm instance, and GetAdapter hands out per-thread cached
 * adapters that a five-minute timer removes once they are idle.
 */
namespace Alnovo.DB.DataLib
{
    using Alnovo.Common;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Data;
    using System.Data.Common;
    using System.Data.OleDb;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Threading;
    using Alnovo;

    /// <summary>
    /// performs crud actions against the target database
    /// </summary>
    public class CAdapter : IDisposable, ISharedDb3, ISharedDbTrans3, ISharedDb2, ISharedDbTrans2
    {
        /// <summary>
        /// Connection supplied by a constructor or setter; when null, DbConn falls back to the
        /// connection of the internal CDb2 held in _obDb.
        /// </summary>
        private IDbConnection _cn = null; //use to store external assigned connection object
        /// <summary>
        /// Transaction every command is attached to; null means Insert, Update, Delete and
        /// BackupData start and own one themselves.
        /// </summary>
        private IDbTransaction _tx = null; //use to store external assigned transaction object
        /// <summary>
        /// True only while this adapter began _tx through BeginTrans; Commit and Rollback do
        /// nothing otherwise, so a transaction assigned from outside is left for its owner to
        /// finish.
        /// </summary>
        private bool _bInit_tx = false;
        /// <summary>
        /// Starts true and is cleared whenever a non-null connection is supplied; Dispose disposes
        /// _cn only while it stays true.
        /// </summary>
        private bool _bInit_cn = true;

        /// <summary>
        /// Statement generator shared by the CRUD methods; its LastGeneratedSql feeds LastExecSql
        /// and the logged error messages.
        /// </summary>
        private CSqlStm _sql_stm = new CSqlStm();
        /// <summary>
        /// Created by the DbConn getter the first time a connection is needed and none was
        /// supplied; disposed together with the adapter.
        /// </summary>
        private CDb2 _obDb = null;

        /// <summary>
        /// Name of the most recent trigger whose operation matched in ExecuteTrigger, kept so a
        /// failure can be traced to it.
        /// </summary>
        private string _sLast_exec_trigger_name;

        /// <summary>
        /// Configuration keys read on first access by DisableTriggers and
        /// DisableQueryDbUponEditRecord.
        /// </summary>
        public const string APP_KEY_DISABLE_TRIGGERS = "Alnovo.DB.DataLib.CAdapter.DisableTriggers";
        public const string APP_KEY_DISABLE_QUERY_DB_UPON_EDIT_RECORD = "Alnovo.DB.DataLib.CAdapter.DisableQueryDbUponEditRecord";

        /// <summary>
        /// Stays -1 until the first read of DisableTriggers, which loads the setting once;
        /// assigning the property replaces the cached value, and the configuration is not read
        /// again.
        /// </summary>
        private int _disable_triggers_in_app_config = -1; // -1:unavailable,0:available & false,1:available & true
        /// <summary>
        /// Same lazy caching scheme as the trigger flag, used by DisableQueryDbUponEditRecord.
        /// </summary>
        private int _disable_query_db_upon_edit_record_in_app_config = -1; // -1:unavailable,0:available & false,1:available & true

        /// <summary>
        /// Seconds applied to each command when positive; zero leaves the provider's own default
        /// timeout in place.
        /// </summary>
        private int _cmd_timeout = 0;
        /// <summary>
        /// Parameter prefix used when binding binary fields; the getter switches it to "@" when the
        /// connection is a SqlConnection.
        /// </summary>
        private string _cmd_param_placeholder_symbol = "?";

        #region class constructor
        /// <summary>
        /// Uses the internal CDb2 connection on first access to DbConn and reads the default
        /// command timeout from settings.
        /// </summary>
        public CAdapter()
        {
            InitConfigSettings();
        }
        /// <summary>
        /// Adopts the connection and transaction of another shared-db holder, so work done here
        /// takes part in that holder's transaction. Both arguments are dereferenced, so passing
        /// null throws; a non-null connection is marked external and Dispose leaves it alone.
        /// </summary>
        public CAdapter(ISharedDb2 db, ISharedDbTrans2 tx)
        {
            _cn = db.DbConn;
            _tx = tx.DbTrans;
            if (_tx.IsNotNull()) {
                _bInit_tx = false;
            }
            if (_cn.IsNotNull()) {
                _bInit_cn = false;
            }
            InitConfigSettings();
        }
        /// <summary>
        /// Same adoption as the ISharedDb2 overload, for the version-3 interfaces.
        /// </summary>
        public CAdapter(ISharedDb3 db, ISharedDbTrans3 tx)
        {
            _cn = db.DbConn;
            _tx = tx.DbTrans;
            if (_tx.IsNotNull()) {
                _bInit_tx = false;
            }
            if (_cn.IsNotNull()) {
                _bInit_cn = false;
            }
            InitConfigSettings();
        }
        /// <summary>
        /// Takes raw ADO.NET objects; either may be null, in which case DbConn falls back to CDb2
        /// and the CRUD methods start their own transaction.
        /// </summary>
        public CAdapter(IDbConnection db, IDbTransaction tx)
        {
            _cn = db;
            _tx = tx;
            if (_tx.IsNotNull()) {
                _bInit_tx = false;
            }
            if (_cn.IsNotNull()) {
                _bInit_cn = false;
            }
            InitConfigSettings();
        }
        #endregion

        public string LastExecTriggerName
        {
            get
            {
                return _sLast_exec_trigger_name;
            }
        }

        /// <summary>
        /// Runs each trigger in the list whose Operation equals operation, handing it this
        /// adapter's connection and transaction. AFTER timing passes both old and new objects;
        /// BEFORE passes the old object for DELETE and the new object otherwise. The first non-zero
        /// result stops the loop and is returned, else 0 is returned; the callers in this class
        /// discard the value.
        /// </summary>
        public int ExecuteTrigger(CTriggerList triggers, TriggerOperationEnum operation, TriggerTimingEnum timing, object old_obj, object new_obj)
        {
            ITrigger obTrigger;
            int iRet = 0;

            _sLast_exec_trigger_name = string.Empty;

            try
            {
                // Null entries are skipped, and the list order decides the order in which triggers
                // run.
                for (int i = 0; i < triggers.Count; i++)
                {
                    obTrigger = triggers[i];
                    if (obTrigger != null)
                    {
                        if (obTrigger.Operation == operation)
                        {
                            // Recorded before the call so the catch block can name the trigger
                            // that threw.
                            _sLast_exec_trigger_name = obTrigger.Name;
                            obTrigger.DbConn = this.DbConn;
                            obTrigger.DbTrans = this.DbTrans;
                            if (timing == TriggerTimingEnum.AFTER)
                            {
                                iRet = obTrigger.ExecuteAfter(old_obj, new_obj);
                            }
                            else
                            {
                                if (operation == TriggerOperationEnum.DELETE)
                                {
                                    iRet = obTrigger.ExecuteBefore(old_obj);
                                }
                                else
                                {
                                    iRet = obTrigger.ExecuteBefore(new_obj);
                                }

                            }
                            if (iRet != 0)
                            {
                                return iRet;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs with the name of the trigger that was running, then rethrows so the
                // surrounding CRUD method rolls back any transaction it owns.
                CAdapterFuncs.LogException(ex, CFuncs.WhoCalledMe(), "Last exec trigger:" + _sLast_exec_trigger_name);
                throw;
            }

            //return LastExecTriggerResult - There is no need to passed the status to the caller
            return 0;
        }

        #region BeginTrans,Rollback,Commits
        /// <summary>
        /// Starts a transaction on DbConn only when none is held or the held one has no connection,
        /// and takes ownership so a later Commit or Rollback finishes it. A held transaction that
        /// still has its connection is reused untouched.
        /// </summary>
        public void BeginTrans()
        {
            if (_tx == null || _tx.Connection == null)
            {
                _tx = DbConn.BeginTransaction();
                _bInit_tx = true;
            }
        }
        /// <summary>
        /// When this adapter began the transaction, rolls it back if it still has a connection and
        /// clears ownership; an externally assigned transaction is left untouched.
        /// </summary>
        public void Rollback() 
        {
            if (_bInit_tx)
            {
                if (_tx != null && _tx.Connection != null)
                {
                    _tx.Rollback();
                    _tx = null;
                }
                _bInit_tx = false;
            }
        }

        /// <summary>
        /// Mirror of Rollback: commits and releases only a transaction this adapter began, so
        /// Insert, Update and Delete called inside an outer transaction do not commit it early.
        /// </summary>
        public void Commit()
        {
            if (_bInit_tx)
            { 
                if (_tx != null && _tx.Connection!=null)
                { 
                    _tx.Commit();
                    _tx = null;
                }
                _bInit_tx = false;
            }
        }
        #endregion
        #region DbConn, DbTrans property

        /// <summary>
        /// Returns the supplied connection if there is one, otherwise the connection of an internal
        /// CDb2 created on first use. Setting a connection marks it external, so Dispose will not
        /// dispose it.
        /// </summary>
        public IDbConnection DbConn
        {
            get
            {
                if (_cn != null)
                {
                    return _cn;
                }
                else
                {
                    if (_obDb == null)
                    {
                        _obDb = new CDb2();
                    }

                    if (_obDb.IsConnected())
                    {
                        return _obDb.DbConn;
                    }
                    
                    return _obDb.DbConn;
                }
            }
            set
            {
                _cn = value;
                _bInit_cn = false;
            }
        }

        /// <summary>
        /// Assigning a transaction marks it external, so Commit and Rollback will not finish it and
        /// Insert, Update and Delete join it instead of starting their own.
        /// </summary>
        public IDbTransaction DbTrans { get { return _tx; } set { _tx = value; _bInit_tx = false; } }
        #endregion
        #region Dispose
        /// <summary>
        /// Drops the transaction reference without committing or rolling it back, disposes the
        /// connection only when none was supplied from outside, and disposes the internal CDb2.
        /// After this, LastExecSql returns an empty string.
        /// </summary>
        public void Dispose()
        {
            if (_tx != null)
            {
                _tx = null;
            }


            if (_bInit_cn)
            {
                if (_cn != null)
                {
                    _cn.Dispose();
                    _cn = null;
                }
            }

            if (_obDb != null)
            {
                _obDb.Dispose();
                _obDb = null;
            }

            _sql_stm = null;
        }
        #endregion
        #region ISharedDb2 Members

        /// <summary>
        /// Explicit ISharedDb2 view of DbConn; the cast throws InvalidCastException when the
        /// connection is an IDbConnection not derived from DbConnection. GetCount, GetMax and
        /// GetNextSeq go through this cast.
        /// </summary>
        DbConnection ISharedDb2.DbConn
        {
            get
            {
                return (DbConnection)DbConn;
            }
            set
            {
                _cn = value;
                _bInit_cn = false;
            }
        }

        #endregion

        #region ISharedDbTrans2 Members

        /// <summary>
        /// Explicit ISharedDbTrans2 view of the transaction; a null transaction casts to null, and
        /// setting one marks it external.
        /// </summary>
        DbTransaction ISharedDbTrans2.DbTrans
        {
            get
            {
                return (DbTransaction)_tx;
            }
            set
            {
                _tx = value;
                _bInit_tx = false;
            }
        }

        #endregion

        /// <summary>
        /// Let callers pass this adapter wherever the shared connection and transaction interfaces
        /// are expected.
        /// </summary>
        public ISharedDb2 GetSharedDb2Interface()
        {
            return this;
        }
        public ISharedDbTrans2 GetSharedDbTrans2Interface()
        {
            return this;
        }

        /// <summary>
        /// Per-thread adapter cache shared by all callers in the process; every access after
        /// creation is guarded by _ad_list_lock_obj, which also guards the cleanup timer.
        /// </summary>
        private static List<CAdapterInfo> _ad_list = null;
        private static object _ad_list_lock_obj = new object();
        /// <summary>
        /// Runs DoCleanupAdapter every five minutes once InitCleanupAdapterTimer has started it;
        /// ResetCleanupAdapterTimer sets it back to null.
        /// </summary>
        private static System.Threading.Timer _ad_cleanup_timer;

        /// <summary>
        /// Returns the adapter cached for the calling thread's managed thread id, creating and
        /// caching an entry when none exists. If a cached adapter's connection is not open, it is
        /// reopened; if that fails, the entry discards its adapter so a fresh one is created on
        /// return. Callers on the same thread share one adapter, including its transaction.
        /// </summary>
        public static CAdapter GetAdapter()
        {
            CAdapterInfo obAdInfo = null;

            // Double-checked creation, so concurrent first calls build only one list; the lookup
            // is skipped on this path because no entry for this thread can exist yet.
            if (_ad_list == null)
            {
                lock (_ad_list_lock_obj)
                {
                    if (_ad_list == null)
                    {
                        _ad_list = new List<CAdapterInfo>();
                    }
                }
            }
            else
            {
                lock (_ad_list_lock_obj)
                {
                    //look up for current thread adapter
                    obAdInfo = _ad_list.Find(p => p.thread_context_id == Thread.CurrentThread.ManagedThreadId);
                }
            }

            // Called every time but creates the timer only once; DisposeAllAdapters stops it, and
            // the next call here starts it again.
            InitCleanupAdapterTimer();

            if (obAdInfo == null)
            {
                // A new entry records the current thread id in its constructor, and later lookups
                // match against that id.
                obAdInfo = new CAdapterInfo();

                lock (_ad_list_lock_obj)
                {
                    _ad_list.Add(obAdInfo);
                }
            }
            else
            { 
                //adapter instance is found for the current thread
                if (obAdInfo.adapter == null)
                {
                    lock (_ad_list_lock_obj)
                    {
                        _ad_list.Remove(obAdInfo);
                        obAdInfo = new CAdapterInfo();
                        _ad_list.Add(obAdInfo);
                    }
                }
                else
                {
                    // Any failure while reading or opening the connection resets the entry, so the
                    // adapter returned below is a new one.
                    IDbConnection conn;
                    try
                    {
                        // Reading adapter also refreshes the entry's last-use time, which keeps
                        // the cleanup sweep from removing it for the next three minutes.
                        conn = obAdInfo.adapter.DbConn;
                        if (conn.IsNotEmpty())
                            if (conn.State != ConnectionState.Open)
                                conn.Open();
                    }
                    catch 
                    {
                        //remove the adapter obj due to possible timeout issue
                        obAdInfo.ResetConnection();
                    }
                }
            }

            // The getter creates an adapter if the entry has none, so this does not return null.
            return obAdInfo.adapter;
        }

        #region Dispose for ad list
        /// <summary>
        /// Disposes every cached adapter and empties the list under the lock, then stops the
        /// cleanup timer.
        /// </summary>
        public static void DisposeAllAdapters()
        {
            if (!_ad_list.IsEmpty())
            {
                lock (_ad_list_lock_obj)
                {
                    while (_ad_list.Count > 0)
                    {
                        _ad_list[0].Dispose();
                        _ad_list.RemoveAt(0);
                    }
                }
                ResetCleanupAdapterTimer();
            }
        }
        #endregion

        /// <summary>
        /// Cache entry that ties one lazily created adapter to the thread that created the entry,
        /// together with the last time the adapter was handed out.
        /// </summary>
        private sealed class CAdapterInfo : IDisposable
        {
            /// <summary>
            /// DateTime.MinValue means never used or just reset, and IsIdleForMoreThanXMinutes
            /// treats that as fresh.
            /// </summary>
            private DateTime _last_use_on;
            private CAdapter _ad = null;
            private int _thread_context_id = -1;

            public CAdapterInfo()
            {
                _thread_context_id = Thread.CurrentThread.ManagedThreadId;
            }

            /// <summary>
            /// Creates the adapter on first read and stamps the use time on every read, so any
            /// access counts as activity for the cleanup sweep.
            /// </summary>
            public CAdapter adapter
            {
                get
                { 
                    if (_ad == null)
                    {
                        _ad = new CAdapter();
                    }

                    UpdateLastUseOn();

                    return _ad;
                }
            }

            public int thread_context_id
            {
                get { return _thread_context_id; }
            }

            /// <summary>
            /// Swallows errors from the adapter's own Dispose so DisposeAllAdapters can continue,
            /// and sets the thread id to -1 so no lookup can match this entry.
            /// </summary>
            public void Dispose()
            {
                if (_ad != null)
                {
                    try
                    {
                        _ad.Dispose();
                    }
                    catch { }
                    _ad = null;
                }
                _thread_context_id = -1;
            }

            /// <summary>
            /// Disposes the adapter, letting its exceptions propagate, and clears the use time; the
            /// next read of adapter creates a new adapter.
            /// </summary>
            public void ResetConnection()
            {
                if (_ad != null)
                {
                    _ad.Dispose();
                    _ad = null;
                }
                _last_use_on = DateTime.MinValue;
            }

            public void UpdateLastUseOn()
            {
                _last_use_on = DateTime.Now;
            }

            /// <summary>
            /// An entry with no recorded use is stamped now and reported active, which gives it one
            /// more full interval. Example with m = 3: last used at 10:00 and checked at 10:05, 5
            /// minutes exceed 3 and it counts as idle; checked at 10:02, 2 does not.
            /// </summary>
            public bool IsIdleForMoreThanXMinutes(int m)
            {
                if (_last_use_on == DateTime.MinValue)
                {
                    UpdateLastUseOn();
                    return false;
                }
                else
                    return (DateTime.Now - _last_use_on).TotalMinutes > m;
            }
        }

        /// <summary>
        /// Double-checked start of the five-minute timer; the first tick comes one interval after
        /// the timer is created.
        /// </summary>
        public static void InitCleanupAdapterTimer()
        {
            if (_ad_cleanup_timer == null)
            {
                lock (_ad_list_lock_obj)
                {
                    if (_ad_cleanup_timer == null)
                    {
                        TimeSpan obTimeSpan = new TimeSpan(0, 5, 0); //perform every 5 minutes intervals
                        _ad_cleanup_timer = new Timer(DoCleanupAdapter, null, obTimeSpan, obTimeSpan);
                    }
                }
            }
        }

        /// <summary>
        /// Stops the timer and clears the field under the lock, so InitCleanupAdapterTimer can
        /// create a new one.
        /// </summary>
        public static void ResetCleanupAdapterTimer()
        {
            lock (_ad_list_lock_obj)
            {
                if (_ad_cleanup_timer != null)
                {
                    _ad_cleanup_timer.Dispose();
                    _ad_cleanup_timer = null;
                }
            }
        }

        /// <summary>
        /// Timer callback, run on a thread-pool thread, that disposes and removes entries idle for
        /// more than three minutes. Because it holds the lock, GetAdapter waits for the sweep to
        /// finish.
        /// </summary>
        private static void DoCleanupAdapter(object o)
        {
            lock (_ad_list_lock_obj)
            {
                if (_ad_list != null)
                {
                    try
                    {
                        int cnt = _ad_list.Count;
                        // Walks backwards so RemoveAt does not shift entries still to be visited;
                        // with three entries the indexes checked are 2, 1, then 0.
                        for (int i = cnt; i > 0; i--)
                        {
                            if (_ad_list[i - 1].IsIdleForMoreThanXMinutes(3))
                            {
                                _ad_list[i - 1].ResetConnection();
                                _ad_list.RemoveAt(i - 1);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An error ends the current sweep and goes only to debug output; the timer
                        // keeps running, so the next sweep tries again.
                        Debug.WriteLine(string.Format("{0}-{1}", DateTime.Now.ToString("d/MMM/yy @ HH:mm:ss.fff"), ex.Message));
                    }
                }
            }
        }



        /// <summary>
        /// Reading this touches DbConn, which may create the internal CDb2. For a SqlConnection the
        /// symbol becomes "@" and stays so in the field; for other connections it keeps "?" or
        /// whatever was last assigned. UpdateBlobFields parses the generated SQL differently
        /// depending on this value.
        /// </summary>
        public string CmdParamPlaceholderSymbol
        {
            get {
                if (DbConn != null)
                {
                    if (DbConn is SqlConnection)
                    {
                        _cmd_param_placeholder_symbol = "@";
                    }
                }
                return _cmd_param_placeholder_symbol;
            }
            set { _cmd_param_placeholder_symbol = value; }
        }

        /// <summary>
        /// The first read loads the configuration value, treating a missing or empty setting as
        /// false, and caches it; later reads use the cached value. When true, Insert, Update,
        /// Delete and Select skip their triggers, and Update and Delete also skip re-reading the
        /// stored rows.
        /// </summary>
        public bool DisableTriggers
        {
            get
            {
                bool blRet = false;
                if (_disable_triggers_in_app_config == -1)
                {
                    string sDisable = CFuncs.ReadConfig(APP_KEY_DISABLE_TRIGGERS);
                    if (!CFuncs.IsEmpty(sDisable))
                    {
                        _disable_triggers_in_app_config = CFuncs.BoolToInt(sDisable.ToBool());
                    }
                    else
                    {
                        _disable_triggers_in_app_config = 0; //0:available & false
                    }
                }

                blRet = _disable_triggers_in_app_config.ToBool();

                return blRet;
            }
            set
            {
                _disable_triggers_in_app_config = CFuncs.BoolToInt(value);
            }
        }

        /// <summary>
        /// Cached like DisableTriggers. When true, Update and Delete do not re-read the stored
        /// rows, so triggers receive null as the old object and no backup rows are written.
        /// </summary>
        public bool DisableQueryDbUponEditRecord
        {
            get
            {
                bool blRet = false;
                if (_disable_query_db_upon_edit_record_in_app_config == -1)
                {
                    string sDisable = CFuncs.ReadConfig(APP_KEY_DISABLE_QUERY_DB_UPON_EDIT_RECORD);
                    if (!CFuncs.IsEmpty(sDisable))
                    {
                        _disable_query_db_upon_edit_record_in_app_config = CFuncs.BoolToInt(sDisable.ToBool());
                    }
                    else
                    {
                        _disable_query_db_upon_edit_record_in_app_config = 0; //0:available & false
                    }
                }

                blRet = _disable_query_db_upon_edit_record_in_app_config.ToBool();

                return blRet;
            }
            set
            {
                _disable_query_db_upon_edit_record_in_app_config = CFuncs.BoolToInt(value);
            }
        }

        /// <summary>
        /// Returns the SQL last produced by the shared generator, or an empty string once Dispose
        /// has released it.
        /// </summary>
        public string LastExecSql
        {
            get
            {
                if (_sql_stm != null)
                {
                    return _sql_stm.LastGeneratedSql;
                }
                else
                {
                    return string.Empty;
                }
            }            
        }

        /// <summary>
        /// Negative values are clamped to zero, and zero means commands keep the provider's default
        /// timeout.
        /// </summary>
        public int CommandTimeOut
        {
            get { return _cmd_timeout; }
            set
            {
                _cmd_timeout = value;
                if (_cmd_timeout < 0) _cmd_timeout = 0;
            }
        }

        /// <summary>
        /// Per-instance cache of the resolved default timeout; it stays null until
        /// InitConfigSettings resolves it.
        /// </summary>
        int? _default_command_time_out_seconds = null;

        /// <summary>
        /// Resolves the default command timeout: a positive "CommandTimeOut" application variable
        /// wins, otherwise a positive "CommandTimeOut" configuration entry is used. Example:
        /// variable absent (0) and configuration "45" set CommandTimeOut to 45. An empty
        /// configuration entry records 0; a non-empty but non-positive one leaves both values
        /// unchanged.
        /// </summary>
        private void InitConfigSettings()
        {
            if (_default_command_time_out_seconds == null)
            {
                //Priority 1.  Check AppVar first
                int v = CAppVar.GetAppVar("CommandTimeOut").ToInt();
                if (v > 0)
                {
                    CommandTimeOut = v;
                    _default_command_time_out_seconds = v;
                }
                else {
                    //Priority 2.  Check any other potential setting(s)
                    string s1 = CFuncs.ReadConfig("CommandTimeOut");
                    if (!CFuncs.IsEmpty(s1))
                    {
                        int _v = CFuncs.ToInt(s1);
                        if (_v > 0)
                        {
                            CommandTimeOut = CFuncs.ToInt(s1);
                            _default_command_time_out_seconds = _v;
                        }
                    }
                    else {
                        _default_command_time_out_seconds = 0;
                    }
                }
            }
            else
            {
                // Once resolved, the cached value is reapplied instead of reading the settings
                // again.
                CommandTimeOut = _default_command_time_out_seconds.Value;
            }

        }

        /// <summary>
        /// Reads the server's clock over this adapter's connection and inside its transaction.
        /// </summary>
        public DateTime GetServerDateTime()
        {
            DateTime obRet = CDbFuncs.GetServerDateTime(this.DbConn, this.DbTrans); 
            return obRet;
        }

        /// <summary>
        /// Reading DbConn first makes sure the internal CDb2 exists when no connection was
        /// supplied. The factory then comes from the supplied connection's string or from CDb2, and
        /// null results only when neither is present.
        /// </summary>
        public DbProviderFactory GetDbProviderFactory()
        {
            var obj = DbConn;
            if (_cn != null)
            {
                return CDbFuncs.GetDbProviderFactory(_cn.ConnectionString);
            }
            else if (_obDb != null)
            {
                return _obDb.GetDbProviderFactory();
            }
            return null;
        }


        #region Delete
        public int Delete(object obj)
        {
            return Delete(obj, null);
        }

        /// <summary>
        /// Deletes the rows for obj inside a transaction, which is created and owned here when none
        /// is held. Unless disabled, the stored rows are re-read first so BEFORE triggers and
        /// backups see them. The delete statement then runs, AFTER triggers fire for each re-read
        /// row, and an owned transaction commits. Any exception rolls back an owned transaction and
        /// is rethrown.
        /// </summary>
        public int Delete(object obj, CSql obj_sql)
        {
            int iRet = 0;
            CMetaInfo mi = CMetaInfoRegistry.MetaInfos[obj.GetType()];
            IList deleted_objs = null;
            CSql sqlSelect = null;

            bool bInitTx = false;

            try
            {
                if (_tx == null)
                {
                    BeginTrans();
                    bInitTx = true;
                }

                //Load Old data for update and delete -- start
                if (!DisableTriggers && !DisableQueryDbUponEditRecord)
                {
                    // *** There is no where-clause allowed for BLOB fields ***
                    // - Beware, this retrieve all of BLOB fields contents and may lead to heavy load, when the delete process gets called by some other processes.

                    if (obj_sql != null && obj_sql.WhereFields.Count > 0)
                    {
                        // A caller-supplied where clause decides which stored rows are loaded as
                        // the old values, so one delete may report several records to the
                        // triggers.
                        deleted_objs = (IList)Select(obj, obj_sql);
                    }
                    else
                    {
                        // Otherwise the key values are read from obj itself; example: a key field
                        // id holding 7 adds a where field for id with value 7. Types without a
                        // primary key load nothing here.
                        if (mi.PrimaryKey.Count > 0)
                        {
                            object oPkFieldValue;
                            CPropertyDictionary PropertyDictionary = mi.GetPropertyDictionary();
                            sqlSelect = new CSql();

                            if (obj_sql != null) {
                                //for the purpose of excluding certain fields which may contains BLOB fields.
                                sqlSelect.ExcludedFields.AddRange(obj_sql.ExcludedFields);
                            }

                            foreach (IField fld in mi.PrimaryKey)
                            {
                                oPkFieldValue = PropertyDictionary[fld.FieldName].GetValue(obj, null);
                                sqlSelect.WhereFields.Add(obj.GetType(), fld.FieldName, oPkFieldValue);
                            }

                            deleted_objs = (IList)Select(obj, sqlSelect);
                        }
                    }

                    // When no stored row was found, obj itself stands in as the old record, so the
                    // triggers still run once.
                    if (deleted_objs == null ||deleted_objs.Count == 0)
                    {
                        if (deleted_objs == null)
                        {
                            deleted_objs = mi.CreateList();
                        }
                        deleted_objs.Add(obj);
                    }

                }
                //Load Old data for update and delete -- end

                //Execute BEFORE Triggers
                if (mi.Triggers.Count > 0 && !DisableTriggers)
                {
                    // Each old record gets its BEFORE trigger and, if it implements IBackupAble, a
                    // backup row written by BackupData in the same transaction; one CBackupRecord
                    // is reused with its ParentObject replaced each time.
                    if (deleted_objs != null && deleted_objs.Count > 0)
                    {
                        CBackupRecord obBackup = null;// for just in case, a new delete date is from backup object

                        for (int i = 0; i < deleted_objs.Count; i++)
                        {

                            ExecuteTrigger(mi.Triggers, TriggerOperationEnum.DELETE, TriggerTimingEnum.BEFORE, deleted_objs[i], null);

                            //Backup the data for the current object, that is going to be deleted 
                            if (deleted_objs[i] is IBackupAble)
                            {
                                if (obBackup == null)
                                {
                                    obBackup = new CBackupRecord();
                                }

                                obBackup.ParentObject = deleted_objs[i];
                                this.BackupData(obBackup); //note, we don't specify the PK parameter since the backup knows which is the primary key from the ParentObject
                            }
                        }
                    }
                    else
                    {
                        // Reached when re-reading was disabled: triggers run once, with obj passed
                        // in the new-object position.
                        ExecuteTrigger(mi.Triggers, TriggerOperationEnum.DELETE, TriggerTimingEnum.BEFORE, null, obj);
                    }
                }

                //Delete Record
                try
                {
                    CSql oSql;
                    if (obj_sql != null)
                    {
                        // The generator builds the delete from obj_sql when one is given, and from
                        // obj alone otherwise.
                        oSql = _sql_stm.GenDeleteSql(obj, obj_sql);
                    }
                    else
                    {
                        oSql = _sql_stm.GenDeleteSql(obj);
                    }

                    using (IDbCommand cmd = DbConn.CreateCommand())
                    {
                        cmd.Transaction = DbTrans;
                        cmd.CommandText = oSql.Sql;
                        // The timeout is applied only when positive, as in the other commands this
                        // class builds.
                        if (CommandTimeOut > 0)
                        {
                            cmd.CommandTimeout = CommandTimeOut;
                        }
                        iRet = cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    CAdapterFuncs.LogException(ex, CFuncs.WhoCalledMe(), "Last Sql:" + _sql_stm.LastGeneratedSql);
                    throw;
                }

                if (mi.Triggers.Count > 0 && !DisableTriggers)
                {
                    if (deleted_objs != null && deleted_objs.Count > 0)
                    {
                        for (int i = 0; i < deleted_objs.Count; i++)
                        {
                            ExecuteTrigger(mi.Triggers, TriggerOperationEnum.DELETE, TriggerTimingEnum.AFTER, deleted_objs[i], null);
                        }
                    }
                    else
                    {
                        ExecuteTrigger(mi.Triggers, TriggerOperationEnum.DELETE, TriggerTimingEnum.AFTER, null, obj);
                    }
                }

                // Commits only a transaction begun above; inside a caller's transaction the
                // deletion stays pending until the caller commits.
                if (bInitTx)
                {
                    Commit();
                }

                return iRet;
            }
            catch 
            {
                if (bInitTx)
                {
                    Rollback();
                }
                throw;
            }
        }
        #endregion
        #region Insert
        public int Insert(object obj)
        {
            return Insert(obj, null);
        }

        /// <summary>
        /// Inserts obj under the same own-or-join transaction rule as Delete, with INSERT triggers
        /// before and after. The returned count comes from the insert statement alone; the
        /// follow-up binary field update does not add to it.
        /// </summary>
        public int Insert(object obj, CSql obj_sql)
        {
            if (obj == null)
            {
                throw new ArgumentNullException();
            }

            int iRet = 0;
            CMetaInfo mi = CMetaInfoRegistry.MetaInfos[obj.GetType()];
            bool bInitTx = false;

            try {
                if (_tx == null)
                {
                    BeginTrans();
                    bInitTx = true;
                }

                //Execute BEFORE Triggers
                if (mi != null && mi.Triggers.Count > 0 && !DisableTriggers)
                {
                    ExecuteTrigger(mi.Triggers, TriggerOperationEnum.INSERT, TriggerTimingEnum.BEFORE, null, obj);
                }

                //Insert Record
                try
                {
                    // obj_sql may be null here; the generator receives it as it is.
                    CSql sqlCmd = _sql_stm.GenInsertSql(obj, obj_sql);
                    using (IDbCommand cmd = DbConn.CreateCommand())
                    {
                        cmd.Transaction = DbTrans;
                        cmd.CommandText = sqlCmd.Sql;
                        if (CommandTimeOut > 0)
                        {
                            cmd.CommandTimeout = CommandTimeOut;
                        }

                        iRet = cmd.ExecuteNonQuery();
                    }

                    // Blob fields are not included in the INSERT statement,
                    // therefore need to call UpdateBlobFields
                    if (mi.HasBlobFields())
                    {
                        // Runs in the same transaction, so when the transaction is owned here, a
                        // failure in this step also rolls back the inserted row.
                        UpdateBlobFields(obj, obj_sql, mi);
                    }
                }
                catch (Exception ex)
                {
                    CAdapterFuncs.LogException(ex, CFuncs.WhoCalledMe(), "Last Sql:" + _sql_stm.LastGeneratedSql);
                    throw;
                }

                //Execute For AFTER Events
                if (mi != null && mi.Triggers.Count > 0 && !DisableTriggers)
                {
                    ExecuteTrigger(mi.Triggers, TriggerOperationEnum.INSERT, TriggerTimingEnum.AFTER, null, obj);
                }

                if (bInitTx)
                {
                    Commit();
                }

                return iRet;
            }
            catch
            {
                if (bInitTx)
                {
                    Rollback();
                }
                throw;
            }
        }
        #endregion
        #region Backup
        /// <summary>
        /// Writes one backup row for obj_backup.ParentObject: the registered "__backup_trigger"
        /// runs its before step on the record, then the record is inserted. Like the CRUD methods,
        /// it joins the current transaction or owns one when none is held.
        /// </summary>
        public int BackupData(CBackupRecord obj_backup)
        {
            int iRet = 0;
            CMetaInfo mi = CMetaInfoRegistry.MetaInfos[obj_backup.ParentObject.GetType()];
            bool bInitTx = false;

            try
            {
                if (_tx == null)
                {
                    BeginTrans();
                    bInitTx = true;
                }

                //Setup Backup before trigger and executing immedaitely - (add one extra step to ensure a record got backup prior to update!)
                CTriggerCommon_BeforeInsert_Backup TriggerBeforeInsertBackup = (CTriggerCommon_BeforeInsert_Backup)CMetaInfoRegistry.Triggers["__backup_trigger"];
                TriggerBeforeInsertBackup.DbConn = this.DbConn;
                TriggerBeforeInsertBackup.DbTrans = this.DbTrans;
                // The before step runs directly, whether or not DisableTriggers is set.
                TriggerBeforeInsertBackup.ExecuteBefore(obj_backup);

                //Backup Record
                try
                {
                    CInsertSql Cmd = new CInsertSql();
                    // The generator writes the statement into Cmd, whose Sql is executed below.
                    _sql_stm.GenInsertSql(obj_backup, Cmd);

                    using (IDbCommand cmd = DbConn.CreateCommand())
                    {
                        cmd.Transaction = DbTrans;
                        cmd.CommandText = Cmd.Sql;
                        if (CommandTimeOut > 0)
                        {
                            cmd.CommandTimeout = CommandTimeOut;
                        }

                        iRet = cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    CAdapterFuncs.LogException(ex, CFuncs.WhoCalledMe(), "Last Sql:" + _sql_stm.LastGeneratedSql);
                    throw;
                }

                if (bInitTx)
                {
                    Commit();
                }

                return iRet;
            }
            catch
            {
                if (bInitTx)
                {
                    Rollback();
                }
                throw;
            }
        }
        #endregion
        #region Select

        public object Select(object obj)
        {
            return Select(obj, null,0,-1);
        }
        public object Select(object obj, CSql obj_sql)
        {
            return Select(obj, obj_sql, 0, -1);
        }
        public object Select(object obj, CSql obj_sql, int start_row)
        {
            return Select(obj, obj_sql, start_row, -1);
        }
        /// <summary>
        /// Loads rows for obj's type and returns them in the IList built by the meta info, typed as
        /// object. A start_row below 0 becomes 0 and a row_count below -1 becomes -1, where -1
        /// means no limit. Paging happens while reading, so skipped rows are still fetched from the
        /// server.
        /// </summary>
        public object Select(object obj, CSql obj_sql, int start_row, int row_count)
        {
            CMetaInfo mi = CMetaInfoRegistry.MetaInfos[obj.GetType()];

            if (start_row < 0)
            {
                start_row = 0;
            }

            if (row_count < -1)
            {
                row_count = -1;
            }

            // SELECT triggers receive obj, the template object, rather than the loaded rows.
            if (mi != null && mi.Triggers.Count > 0 && !DisableTriggers)
            {
                ExecuteTrigger(mi.Triggers, TriggerOperationEnum.SELECT, TriggerTimingEnum.BEFORE, null, obj);
            }
            object obResult;
            IList obList = mi.CreateList();
            Type obType = obj.GetType();
            object biz_obj = null;
            object value = null;
            CPropertyDictionary PropertyDictionary = mi.GetPropertyDictionary();
            string sFieldName = string.Empty;
            int iReadRowCounter = -1;
            int iSelectCounter = -1;

            IDbCommand cmd = null;
            IDataReader dr = null;
            try
            {
                CSql sqlSel = null;
                // A prepared command in obj_sql takes precedence; it is attached to this adapter's
                // transaction but keeps its own connection and is not disposed here.
                if (obj_sql != null && obj_sql.CommandObject!=null)
                {
                    sqlSel = obj_sql;
                    cmd = sqlSel.CommandObject;
                    cmd.Transaction = this.DbTrans;
                }
                else
                {
                    // With regeneration turned off, a non-empty obj_sql.Sql is used as it stands;
                    // an empty one falls through to generation.
                    if (obj_sql != null && !obj_sql.RegenerateSqlStatement)
                    {
                        if (!string.IsNullOrEmpty(obj_sql.Sql))
                        {
                            //if the obj_sql.RegenerateSqlStatement is set to false 
                            // but there is no Sql provided in the obj_sql skip to regenerate SQL statement
                            sqlSel = obj_sql;
                        }
                    }

                    if (sqlSel == null)
                    {
                        // Recreates the generator when Dispose has released it.
                        if (_sql_stm == null)
                        {
                            _sql_stm = new CSqlStm();
                        }

                        sqlSel = _sql_stm.GenSelectSql(obj, obj_sql);
                    }
                    cmd = this.DbConn.CreateCommand();
                    cmd.Transaction = this.DbTrans;
                    cmd.CommandText = sqlSel.Sql;
                }

                if (CommandTimeOut > 0)
                {
                    cmd.CommandTimeout = CommandTimeOut;
                }
                dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    // Both counters start at -1, so the first row read gets index 0.
                    iReadRowCounter++;

                    //Skip the handled rows
                    if (start_row != 0 && iReadRowCounter < start_row)
                    {
                        continue;
                    }

                    // Example with start_row 2 and row_count 3: rows 0 and 1 are skipped, rows 2,
                    // 3 and 4 get select indexes 0 to 2 and are kept, and row 5 gets index 3,
                    // which reaches the limit and ends the loop. A row_count of 0 returns an empty
                    // list.
                    iSelectCounter++;

                    //Escape from while loop if collected number of rows is equal or greater than required row count
                    if (row_count != -1 && iSelectCounter >= row_count)
                    {
                        break; //the reader may not be closed, but will be closed in "FINALLY" statement.
                    }

                    // Each row gets a new object that is added to the list before its fields are
                    // set; if mapping throws, the list is not returned.
                    biz_obj = mi.CreateObject();
                    obList.Add(biz_obj);


                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        // Columns are matched to properties by lower-cased name; a column without
                        // a matching property is ignored, and a property without a column keeps
                        // the value CreateObject gave it.
                        sFieldName = dr.GetName(i).ToLower();
                        value = CFuncs.ToSafeValue(dr.GetFieldType(i), dr.GetValue(i));

                        if (PropertyDictionary.ContainsKey(sFieldName))
                        {
                            // A string column feeding a Guid property is converted to a Guid
                            // first.
                            if (dr.GetFieldType(i) == typeof(string) && PropertyDictionary[sFieldName].PropertyType == typeof(Guid))
                            {
                                value = value.ToGuid();
                            }
                            biz_obj.Class_SetPropValue(PropertyDictionary[sFieldName], value, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Builds a context message from the last column name read, the object type and
                // obj_sql's SQL text, logs it, and rethrows.
                if (CFuncs.IsEmpty(sFieldName))
                {
                    sFieldName = "(The field name is missing)";
                }
                string sMsg = "Field name=" + sFieldName;

                if (obj.IsNotNull())
                {
                    sMsg += "object=" + obj.GetType().ToString();
                }

                if (obj_sql != null)
                {
                    sMsg += ",SQL=" + obj_sql.Sql;
                }
                else
                {
                    sMsg += ", SQL=(no SQL statement)";
                }

                CAdapterFuncs.LogException(ex, CFuncs.WhoCalledMe(), sMsg);
                Debug.WriteLine("Field name is missing=" + sFieldName);
                throw;
            }
            finally
            {
                // The reader is closed even after the early break or an exception; the command is
                // disposed only when it was created here, not when it came from
                // obj_sql.CommandObject.
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }

                    dr.Dispose();
                    dr = null;
                }

                //Close sql internal query only
                if (obj_sql == null || obj_sql.CommandObject.IsEmpty())
                {
                    if (cmd != null)
                    {
                        cmd.Dispose();
                        cmd = null;
                    }
                }

            }

            // AFTER triggers run only after a successful read, since an exception above leaves the
            // method before this point.
            if (mi != null && mi.Triggers.Count > 0 && !DisableTriggers)
            {
                ExecuteTrigger(mi.Triggers, TriggerOperationEnum.SELECT, TriggerTimingEnum.AFTER, null, obj);
            }

            obResult = obList;

            return obResult;
        }
        #endregion
        #region ExecSelect - DataTable
        /// <summary>
        /// Returns a DataTable for obj_sql. When RegenerateSqlStatement is set, a fresh generator
        /// is run on obj_sql before its Sql is read. A prepared CommandObject runs with its own
        /// connection and transaction; otherwise obj_sql.Sql runs on this adapter's connection and
        /// transaction.
        /// </summary>
        public DataTable ExecSelect(CSql obj_sql)
        {
            CSqlStm sqlGen = new CSqlStm();
            if (obj_sql.RegenerateSqlStatement)
            {
                sqlGen.GenSelectSql(obj_sql);
            }

            DataTable dt;
            if (obj_sql.CommandObject != null)
            {
                dt = CDbFuncs.GetTable(obj_sql.CommandObject);
            }
            else
            {
                dt = CDbFuncs.GetTable(this.DbConn, this.DbTrans, obj_sql.Sql); 
            }
            return dt;
        }
        /// <summary>
        /// Runs raw SQL text on this adapter's connection and in its transaction.
        /// </summary>
        public DataTable ExecSelect(string sql_stm)
        {
            DataTable dt = CDbFuncs.GetTable(this.DbConn, this.DbTrans, sql_stm);
            return dt;
        }

        public DataTable GetTable(CSql obj_sql) { return ExecSelect(obj_sql); }
        public DataTable GetTable(string sql_stm) { return ExecSelect(sql_stm); }
        public DataTable GetTable(DbCommand cmd) { return CDbFuncs.GetTable(cmd); }
        #endregion
        #region ExecSelect - DataSet
        /// <summary>
        /// Requires a prepared CommandObject; the null checks are debug-build assertions only.
        /// </summary>
        public DataSet GetDataSet(CSql sql){
            Debug.Assert(sql != null);
            Debug.Assert(sql.CommandObject !=null);

            return CDbFuncs.GetDataSet(sql.CommandObject);
        }
        public DataSet GetDataSet(DbCommand cmd) {
            Debug.Assert(cmd!=null);

            return CDbFuncs.GetDataSet(cmd);
        }
        #endregion
        #region ExecScalar
        /// <summary>
        /// A prepared command is executed as it stands, with no transaction or timeout set here;
        /// the text path below applies both.
        /// </summary>
        public object ExecScalar(CSql obj_sql)
        {
            if (obj_sql.CommandObject != null)
            {
                return obj_sql.CommandObject.ExecuteScalar();
            }
            else
            {
                CSqlStm sqlGen = new CSqlStm();
                if (obj_sql.RegenerateSqlStatement)
                {
                    sqlGen.GenSelectSql(obj_sql);
                }

                return ExecScalar(obj_sql.Sql);
            }
        }
        /// <summary>
        /// Returns the first column of the first row, per ExecuteScalar, using this adapter's
        /// transaction and a positive CommandTimeOut.
        /// </summary>
        public object ExecScalar(string sql)
        {
            using (IDbCommand cmd = this.DbConn.CreateCommand())
            {
                cmd.Transaction = this.DbTrans;
                cmd.CommandText = sql;
                if (CommandTimeOut > 0)
                {
                    cmd.CommandTimeout = CommandTimeOut;
                }

                object oRet = cmd.ExecuteScalar();
                return oRet;
            }
        }
        #endregion
        #region ExecSql
        /// <summary>
        /// Execute sql statement.  returning number of rows affected.
        /// A command timeout other than 0 is assigned to the command.
        /// </summary>
        /// <returns>Integer type, number of rows affected</returns>
        public int ExecSql(string sql_stm)
        {
            return ExecSql(sql_stm, CommandTimeOut);
        }
        public int ExecSql(StringBuilder sql_stm)
        {
            return ExecSql(sql_stm.ToString(), CommandTimeOut);
        }
        /// <summary>
        /// Any non-zero cmd_timeout replaces the provider default; the one-argument overloads pass
        /// CommandTimeOut, which is never negative.
        /// </summary>
        public int ExecSql(string sql_stm, int cmd_timeout)
        {
            using (IDbCommand cmd = this.DbConn.CreateCommand())
            {
                cmd.Transaction = this.DbTrans;
                cmd.CommandText = sql_stm;
                if (cmd_timeout != 0) {
                    cmd.CommandTimeout = cmd_timeout;
                }

                int oRet = cmd.ExecuteNonQuery();
                return oRet;
            }
        }
        public int ExecSql(CSql sql) { return ExecSql(sql.Sql, CommandTimeOut); }

        public int ExecSql(CSql sql, int cmd_timeout) { return ExecSql(sql.Sql, cmd_timeout); }
        public int ExecSql(CSqlBase sql) { return ExecSql(sql.Sql, CommandTimeOut); }
        public int ExecSql(CSqlBase sql, int cmd_timeout) { return ExecSql(sql.Sql, cmd_timeout); }
        #endregion
        #region ExecSqlScript
        /// <summary>
        /// Execute a sql swcript which contains a set of statement separated by 
        /// an unique string character sequence. ie. ";;"
        /// </summary>
        public int ExecSqlScript(string sql_script, string separator)
        {
            // Splits the script on separator and runs each non-blank piece in order on one command
            // in the current transaction, returning the sum of the affected-row counts. Example:
            // "A;;B;;" split on ";;" gives "A", "B" and "", and the empty piece is skipped. The
            // first failing statement is logged with its text and rethrown; statements already run
            // are not undone here.
            int iRet = 0;
            string[] arr_sql_stm = sql_script.Split(new string[] { separator }, StringSplitOptions.None);
            using (IDbCommand cmd = DbConn.CreateCommand())
            {
                cmd.Transaction = DbTrans;
                // Scripts get a fixed one-hour timeout, independent of CommandTimeOut.
                cmd.CommandTimeout = 3600;

                for (int i = 0; i < arr_sql_stm.Length; i++)
                {
                    if (arr_sql_stm[i].Trim().Length == 0)
                    {
                        continue;
                    }

                    cmd.CommandText = arr_sql_stm[i];
                    try
                    {
                        // With SqlClient, statements other than INSERT, UPDATE and DELETE return
                        // -1 here, which lowers the total.
                        iRet += cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        string sError = "Failed to execute query:" + ex.Message + "\n" + arr_sql_stm[i];
                        CLogEx.AppendError(sError);
                        throw;
                    }
                }
            }
            return iRet;
        }
        #endregion
        #region ExecCommand - The following execution method is used for regular sql execution  with minor differences (specification)
        public int GetCount(string tb_name)
        {
            int iRet = GetCount(tb_name, string.Empty);
            return iRet;
        }

        /// <summary>
        /// Counts the rows in tb_name that match where, an empty where meaning all rows; the where
        /// text is passed on unchanged.
        /// </summary>
        public int GetCount(string tb_name, string where)
        {
            int iRet = CFuncs.ToInt(CDbFuncs.GetCount(((ISharedDb2)this).DbConn, ((ISharedDbTrans2)this).DbTrans, tb_name, where));
            return iRet;
        }

        /// <summary>
        /// Takes the table name from the object's registered meta info; a null or empty object
        /// throws.
        /// </summary>
        public int GetCount(object biz_obj, string where)
        {
            System.Diagnostics.Debug.Assert(biz_obj.IsNotEmpty());

            if (biz_obj.IsEmpty())
            {
                throw new ArgumentNullException("biz_obj cannot be null value");
            }

            string tb_name = CMetaInfoRegistry.GetTableName(biz_obj);
            int iRet = CFuncs.ToInt(CDbFuncs.GetCount(((ISharedDb2)this).DbConn, ((ISharedDbTrans2)this).DbTrans, tb_name, where));
            return iRet;
        }

        public int Count(object biz_obj, string where = "")
        {
            return GetCount(biz_obj, where);
        }

        public object GetFieldValue(CSql sql)
        {
            return ExecScalar(sql);
        }

        public object GetFieldValue(string sql)
        {
            return ExecScalar(sql);
        }

        /// <summary>
        /// Builds "select field from table where condition" from the three fragments and returns
        /// the scalar result; each fragment is inserted as given.
        /// </summary>
        public object GetFieldValue(string field_name, string tb_name, string where)
        {
            string sSql = CDbFuncsExtension.FormatString("select {0} from {1} where {2}", field_name, tb_name, where);
            return GetFieldValue(sSql);
        }

        #region IsUnique()
        /// <summary>
        /// Counts rows where the unique field equals the value and the key differs from
        /// pk_fld_value; the value is unique when that count is 0. Values are placed as given, so
        /// string values must arrive quoted. Example: code, 'A1', id and 5 give the condition
        /// code='A1' and id&lt;&gt;5.
        /// </summary>
        public bool IsUnique(string tb_name, string unique_fld_name, string unique_fld_value, string pk_fld_name, string pk_fld_value)
        {
            string sWhere = string.Format("{0}={1} and {2}<>{3}", unique_fld_name, unique_fld_value, pk_fld_name, pk_fld_value);
            int iCount = GetCount(tb_name, sWhere);
            return (iCount < 1);
        }

        public bool IsNotUnique(string tb_name, string unique_fld_name, string unique_fld_value, string pk_fld_name, string pk_fld_value)
        {
            return IsUnique(tb_name, unique_fld_name, unique_fld_value, pk_fld_name, pk_fld_value).IsFalse();
        }

        /// <summary>
        /// Same check, with the table name taken from biz_obj's meta info; throws when biz_obj is
        /// null or has no registered meta info.
        /// </summary>
        public bool IsUnique(object biz_obj, string unique_fld_name, string unique_fld_value, string pk_fld_name, string pk_fld_value)
        {
            if (biz_obj == null)
            {
                throw new ArgumentNullException("biz_obj parameter cannot be null");
            }

            CMetaInfo mi = CMetaInfoRegistry.MetaInfos[biz_obj.GetType()];
            if (mi == null)
            {
                throw new Exception("Failed to retrieve the meta info for the biz_obj");
            }

            string tb_name = mi.TableName;
            string sWhere = string.Format("{0}={1} and {2}<>{3}", unique_fld_name, unique_fld_value, pk_fld_name, pk_fld_value);
            int iCount = GetCount(tb_name, sWhere);
            return (iCount < 1);
        }

        public bool IsNotUnique(object biz_obj, string unique_fld_name, string unique_fld_value, string pk_fld_name, string pk_fld_value)
        {
            return IsUnique(biz_obj, unique_fld_name, unique_fld_value, pk_fld_name, pk_fld_value).IsFalse();
        }

        /// <summary>
        /// Reads both values from biz_obj's properties and formats them with ToStr and ToSql before
        /// building the same condition. An empty table, field or key name returns false, so the
        /// record is reported as not unique.
        /// </summary>
        public bool IsUnique(object biz_obj, string unique_fld_name, string pk_fld_name)
        {
            if (biz_obj == null)
            {
                throw new ArgumentNullException("biz_obj parameter cannot be null");
            }
            string tb_name = CMetaInfoRegistry.GetTableName(biz_obj);
            string unique_fld_value = CFuncs.Class_GetPropValue(biz_obj, unique_fld_name).ToStr().ToSql();
            string pk_fld_value = CFuncs.Class_GetPropValue(biz_obj, pk_fld_name).ToStr().ToSql();

            System.Diagnostics.Debug.Assert(tb_name.IsNotEmpty());
            System.Diagnostics.Debug.Assert(unique_fld_name.IsNotEmpty());
            System.Diagnostics.Debug.Assert(pk_fld_name.IsNotEmpty());


            if (tb_name.IsEmpty())
            {
                return false;
            }
            else if (unique_fld_name.IsEmpty())
            {
                return false;
            }
            else if (pk_fld_name.IsEmpty())
            {
                return false;
            }


            string sWhere = string.Format("{0}={1} and {2}<>{3}", unique_fld_name, unique_fld_value, pk_fld_name, pk_fld_value);
            int iCount = GetCount(tb_name, sWhere);
            return (iCount < 1);
        }

        public bool IsNotUnique(object biz_obj, string unique_fld_name, string pk_fld_name)
        {
            return (IsUnique(biz_obj, unique_fld_name, pk_fld_name)).IsFalse();
        }
        /// <summary>
        /// Throws a validation error carrying err_msg when another row holds the same value;
        /// otherwise returns true.
        /// </summary>
        public bool MustBeUnique(object biz_obj, string unique_fld_name, string pk_fld_name, string err_msg)
        {
            if (this.IsNotUnique(biz_obj, unique_fld_name, pk_fld_name))
            {
                CValidationException.Throw(err_msg);
            }
            return true;
        }

        #endregion

        /// <summary>
        /// The maximum goes through CFuncs.ToInt, so the boxed result is an int.
        /// </summary>
        public object GetMax(string fld_name, string tb_name, string where)
        {
            int iRet = CFuncs.ToInt(CDbFuncs.GetMax(((ISharedDb2)this).DbConn, ((ISharedDbTrans2)this).DbTrans, fld_name, tb_name, where));
            return iRet;

        }

        /// <summary>
        /// Delegates to CDbFuncs.GetNextSeq with this adapter's connection and transaction.
        /// </summary>
        public long GetNextSeq(string tb_name, string where)
        {
            long iRet = CDbFuncs.GetNextSeq(((ISharedDb2)this).DbConn, ((ISharedDbTrans2)this).DbTrans, tb_name, where);
            return iRet;
        }

        #region Save
        public int Save(object obj)
        {
            return Save(obj, true, null);
        }
        public int Save(object obj, CSql sql)
        {
            return Save(obj, true, sql);
        }
        public int Save(object obj, bool bInsert_if_zero_rows_on_update)
        {
            return Save(obj, bInsert_if_zero_rows_on_update, null);
        }
        /// <summary>
        /// Tries an update first and inserts only when the update reports 0 rows and the flag is
        /// set. Example: a record not yet stored updates 0 rows, is then inserted, and the insert's
        /// count is returned. Both calls share obj_sql, and when no transaction is held each call
        /// owns a separate one.
        /// </summary>
        public int Save(object obj, bool bInsert_if_zero_rows_on_update, CSql sql)
        {
            int iNumRow = Update(obj, sql);

            if (iNumRow == 0 & bInsert_if_zero_rows_on_update)
            {
                iNumRow = Insert(obj, sql);
            }
            return iNumRow;
        }
        #endregion

        #region Update
        /// <summary>
        /// Fields that Update never writes when the object has such a property; Update adds them to
        /// the exclusion list for a single call.
        /// </summary>
        private static string[] _exclusion_for_update_process = new string[] { "created_on", "created_by", "row_guid" };

        public int Update(object obj)
        {
            return Update(obj, null);
        }

        /// <summary>
        /// Updates obj's row under the own-or-join transaction rule. It re-reads the stored rows as
        /// old values for UPDATE triggers and backups, runs the statement and the binary field
        /// update, then fires the AFTER triggers. A null obj_sql is replaced by an empty CSql, so
        /// every later step has one.
        /// </summary>
        public int Update(object obj, CSql obj_sql)
        {
            int iRet = 0;
            CMetaInfo mi = CMetaInfoRegistry.MetaInfos[obj.GetType()];
            IList updated_objs = null;
            CSql sqlSelect = null;
            bool bInitTx = false;
            List<string> excluded_fld = new List<string>();
            if (obj_sql == null)
            {
                obj_sql = new CSql();
            }

            // excluded_fld records only the names added here, so the caller's own exclusions
            // survive the cleanup after the statement runs.
            foreach (string s in _exclusion_for_update_process)
            {
                if (obj.Class_HasProperty(s))
                {
                    if (!obj_sql.ExcludedFields.Contains(s))
                    { 
                        obj_sql.ExcludedFields.Add(s);
                        excluded_fld.Add(s);
                    }
                }
            }

            try
            {
                if (_tx == null)
                {
                    BeginTrans();
                    bInitTx = true;
                }

                //Load Old data for update and delete -- start
                if (!DisableTriggers && !DisableQueryDbUponEditRecord)
                {
                    // *** There is no where-clause allowed for BLOB fields ***
                    // - Beware, this retrieve all of BLOB fields contents and may lead to heavy load, when the delete process gets called by some other processes.

                    if (obj_sql != null && obj_sql.WhereFields.Count > 0)
                    {
                        // Where fields already in obj_sql select the old rows; otherwise obj's key
                        // values do.
                        updated_objs = (IList)Select(obj, obj_sql);
                    }
                    else
                    {
                        if (mi.PrimaryKey.Count > 0)
                        {
                            object oPkFieldValue;
                            CPropertyDictionary PropertyDictionary = mi.GetPropertyDictionary();
                            sqlSelect = new CSql();

                            if (obj_sql != null)
                            {
                                // Copying the exclusions, including any audit fields added above,
                                // keeps those columns out of the pre-read as well.
                                sqlSelect.ExcludedFields.AddRange(obj_sql.ExcludedFields);
                            }

                            foreach (IField fld in mi.PrimaryKey)
                            {
                                oPkFieldValue = PropertyDictionary[fld.FieldName].GetValue(obj, null);
                                sqlSelect.WhereFields.Add(obj.GetType(), fld.FieldName, oPkFieldValue);
                            }

                            updated_objs = (IList)Select(obj, sqlSelect);
                        }
                    }

                    // When no stored row is found, obj stands in as the old record, so triggers
                    // receive obj as both old and new.
                    if (updated_objs == null || updated_objs.Count == 0)
                    {
                        if (updated_objs == null)
                        {
                            updated_objs = mi.CreateList();
                        }
                        updated_objs.Add(obj);
                    }

                }

                //Execute BEFORE Triggers
                if (mi != null && mi.Triggers.Count > 0 && !DisableTriggers)
                {
                    // One backup record is reused for every old record, with its ParentObject
                    // replaced before each BackupData call.
                    CBackupRecord obBackup = new CBackupRecord(); //for just in case, a new delete date is from backup object

                    if (updated_objs != null && updated_objs.Count > 0)
                    {
                        for (int i = 0; i < updated_objs.Count; i++)
                        {
                            // Each old record is paired with the same new obj.
                            ExecuteTrigger(mi.Triggers, TriggerOperationEnum.UPDATE, TriggerTimingEnum.BEFORE, updated_objs[i], obj);

                            //Backup the data for the current object, that is going to be updated 
                            if (updated_objs[i] is IBackupAble) {
                                obBackup.ParentObject = updated_objs[i];
                                BackupData(obBackup);
                            }
                        }
                    }
                    else
                    {
                        ExecuteTrigger(mi.Triggers, TriggerOperationEnum.UPDATE, TriggerTimingEnum.BEFORE, null, obj);
                    }
                }

                //Update a Record
                try
                {
                    CSql oSql = _sql_stm.GenUpdateSql(obj, obj_sql);
                    using (IDbCommand cmd = DbConn.CreateCommand())
                    {
                        cmd.Transaction = DbTrans;
                        cmd.CommandText = oSql.Sql;
                        if (CommandTimeOut > 0)
                        {
                            cmd.CommandTimeout = CommandTimeOut;
                        }

                        iRet = cmd.ExecuteNonQuery();
                    }


                    if (mi.HasBlobFields())
                    {
                        UpdateBlobFields(obj, obj_sql, mi);
                    }
                    // Removes only the names this call added, matched by FieldName, so a CSql the
                    // caller reuses does not keep excluding them. This step runs only after the
                    // statement and the binary update succeed.
                    if (excluded_fld.Count > 0)
                    {
                        foreach (string item in excluded_fld)
                        {
                            var m = obj_sql.ExcludedFields.Where(n => n.FieldName.IsEqual(item));
                            if (m.Count() > 0)
                            {
                                obj_sql.ExcludedFields.Remove(m.First());
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    CAdapterFuncs.LogException(ex, CFuncs.WhoCalledMe(), "Last Sql:" + _sql_stm.LastGeneratedSql);
                    throw;
                }

                //Execute For AFTER Events
                if (mi != null && mi.Triggers.Count > 0 && !DisableTriggers)
                {
                    if (updated_objs != null && updated_objs.Count > 0)
                    {
                        for (int i = 0; i < updated_objs.Count; i++)
                        {
                            ExecuteTrigger(mi.Triggers, TriggerOperationEnum.UPDATE, TriggerTimingEnum.AFTER, updated_objs[i], obj);
                        }
                    }
                    else {
                        ExecuteTrigger(mi.Triggers, TriggerOperationEnum.UPDATE, TriggerTimingEnum.AFTER, null, obj);
                    }
                }

                if (bInitTx)
                {
                    Commit();
                }
                return iRet;
            }
            catch 
            {
                if (bInitTx)
                {
                    Rollback();
                }
                throw;
            }
        }

        /// <summary>
        /// Writes all binary fields of obj with one parameterised UPDATE. The SET list of the
        /// generated statement is parsed back to learn the field order, and one binary parameter
        /// per field is bound in that order from obj's properties. A null property value is sent as
        /// an empty byte array.
        /// </summary>
        public int UpdateBlobFields(object obj, CSql obj_sql, CMetaInfo mi)
        {
            // Key fields for the where clause are generated only when obj_sql has no where fields
            // of its own.
            CSql oSql = _sql_stm.GenUpdateSqlForBlobFields(obj, obj_sql, 
                //if there is no WhereClause in obj_sql object, then it does not need to create PK fields in the WhereFields
                (obj_sql == null || !(obj_sql.WhereFields.Count>0))    //inBoundToBeGenPkFlds:
                , CmdParamPlaceholderSymbol
                );
            using (IDbCommand cmd = DbConn.CreateCommand())
            {
                cmd.Transaction = DbTrans;
                cmd.CommandText = oSql.Sql;
                if (CommandTimeOut > 0)
                {
                    cmd.CommandTimeout = CommandTimeOut;
                }

                // Locates the SET list: the text after " SET " and before " WHERE " holds one
                // comma-separated entry per binary field.
                int j = oSql.Sql.IndexOf( " SET ");
                string strFlds ;
                if (CmdParamPlaceholderSymbol=="@")
                {
                    strFlds = oSql.Sql.Mid(j + 5);
                    j = strFlds.IndexOf(" WHERE ");
                    if (j > 0)
                    {
                        strFlds = strFlds.Left(j + 1);
                    }
                }
                else
                {
                    // For positional placeholders the "=?" markers are removed, so with "?" the
                    // list "photo=?,scan=?" becomes "photo,scan", and each name maps to one
                    // parameter in order.
                    strFlds = oSql.Sql.Mid(j + 5).Replace("="+CmdParamPlaceholderSymbol, string.Empty) ;
                    j = strFlds.IndexOf(" WHERE ");
                    if (j > 0)
                    {
                        strFlds = strFlds.Left(j + 1);
                    }
                }
                
                // The split pieces decide how many parameters are added and in what order.
                string[] arrFld = strFlds.Split(new char[]{','});

                IDbDataParameter oParam;
                CPropertyDictionary PropertyDictionary = mi.GetPropertyDictionary();

                string strFldName;
                foreach (string strFld in arrFld)
                {
                    // The binary parameter type is chosen per provider: LongVarBinary for OleDb,
                    // VarBinary for SqlClient and DbType.Binary for any other provider.
                    oParam = cmd.CreateParameter();
                    if (cmd is OleDbCommand)
                    {
                        ((OleDbParameter)oParam).OleDbType = OleDbType.LongVarBinary;
                    }
                    else if (cmd is SqlCommand)
                    {
                        ((SqlParameter)oParam).SqlDbType = SqlDbType.VarBinary;
                    }
                    else
                    {
                        oParam.DbType = DbType.Binary;
                    }

                    if (CmdParamPlaceholderSymbol == "@")
                    {
                        //For native ODBC: our CSqlStm.WriteColumnName combines
                        //adding format of # for date/datetiem and ? for blob fields
                        //our purpose to add those special symbol is to match the position of 
                        //the parameter and its order.
                        //However, Ado.net for SqlClient doesn't need to add them and just expect the 
                        //parameter as @fld_name.
                        //Thus, here part, we need split the parameter and retrieve the first portion this part will be
                        //used for actual field name assignment.
                        strFldName = strFld.Left(strFld.IndexOf(CmdParamPlaceholderSymbol)-1).Trim();
                        // Named parameters are bound as "@" followed by the field name; positional
                        // ones depend on the order of the entries.
                        oParam.ParameterName = CmdParamPlaceholderSymbol + strFldName;
                    }
                    else { 
                        strFldName = strFld.Trim();
                    }
                     

                    // The property is looked up by the parsed field name, so each SET entry must
                    // match a property dictionary key, and the value must be a byte array for the
                    // cast to succeed.
                    oParam.Value = (byte[])PropertyDictionary[strFldName].GetValue(obj, null);
                    if (oParam.Value == null)
                    {
                        oParam.Value = new byte[] { };
                    }

                    cmd.Parameters.Add(oParam);
                }


                // Returns the affected-row count of the binary update; Insert and Update discard
                // it.
                int iRet = cmd.ExecuteNonQuery();

                return iRet;
            }
        }
        #endregion
        #endregion
    }
}
