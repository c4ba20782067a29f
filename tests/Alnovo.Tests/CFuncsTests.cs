/*
 * Checks the CFuncs helpers and the classes built on them with one xUnit fact per theme: value
 * conversions and their fallbacks, formatting and system-date strings, string helpers, month and
 * time arithmetic, files, reflection, configuration, members that need a web request, and the
 * cache. The facts that touch the disk or the cache use a folder name or key made from a new GUID,
 * so a run does not see what an earlier run left behind.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Alnovo.Common;
using Alnovo.Web;
using Xunit;

namespace Alnovo.Tests
{
    /// <summary>
    /// CFuncs by theme, through the library's callers.
    /// </summary>
    public class CFuncsTests
    {
        /// <summary>
        /// Has an int, a string and a Guid property, so the reflection fact can test text
        /// conversion to each kind and name lookups in other letter cases.
        /// </summary>
        public class CPoint
        {
            public int x { get; set; }
            public string name { get; set; }
            public Guid uid { get; set; }
        }

        [Fact]
        public void Conversions_give_the_empty_value_for_null_or_bad_input()
        {
            Assert.Equal(0, "abc".ToInt());
            Assert.Equal(12, " 12 ".ToInt());
            // 2147483648 is one past int.MaxValue, and the conversion clamps it to int.MaxValue
            // rather than giving 0.
            Assert.Equal(int.MaxValue, "2147483648".ToInt());
            Assert.Equal(12.5m, "12.5".ToDbl());
            Assert.Equal(0L, DBNull.Value.ToLong());
            Assert.Equal("", ((object)null).ToStr());
            Assert.Equal(Guid.Empty, "not a guid".ToGuid());
            Assert.Equal(DateTime.MinValue, "".ToDate());
            // An empty string gives MinValue, but a date that does not exist throws, so only empty
            // input takes the empty-value path.
            Assert.Throws<FormatException>(() => "31-Feb-2027".ToDate());
            Assert.True("yes".ToBool() && "1".ToBool() && !"no".ToBool() && !DBNull.Value.ToBool());
            // DummyDate counts as empty just as MinValue does, and whitespace-only text is empty
            // here, though not for IsEmptyExcludeWhiteSpace on the next line.
            Assert.True(DateTime.MinValue.IsEmpty() && CFuncs.DummyDate().IsEmpty() && Guid.Empty.IsEmpty() && "  ".IsEmpty());
            Assert.False("  ".IsEmptyExcludeWhiteSpace());
            // A long 5 becomes an int 5, and DBNull gives MinValue for a DateTime but null for a
            // nullable type.
            Assert.Equal(5, CFuncs.ToSafeValue(typeof(int), 5L));
            Assert.Equal(DateTime.MinValue, CFuncs.ToSafeValue(typeof(DateTime), DBNull.Value));
            Assert.Null(CFuncs.ToSafeValue(typeof(int?), DBNull.Value));
        }

        [Fact]
        public void Formatting_and_the_system_date_round_trip()
        {
            var dt = new DateTime(2009, 12, 10, 15, 30, 45);
            Assert.Equal("20091210", dt.FmtToSysDate());
            Assert.Equal("20091210153045", dt.FmtToSysDateTime());
            // FromSysDate2 reads both the 14-digit and the 8-digit form; text of another shape,
            // such as 2009-12, gives MinValue.
            Assert.Equal(dt, dt.FmtToSysDateTime().FromSysDate2());
            Assert.Equal(dt.Date, dt.FmtToSysDate().FromSysDate2());
            Assert.Equal(DateTime.MinValue, "2009-12".FromSysDate2());
            Assert.Equal("1,234.50", 1234.5m.FmtCurrency());
            // With all three flags set, -5 shows in parentheses as (5.00) and zero as a dash.
            Assert.Equal("(5.00)", (-5m).FmtCurrency(true, true, true));
            Assert.Equal("-", 0m.FmtCurrency(true, true, true));
            Assert.Equal("12.50%", 12.5m.FmtPercentage());
            Assert.Equal("1,234", 1234.FmtInteger());
            Assert.Equal("", DateTime.MinValue.FmtDateWithLongYear());
            Assert.Equal("10-Dec-2009", dt.FmtDateWithLongYear());
        }

        [Fact]
        public void Strings_compare_ignoring_case_and_cut_from_zero()
        {
            Assert.True("AbC".IsEqual("abc"));
            Assert.True(((string)null).IsEqual(""));
            Assert.True("b".IsIn("A", "B"));
            // Mid counts from zero: position 2 in abcdef is c, and three characters from there
            // give cde.
            Assert.Equal("cde", "abcdef".Mid(2, 3));
            // The prefix is removed as many times as it repeats, so ababX loses both ab and leaves
            // X.
            Assert.Equal("X", "ababX".RemoveStringFromLeft("ab"));
            Assert.Equal("Is Not", "is not".ToProperStr());
            Assert.Equal("mid", "a[mid]b".ExtractString('[', ']'));
            // The trailing semicolon does not add an empty element.
            Assert.Equal(new[] { "sun", "mon" }, CFuncs.StrToArray("sun;mon;"));
            Assert.Equal("a;b", CFuncs.ArrayToStr(new System.Collections.ArrayList { "a", "b" }, ";"));
            Assert.Equal("{" + Guid.Empty + "}", Guid.Empty.GuidToString());
        }

        [Fact]
        public void Dates_of_month_day_and_time()
        {
            var dt = new DateTime(2024, 2, 10, 13, 5, 0);
            Assert.Equal(new DateTime(2024, 2, 1), dt.FirstDayOfMonth());
            // 2024 is a leap year, so February ends on the 29th.
            Assert.Equal(new DateTime(2024, 2, 29), dt.LastDayOfMonth());
            Assert.Equal(new DateTime(2024, 2, 10, 23, 59, 59), dt.GetDateEndOfDay());
            // 2:30 is 2 × 60 + 30 = 150 minutes.
            Assert.Equal(150, new CTime("2:30").TotalMinutes);
            Assert.Equal("14:05", CFuncs.ToTime("14", "05").ToTimeString());
            // Only the time is read, so 9:05 PM gives 21:05 on the year-1 date.
            Assert.Equal(new DateTime(1, 1, 1, 21, 5, 0), "9:05 PM".FromTimeString());
            // A period id is year × 100 + month, so March 2024 gives 202403.
            Assert.Equal(202403, CPeriod.ToPeriodId(new DateTime(2024, 3, 9)));
        }

        [Fact]
        public void Files_and_folders()
        {
            string dir = Path.Combine(TestDb.Dir, "files_" + Guid.NewGuid().ToString("N"));
            Assert.False(CFuncs.IsFolderExists(dir));
            CFuncs.CreateFolder(dir);
            string file = Path.Combine(dir, "a.png");
            CFuncs.BytesToFile(new byte[] { 1, 2 }, file);
            Assert.True(file.IsFileExists());
            Assert.Equal(".png", CFuncs.GetFileExt(file));
            Assert.Equal("a", CFuncs.GetFileName(file, true));
            string moved = Path.Combine(dir, "b.png");
            CFuncs.BytesToFile(new byte[] { 9 }, moved);
            // The move replaces the existing one-byte b.png with a.png's two bytes. The source is
            // gone afterwards, so reading it gives null and its modification time gives MinValue.
            CFuncs.MoveFile(file, moved);
            Assert.Equal(new byte[] { 1, 2 }, CFuncs.FileToBytes(moved));
            Assert.Null(CFuncs.ReadFromFile_bytes(file));
            Assert.Equal(DateTime.MinValue, CFuncs.GetFileModificationTime(file));
            Assert.EndsWith(Path.DirectorySeparatorChar.ToString(), CFuncs.GetAppDir());
        }

        [Fact]
        public void Reflection_copies_and_sets_properties_by_name()
        {
            var p = new CPoint { x = 1, name = "a", uid = Guid.NewGuid() };
            var q = new CPoint();
            // The listed names are skipped and are matched ignoring case: NAME leaves name null,
            // while x is still copied.
            p.CopyTo(q, new[] { "NAME" });
            Assert.Equal(1, q.x);
            Assert.Null(q.name);
            // The text 42 is converted to the int property, and X finds x because names match
            // ignoring case.
            q._SetPropValue("x", "42");
            Assert.Equal(42, q._GetPropValue("X"));
            // Text that is not a GUID leaves Guid.Empty instead of throwing.
            q.Class_SetPropValue(typeof(CPoint).GetProperty("uid"), "bad", false);
            Assert.Equal(Guid.Empty, q.uid);
            Assert.True(q.Class_HasProperty("Name"));
        }

        [Fact]
        public void Config_reads_app_settings_and_a_dlls_own_config()
        {
            // The expected values come from the test project's app settings, and a missing key
            // reads as an empty string.
            Assert.Equal("alnovo", CFuncs.ReadConfig("default_conn_str_name"));
            Assert.Equal("", CFuncs.ReadConfig("no_such_key"));
            Assert.Equal(7, new CConfigItem<int>("no_such_key", 7).Value);
            var cf = new CConfigFile();
            // Load(this) finds the config file of the test assembly, while a path that does not
            // exist makes Load return false.
            Assert.True(cf.Load(this));
            Assert.Equal("yyyy-MM-dd", cf.ReadConfig("sql_date_format_string"));
            Assert.False(cf.Load(Path.Combine(TestDb.Dir, "missing.config")));
        }

        [Fact]
        public void Request_members_are_empty_outside_a_request()
        {
            // A unit test has no HttpContext, so the page and user lookups give null, session and
            // query values give their empty value, and GetPgSessParam returns its argument
            // unchanged.
            Assert.Null(CFuncs.GetCurrentPage());
            Assert.False(JsFunctionLib.HasScriptManager());
            Assert.Equal("", CFuncs.SessParamToStr("x"));
            Assert.Equal(0, CFuncs.QueryStringToInt("id"));
            Assert.Null(CFuncs.GetCurrentUserObjByIUser());
            Assert.Equal("", CFuncs.GetCurrentUid());
            Assert.Equal("x", CFuncs.GetPgSessParam("x"));
        }

        [Fact]
        public void Cache_get_or_add_calls_the_maker_once()
        {
            // A new key on each run keeps cache entries from earlier runs from answering.
            string key = "k" + Guid.NewGuid();
            int calls = 0;
            Func<object> make = () => { calls++; return "v" + calls; };
            Assert.Equal("v1", CFuncs.Cache_GetItem(key, make));
            // The second read returns the cached v1 instead of calling the maker again, which
            // would give v2.
            Assert.Equal("v1", CFuncs.Cache_GetItem(key, make));
            Assert.Equal(1, calls);
            // The same key gives the same lock object instance on every call.
            Assert.Same(CFuncs.Cache_GetLockObject(key), CFuncs.Cache_GetLockObject(key));
            CFuncs.Cache_RemoveItem(key);
            // Once the item is removed, a read without a maker gives null.
            Assert.Null(CFuncs.Cache_GetItem(key));
        }
    }
}
