/*
 * Exercises the general helpers one area per test: config file editing, static and instance
 * caches, lock-guarded calls, date periods, rounding and regression, serializers, running external
 * programs, a connection-status timer, byte buffers and flag enums, and permission letters and
 * module paths. Tests that write files get unique names under TestDb.Dir through TempFile. Tests
 * that use process-wide caches or application variables key them with a fresh Guid, so they do not
 * collide with other tests or runs. CPt and EFlag are the small sample types the helpers run
 * against.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Alnovo.Common;
using Alnovo.Financial;
using Alnovo.Generic;
using Alnovo.Reflection;
using Alnovo.Security;
using Alnovo.Statistics;
using Alnovo.Xml;
using Xunit;

namespace Alnovo.Tests
{
    /// <summary>
    /// The common helpers, jobs C1-C10.
    /// </summary>
    public class CommonTests
    {
        /// <summary>
        /// Marked serializable so the binary serializer in C6 can write it; the caches and the
        /// property dictionary use the same type.
        /// </summary>
        [Serializable]
        public class CPt
        {
            public int X { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// The values are distinct powers of two, so A|C keeps both bits and Exclude or Contains
        /// can test C on its own.
        /// </summary>
        [Flags]
        public enum EFlag { None = 0, A = 1, B = 2, C = 4 }

        /// <summary>
        /// A Guid in N format is 32 hex digits with no dashes, so each call gives a new file name
        /// in the shared test folder.
        /// </summary>
        private static string TempFile(string ext) { return Path.Combine(TestDb.Dir, Guid.NewGuid().ToString("N") + ext); }

        [Fact]
        public void C2_config_file_is_edited_saved_and_read_back()
        {
            string file = TempFile(".config");
            File.WriteAllText(file, "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"a\" value=\"1\"/></appSettings>"
                + "<connectionStrings><add name=\"x\" connectionString=\"Data Source=old;Initial Catalog=db\" providerName=\"p\"/></connectionStrings></configuration>");
            var cx = new CConfigXml(file);
            // B is new and a already exists, but the reads below use the other case, so key lookup
            // must ignore case and setting a must replace its value.
            cx.AppSettings2["B"] = "two";
            cx.AppSettings2["a"] = "uno";
            cx.ChangeAllDataSource("newsrv");
            cx.Save();

            // A second instance loads from disk, so these asserts pass only if Save wrote the
            // edits.
            var read = new CConfigXml(file);
            Assert.Equal("uno", read.AppSettings2["A"]);
            Assert.Equal("two", read.AppSettings2["b"]);
            Assert.Equal("newsrv", read.ConnectionStrings[0].GetDataSource());
        }

        [Fact]
        public void C3_caches_keep_and_expire_by_table_name()
        {
            // A fresh table name keeps this test's entries in the process-wide caches apart from
            // any other test's.
            string tb = "tb_" + Guid.NewGuid().ToString("N");
            CCacheNameList.Add("v1", 5, tb, CCacheNameList.CacheObjectType.DATA_LIST, 1);
            // Adding the same table, type and key again keeps the first value, as the v1 assert
            // shows.
            CCacheNameList.Add("v2", 5, tb, CCacheNameList.CacheObjectType.DATA_LIST, 1);
            Assert.Equal("v1", CCacheNameList.GetCache(tb, CCacheNameList.CacheObjectType.DATA_LIST, 1));
            CCacheNameList.Add("t", 5, tb, CCacheNameList.CacheObjectType.DATA_TABLE, 1);
            // Expiring by table name drops the DATA_LIST entry but leaves the DATA_TABLE entry of
            // the same table.
            CCacheNameList.ExpireObjectList(tb);
            Assert.Null(CCacheNameList.GetCache(tb, CCacheNameList.CacheObjectType.DATA_LIST, 1));
            Assert.Equal("t", CCacheNameList.GetCache(tb, CCacheNameList.CacheObjectType.DATA_TABLE, 1));

            CCache<CPt>.Add(new CPt { X = 3 });
            Assert.Equal(3, CCache<CPt>.GetObject().X);
            CCache<CPt>.Expired();
            Assert.Null(CCache<CPt>.GetObject());

            var sc = new CSimpleCache<CPt>("pt" + tb);
            sc.Add(new CPt { X = 4 });
            Assert.Equal(4, sc.GetFromCache().X);

            CAppVar.SetAppVar(tb, 5);
            Assert.Equal(5, CAppVar.GetAppVar(tb));
            var session = new CAppSession();
            session["a"] = 1;
            Assert.Equal(1, session["a"]);
            var cache = new CAppCache();
            cache.Add("k", 2);
            // RemoveAt(0) removes by position, and k is the only entry; the indexer then gives
            // null for the missing key.
            cache.RemoveAt(0);
            Assert.Null(cache["k"]);
        }

        [Fact]
        public void C3_a_lock_that_stays_taken_is_given_up_after_the_retries()
        {
            // The holder thread takes the lock and keeps it until release is set, so InvokeSafely
            // cannot acquire it.
            var lock_obj = new object();
            var taken = new ManualResetEvent(false);
            var release = new ManualResetEvent(false);
            var holder = new Thread(() => { lock (lock_obj) { taken.Set(); release.WaitOne(); } });
            holder.Start();
            taken.WaitOne();
            bool ran = false;
            // Run on its own thread so a hang shows up as a failed Join instead of blocking the
            // test.
            var t = new Thread(() => CAppVar.InvokeSafely(lock_obj, () => ran = true));
            t.Start();
            bool finished = t.Join(10000);
            // The holder is released and joined before the asserts, so a failing assert does not
            // leave it blocked.
            release.Set();
            holder.Join();
            Assert.True(finished);
            Assert.False(ran);
        }

        [Fact]
        public void C4_periods_and_days()
        {
            var last_month = CPeriodFunction.GetLastMonth().Single();
            Assert.Equal(1, last_month.StartDate.Day);
            // Last month ends the day before the first of the following month; for example, a
            // start of 1 Feb 2024 gives an end of 29 Feb 2024.
            Assert.Equal(last_month.StartDate.AddMonths(1).AddDays(-1), last_month.EndDate);
            Assert.Equal(DateTime.Today.AddMonths(-1).Month, last_month.StartDate.Month);
            var week = CPeriodFunction.GetThisWeek().Single();
            Assert.Equal(DayOfWeek.Monday, week.StartDate.DayOfWeek);
            Assert.StartsWith("This week (" + week.StartDate.ToString("d-MMM") + "-", week.Description);
            Assert.Equal(12, new CPeriod().GetMonth().Rows.Count);
            Assert.Equal("1-Jan-24 - 31-Jan-24", CDateRange.Format(new DateTime(2024, 1, 1), new DateTime(2024, 1, 31)));
            // 9 Mar 2024 is a Saturday, so the next Monday is 11 Mar.
            Assert.Equal(new DateTime(2024, 3, 11), new DateTime(2024, 3, 9).MoveToNextWeekday(DayOfWeek.Monday));
            // The layout for 5 Feb 2024 counts the 29 days of that leap-year February.
            Assert.Equal(29, new CalendarLayout(new DateTime(2024, 2, 5)).day_count);
        }

        [Fact]
        public void C5_numbers_and_regression()
        {
            // Rounding up goes to the next 0.01 even for 2.341, and rounding down cuts 2.349 to
            // 2.34.
            Assert.Equal(2.35m, CRounding.Round(2.346m, CRounding.RoundingEnum.Rounding_up_to_nearest_0_01));
            Assert.Equal(2.35m, CRounding.Round(2.341m, CRounding.RoundingEnum.Rounding_up_to_nearest_0_01));
            Assert.Equal(2.34m, CRounding.Round(2.349m, CRounding.RoundingEnum.Rounding_down_to_nearest_0_01));
            // The local amount is amount times rate: 10 × 7.8 = 78.
            Assert.Equal(78m, CCurrency.CalcLocalAmt(10m, 7.8m));
            Assert.Equal(15m, CExtraCharges.Calculate(100m, 10m, 5m));

            // The three points lie exactly on y = 3x - 2, so the fit gives slope 3, intercept -2,
            // and 3·4 - 2 = 10 at x = 4.
            var rf = new CRegressionFunction();
            rf.Add(new CRegressionFunction.Data(1, 1));
            rf.Add(new CRegressionFunction.Data(2, 4));
            rf.Add(new CRegressionFunction.Data(3, 7));
            Assert.Equal(3m, rf.GetSlope());
            Assert.Equal(-2m, rf.GetIntercept());
            Assert.Equal(10m, rf.CalculateY(4));
            Assert.Equal("y = -2 + 3x", rf.ToString());
        }

        [Fact]
        public void C6_serializers_round_trip_and_properties_take_safe_values()
        {
            string file = TempFile(".bin");
            // The file is written twice, and the read returns r, so the second Serialize replaces
            // the first content.
            CSerializer<CPt>.Serialize(file, new CPt { X = 7, Name = "p" });
            Assert.Equal("p", CSerializer<CPt>.Deserialize(file).Name);
            CSerializer<CPt>.Serialize(file, new CPt { X = 9, Name = "r" });
            Assert.Equal("r", CSerializer<CPt>.Deserialize(file).Name);
            using (var xs = new CXmlSerializer<CPt>())
            {
                Assert.Equal(8, xs.FromString(xs.ToString(new CPt { X = 8, Name = "q" })).X);
            }
            var pd = new CPropertyInfoDictionary(new CPt());
            // The string 12 is converted to the int type of X before it is set.
            pd.SetValue("X", "12");
            Assert.Equal(12, pd.GetValue("X"));
        }

        [Fact]
        public void C7_runs_a_program_and_reports_a_missing_one()
        {
            var cl = new CCmdLineProcessing();
            string file = TempFile(".txt");
            Assert.Equal(CCmdLineProcessing._c_cmdline_process_completed, cl.ExecuteComdLine("/bin/touch", file));
            Assert.True(File.Exists(file));
            // A program that does not exist gives the failure code and leaves the exception in
            // LastException.
            Assert.Equal(CCmdLineProcessing._c_file_execute_fail, cl.ExecuteComdLine("/bin/no_such_program"));
            Assert.NotNull(cl.LastException);
            Assert.Equal(CCmdLineProcessing._c_cmdline_empty, cl.ExecuteComdLine(""));
        }

        [Fact]
        public void C8_connection_status_goes_offline_after_silence()
        {
            // Only one ReceivedData call is made, so the status must fall to OFFLINE from silence
            // alone.
            var cs = new CConnectionStatus { Interval = 20, Offline_counter = 3 };
            var seen = new List<CConnectionStatus.ConnectionStatusEnum>();
            var offline = new ManualResetEvent(false);
            // The handler may be raised on another thread, so seen is locked both here and when it
            // is read after Stop.
            cs.OnUpdateConnectionStatus += s => { lock (seen) seen.Add(s); if (s == CConnectionStatus.ConnectionStatusEnum.OFFLINE) offline.Set(); };
            cs.Start();
            cs.ReceivedData();
            Assert.True(offline.WaitOne(5000));
            cs.Stop();
            lock (seen)
            {
                // UNKNOWN comes on start, ONLINE after ReceivedData, then OFFLINE; Take(3) ignores
                // any later events.
                Assert.Equal(new[] { CConnectionStatus.ConnectionStatusEnum.UNKNOWN, CConnectionStatus.ConnectionStatusEnum.ONLINE, CConnectionStatus.ConnectionStatusEnum.OFFLINE },
                    seen.Take(3).ToArray());
            }
        }

        [Fact]
        public void C9_buffers_flags_and_lists()
        {
            var ba = ByteArrayPool.GetSpace();
            // TotalInUse is read after GetSpace, so it already counts ba, and returning ba lowers
            // it by one.
            int in_use = ByteArrayPool.TotalInUse;
            ByteArrayPool.ReturnSpace(ba);
            Assert.Equal(in_use - 1, ByteArrayPool.TotalInUse);

            var e = new CEnum<EFlag>();
            // Include ORs the flags, Exclude clears the given bits (A|C without C leaves A), and
            // Contains tests whether the second flag is set in the first.
            Assert.Equal(EFlag.A | EFlag.B, e.Include(EFlag.A, EFlag.A | EFlag.B));
            Assert.Equal(EFlag.A, e.Exclude(EFlag.A | EFlag.C, EFlag.C));
            Assert.True(e.Contains(EFlag.A | EFlag.C, EFlag.C));
            Assert.Equal(1, ListHelper<CPt>.GetFirstItem(new List<CPt> { new CPt { X = 1 } }).X);
        }

        [Fact]
        public void C10_permissions_and_module_paths()
        {
            Assert.Equal(CPermission.VIEW, CPermission.TranslateAxn("l"));
            Assert.Equal(CPermission.INSERT | CPermission.UPDATE, CPermission.TranslateAxn("s"));
            Assert.Equal(CPermission.EXECUTE, CPermission.TranslateAxn("x"));
            var ml = new CModuleConfigList { new CModuleConfig(3, "~/m3") };
            Assert.Equal("~/m3", ml.GetModulePath(3));
            // An id with no configured module gives an empty string.
            Assert.Equal("", ml.GetModulePath(4));
        }
    }
}
