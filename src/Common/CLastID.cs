/*
 * Hands out new numeric IDs per table from a counter table, tb_last_id, through either plain
 * UPDATE/INSERT SQL or a stored procedure, chosen by the lazily read UseStoredProc switch. The
 * GetNewID overloads all lead to the IDbConnection version. That version opens the connection if
 * needed and wraps the work in its own transaction when the caller passes none. If the database
 * step throws, the error is logged and an ID is taken from a local XML file instead. IDs from that
 * file count down from -1, while database counters start at 1. FixLastID resets a table's counter
 * to the largest ID already stored in that table.
 */
using System;
using System.Linq;
using System.Data;
using CDbFuncsExten = Alnovo.Common.CDbFuncsExtension;
using CFuncsExten = Alnovo.Common.CFuncsExtension;

namespace Alnovo.Common
{
    // Helper class to generate new unique ID for all database tables
    public sealed class CLastID
    {
        /// <summary>
        /// Cached value of the switch. It is null until first read, so the app var and config are
        /// read once per process unless the setter assigns a value first.
        /// </summary>
        private static bool? _use_stored_proc;
        public CLastID()
        {
        }

        // Note: To use this method, the config or app_var 'Alnovo.Common.CLastID.UseStoredProc' needs to be true
        // Note: stored procedure 'pr_sys_gen_new_id' and table 'tb_last_id' need to be existed too
        public static bool UseStoredProc 
        { 
            get 
            {
                if (_use_stored_proc == null)
                {
                    // The app var wins over the config entry. If both are empty, the value falls
                    // back to "0", which is read as false.
                    var cls_id = CFuncsExten.ToStr(CAppVar.GetAppVar("Alnovo.Common.CLastID.UseStoredProc"));
                    if (CFuncsExten.IsEmpty(cls_id))
                    {
                        cls_id = CFuncs.ReadConfig("Alnovo.Common.CLastID.UseStoredProc");
                    }
                    if (CFuncsExten.IsEmpty(cls_id))
                    {
                        cls_id = "0";    // default value is false
                    }
                    _use_stored_proc = CFuncsExten.ToBool(cls_id);
                }
                return _use_stored_proc.Value;
            }
            set 
            {
                // Assigning a value overrides the cached one, and the app var and config are not
                // consulted afterwards.
                _use_stored_proc = value;
            }
        }

        // Due the text file is used in a local PC, there is no need to use thread locking mechanism
        public static long ReadLastIdFromFile(string sTb_name)
        {
            // Keeps one row per table name in doc\tb_last_id_offline.config under the base
            // directory, decrements that row's counter and writes the whole table back. Example:
            // with no row yet, a row with last_id 0 is made and set to -1, and -1 is returned; the
            // next call for the same table returns -2.
            using (var dt = new DataTable())
            {
                var sAppDir = AppDomain.CurrentDomain.BaseDirectory + "doc\\";
                if (!System.IO.Directory.Exists(sAppDir))
                    System.IO.Directory.CreateDirectory(sAppDir);
                bool is_new = true;
                var sFilename = sAppDir + "tb_last_id_offline.config";
                if (System.IO.File.Exists(sFilename))
                {
                    try
                    {
                        dt.ReadXml(sFilename);
                        is_new = false;
                    }
                    catch
                    {
                        // A file that cannot be read as XML is moved aside under a name with the
                        // current date. A fresh table is then built, so counting for every table
                        // restarts at -1.
                        var sFilename2 = sAppDir + "tb_last_id_offline_" + CFuncs.FmtToSysDate(DateTime.Now) + ".config";
                        CFuncs.MoveFile(sFilename, sFilename2); 
                        is_new = true;
                    }
                }
                if (is_new)
                {
                    // The primary key on tb_name allows only one counter row per table name.
                    dt.TableName = "tb_last_id";
                    dt.Columns.Add("tb_name", typeof(String));
                    dt.Columns.Add("last_id", typeof(Int64));
                    dt.Columns.Add("modified_on", typeof(DateTime));
                    // Create Primary Key
                    dt.Constraints.Add("pk_tb_last_id", dt.Columns["tb_name"], true);
                }

                long iLastId = 0;
                string sFilter = string.Format("tb_name={0}", CDbFuncs.SqlStr(sTb_name));
                var drs = dt.Select(sFilter);
                DataRow dr;
                if (drs.Length == 0)
                {
                    dr = dt.NewRow();
                    dr["tb_name"] = sTb_name;
                    dr["last_id"] = 0;
                }
                else
                {
                    dr = drs[0];
                }
                iLastId = CFuncs.ToLong(dr["last_id"]) - 1;
                dr["last_id"] = iLastId;
                dr["modified_on"] = DateTime.Now;
                // A new row is added only after its values are set; an existing row was changed in
                // place.
                if (drs.Length == 0)
                {
                    dt.Rows.Add(dr);
                }
                try
                {
                    // Schema is written with the data so ReadXml can rebuild the columns and key
                    // on the next call. A write failure is logged and passed on, so no ID is
                    // handed out that was not saved.
                    dt.WriteXml(sFilename, XmlWriteMode.WriteSchema);
                }
                catch (Exception ex)
                {
                    var sMsg = string.Format("{0}", ex.Message);
                    CLog.LogMsgToTextFile(sMsg);
                    throw;
                }
                return iLastId;
            }
        }

