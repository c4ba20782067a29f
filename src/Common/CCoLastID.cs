/*
 * Hands out sequence numbers per company and table name. GetNewID raises the counter row in
 * tb_co_last_id inside a transaction, reads it back, or inserts the row at 1 when none exists. If
 * any database step throws, it rolls back its own transaction, logs the message and falls back to
 * ReadLastIdFromFile. That fallback keeps its counters in an XML file in the doc folder under the
 * application base directory and counts down from 0, so offline numbers are negative while
 * database numbers start at 1. GetAdapter_old builds a data adapter over the same table for the
 * adapter-based GetNewID_old.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;

namespace Alnovo.Common
{
    public class CCoLastID
    {
        public CCoLastID()
        {
        }

        /// <summary>
        /// Loads the counter table from the file, or builds an empty one when the file is missing
        /// or unreadable, then lowers the matching row by one and writes the whole table back.
        /// Example: no row for (5, "tb_x") gives a new row at 0, which is lowered to -1 and
        /// returned; the next call reads -1 and returns -2.
        /// </summary>
        public static Int64 ReadLastIdFromFile(Int64 lCo_id, string sTb_name)
        {
            using (DataTable oData_tb_last_id = new DataTable())
            {
                // The folder is created on first use so that the WriteXml below has a place to
                // write even on a fresh install.
                string sData_folder = AppDomain.CurrentDomain.BaseDirectory + "doc\\";
                if (!System.IO.Directory.Exists(sData_folder)) System.IO.Directory.CreateDirectory(sData_folder);
                bool bCreate_last_id_table = true;
                string sConfig_file = sData_folder + "tb_co_last_id_offline.config";

                //lets check the tb_co_last_id_offline.config file and load it, if fails to load create a new table
                if (System.IO.File.Exists(sConfig_file))
                {
                    try
                    {
                        // The file is written with its schema below, so reading it back restores
                        // the typed columns rather than plain strings.
                        oData_tb_last_id.ReadXml(sConfig_file);
                        bCreate_last_id_table = false;
                    }
                    catch
                    {
                        //there's something wrong with tb_co_last_id_offline.config file
                        //we move tb_co_last_id_offline.config to tb_co_last_id_offline_+backup-datetime.config
                        //and create a new table for tb_co_last_id;
                        string sBackup_file = System.IO.Path.Combine(sData_folder, "tb_co_last_id_offline_" + CFuncs.FmtToSysDate(DateTime.Now) + ".config");
                        // The unreadable file is moved to a timestamped name before a new table is
                        // built, so its contents are kept; counting for every key then starts
                        // again from -1.
                        CFuncs.MoveFile(sConfig_file, sBackup_file);                        
                        bCreate_last_id_table = true;
                    }
                }

                //tb_co_last_id does not exist? create a new one;
                if (bCreate_last_id_table)
                {
                    oData_tb_last_id.TableName = "tb_co_last_id";
                    oData_tb_last_id.Columns.Add("co_id", typeof(Int64));
                    oData_tb_last_id.Columns.Add("tb_name", typeof(string));
                    oData_tb_last_id.Columns.Add("last_id", typeof(Int64));
                    oData_tb_last_id.Columns.Add("modified_on", typeof(DateTime));
                    DataColumn[] pk = new DataColumn[2];
                    pk[0] = oData_tb_last_id.Columns["co_id"];
                    pk[1] = oData_tb_last_id.Columns["tb_name"];
                    // Passing true makes (co_id, tb_name) the primary key, so each pair has at
                    // most one row and the Select below yields zero or one rows.
                    oData_tb_last_id.Constraints.Add("pk_tb_co_last_id", pk, true);
                }

                Int64 cur_new_id = 0;
                // This is DataTable filter syntax: co_id is compared as a number and the table
                // name goes through CDbFuncs.SqlStr.
                string filter_exp = string.Format("co_id={0} AND tb_name={1}", lCo_id, CDbFuncs.SqlStr(sTb_name));
                DataRow[] rows = oData_tb_last_id.Select(filter_exp);
                DataRow oRow;
                if (rows.Length == 0)
                {
                    // The new row is filled here but only added to the table after its value is
                    // set further down; rows.Length is checked a second time for that step.
                    oRow = oData_tb_last_id.NewRow();
                    oRow["co_id"] = lCo_id;
                    oRow["tb_name"] = sTb_name;
                    oRow["last_id"] = 0;
                }else {
                    oRow = rows[0];
                }

                // Counting goes downward: a stored -3 becomes -4, and -4 is both saved and
                // returned.
                cur_new_id = CFuncs.ToLong(oRow["last_id"]) - 1;
                oRow["last_id"] = cur_new_id;
                oRow["modified_on"] = DateTime.Now;

                if (rows.Length == 0)
                {
                    oData_tb_last_id.Rows.Add(oRow);
                }

                // If the write fails, it is logged and the error is passed on, so no ID is handed
                // out that was not saved.
                try
                {
                    // WriteSchema stores the column types and key with the data, which the ReadXml
                    // above depends on.
                    oData_tb_last_id.WriteXml(sConfig_file, XmlWriteMode.WriteSchema);
                }
                catch (Exception ex)
                {
                    string sMsg = string.Format("{0}", ex.Message);
                    CLog.LogMsgToTextFile(sMsg);
                    throw;
                }
                return cur_new_id;
            }
        }

        
        /// <summary>
        /// Passing a null transaction makes GetNewID open, commit or roll back a transaction of its
        /// own.
        /// </summary>
        public static Int64 GetNewID(DbConnection cn, Int64 lCo_id, string sTbName)
        {
            return GetNewID(cn,null,lCo_id, sTbName);
        }

        /// <summary>
        /// This function uses a data adapter to read and update the tb_co_last_id table.
        /// It reads the last ID from the document data file tb_co_last_id_offline.config
        /// as it is unable to access the tb_co_last_id table
        /// </summary>
        private static Int64 GetNewID_old(DbConnection cn, DbTransaction tx, Int64 lCo_id, string sTbName)
        {
            // A null connection yields -1 at once, without the file fallback.
            if (cn == null) return -1;

            DataTable oData = new DataTable();
            DataRow oRow;
            Int64 cur_new_id = -1;
            DbDataAdapter oAdapter = null;
            try
            {
                // The select parameters are set by name, and the adapter's commands are bound to
                // the same connection and transaction.
                oAdapter = GetAdapter_old(cn, tx);
                oAdapter.SelectCommand.Parameters["@co_id"].Value = lCo_id;
                oAdapter.SelectCommand.Parameters["@tb_name"].Value = sTbName;
                oAdapter.Fill(oData);
                // A missing row is added in the Added state with last_id 0, so the first number
                // handed out is 1 and Update inserts it.
                if (oData.Rows.Count == 0)
                {
                    oRow = oData.NewRow();
                    oData.Rows.Add(oRow);
                    oRow["co_id"] = lCo_id;
                    oRow["tb_name"] = sTbName;
                    oRow["last_id"] = 0;
                }
                else
                {
                    oRow = oData.Rows[0];
                }
                // The stored value is read through its string form and raised by one, so 7 becomes
                // 8 and 8 is written back.
                cur_new_id = Convert.ToInt64(oRow["last_id"].ToString()) + 1;
                oRow["last_id"] = cur_new_id ;
                oRow["modified_on"] = DateTime.Now;
                // Update sends an INSERT or an UPDATE depending on whether the row was added or
                // changed.
                oAdapter.Update(oData);
            }
            catch (Exception)
            {
                // Any failure in reading or saving the row hands out a negative number from the
                // file instead.
                cur_new_id = ReadLastIdFromFile(lCo_id, sTbName);

            }
            finally
            {
                // The table and adapter are disposed on every path, including after the fallback.
                oRow = null;
                if (oData != null) oData.Dispose();
                oData = null;
                if (oAdapter != null) oAdapter.Dispose();
                oAdapter = null;
            }
            return cur_new_id;
        }

        /// <summary>
        /// This function uses update - insert - get method to access the tb_co_last_id table.
        /// It's to make sure that the last id operation is atom and transaction-safe.
        /// Its try-catch will catch the conflict errors as two users are trying to access the same time
        /// It reads the last ID from the document data file tb_co_last_id_offline.config
        /// as it is unable to access the tb_co_last_id table
        /// </summary>
        public static Int64 GetNewID(DbConnection cn, DbTransaction tx, Int64 lCo_id, string sTbName)
        {
            // A null connection yields -1 at once, without the file fallback that exceptions get.
            if (cn == null) return -1;

            Int64 cur_new_id=0;
            bool bAuto_commit = false;
            StringBuilder sb = new StringBuilder(100);

            try
            {
                // The method commits or rolls back only a transaction it started itself;
                // bAuto_commit records that, and a caller's transaction is left for the caller to
                // finish.
                if (tx==null){
                    tx = cn.BeginTransaction();
                    bAuto_commit = true;
                }

                // The increment is done by the database expression last_id + 1 rather than with a
                // value read earlier, and the read below runs in the same transaction, so it sees
                // this call's own increment.
                sb.AppendFormat(@"
UPDATE {0}
SET last_id=last_id + 1, 
    modified_on={1}
WHERE co_id={2}
AND tb_name={3}
", "tb_co_last_id",
 CDbFuncs.SqlDateTime(DateTime.Now),
 lCo_id, 
 CDbFuncs.SqlStr(sTbName));

                int iRows = CDbFuncs.ExecSql(cn, tx, sb.ToString());

                // A nonzero count means the row already existed and has just been raised.
                if (iRows!=0) //'so it' updated and we do select.
                {
                    string filter_exp = string.Format("co_id={0} AND tb_name={1}", lCo_id, CDbFuncs.SqlStr(sTbName));
                    // The new value is read back with the same co_id and tb_name filter inside the
                    // same transaction.
                    cur_new_id = CFuncs.ToLong(CDbFuncs.GetFieldValue(cn, tx, CDbFuncs.SQLAggregateFuncEnum.agg_GetFieldValue,
                                        "last_id", "tb_co_last_id", filter_exp));
                }
                else
                {

                    // 0 row affected, so lets do an insert.
                    CFuncs.EmptyStringBuilder(sb);
                    // The first row for a pair is stored at 1, so the first number handed out is
                    // 1.
                    sb.AppendFormat(@"
INSERT INTO {0} (co_id, tb_name, last_id, modified_on)
VALUES ({1}, {2}, 1, {3})
", "tb_co_last_id", lCo_id, CDbFuncs.SqlStr(sTbName), CDbFuncs.SqlDateTime(DateTime.Now));
                    CDbFuncs.ExecSql(cn, tx, sb.ToString());
                    // The inserted value is known, so it is returned without a read-back.
                    cur_new_id  = 1;
                }

                if (bAuto_commit && tx != null)
                {
                    tx.Commit();
                }

            }
            catch (Exception ex)
            {
                // Only a transaction opened here is rolled back; a caller's transaction keeps
                // whatever state the failure left it in.
                if (bAuto_commit && tx != null)
                {
                    tx.Rollback();
                }
                string sMsg = string.Format("{0}", ex.Message);
                CLog.LogMsgToTextFile(sMsg);
                // The fallback returns a negative number from the offline file, so callers get a
                // value even when the database is unreachable.
                cur_new_id = CCoLastID.ReadLastIdFromFile(lCo_id, sTbName);
                //currently if there's error with accessing database tb_co_last_id
                //we store new id to tb_co_last_id_offline.config
                //that's why we use negative int64 for each database tb_co_last_id
            }
            finally
            {

                // The builder is emptied whether the call succeeded or failed.
                if (sb != null)
                {
                    CFuncs.EmptyStringBuilder(sb);
                    sb = null;
                }
            }
            return cur_new_id;
        }

        /// <summary>
        /// Builds a data adapter from the provider factory with select, insert, update and delete
        /// commands for tb_co_last_id. All four commands share the given connection and
        /// transaction. The placeholders are positional ?, so the order of the AddParam calls must
        /// match the order of the ? marks in each statement.
        /// </summary>
        private static DbDataAdapter GetAdapter_old(DbConnection cn, DbTransaction tx)
        {
            DbDataAdapter oAdapter = CDbFuncs.GetDbProviderFactory().CreateDataAdapter();
            StringBuilder sb = new StringBuilder(2000);

            //select command
            sb.Append("SELECT co_id,tb_name,last_id,modified_on FROM tb_co_last_id WHERE co_id=? AND tb_name=?");
            DbCommand oCmd = cn.CreateCommand();
            
            oAdapter.SelectCommand = oCmd;
            oAdapter.SelectCommand.Connection = cn;
            oAdapter.SelectCommand.Transaction = tx;
            oAdapter.SelectCommand.CommandText = sb.ToString();
            oAdapter.SelectCommand.CommandType = CommandType.Text;
            // The parameters are added in placeholder order: co_id first, then tb_name.
            CDbFuncs.AddParam_Int64(oCmd, "co_id");
            CDbFuncs.AddParam_String(oCmd, "tb_name",255);
            
            // Insert Command
            sb.Remove(0, sb.Length);
            // The builder is reused; the Remove call above clears the select text before this
            // insert statement is appended.
            sb.Append("INSERT INTO tb_co_last_id (co_id,tb_name,last_id,modified_on) VALUES (?,?,?,?)");

            oCmd = cn.CreateCommand();
            oAdapter.InsertCommand = oCmd;
            oAdapter.InsertCommand.Connection = cn;
            oAdapter.InsertCommand.Transaction = tx;
            oAdapter.InsertCommand.CommandText = sb.ToString();
            oAdapter.InsertCommand.CommandType = CommandType.Text;
            CDbFuncs.AddParam_Int64(oCmd, "co_id");
            CDbFuncs.AddParam_String(oCmd, "tb_name", 255);
            CDbFuncs.AddParam_Int64(oCmd, "last_id");
            CDbFuncs.AddParam_DateTime(oCmd, "modified_on");

            //update command
            sb.Remove(0, sb.Length);
            sb.Append("UPDATE tb_co_last_id SET last_id=?,modified_on=? WHERE co_id=? AND tb_name=?");

            oCmd = cn.CreateCommand();
            oAdapter.UpdateCommand = oCmd;
            oAdapter.UpdateCommand.Connection = cn;
            oAdapter.UpdateCommand.Transaction = tx;
            oAdapter.UpdateCommand.CommandText = sb.ToString();
            oAdapter.UpdateCommand.CommandType = CommandType.Text;
            // The SET values come first and the WHERE keys last, matching the ? order in the
            // update text.
            CDbFuncs.AddParam_Int64(oCmd, "last_id");
            CDbFuncs.AddParam_DateTime(oCmd, "modified_on");
            CDbFuncs.AddParam_Int64(oCmd, "co_id");
            CDbFuncs.AddParam_String(oCmd, "tb_name", 255);
            
            //delete command
            sb.Remove(0, sb.Length);
            sb.Append("DELETE FROM tb_co_last_id WHERE CO_ID=? AND tb_name=?");

            oCmd = cn.CreateCommand();
            oAdapter.DeleteCommand = oCmd;
            oAdapter.DeleteCommand.Connection = cn;
            oAdapter.DeleteCommand.Transaction = tx;
            oAdapter.DeleteCommand.CommandText = sb.ToString();
            oAdapter.DeleteCommand.CommandType = CommandType.Text;
            // The same key order as the select is used for the delete's WHERE clause.
            CDbFuncs.AddParam_Int64(oCmd, "co_id");
            CDbFuncs.AddParam_String(oCmd, "tb_name",255);

            return oAdapter;
        }

    }
}
