/*
 * Runs the data layer against the shared test database that TestDb.Ensure prepares. The tests
 * cover adapter CRUD and transactions, built and raw SQL, audit copies, batched changes, deadlock
 * retry, ID counters, aggregate lookups, schema queries, system properties, the object file store,
 * table helpers and document numbers. Each test tags its rows or tables with a random name from
 * NewName and filters every read by it, so rows left by other tests or earlier runs do not change
 * the counts. Static settings such as the connection string and date prefix are saved and restored
 * around their use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Alnovo.Common;
using Alnovo.Common.Data;
using Alnovo.DB;
using Alnovo.DB.DataLib;
using Alnovo.DB.OODB;
using Alnovo.Stubs.SqlServer;
using Xunit;

namespace Alnovo.Tests
{
    public class DataTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so Ensure runs before every test, not once
        /// per class.
        /// </summary>
        public DataTests() { TestDb.Ensure(); }

        /// <summary>
        /// Gives "n" plus the first 10 hex digits of a new GUID, for example "n3f9a0c12de". The
        /// leading letter lets the same value serve as a table name in D7 and D9.
        /// </summary>
        private static string NewName() { return "n" + Guid.NewGuid().ToString("N").Substring(0, 10); }

        /// <summary>
        /// One equality condition on cust_name. The cast relies on Select returning a
        /// List&lt;CCustomer&gt; when given a CCustomer prototype.
        /// </summary>
        private static List<CCustomer> SelectByName(CAdapter ad, string name)
        {
            var sql = new CSql();
            sql.WhereFields.Add("cust_name", name);
            return (List<CCustomer>)ad.Select(new CCustomer(), sql);
        }

        [Fact]
        public void D1_crud_with_triggers_and_new_ids()
        {
            string name = NewName();
            using (var ad = new CAdapter())
            {
                // joined_on has no time part, so the value read back can be compared exactly.
                var c = new CCustomer { cust_name = name, credit = 12.5m, grade = 3, is_active = true, joined_on = new DateTime(2020, 5, 6) };
                // Insert returns the affected row count and writes the new key and the
                // database-filled columns back into c, which the next asserts check.
                Assert.Equal(1, ad.Insert(c));
                Assert.True(c.cust_id > 0);
                Assert.NotEqual(Guid.Empty, c.row_guid);
                // created_by is never set on c, so this value comes from the database side.
                Assert.Equal("(unknown)", c.created_by);
                Assert.NotEqual(DateTime.MinValue, c.created_on);

                // Single fails on zero or on more than one row, so it also proves the insert
                // happened exactly once.
                var read = SelectByName(ad, name).Single();
                Assert.Equal(c.cust_id, read.cust_id);
                Assert.Equal(12.5m, read.credit);
                Assert.True(read.is_active);
                Assert.Equal(new DateTime(2020, 5, 6), read.joined_on);
                Assert.Equal(c.row_guid, read.row_guid);

                c.credit = 99m;
                Assert.Equal(1, ad.Update(c));
                Assert.Equal(99m, SelectByName(ad, name).Single().credit);

                // n has no cust_id, so Save inserts it and takes the key that directly follows
                // c's.
                var n = new CCustomer { cust_name = name };
                Assert.Equal(1, ad.Save(n));
                Assert.Equal(c.cust_id + 1, n.cust_id);
                // n now has a key, so this Save updates the row in place; the count of 2 shows no
                // third row was added.
                n.grade = 7;
                Assert.Equal(1, ad.Save(n));
                Assert.Equal(2, SelectByName(ad, name).Count);

                // After c is removed, the one row left is n, and its grade of 7 confirms the
                // earlier Save updated it.
                Assert.Equal(1, ad.Delete(c));
                Assert.Equal(7, SelectByName(ad, name).Single().grade);

                // A query without where fields deletes by the primary key as well.
                ad.Insert(new CCustomer { cust_name = name + "x" });
                Assert.Equal(1, ad.Delete(n, new CSql()));
                // The "x" row is still there, so the empty query did not widen the delete beyond
                // n's key.
                Assert.Single(SelectByName(ad, name + "x"));
            }
        }

        [Fact]
        public void D1_rollback_leaves_no_row()
        {
            string name = NewName();
            using (var ad = new CAdapter())
            {
                // The insert runs inside the adapter's transaction, and Rollback discards it
                // before the select.
                ad.BeginTrans();
                ad.Insert(new CCustomer { cust_name = name });
                ad.Rollback();
                Assert.Empty(SelectByName(ad, name));

                // A local transaction left by an error is rolled back when it is disposed.
                Assert.Throws<InvalidOperationException>((Action)(() =>
                {
                    // The exception leaves the using block while the transaction is still open, so
                    // the rollback can only come from Dispose. The Action cast picks the Throws
                    // overload for a statement lambda.
                    using (new CLocalDbTrans(ad)) { ad.Insert(new CCustomer { cust_name = name }); throw new InvalidOperationException(); }
                }));
                Assert.Empty(SelectByName(ad, name));
            }
        }

        [Fact]
        public void D2_queries_with_where_order_join_group_and_union()
        {
            string name = NewName();
            using (var ad = new CAdapter())
            {
                var a = new CCustomer { cust_name = name + "a", grade = 2 }; ad.Insert(a);
                var b = new CCustomer { cust_name = name + "b", grade = 2 }; ad.Insert(b);
                ad.Insert(new COrder { cust_id = a.cust_id, amount = 10 });
                ad.Insert(new COrder { cust_id = a.cust_id, amount = 5 });
                ad.Insert(new COrder { cust_id = b.cust_id, amount = 7 });

                // Both customers have grade 2. Sorting descending puts "b" before "a", so the
                // first row with this test's prefix must be b.
                var sql = new CSql();
                sql.WhereFields.Add("grade", 2);
                sql.OrderBy.Add("cust_name", SortingDirectionEnum.DESC);
                var list = (List<CCustomer>)ad.Select(new CCustomer(), sql);
                Assert.Equal(name + "b", list.First(x => x.cust_name.StartsWith(name)).cust_name);

                // The registry is static, so this relationship stays registered for the rest of
                // the process. The join below depends on it to link the two tables on cust_id.
                CMetaInfoRegistry.Relationships.Add(new CObjectRelationship(typeof(CCustomer), typeof(COrder), "cust_id", "cust_id"));
                sql = new CSql { ParentObject = new CCustomer() };
                sql.Joins.Add(typeof(CCustomer), typeof(COrder));
                sql.SelectFields.Add(new CSelectFieldItem(typeof(CCustomer), "cust_name"));
                // Adds SUM(amount) under the alias "total", grouped by cust_name. With name
                // ascending, a gives 10+5=15 and b gives 7, which yields the [15, 7] expected
                // below.
                sql.SelectFields.Add(new CSelectFieldItem(typeof(COrder), "amount", "total", SummaryFunctionEnum.SUM));
                sql.WhereFields.Add(typeof(CCustomer), "grade", 2);
                sql.GroupBy.Add(typeof(CCustomer), "cust_name");
                sql.OrderBy.Add("cust_name");
                var t = ad.GetTable(sql).Rows.Cast<DataRow>().Where(r => r[0].ToStr().StartsWith(name)).ToList();
                Assert.Equal(new[] { 15m, 7m }, t.Select(r => r["total"].ToDbl()));

                // Both halves select only grade, and each returns 2. Two rows under the default
                // union type means duplicates are kept; switching to UNION folds them into one.
                var s1 = new CSql { ParentObject = new CCustomer() };
                s1.SelectFields.Add("grade");
                s1.WhereFields.Add("cust_name", name + "a");
                var s2 = new CSql { ParentObject = new CCustomer() };
                s2.SelectFields.Add("grade");
                s2.WhereFields.Add("cust_name", name + "b");
                s1.Union.Add(new CUnion(s2));
                Assert.Equal(2, ad.GetTable(s1).Rows.Count);
                s1.Union[0].Union = UnionEnum.UNION;
                // Without this flag the changed union type would not reach the SQL text already
                // built for s1.
                s1.RegenerateSqlStatement = true;
                Assert.Equal(1, ad.GetTable(s1).Rows.Count);

                var q = new CQuery<CCustomer>();
                // GetData applies the callback to a fresh query and returns a single object, here
                // found by a's key.
                Assert.Equal(name + "a", q.GetData(ad, s => s.WhereFields.Add("cust_id", a.cust_id)).cust_name);
                // Both customers match the name prefix pattern, so two are returned.
                Assert.Equal(2, q.GetDataList(ad, s => s.WhereFields.Add(null, "cust_name", name + "%", SqlStmOperatorEnum.LIKE, SqlStmBitOperatorEnum.AND)).Count);
                Assert.Equal(new[] { name + "b" }, q.GetDataList(ad, s =>
                {
                    s.WhereFields.Add(null, "cust_name", name + "%", SqlStmOperatorEnum.LIKE, SqlStmBitOperatorEnum.AND);
                    // The empty value goes with IS and IS_NOT. Both customers pass these two
                    // filters, so only the EXISTS subquery separates them. It is true only for b,
                    // whose order has amount 7.
                    s.WhereFields.Add(null, "joined_on", "", SqlStmOperatorEnum.IS, SqlStmBitOperatorEnum.AND);
                    s.WhereFields.Add(null, "row_guid", "", SqlStmOperatorEnum.IS_NOT, SqlStmBitOperatorEnum.AND);
                    s.WhereFields.AddSubQuery(null, "", "select 1 from tb_order o where o.cust_id = tb_customer.cust_id and o.amount = 7", SqlStmOperatorEnum.EXISTS, SqlStmBitOperatorEnum.AND);
                }).Select(x => x.cust_name));
            }
        }

        [Fact]
        public void D3_sql_literals_and_raw_sql()
        {
            // The apostrophe checks that each quoting helper below escapes it; otherwise the
            // statements would break.
            string name = NewName() + "O'Neil";
            using (var ad = new CAdapter())
            {
                var c = new CCustomer { cust_name = name, joined_on = new DateTime(2021, 3, 4, 10, 0, 0) };
                ad.Insert(c);
                var cn = CDbFuncs.GetConn2();
                var sb = new StringBuilder();
                sb.AppendToWhere("cust_name", name);
                CDbFuncs.AppendToWhere(sb, "row_guid", c.row_guid);
                // The range starts and ends on the same day while joined_on is 10:00 that day. The
                // one-row result shows that with the last argument set to true the range covers
                // the time of day.
                sb.AppendToWhere_Between("joined_on", new DateTime(2021, 3, 4), new DateTime(2021, 3, 4), true);
                sb.AppendWHERE_clause();
                Assert.Equal(1, CDbFuncs.GetTable(cn, "select * from tb_customer " + sb).Rows.Count);
                Assert.Equal(1, CDbFuncs.ExecSql(cn, "update tb_customer set grade=4 where cust_name=" + CDbFuncs.SqlStr(name)));
                // GetCount returns a long, hence 1L. ToSql and SqlStr must quote the name the same
                // way for these lookups to find the row.
                Assert.Equal(1L, CDbFuncs.GetCount(cn, "tb_customer", "grade=4 and cust_name=" + name.ToSql()));
                Assert.Equal(4, CDbFuncs.GetFieldValue(cn, CDbFuncs.SQLAggregateFuncEnum.agg_Max, "grade", "tb_customer", "cust_name=" + name.ToSql()).ToInt());

                // A raw set field and a field of the object are joined by a comma.
                var u = new CUpdateSql();
                u.SetFields.Add("grade=grade+1");
                u.SetFields.Add(typeof(CCustomer), "cust_name");
                Assert.Equal(1, CDbFuncs.ExecSql(cn, new CSqlStm().GenUpdateSql(c, u, true).Sql));
                using (var cmd = CDbFuncs.CreateCommand2("select grade from tb_customer where cust_name=" + name.ToSql()))
                using (cmd.Connection)
                {
                    Assert.Equal(5, cmd.ExecuteScalar().ToInt());
                }

                // A Jet connection string switches the date prefix.
                string saved = CDbFuncs.GetCurrentManuallySetConnStr(), prefix = CDbFuncs.DatePrefix;
                try
                {
                    CDbFuncs.SetCurrentConnStr("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=a.mdb");
                    CDbFuncs.UpdateDbSettings();
                    Assert.Equal("#", CDbFuncs.DatePrefix);
                }
                finally
                {
                    CDbFuncs.SetCurrentConnStr(saved);
                    CDbFuncs.DatePrefix = prefix;
                }
            }
        }

        [Fact]
        public void D4_old_rows_are_copied_to_the_audit_table()
        {
            string name = NewName();
            using (var ad = new CAdapter())
            {
                // Insert with credit 1, update to 2, then delete. The audit table gets the old row
                // at the update (credit 1) and at the delete (credit 2). Ordered by credit, the
                // second row is the delete copy, which carries deleted_on.
                var c = new CCustomer { cust_name = name, credit = 1m };
                ad.Insert(c);
                c.credit = 2m;
                ad.Update(c);
                ad.Delete(c);
                var t = TestDb.GetTable("select credit, deleted_on from tb_customer_al where cust_name=@v order by credit", name);
                Assert.Equal(new[] { 1m, 2m }, t.Rows.Cast<DataRow>().Select(r => r[0].ToDbl()));
                Assert.True(t.Rows[1]["deleted_on"].ToDate().IsNotEmpty());

                // A null field stays null in the copy.
                var d = new CCustomer { created_by = name };
                ad.Insert(d);
                using (var cn = CDbFuncs.GetConn2())
                {
                    CDbFuncs.CopyToAuditLogTb(CDbFuncs.GetTable(cn, "select * from tb_customer where cust_id=" + d.cust_id).Rows[0], "tb_customer_al", cn, null);
                    Assert.Equal(1, CDbFuncs.GetCount(cn, "tb_customer_al", "cust_id=" + d.cust_id + " and cust_name is null"));
                }
            }
        }

        [Fact]
        public void D5_change_submission_commits_all_or_nothing()
        {
            string name = NewName();
            using (var ad = new CAdapter())
            {
                // Both inserts are queued and reach the database only at CommitChanges.
                var cs = new CChangeSubmission(ad);
                cs.Insert(new CCustomer { cust_name = name });
                cs.Insert(new CCustomer { cust_name = name });
                cs.CommitChanges();
                var first = SelectByName(ad, name)[0];
                Assert.Equal(2, SelectByName(ad, name).Count);

                cs = new CChangeSubmission(ad);
                cs.Insert(new CCustomer { cust_name = name });
                // The second queued insert reuses an existing key and fails. The count staying at
                // 2 shows the first insert of this batch was not kept either.
                cs.Insert(new CCustomer { cust_id = first.cust_id, cust_name = name });
                Assert.ThrowsAny<Exception>(() => cs.CommitChanges());
                Assert.Equal(2, SelectByName(ad, name).Count);
            }
        }

        [Fact]
        public void D5_deadlock_is_retried_and_gives_up_after_max_retry()
        {
            string name = NewName();
            using (var ad = new CAdapter())
            {
                int tries = 0;
                // The first two tries throw a deadlock message after inserting. The third
                // succeeds. Only one row remaining shows the inserts from the failed tries were
                // not kept.
                var r = CDbFuncs.HandleDeadlock(ad, x =>
                {
                    tries++;
                    x.Insert(new CCustomer { cust_name = name });
                    if (tries < 3) throw new Exception("Transaction was deadlocked on lock resources; chosen as the deadlock victim");
                }, 5);
                Assert.Equal(CDbFuncs.DbProcessResult.Success, r);
                Assert.Equal(3, tries);
                Assert.Single(SelectByName(ad, name));

                tries = 0;
                // The message "deadlock" alone counts as a deadlock. With a maximum of 2 retries
                // the action runs 3 times, the first try plus two retries, before giving up.
                r = CDbFuncs.HandleDeadlock(ad, x => { tries++; throw new Exception("deadlock"); }, 2);
                Assert.Equal(CDbFuncs.DbProcessResult.FailedDueToDeadlock, r);
                Assert.Equal(3, tries);
                // An exception that is not a deadlock is not retried; it passes straight to the
                // caller.
                Assert.Throws<InvalidOperationException>(() => CDbFuncs.HandleDeadlock(ad, x => { throw new InvalidOperationException(); }, 2));
            }
        }

        [Fact]
        public void D6_record_in_use_found_and_not_found()
        {
            using (var ad = new CAdapter())
            {
                var a = new CCustomer { cust_name = NewName() }; ad.Insert(a);
                var b = new CCustomer { cust_name = NewName() }; ad.Insert(b);
                ad.Insert(new COrder { cust_id = a.cust_id, amount = 1 });
                string used;
                // Only a has an order. The lookup on tb_order reports that table as the user of a,
                // and the plain check for b finds nothing.
                var riu = new CRecInUse2(ad);
                riu.AddInfo(new CRecInUse.CTableInfo("tb_order", "cust_id=" + a.cust_id));
                Assert.True(riu.IsRecInUse(out used));
                Assert.Equal("tb_order", used);
                Assert.False(CDbFuncs.IsRecInUse(CDbFuncs.GetConn2(), new[] { "tb_order" }, "cust_id=" + b.cust_id, out used));
            }
        }

        [Fact]
        public void D7_new_ids_per_table_and_company()
        {
            // A fresh random table name has no counter yet, so numbering starts at 1. CCoLastID
            // keeps a separate counter per company and table, so company 8 starts at 1 while
            // company 7 is at 2.
            string tb = NewName();
            using (var cn = CDbFuncs.GetConn2())
            {
                Assert.Equal(1, CLastID.GetNewID(cn, tb));
                Assert.Equal(2, CLastID.GetNewID(cn, tb));
                Assert.Equal(1, CCoLastID.GetNewID(cn, 7, tb));
                Assert.Equal(2, CCoLastID.GetNewID(cn, 7, tb));
                Assert.Equal(1, CCoLastID.GetNewID(cn, 8, tb));

                // FixLastID on a table with no counter row yet continues after its highest id.
                string tb2 = NewName();
                CDbFuncs.ExecSql(cn, "create table " + tb2 + " (id BIGINT)");
                CDbFuncs.ExecSql(cn, "insert into " + tb2 + " values (9)");
                // The adapter wraps the already open connection. FixLastID sets the counter from
                // the highest existing id of 9, so the next id is 10.
                using (var ad = new CAdapter(cn, null)) CLastID.FixLastID(ad, tb2, "id");
                Assert.Equal(10, CLastID.GetNewID(cn, tb2));
            }
        }

        [Fact]
        public void D7_ids_fall_back_to_negative_offline_ids()
        {
            string tb = NewName();
            // This database file has none of the counter tables. The ID helpers then fall back to
            // negative ids counting down, and the company counter starts at -1 on its own.
            string file = Path.Combine(TestDb.Dir, "no_tables.db");
            using (var cn = new StandInConnection { ConnectionString = "Data Source=" + file })
            {
                cn.Open();
                Assert.Equal(-1, CLastID.GetNewID(cn, tb));
                Assert.Equal(-2, CLastID.GetNewID(cn, tb));
                Assert.Equal(-1, CCoLastID.GetNewID(cn, 3, tb));
            }
        }

        [Fact]
        public void D8_single_value_lookups()
        {
            string name = NewName();
            using (var ad = new CAdapter())
            {
                // With grades 2 and 6: count 2, max 6, min 2, sum 8, average 4.
                ad.Insert(new CCustomer { cust_name = name, grade = 2 });
                ad.Insert(new CCustomer { cust_name = name, grade = 6 });
                string where = "cust_name=" + name.ToSql();
                Assert.Equal(2, new CDbGetCount2(ad, "tb_customer", where).GetValueToInt());
                Assert.Equal(6, new CDbGetMax2(ad, "grade", "tb_customer", where).GetValueToInt());
                Assert.Equal(2, new CDbGetMin2(ad, "grade", "tb_customer", where).GetValueToInt());
                Assert.Equal(8m, new CDbGetSum2(ad, "grade", "tb_customer", where).GetValue().ToDbl());
                Assert.Equal(4m, new CDbGetAverage2(ad, "grade", "tb_customer", where).GetValue().ToDbl());
                Assert.Equal(name, new CDbGetFieldValue2(ad, "cust_name", "tb_customer", where + " and grade=6").GetValueToStr());
                var c = SelectByName(ad, name)[0];
                // A key of -1 matches no existing row, so only the name decides: taken gives
                // false, and a fresh random name gives true.
                Assert.False(ad.IsUnique(new CCustomer { cust_id = -1, cust_name = name }, "cust_name", "cust_id"));
                Assert.True(ad.IsUnique(new CCustomer { cust_id = -1, cust_name = NewName() }, "cust_name", "cust_id"));
            }
        }

        [Fact]
        public void D9_schema_lists_objects_fields_and_indexes()
        {
            using (var cn = CDbFuncs.GetConn2())
            {
                // The list comes back as DataRowView rows, hence the Cast.
                var objs = CDbSchema.GetObjList(cn);
                Assert.Contains(objs.Cast<DataRowView>(), r => r["table_name"].ToStr() == "tb_mail");
                var flds = CDbSchema.GetFldList(cn, "tb_co_last_id");
                Assert.Equal(new[] { "co_id", "tb_name", "last_id", "modified_on" }, flds.Rows.Cast<DataRow>().Select(r => r["column_name"].ToStr()));
                // A composite index is reported in a single row, with its columns joined by commas
                // in key order.
                Assert.Equal("co_id,tb_name", CDbSchema.GetIndex(cn, "tb_co_last_id").Rows[0]["column_name"]);
                string name = NewName();
                // Builds a table from the field list just read, so the copy must have the same 4
                // columns.
                CDbFuncs.ExecSql(cn, CDbSchema.GenCreateTableSql(name, flds));
                Assert.Equal(4, CDbSchema.GetFldList(cn, name).Rows.Count);
            }
        }

        [Fact]
        public void D10_system_properties()
        {
            string file = Path.Combine(TestDb.Dir, "sys_prop.db");
            // The file is deleted first so the schema is created fresh in every run.
            if (File.Exists(file)) File.Delete(file);
            using (var cn = new StandInConnection { ConnectionString = "Data Source=" + file })
            {
                cn.Open();
                TestDb.CreateFromSchema(cn);
                // Dropping both property tables makes the Create methods below build them, which
                // is what their true results check.
                CDbFuncs.ExecSql(cn, "drop table tb_sys_prop");
                CDbFuncs.ExecSql(cn, "drop table tb_sys_prop_bin");
                using (var ad = new CAdapter(cn, null))
                {
                    Assert.True(CSys_prop.CreateTb_sys_prop(ad));
                    Assert.True(CSys_Prop_Bin.CreateTb_sys_prop_bin(ad));

                    CSys_prop.SetPropValue<int>(ad, "doc_len", 0, 42);
                    CSys_prop.SetPropValue<DateTime>(ad, "go_live", DateTime.MinValue, new DateTime(2024, 2, 29));
                    // Setting doc_len again overwrites the row instead of adding one, so the table
                    // holds 2 rows: doc_len and go_live.
                    CSys_prop.SetPropValue<int>(ad, "doc_len", 0, 43);
                    Assert.Equal(43, CSys_prop.GetPropValue<int>(ad, "doc_len", 0));
                    Assert.Equal(new DateTime(2024, 2, 29), CSys_prop.GetPropValue<DateTime>(ad, "go_live", DateTime.MinValue));
                    Assert.Equal(7, CSys_prop.GetPropValue<int>(ad, "missing", 7));
                    Assert.Equal(2, ad.GetCount("tb_sys_prop"));
                    // A system-level save leaves another organisation's row of the same name alone.
                    ad.Insert(new CSys_prop { org_id = 5, prop_group = CSys_prop.PROP_GROUP_SYSTEM, prop_name = "FMT", prop_value = "org 5" });
                    // The stored row for organisation 5 is named "FMT" and this call uses "fmt".
                    // Reading back "system" and still counting one org 5 row shows the save
                    // touched only the system-level entry.
                    CSys_prop.SetPropValue<string>(ad, "fmt", "", "system");
                    Assert.Equal("system", CSys_prop.GetPropValue<string>(ad, "fmt", ""));
                    Assert.Equal(1, ad.GetCount("tb_sys_prop", "org_id=5"));

                    // The bytes include 0 and 255 to check the full byte range round-trips. The
                    // shorter second value must replace the first one completely.
                    CSys_Prop_Bin.SetPropValue(ad, "logo", new byte[] { 1, 2, 0, 255 });
                    Assert.Equal(new byte[] { 1, 2, 0, 255 }, CSys_Prop_Bin.GetPropValue(ad, "logo"));
                    CSys_Prop_Bin.SetPropValue(ad, "logo", new byte[] { 9 });
                    Assert.Equal(new byte[] { 9 }, CSys_Prop_Bin.GetPropValue(ad, "logo"));
                }
            }
        }

        [Serializable]
        public class CNote
        {
            public string text { get; set; }
            public int n { get; set; }
        }

        [Fact]
        public void D11_object_file_store()
        {
            string file = Path.Combine(TestDb.Dir, NewName() + ".odb");
            var f = new CObjectFile();
            f.OpenFile(file);
            f.Insert(new CNote { text = "one", n = 1 });
            f.Insert(new CNote { text = "two", n = 2 });
            // Update and Delete choose records with a predicate over each stored entry's
            // DataObject and return whether any matched.
            Assert.True(f.Update(new CNote { text = "TWO", n = 2 }, (m, p) => ((CNote)m.DataObject).n == 2));
            Assert.True(f.Delete(typeof(CNote), (m, p) => ((CNote)m.DataObject).n == 1));
            f.CloseFile();

            // Reopening the file in a new instance shows the changes were written to disk by
            // CloseFile, not just held in memory.
            f = new CObjectFile();
            f.OpenFile(file);
            Assert.Equal("TWO", ((CNote)f.Select(typeof(CNote)).Single()).text);
            f.CloseFile();
        }

        /// <summary>
        /// Property names match the DataTable columns in D12, which is how the helpers map columns
        /// to properties.
        /// </summary>
        public class CSum
        {
            public string cust_name { get; set; }
            public decimal credit { get; set; }
            public int grade { get; set; }
        }

        [Fact]
        public void D12_table_helpers()
        {
            var t = new DataTable();
            t.Columns.Add("cust_name", typeof(string));
            t.Columns.Add("credit", typeof(decimal));
            t.Columns.Add("grade", typeof(int));
            t.Rows.Add("A", 1.5m, 2);
            t.Rows.Add("B", 2.25m, 3);

            // Sums each numeric column over all rows: credit 1.5+2.25=3.75 and grade 2+3=5.
            var sum = new CSumTable<CSum>().SumAllRecords(t);
            Assert.Equal(3.75m, sum.credit);
            Assert.Equal(5, sum.grade);

            // A meta info that the registry did not build drops the class' leading 'C'.
            Assert.Equal(CAdapterFuncs.TableNamePrefix + "Sum", new CMetaInfo(typeof(CSum)).ComposeTableName(false));

            // Keyed by the cust_name column. A missing key such as "Z" is reported by ContainsKey.
            var dict = new CTableDictionary<CSum>(t, "cust_name");
            Assert.Equal(2.25m, dict["B"].credit);
            Assert.False(dict.ContainsKey("Z"));

            // Rows.Add() appends an empty row, which ObjectToDataRow fills and ObjectFromDataRow
            // reads back.
            var row = t.Rows.Add();
            CAdapterFuncs.ObjectToDataRow(new CSum { cust_name = "Q", credit = 3m, grade = 9 }, row);
            var back = new CSum();
            CAdapterFuncs.ObjectFromDataRow(back, row);
            Assert.Equal(9, back.grade);

            var fl = new CDifferent.CFieldList();
            // Each entry pairs a property with a display label and a format. "m2" renders 4 as
            // '4.00'. Only credit differs, so cust_name is not mentioned. The first object
            // supplies the "to" value and the second the "from" value.
            fl.Add("credit", "Credit", "m2");
            fl.Add("cust_name", "Name", "");
            Assert.Equal("changing 'Credit' from '4.00' to '5.00'", CDifferent.Compare(new CSum { cust_name = "A", credit = 5m }, new CSum { cust_name = "A", credit = 4m }, fl));
        }

        [Fact]
        public void D13_document_numbers()
        {
            string code = NewName();
            using (var ad = new CAdapter())
            {
                // Prefix and number format are stored as system properties under this test's
                // random code. The suffix property is never set.
                CSys_prop.SetPropValue<string>(ad, code + "_fmt", "", "00000");
                CSys_prop.SetPropValue<string>(ad, code + "_pre", "", "INV-");
                var fmt = new CDocFormatterV2(ad);
                Assert.Equal("INV-00001", fmt.FmtDocNo2(code, code + "_pre", code + "_suf", code + "_fmt"));
                Assert.Equal("INV-00002", fmt.FmtDocNo2(code, code + "_pre", code + "_suf", code + "_fmt"));
                // Company 3 has its own counter, so it starts again at 1 while the shared counter
                // is already at 2.
                Assert.Equal("INV-00001", fmt.FmtDocNoByCo2(3, code, code + "_pre", code + "_suf", code + "_fmt"));
            }
        }
    }
}