        /// <summary>
        /// No caller transaction here, so the main overload begins and commits its own.
        /// </summary>
        public static long GetNewID(System.Data.Common.DbConnection cn,
            string sTbName)
        {
            return GetNewID(cn, null, sTbName);
        }

        public static long GetNewID(System.Data.Common.DbConnection cn, 
            System.Data.Common.DbTransaction tx, 
            string sTbName)
        {
            // A null connection gives -1 and does not touch the offline file.
            if (cn == null)
            {
                return -1;
            }
            // The casts route to the interface overload, which holds the logic; a null tx stays
            // null through the cast.
            return GetNewID((IDbConnection)cn, (IDbTransaction)tx, sTbName);
        }

        public static long GetNewID(System.Data.IDbConnection cn, 
            System.Data.IDbTransaction tx, 
            string sTbName)
        {
            if (cn == null)
            {
                return -1;
            }
            long iResult = 0;
            // Marks whether the transaction was begun here. Only that one is committed or rolled
            // back; a caller's transaction is left for the caller to finish.
            bool bNew_tx = false;
            System.Text.StringBuilder sql = new System.Text.StringBuilder(100);
            try
            {
                if (cn.State != System.Data.ConnectionState.Open)
                {
                    cn.Open();
                }
                if (tx == null)
                {
                    tx = cn.BeginTransaction();
                    bNew_tx = true;
                }
                if (UseStoredProc)
                {
                    iResult = pr_sys_gen_new_id(cn, tx, sTbName);
                }
                else
                {
                    // The UPDATE bumps the counter, and its affected-row count shows whether a row
                    // exists for this table. Example: last_id 41 becomes 42, and the read-back
                    // returns 42.
                    sql.AppendFormat(@"
UPDATE {0}
SET last_id=last_id + 1, 
    modified_on={1}
WHERE tb_name={2}
", "tb_last_id", CDbFuncs.SqlDateTime(DateTime.Now), CDbFuncs.SqlStr(sTbName));
                    int iRecs_affected = CDbFuncs.ExecSql(cn, tx, sql.ToString());

                    if (iRecs_affected != 0)
                    {
                        // The new value is read back on the same transaction, so it sees the
                        // update just made.
                        iResult = CFuncs.ToLong(CDbFuncs.GetFieldValue(cn, tx, CDbFuncs.SQLAggregateFuncEnum.agg_GetFieldValue,
                             "last_id", "tb_last_id", "tb_name=" + CDbFuncs.SqlStr(sTbName)));
                    }
                    else
                    {
                        // No counter row yet: the first ID for a table is 1, stored with the new
                        // row.
                        CFuncs.EmptyStringBuilder(sql);
                        sql.AppendFormat(@"
INSERT INTO {0} (tb_name, last_id, modified_on)
VALUES ({1}, 1, {2})
", "tb_last_id", CDbFuncs.SqlStr(sTbName), CDbFuncs.SqlDateTime(DateTime.Now));
                        CDbFuncs.ExecSql(cn, tx, sql.ToString());
                        iResult = 1;
                    }
                }

                if (bNew_tx && tx != null)
                {
                    tx.Commit();
                }
            }
            catch (Exception ex)
            {
                // Only a transaction begun here is rolled back. The failure is then logged and the
                // offline file supplies a negative ID, so the caller gets a value unless writing
                // that file also throws.
                if (bNew_tx && tx != null)
                {
                    tx.Rollback();
                }
                var sMsg = string.Format("{0}", ex.Message);
                CLog.LogMsgToTextFile(sMsg);

                // store the last id in offline mode
                iResult = CLastID.ReadLastIdFromFile(sTbName);
            }
            finally
            {
                if (sql != null)
                {
                    CFuncs.EmptyStringBuilder(sql);
                    sql = null;
                }
            }

            return iResult;
        }

        /// <summary>
        /// Uses the adapter's shared connection and transaction, so the counter change joins the
        /// adapter's transaction when one is set.
        /// </summary>
        public static long GetNewID(DB.DataLib.CAdapter ad, string sTbName)
        {
            if (ad == null)
            {
                return -1;
            }
            IDbConnection cn = ad.GetSharedDb2Interface().DbConn;
            IDbTransaction tx = ad.GetSharedDbTrans2Interface().DbTrans;
            return GetNewID(cn, tx, sTbName);
        }

        /// <summary>
        /// Adds the two parameters in the order tb_name, last_id; pr_sys_gen_new_id reads them back
        /// by position, so this order must stay.
        /// </summary>
        private static IDbCommand CreateCmd_pr_sys_gen_new_id(IDbConnection cn, IDbTransaction tx)
        {
            IDbCommand cmd = cn.CreateCommand();
            cmd.Transaction = tx;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "pr_sys_gen_new_id";

            IDbDataParameter pm;
            pm = cmd.CreateParameter();
            pm.ParameterName = "tb_name";
            pm.DbType = DbType.String;
            pm.Size = 255;
            cmd.Parameters.Add(pm);

            pm = cmd.CreateParameter();
            pm.ParameterName = "last_id";
            pm.DbType = DbType.Int64;
            pm.Direction = ParameterDirection.InputOutput;
            cmd.Parameters.Add(pm);

            return cmd;
        }

        /// <summary>
        /// Sends 0 in the in/out last_id parameter and returns whatever the procedure writes back
        /// into it.
        /// </summary>
        private static long pr_sys_gen_new_id(IDbConnection cn, IDbTransaction tx, string tb_name)
        {
            IDbDataParameter pm;
            long last_id = 0;

            using (var cmd = CreateCmd_pr_sys_gen_new_id(cn, tx))
            {
                pm = cmd.Parameters[0] as IDbDataParameter;
                pm.Value = tb_name.ToDbValue();
                pm = cmd.Parameters[1] as IDbDataParameter;
                pm.Value = last_id.ToDbValue();

                cmd.ExecuteNonQuery();

                pm = cmd.Parameters[1] as IDbDataParameter;
                last_id = pm.Value.ToLong();

                return last_id;
            }
        }

        /// <summary>
        /// Sets the counter for tb_name to the highest id_fld value in that table, or 0 if the
        /// table is empty, so the next ID follows it. Example: largest ID 17 gives last_id 17, and
        /// the SQL path then hands out 18. tb_name and id_fld are put into the SQL text as given.
        /// </summary>
        public static void FixLastID(Alnovo.DB.DataLib.CAdapter ad, string tb_name, string id_fld)
        {
            var sql = CDbFuncsExten.FormatString(@"
update tb_last_id
set last_id = (
	select coalesce(max({1}), 0)
	from {0}
)
where tb_name = {2}

", tb_name, id_fld, CDbFuncs.SqlStr(tb_name));
            // A table with no counter row yet gets one from GetNewID, so the update can set it.
            if (ad.ExecSql(sql) == 0)
            {
                // Running the update again replaces whatever value GetNewID just stored with the
                // table's real maximum.
                GetNewID(ad, tb_name);
                ad.ExecSql(sql);
            }
        }

    }
}
