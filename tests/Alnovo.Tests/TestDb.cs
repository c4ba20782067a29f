/*
 * Builds a fresh database once per test run, gives tests a small query helper, and maps two record
 * classes onto the extra tables. Ensure deletes alnovo_test.db from the output folder if it is
 * there. Through GetConn2 it then runs schema.sql one statement at a time and creates tb_customer,
 * tb_customer_al and tb_order. A lock and a flag turn later calls into no-ops. The assembly
 * attribute turns off parallel test runs, so tests that share this single database never run at
 * the same time.
 */
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using Alnovo.Common;
using Alnovo.DB.DataLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alnovo.Tests
{
    /// <summary>
    /// A new database for the run, made from src/DB/schema.sql through the connection that the
    /// test config names, plus the tables of the test classes below.
    /// </summary>
    public static class TestDb
    {
        /// <summary>
        /// Guards _created so that concurrent first calls to Ensure build the database only once.
        /// </summary>
        private static readonly object _lock = new object();
        private static bool _created;

        /// <summary>
        /// The test assembly's output folder; schema.sql and the database file are looked for here,
        /// and ExampleSite climbs up from it to the example folder.
        /// </summary>
        public static string Dir { get { return AppDomain.CurrentDomain.BaseDirectory; } }

        public static void CreateFromSchema(System.Data.Common.DbConnection cn)
        {
            string sql = File.ReadAllText(Path.Combine(Dir, "schema.sql"));
            // Splits on a semicolon followed by a line break, so a statement may span many lines;
            // the last piece needs no trailing semicolon.
            foreach (string stm in Regex.Split(sql, @";\s*\n"))
            {
                // Pieces that hold only whitespace or -- comments are skipped; the comments are
                // stripped only for this check, and the statement runs as written.
                if (Regex.Replace(stm, @"--.*", "").Trim().Length > 0) CDbFuncs.ExecSql(cn, null, stm);
            }
        }

        /// <summary>
        /// Runs sql with its one string parameter @v.
        /// </summary>
        public static DataTable GetTable(string sql, string value)
        {
            // Connection and command are disposed once GetTable returns, so the DataTable must
            // already hold its rows.
            using (var cn = CDbFuncs.GetConn2())
            using (var cmd = cn.CreateCommand())
            {
                cmd.CommandText = sql;
                CDbFuncs.AddParam_String(cmd, "v", 200).Value = value;
                return CDbFuncs.GetTable(cmd);
            }
        }

        public static void Ensure()
        {
            lock (_lock)
            {
                if (_created) return;
                string sFile = Path.Combine(Dir, "alnovo_test.db");
                // Removing the old file means rows from earlier runs are gone before the schema is
                // applied.
                if (File.Exists(sFile)) File.Delete(sFile);
                using (var cn = CDbFuncs.GetConn2())
                {
                    CreateFromSchema(cn);
                    // One column list serves both tables: tb_customer makes cust_id the primary
                    // key, while tb_customer_al keeps cust_id without a key and adds version,
                    // deleted_by and deleted_on, so it can hold many rows per customer.
                    string cols = "cust_id BIGINT, cust_name NVARCHAR(100), credit DECIMAL(18,2), grade INT, is_active BIT, joined_on DATETIME, created_on DATETIME, created_by NVARCHAR(50), modified_on DATETIME, modified_by NVARCHAR(50), row_guid UNIQUEIDENTIFIER";
                    CDbFuncs.ExecSql(cn, "CREATE TABLE tb_customer (" + cols.Replace("cust_id BIGINT", "cust_id BIGINT PRIMARY KEY") + ")");
                    CDbFuncs.ExecSql(cn, "CREATE TABLE tb_customer_al (" + cols + ", version INT, deleted_by NVARCHAR(50), deleted_on DATETIME)");
                    CDbFuncs.ExecSql(cn, "CREATE TABLE tb_order (order_id BIGINT PRIMARY KEY, cust_id BIGINT, amount DECIMAL(18,2))");
                }
                // Set only after every table exists; if a step throws, the next call to Ensure
                // starts again by deleting the file.
                _created = true;
            }
        }
    }

    /// <summary>
    /// Record class for tb_customer; property names match the columns created in Ensure and the
    /// fields listed in its meta info.
    /// </summary>
    public class CCustomer : ILoadMetaInfo, IBackupAble
    {
        public long cust_id { get; set; }
        public string cust_name { get; set; }
        public decimal credit { get; set; }
        public int grade { get; set; }
        public bool is_active { get; set; }
        public DateTime joined_on { get; set; }
        public DateTime created_on { get; set; }
        public string created_by { get; set; }
        public DateTime modified_on { get; set; }
        public string modified_by { get; set; }
        public Guid row_guid { get; set; }

        /// <summary>
        /// Builds the table mapping once and stores it in the shared registry; later calls return
        /// the registered entry, so edits below are not seen by a type that is already registered.
        /// </summary>
        public CMetaInfo LoadMetaInfo()
        {
            if (CMetaInfoRegistry.MetaInfos.Exists(typeof(CCustomer))) return CMetaInfoRegistry.MetaInfos[typeof(CCustomer)];
            CMetaInfo m = new CMetaInfo(typeof(CCustomer), "tb_customer", new CObjectFactory<CCustomer>());
            // An empty alias, unlike the alias o used by COrder.
            m.TableAlias = "";
            m.PrimaryKey.Add("cust_id");
            m.Fields.Add("cust_id", DbType.Int64, 0, 0, 0);
            m.Fields.Add("cust_name", DbType.String, 100);
            m.Fields.Add("credit", DbType.Decimal);
            m.Fields.Add("grade", DbType.Int32, 0, 0, 0);
            m.Fields.Add("is_active", DbType.Boolean);
            m.Fields.Add("joined_on", DbType.DateTime);
            m.Fields.Add("created_on", DbType.DateTime);
            m.Fields.Add("created_by", DbType.String, 50);
            m.Fields.Add("modified_on", DbType.DateTime);
            m.Fields.Add("modified_by", DbType.String, 50);
            m.Fields.Add("row_guid", DbType.Guid);
            // The standard before-insert and before-update triggers are taken from the registry by
            // name.
            m.Triggers.Add(CMetaInfoRegistry.Triggers["__std_before_insert_trigger"]);
            m.Triggers.Add(CMetaInfoRegistry.Triggers["__std_before_update_trigger"]);
            CMetaInfoRegistry.MetaInfos.Add(m);
            return m;
        }
    }

    /// <summary>
    /// Record class for tb_order, mapped like CCustomer but with alias o and only the before-insert
    /// trigger.
    /// </summary>
    public class COrder : ILoadMetaInfo
    {
        public long order_id { get; set; }
        public long cust_id { get; set; }
        public decimal amount { get; set; }

        public CMetaInfo LoadMetaInfo()
        {
            if (CMetaInfoRegistry.MetaInfos.Exists(typeof(COrder))) return CMetaInfoRegistry.MetaInfos[typeof(COrder)];
            CMetaInfo m = new CMetaInfo(typeof(COrder), "tb_order", new CObjectFactory<COrder>());
            m.TableAlias = "o";
            m.PrimaryKey.Add("order_id");
            m.Fields.Add("order_id", DbType.Int64, 0, 0, 0);
            m.Fields.Add("cust_id", DbType.Int64, 0, 0, 0);
            m.Fields.Add("amount", DbType.Decimal);
            m.Triggers.Add(CMetaInfoRegistry.Triggers["__std_before_insert_trigger"]);
            CMetaInfoRegistry.MetaInfos.Add(m);
            return m;
        }
    }
}
