/*
 * Gives callers extension-method syntax (value.Method()) for formatting, conversion, emptiness
 * checks, comparisons, list and string helpers, Web Forms shortcuts and image resizing. Many
 * methods forward their arguments unchanged to the static CFuncs class, so their results depend on
 * CFuncs. The rest work on their arguments alone, using the current culture where they format or
 * lower-case text. The class has no fields, so calls can come in any order. Many overloads differ
 * only by receiver type, and C# picks one by compile-time type: a decimal variable calls
 * FmtCurrency(decimal), while the same value typed as object calls FmtCurrency(object).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Alnovo.Common
{
    /// <summary>
    /// Extension methods must sit in a non-generic static class, and callers see them only with the
    /// Alnovo.Common namespace imported.
    /// </summary>
    public static class CFuncsExtension
    {
        /// <summary>
        /// The object receiver is passed to CFuncs as-is, so a DateTime sent this way is boxed and
        /// handled by CFuncs.FmtDate, not by any DateTime overload in this class.
        /// </summary>
        public static string FmtDate(this object obj) { string s = CFuncs.FmtDate(obj); return s; }
        public static string FmtDateWithLongYear(this object obj) { return CFuncs.FmtDateWithLongYear(obj); }
        
        /// <summary>
        /// Returns an empty string for a date that IsEmpty(DateTime) rejects, and otherwise formats
        /// with CFuncs.DateWithLongYearFmt under the current culture. The object overload above
        /// goes to CFuncs instead, so a DateTime variable and the same value typed as object take
        /// different paths.
        /// </summary>
        public static string FmtDateWithLongYear(this DateTime obj)
        {
            string s;
            if (IsEmpty(obj))
            {
                s = string.Empty;
            }
            else
            {
                s = obj.ToString(CFuncs.DateWithLongYearFmt);
            }
            return s;
        }
        /// <summary>
        /// Same empty check as FmtDateWithLongYear, with the CFuncs.DateWithoutYearFmt pattern.
        /// </summary>
        public static string FmtDateWithoutYear(this DateTime obj) 
        {
            string s;
            if (IsEmpty(obj))
            {
                s = string.Empty;
            }
            else
            {
                s = obj.ToString(CFuncs.DateWithoutYearFmt);
            }
            return s;
        }

        /// <summary>
        /// Unlike the two methods above, this one has no empty check, so an empty date still gives
        /// month and year text. MMM is the current culture's abbreviated month name, so under an
        /// English culture a March date gives "Mar" followed by its four-digit year.
        /// </summary>
        public static string FmtMonthWithYear(this DateTime obj)
        {
            string s;
            s = obj.ToString("MMM yyyy");
            return s;
        }
        public static string FmtMonth(this DateTime obj)
        {
            string s;
            s = obj.ToString("MMM");
            return s;
        }
        public static string FmtDateTime(this object obj) { string s = CFuncs.FmtDateTime(obj); return s; }
        public static string FmtDateTimeWithMs(this object obj) { return CFuncs.FmtDateTimeWithMs(obj); }

        public static string FmtDateTime_proper(this object obj) { string s = CFuncs.FmtDateTime_proper(obj); return s; }
        public static string FmtDateTime_proper(this object obj, bool bInclude_time) { string s = CFuncs.FmtDateTime_proper(obj, bInclude_time); return s; }
        
        public static string FmtDateTimeWithMs(this DateTime dt) { string s = CFuncs.FmtDateTimeWithMs(dt); return s; }
        
        /// <summary>
        /// The one-argument form passes string.Empty as null_text to the same CFuncs call.
        /// </summary>
        public static string FmtDateTimeShort_proper(this DateTime dt){ return CFuncs.FmtDateTimeShort_proper(dt, string.Empty); }
        public static string FmtDateTimeShort_proper(this DateTime dt, string null_text) { return CFuncs.FmtDateTimeShort_proper(dt, null_text); }
        
        public static string FmtBool(this bool b) { string s = CFuncs.FmtBool(b); return s; }
        /// <summary>
        /// An extension receiver accepts only identity, reference or boxing conversions, never
        /// numeric ones. So an int or double calling FmtCurrency binds to the object overload
        /// through boxing, not to this decimal overload.
        /// </summary>
        public static string FmtCurrency(this decimal d) { string s = CFuncs.FmtCurrency(d); return s; }
        public static string FmtCurrency(this object obj) { string s = CFuncs.FmtCurrency(obj); return s; }

        /// <summary>
        /// The three flags reach CFuncs.FmtCurrency unchanged and in the same order.
        /// </summary>
        public static string FmtCurrency(this decimal d, bool negative_to_bracket, bool zero_to_dash, bool with_thousand_separator) { string s = CFuncs.FmtCurrency(d, negative_to_bracket, zero_to_dash, with_thousand_separator); return s; }
        public static string FmtInteger(this int i) { return CFuncs.FmtInteger(i); }
        public static string FmtInteger(this object i) { return CFuncs.FmtInteger(i); }
        public static string FmtToDecimalPoint(this object obj, int no_of_decimal) { return CFuncs.FmtToDecimalPoint(obj, no_of_decimal); }
        /// <summary>
        /// FmtToSysDate asks for neither time part, and FmtToSysDateTime asks for both
        /// hours-minutes and seconds. Both go through the three-argument overload below.
        /// </summary>
        public static string FmtToSysDate(this DateTime dt) { return FmtToSysDate(dt, false, false); }
        public static string FmtToSysDateTime(this DateTime dt) { return FmtToSysDate(dt, true, true); }
        public static string FmtToSysDate(this DateTime dt, bool bInclude_hours_minutes, bool bInclude_seconds) { string s = CFuncs.FmtToSysDate(dt, bInclude_hours_minutes, bInclude_seconds); return s; }
        public static DateTime FromSysDate2(this object obj) { DateTime d = CFuncs.FromSysDate2(obj); return d; }
        public static DateTime FromTimeString(this string hhmmAMPM) { return CFuncs.FromTimeString(hhmmAMPM); }
        public static DateTime GetDateEndOfDay(this DateTime dt) { return CFuncs.GetDateEndOfDay(dt); }
        public static DateTime GetDateBeginOfDay(this DateTime dt) { return CFuncs.GetDateBeginOfDay(dt); }
        public static DateTime GetStartDate(this DateTime dt) { return CFuncs.GetStartDate(dt); }
        /// <summary>
        /// FirstDayOfMonth and LastDayOfMonth make exactly the same calls as GetStartDate and
        /// GetEndDate, so a change to either CFuncs method changes both names.
        /// </summary>
        public static DateTime FirstDayOfMonth(this DateTime dt) { return CFuncs.GetStartDate(dt); }
        public static DateTime GetEndDate(this DateTime dt) { return CFuncs.GetEndDate(dt); }
        public static DateTime LastDayOfMonth(this DateTime dt) { return CFuncs.GetEndDate(dt); }

        public static string FmtPercentage(this decimal d) { return CFuncs.FmtPercentage(d); }
        public static string FmtPercentage(this object obj, bool bShow_pct_symbol) { return CFuncs.FmtPercentage(obj, bShow_pct_symbol); }
        public static string FmtPercentage(this decimal d, bool bShow_pct_symbol) { return CFuncs.FmtPercentage(d, bShow_pct_symbol); }
        public static string FmtPercentage(this decimal d, bool bShow_pct_symbol, bool show_dash_when_zero ) { return CFuncs.FmtPercentage(d, bShow_pct_symbol, show_dash_when_zero); }
        public static string FmtPercentage(this object obj) { return CFuncs.FmtPercentage(obj); }
        public static bool ToBool(this object obj) { return CFuncs.ToBool(obj); }
        public static bool ToBool(this string str) { return CFuncs.ToBool(str); }
        /// <summary>
        /// Any nonzero value is true, negatives included: -1 gives true and 0 gives false.
        /// IsTrue(int) below follows the same rule.
        /// </summary>
        public static bool ToBool(this int i)
        {
            if (i == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        public static int BoolToInt(this bool b) { return CFuncs.BoolToInt(b); }
        public static string FmtToYesNo(this bool b) { return CFuncs.FmtToYesNo(b); }
        /// <summary>
        /// IsFalse on object is just the negation of the same CFuncs.ToBool call that IsTrue makes.
        /// </summary>
        public static bool IsTrue(this object obj) { bool b = CFuncs.ToBool(obj); return b; }
        public static bool IsFalse(this object obj) { bool b = CFuncs.ToBool(obj); return !b; }
        
        public static bool IsTrue(this bool b) { return b; }
        public static bool IsFalse(this bool b) { return !b; }

        /// <summary>
        /// Zero is false and every other value is true, as in ToBool(int).
        /// </summary>
        public static bool IsTrue(this int i) { return i != 0; }
        public static bool IsFalse(this int i) { return i == 0; }

        public static DateTime ToDate(this object obj) { return CFuncs.ToDate(obj); }
        /// <summary>
        /// SpecifyKind relabels Kind as Utc without shifting the clock value. A local 09:00 stays
        /// 09:00 and is then read as 09:00 UTC by anything that honours Kind.
        /// </summary>
        public static DateTime ToDateForJsonUpload(this object obj) { 
            return DateTime.SpecifyKind(CFuncs.ToDate(obj), DateTimeKind.Utc);
        }
        public static decimal ToDbl(this object obj) { return CFuncs.ToDbl(obj); }
        public static decimal ToDecimal(this object obj) { return CFuncs.ToDbl(obj); }
        public static double ToDouble(this object obj) { return CFuncs.ToDouble(obj); }
        public static Guid ToGuid(this object guid) { return CFuncs.ToGuid(guid); }
        public static Guid ToGuid(this string guid_str) { return CFuncs.ToGuid(guid_str); }
        /// <summary>
        /// A string counts as a Guid when CFuncs.ToGuid turns it into a Guid that IsNotEmpty(Guid)
        /// accepts. The answer for text that does not parse therefore depends on what ToGuid
        /// returns for it.
        /// </summary>
        public static bool IsGuid(this string guid_str) { return IsNotEmpty(CFuncs.ToGuid(guid_str)); }
        
        public static int ToInt(this object obj) { return CFuncs.ToInt(obj); }
        public static int ToInt(this bool obj) { return CFuncs.BoolToInt(obj); }
        public static long ToLong(this object obj) { return CFuncs.ToLong(obj); }
        public static string ToStr(this object obj) { return CFuncs.ToStr(obj); }
        public static string ToNullStr(this object obj) { return CFuncs.ToNullStr(obj); }
        public static DateTime ToTime(this string s) { return CFuncs.ToTime(s); }
        public static string ToTimeString(this DateTime dt) { return CFuncs.ToTimeString(dt); }
        public static DateTime ToTime(this DateTime dt) { return CFuncs.ToTime(dt); }
        /// <summary>
        /// Built from the year alone, so the result is midnight with Kind Unspecified, whatever
        /// time and Kind dt carried.
        /// </summary>
        public static DateTime YearStart(this DateTime dt) {
            return new DateTime(dt.Year, 1, 1);
        }
        /// <summary>
        /// Returns midnight at the start of 31 December, not the last moment of the year. An
        /// IsBetween test against YearStart and YearEnd therefore excludes times later on that day
        /// unless the upper bound goes through GetDateEndOfDay.
        /// </summary>
        public static DateTime YearEnd(this DateTime dt)
        {
            return new DateTime(dt.Year, 12, 31);
        }
        public static int GetAge(this DateTime dt) { int iAge = CFuncs.GetAge(dt); return iAge; }


        /// <summary>
        /// Instance methods win over extensions. On a framework where StringBuilder has its own
        /// Clear, sb.Clear() binds to that instance method, and this one is reached only as
        /// CFuncsExtension.Clear(sb).
        /// </summary>
        public static void Clear(this StringBuilder sb) 
        {
            // A null builder returns here and is never passed to CFuncs.
            if (sb == null) return;
            CFuncs.EmptyStringBuilder(sb);
        }

        /// <summary>
        /// Each word starts with a capital: "is not" gives "Is Not".
        /// </summary>
        public static string ToProperStr(this string str) { return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(CFuncs.ToStr(str).ToLower()); }
        public static string FmtTimeSpan(this TimeSpan ts) { return CFuncs.FmtTimeSpan(ts); }
        public static bool IsFileExists(this string file_name) { return CFuncs.IsFileExists(file_name); }
        public static string Right(this string str, int iLength) { return CFuncs.Right(str, iLength); }
        public static string Left(this string str, int iLength) { return CFuncs.Left(str, iLength); }
        /// <summary>
        /// Makes the same CFuncs.Left call as Left, under a different name.
        /// </summary>
        public static string MaxLengthOf(this string str, int iLength) { return CFuncs.Left(str, iLength); }
        public static string Mid(this string str, int iStart) { return CFuncs.Mid(str, iStart); }
        public static string Mid(this string str, int iStart, int iLen) { return CFuncs.Mid(str, iStart, iLen); }
        public static void EmptyStringBuilder(this StringBuilder sb) { CFuncs.EmptyStringBuilder(sb); }

        /// <summary>
        /// Appends no_of_item newly constructed elements and returns the same list so calls can be
        /// chained. The assert fires only in debug builds; in a release build a count of zero or
        /// less adds nothing.
        /// </summary>
        public static List<T> CreateItem<T>(this List<T> list, int no_of_item) where T : class, new()
        {
            Debug.Assert(no_of_item > 0);
            for (int i = 0; i < no_of_item; i++)
            {
                T e = new T();
                list.Add(e);
            }
            return list;
        }

        /// <summary>
        /// Returns the element it just appended so the caller can fill it in place; the list holds
        /// that same reference.
        /// </summary>
        public static T Add<T>(this List<T> list) where T : class, new()
        {
            T e = new T();
            list.Add(e);
            return e;
        }

        /// <summary>
        /// Changes elements in place. Each element for which where_proc returns true is passed to
        /// update_proc, in list order. update_proc must not add to or remove from the list, because
        /// List&lt;T&gt; throws InvalidOperationException when it changes during a foreach.
        /// </summary>
        public static void Update<T>(this List<T> list, Action<T> update_proc, Func<T, bool> where_proc)
        {
            foreach (T t in list)
            {
                if (where_proc(t))
                {
                    update_proc(t);
                }
            }
        }


        /// <summary>
        /// Keeps each item of list1 that predicate pairs with at least one element of list2, in
        /// list1 order and with duplicates kept. Each item scans list2 again, so the work grows
        /// with the product of the two counts. Example: list1 [1,2,3], list2 ["2","3"] and the
        /// predicate (a,b) =&gt; a.ToString() == b give [2,3].
        /// </summary>
        public static List<T> In<T, T2>(this List<T> list1, List<T2> list2, Func<T, T2, bool> predicate) 
        {
            List<T> list = new List<T>();
            // A null or empty list2 matches nothing, so a new empty list is returned.
            if (list2 == null || list2.Count == 0)
            {
                return list;
            }

            foreach (T item in list1)
            {
                if (list2.Where((T2 n) => predicate(item, n)).Count() > 0)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// The opposite of In: keeps the list1 items that predicate pairs with no element of list2.
        /// </summary>
        public static List<T> NotIn<T, T2>(this List<T> list1, List<T2> list2, Func<T, T2, bool> predicate)
        {
            List<T> list = new List<T>();
            // With nothing to exclude, list1 itself is returned, not a copy, so changes to the
            // result also change list1. Every other path returns a new list.
            if (list2 == null || list2.Count == 0)
            {
                return list1;
            }
            foreach (T item in list1)
            {
                if (list2.Where((T2 n) => predicate(item, n)).Count() == 0)
                {
                    list.Add(item);
                }
            }
            return list;
        }



        

        /// <summary>
        /// Passes a null callback, so each item becomes text through ToStr.
        /// </summary>
        public static string ConcateItem<T>(this List<T> list)
        {
            return ConcateItem(list, null);
        }

        /// <summary>
        /// Joins items as readable prose: ", " between items and " &amp; " before the last one.
        /// Example: [a, b, c] gives "a, b &amp; c", [a, b] gives "a &amp; b", and [a] gives "a".
        /// When IsNotEmpty rejects the list, the result is an empty string.
        /// </summary>
        public static string ConcateItem<T>(this List<T> list, Func<T, string> get_item_value_callback )
        {
            StringBuilder sb = new StringBuilder(100);
            if( IsNotEmpty(list))
            {
                string value;
                int max = list.Count;
                int i;
                for (i = 0; i <  max; i++)
                {
                    // A separator is written before every item except the first. i + 1 == max
                    // marks the final item, which gets " & " instead of ", ".
                    if( i > 0 ) {
                        if (i + 1 == max) {
                            sb.Append(" & ");
                        } else {
                            sb.Append(", ");
                        }
                    }

                    if (get_item_value_callback != null)
                    {
                        value = get_item_value_callback(list[i]);
                    }
                    else
                    {
                        value = list[i].ToStr();
                    }
                    sb.Append(value);
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Guid.ToString() with no format gives the hyphenated form. The Replace calls then remove
        /// any braces, so the result is never wrapped in them.
        /// </summary>
        public static string GuidToStr(this Guid g)
        {
            string s= g.ToString();
            return s.Replace("{", "").Replace("}", "");
        }
        /// <summary>
        /// with_prefix defaults to true and routes to CFuncs.GuidToString; false gives the
        /// brace-free text from GuidToStr.
        /// </summary>
        public static string GuidToString(this Guid g, bool with_prefix=true)
        {
            if (with_prefix)
            {
                return CFuncs.GuidToString(g);
            }
            else
            {
                return g.GuidToStr();
            }
        }
        /// <summary>
        /// Appends s2 only when the last s2.Length characters of s differ from s2 under IsNotEqual.
        /// Example: "dir" with "/" gives "dir/", and "dir/" is returned unchanged.
        /// </summary>
        public static string AppendIfNotEndWith(this string s, string s2)
        {
            if( IsNotEqual(s.Right(s2.Length), s2))
            {
                s+= s2;
            }
            return s;
        }
        /// <summary>
        /// Runs as a loop, so every trailing repeat is removed, not just one: "x;;" with ";" gives
        /// "x".
        /// </summary>
        public static string RemoveStringFromRight(this string str, string str_to_remove)
        {
            while (IsEqual(str.Right(str_to_remove.Length) , str_to_remove))
            {
                str = CFuncs.Left(str, str.Length - str_to_remove.Length);
            }
            return str;
        }
        /// <summary>
        /// The same loop from the left, cutting str_to_remove.Length characters on each pass
        /// through Mid.
        /// </summary>
        public static string RemoveStringFromLeft(this string str, string str_to_remove)
        {
            while (IsEqual(str.Left(str_to_remove.Length), str_to_remove))
            {
                str = str.Mid(str_to_remove.Length);
            }

            return str;
        }

        public static string ExtractString(this string str, char start_char, char end_char)
        {
            return CFuncs.ExtractString(str, start_char, end_char);
        }
        public static string ExtractString(this string str, string start_char, string end_char)
        {
            return CFuncs.ExtractString(str, start_char, end_char);
        }
        /// <summary>
        /// A null str is turned into an empty string first. The separator is added only when
        /// IsNotEmpty accepts the current text, so it goes between parts: "a" and "b" with "-" give
        /// "a-b". new_str is appended as given.
        /// </summary>
        public static string AppendStringWithSeparator(this string str, string separator, string new_str)
        {
            if (IsNull(str))
            {
                str = string.Empty;
            }
            if (IsNotEmpty(str))
            {
                str += separator;
            }

            return str + new_str;
        }
        /// <summary>
        /// The comma has no space after it. C# concatenation treats a null s or s2 as empty text.
        /// </summary>
        public static string AppendStringWithCommaSeparated(this string s, string s2)
        {
            if (IsNotEmpty(s))
            {
                s += ",";
            }
            s = s + s2;
            return s;
        }
        /// <summary>
        /// The int is converted to text through ToStr before the join.
        /// </summary>
        public static string AppendStringWithCommaSeparated(this string s, int i)
        {
            return AppendStringWithCommaSeparated(s, i.ToStr());
        }

        /// <summary>
        /// Builds the same prose list as ConcateItem by calling AppendStringWithSeparator: the last
        /// element is joined with " &amp; " and the earlier ones with ", ". With IsNotEmpty
        /// rejecting an empty string, no separator goes before the first element, so ["a","b","c"]
        /// gives "a, b &amp; c".
        /// </summary>
        public static string ConcateAllString(this string[] list)
        {
            string s = string.Empty;
            for (int n = 0; n < list.Length; n++)
            {
                if (n == list.Length - 1)
                {
                    s = s.AppendStringWithSeparator(" & ", list[n]);
                }
                else
                {
                    s = s.AppendStringWithSeparator(", ", list[n]);
                }
            }
            return s;

        }

        /// <summary>
        /// Path.Combine returns path alone when path is rooted, and s is dropped.
        /// </summary>
        public static string AppendPath(this string s, string path)
        {
            return Path.Combine(s, path);
        }
        public static void ShowCol(this GridView gv, string col_name, bool show)
        {
            CFuncs.GridView_ShowCol(gv, col_name, show);
        }


        /// <summary>
        /// Copies with no exclusions by passing null for excluded_properties.
        /// </summary>
        public static void CopyTo(this object src_cls, object dest_cls)
        {
            CFuncs.Class_CopyClass(src_cls, dest_cls, null);
        }

        public static void CopyTo(this object src_cls, object dest_cls, string[] excluded_properties)
        {
            CFuncs.Class_CopyClass(src_cls, dest_cls, excluded_properties);
        }
        public static void _SetPropValue(this object obj, string prop_name, object prop_value)
        {
            CFuncs.Class_SetPropValue(obj, prop_name, prop_value);
        }

        public static object _GetPropValue(this object obj, string prop_name)
        {
            return CFuncs.Class_GetPropValue(obj, prop_name);
        }

        /// <summary>
        /// With bRaise_error false, a value that cannot be set leaves the property as it was.
        /// </summary>
        public static void Class_SetPropValue(this object obj, System.Reflection.PropertyInfo pi, object prop_value, bool bRaise_error)
        {
            // With bRaise_error true, the bare throw rethrows the caught exception and keeps its
            // original stack trace.
            try
            {
                CFuncs.Class_SetPropValue(obj, pi, prop_value);
            }
            catch
            {
                if (bRaise_error) throw;
            }
        }

        /// <summary>
        /// Looks up only public instance properties, ignoring case, so static or non-public
        /// properties report false. Two public properties whose names differ only by case make
        /// GetProperty throw AmbiguousMatchException.
        /// </summary>
        public static bool Class_HasProperty(this object obj, string prop_name)
        {
            return obj.GetType().GetProperty(prop_name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase) != null;
        }

        /// <summary>
        /// Each query-string reader passes just the parameter name to CFuncs, which does the lookup
        /// and the conversion.
        /// </summary>
        public static Guid QueryStringToGuid(this Page pg, string sParamName) { return CFuncs.QueryStringToGuid(sParamName);  }
        public static int QueryStringToInt(this Page pg, string sParamName) { return CFuncs.QueryStringToInt(sParamName); }
        public static long QueryStringToLong(this Page pg, string sParamName) { return CFuncs.QueryStringToLong(sParamName);  }
        public static string QueryStringToStr(this Page pg, string sParamName) { return CFuncs.QueryStringToStr(sParamName);  }
        public static Guid QueryStringToGuid(this UserControl pg, string sParamName) { return CFuncs.QueryStringToGuid(sParamName); }
        public static int QueryStringToInt(this UserControl pg, string sParamName) { return CFuncs.QueryStringToInt(sParamName); }
        public static long QueryStringToLong(this UserControl pg, string sParamName) { return CFuncs.QueryStringToLong(sParamName); }
        public static string QueryStringToStr(this UserControl pg, string sParamName) { return CFuncs.QueryStringToStr(sParamName); }

        /// <summary>
        /// Shortcuts for the parameter named "id", read as a Guid, and the one named "axn", read as
        /// an int.
        /// </summary>
        public static Guid GetIdFromQueryString(this Page pg) { return CFuncs.QueryStringToGuid("id"); }
        public static int GetAxnFromQueryString(this Page pg) { return CFuncs.QueryStringToInt("axn"); }

        /// <summary>
        /// Does nothing when IsNotEmpty(object) rejects the control; otherwise only Visible
        /// changes.
        /// </summary>
        public static void Hide(this Control ctl)
        {
            if (ctl.IsNotEmpty())
            {
                ctl.Visible = false;
            }
        }

        public static void Show(this Control ctl)
        {
            if (ctl.IsNotEmpty())
            {
                ctl.Visible = true;
            }
        }
        

        /// <summary>
        /// Reads ctl.Page, so the control must already belong to a page. The action runs only when
        /// that page is not handling a postback.
        /// </summary>
        public static void RunIfNotPostback(this Control ctl, Action axn)
        {
            if( ctl.Page.IsPostBack.IsFalse()) axn();
        }

        public static void RunIfPostback(this Control ctl, Action axn)
        {
            if (ctl.Page.IsPostBack) axn();
        }

        public static void AddCssToPage(this Page pg, string[] css_file_name)
        {
            CFuncs.AddCssToPage(pg, css_file_name);
        }
        #region IsEmpty

        /// <summary>
        /// Each IsNotEmpty is the negation of the matching CFuncs.IsEmpty call, so IsEmpty and
        /// IsNotEmpty never agree for the same value.
        /// </summary>
        public static bool IsEmpty(this object obj) { return CFuncs.IsEmpty(obj); }
        public static bool IsNotEmpty(this object obj) { return CFuncs.IsEmpty(obj) == false; }
        public static bool IsEmpty(this int i) { return CFuncs.IsEmpty(i); }
        public static bool IsNotEmpty(this int i) { return CFuncs.IsEmpty(i) == false; }
        public static bool IsEmpty(this Int64 i) { return CFuncs.IsEmpty(i); }
        public static bool IsNotEmpty(this Int64 i) { return CFuncs.IsEmpty(i) == false; }
        public static bool IsEmpty(this decimal d) { return CFuncs.IsEmpty(d); }
        public static bool IsNotEmpty(this decimal d) { return CFuncs.IsEmpty(d) == false; }
        public static bool IsEmpty(this string s) { return CFuncs.IsEmpty(s); }
        /// <summary>
        /// Passes false as the second argument to CFuncs.IsEmpty; the one-argument IsEmpty above
        /// does not pass it.
        /// </summary>
        public static bool IsEmptyExcludeWhiteSpace(this string s) { return CFuncs.IsEmpty(s, false); }
        public static bool IsNotEmpty(this string s) { return CFuncs.IsEmpty(s) == false; }
        /// <summary>
        /// A null builder counts as empty, after an assert that fires only in debug builds.
        /// Otherwise the builder is empty exactly when its Length is zero.
        /// </summary>
        public static bool IsEmpty(this StringBuilder s) {
            Debug.Assert(s != null);
            if (s != null && s.Length > 0)
            {
                return false;
            }
            else
            {
                return true;
            }
         }
        public static bool IsNotEmpty(this StringBuilder s)  { return !IsEmpty(s); }
        public static bool IsEmpty(this DateTime s) { return CFuncs.IsEmpty(s); }
        public static bool IsNotEmpty(this DateTime s) { return CFuncs.IsEmpty(s) == false; }
        public static bool IsEmpty(this Guid id) { return CFuncs.IsEmpty(id); }
        public static bool IsNotEmpty(this Guid id) { return CFuncs.IsEmpty(id) == false; }
        public static bool IsEmpty(this DataTable tb) { return CFuncs.IsEmpty(tb); }
        public static bool IsNotEmpty(this DataTable tb) { return CFuncs.IsEmpty(tb) == false; }
        /// <summary>
        /// List&lt;T&gt; implements both IList and ICollection. Overload resolution picks the IList
        /// form because IList derives from ICollection.
        /// </summary>
        public static bool IsEmpty(this IList list) { return CFuncs.IsEmpty(list); }
        public static bool IsEmpty(this ICollection coll) { return CFuncs.IsEmpty(coll); }
        public static bool IsNotEmpty(this IList list) { return CFuncs.IsEmpty(list) == false; }
        public static bool IsNotEmpty(this ICollection coll) { return CFuncs.IsEmpty(coll) == false; }
        public static bool IsNull(this object obj) { return obj == null;  }
        /// <summary>
        /// Each typed IsNull returns the value when it has one and default_value when it does not.
        /// Only the object form answers whether a reference is null.
        /// </summary>
        public static bool IsNull(this bool? i, bool default_value) { return i ?? default_value; }
        public static int IsNull(this int? i, int default_value) { return i ?? default_value; }
        public static long IsNull(this Int64? i, Int64 default_value) { return i ?? default_value; }
        public static DateTime IsNull(this DateTime? i, DateTime default_value) { return i ?? default_value; }
        public static Guid IsNull(this Guid? i, Guid default_value) { return i ?? default_value; }
        public static bool IsNotNull(this object obj) { return obj != null;  }
        #endregion
        #region IsEqual

        public static bool IsEqual(this string str1, string str2) { return CFuncs.IsEqual(str1, str2); }
        public static bool ContainsLowerString(this string s1, string s2) { return CFuncs.ContainsLowerString(s1, s2);  }
        /// <summary>
        /// Is makes the same CFuncs.IsEqual call as IsEqual.
        /// </summary>
        public static bool Is(this string str1, string str2) { return CFuncs.IsEqual(str1, str2); }
        public static bool IsNotEqual(this string str1, string str2) { return CFuncs.IsEqual(str1, str2) == false; }
        /// <summary>
        /// For a string receiver and string arguments, both this method and the generic
        /// IsIn&lt;T&gt; fit equally well. C# then prefers the non-generic one, so string checks go
        /// to CFuncs.IsIn.
        /// </summary>
        public static bool IsIn(this string s1, params string[] s2) { return CFuncs.IsIn(s1, s2); }
        /// <summary>
        /// Uses Enumerable.Contains with the default equality comparer, so value types compare by
        /// value and classes through Equals. A null source throws ArgumentNullException before any
        /// search.
        /// </summary>
        public static bool IsIn<T>(this T source, params T[] list)
        {
            if (null == source) throw new ArgumentNullException("source");
            return list.Contains(source);
        }


        public static bool IsNotIn(this string s1, params string[] s2) { return CFuncs.IsIn(s1, s2) == false; }
        public static bool IsEqual(this Guid g1, Guid g2) { return g1 == g2; }
        public static bool Is(this Guid g1, Guid g2) { return g1 == g2; }
        public static bool IsNotEqual(this Guid g1, Guid g2) { return g1 != g2; }
        public static bool IsEqual(this int i1, int i2) { return i1 == i2; }
        public static bool IsNotEqual(this int i1, int i2) { return i1 != i2; }
        public static bool IsEqual(this Int64 i1, Int64 i2) { return i1 == i2; }
        public static bool IsNotEqual(this Int64 i1, Int64 i2) { return i1 != i2; }
        public static bool IsEqual(this decimal i1, decimal i2) { return i1 == i2; }
        public static bool IsNotEqual(this decimal i1, decimal i2) {
            bool b;
            b = i1 != i2;
            return b; 
        }

        /// <summary>
        /// These are exact comparisons. A computed value such as 0.1 + 0.2 - 0.3 in double is not
        /// zero here, while -0.0 counts as zero.
        /// </summary>
        public static bool IsZero(this float value) { return value == 0f; }
        public static bool IsNotZero(this float value) { return value != 0f; }
        public static bool IsZero(this double value) { return value == 0.0; }
        public static bool IsNotZero(this double value) { return value != 0.0; }
        public static bool IsZero(this decimal value) { return value == 0m; }
        public static bool IsNotZero(this decimal value) { return value != 0m; }
        public static bool IsZero(this int value) { return value == 0; }
        public static bool IsNotZero(this int value) { return value != 0; }
        public static bool IsZero(this long value) { return value == 0L; }
        public static bool IsNotZero(this long value) { return value != 0L; }
        public static bool IsZero(this byte value) { return value == 0; }
        public static bool IsNotZero(this byte value) { return value != 0; }
        /// <summary>
        /// For char, zero means the null character '\0', not the digit '0'.
        /// </summary>
        public static bool IsZero(this char value) { return value == '\0'; }
        public static bool IsNotZero(this char value) { return value != '\0'; }
        
        
        public static bool Is(this double value, double v) { return value == v; }
        public static bool IsNot(this double value, double v) { return value != v; }
        public static bool Is(this decimal value, decimal v) { return value == v; }
        public static bool IsNot(this decimal value, decimal v) { return value != v; }
        public static bool Is(this short value, short v) { return value == v; }
        public static bool IsNot(this short value, short v) { return value != v; }
        /// <summary>
        /// Uses the string != operator, an ordinal and case-sensitive comparison, where IsNotEqual
        /// goes through CFuncs.IsEqual.
        /// </summary>
        public static bool IsNot(this string value, string v) { return value != v; }
        public static bool Is(this int value, int v) { return value == v; }
        public static bool IsNot(this int value, int v) { return value != v; }
        public static bool Is(this long value, long v) { return value == v; }
        public static bool IsNot(this long value, long v) { return value != v; }
        public static bool Is(this char value, char v) { return value == v; }
        public static bool IsNot(this char value, char v) { return value != v; }
        public static bool IsNot(this DateTime d1, DateTime d2) { return d1 != d2; }
        public static bool Is(this byte value, byte v) { return value == v; }
        public static bool Is(this DateTime d1, DateTime d2) { return d1 == d2; }
        public static bool IsNot(this byte value, byte v) { return value != v; }



        public static bool IsGreaterThan(this short value, short i) { return value > i; }
        public static bool IsGreaterThan(this int value, int i) { return value > i; }
        public static bool IsGreaterThan(this Int64 value, Int64 i) { return value > i; }
        public static bool IsGreaterThan(this byte value, byte i) { return value > i; }
        public static bool IsGreaterThan(this double value, double i) { return value > i; }
        public static bool IsGreaterThan(this decimal value, decimal i) { return value > i; }
        public static bool IsGreaterThan(this DateTime value, DateTime i) { return value > i; }
        public static bool IsGreaterOr(this short value, short i) { return value >= i; }
        public static bool IsGreaterOr(this int value, int i) { return value >= i; }
        public static bool IsGreaterOr(this Int64 value, Int64 i) { return value >= i; }
        public static bool IsGreaterOr(this byte value, byte i) { return value >= i; }
        public static bool IsGreaterOr(this double value, double i) { return value >= i; }
        public static bool IsGreaterOr(this decimal value, decimal i) { return value >= i; }
        public static bool IsGreaterOr(this DateTime value, DateTime i) { return value >= i; }
        public static bool IsLesserThan(this short value, short i) { return value < i; }
        public static bool IsLesserThan(this int value, int i) { return value < i; }
        public static bool IsLesserThan(this Int64 value, Int64 i) { return value < i; }
        public static bool IsLesserThan(this byte value, byte i) { return value < i; }
        public static bool IsLesserThan(this double value, double i) { return value < i; }
        public static bool IsLesserThan(this decimal value, decimal i) { return value < i; }
        public static bool IsLesserThan(this DateTime value, DateTime i) { return value < i; }
        public static bool IsLesserOr(this short value, short i) { return value <= i; }
        public static bool IsLesserOr(this int value, int i) { return value <= i; }
        public static bool IsLesserOr(this Int64 value, Int64 i) { return value <= i; }
        public static bool IsLesserOr(this byte value, byte i) { return value <= i; }
        public static bool IsLesserOr(this double value, double i) { return value <= i; }
        public static bool IsLesserOr(this decimal value, decimal i) { return value <= i; }
        public static bool IsLesserOr(this DateTime value, DateTime i) { return value <= i; }
        /// <summary>
        /// Both bounds are inclusive, so 5.IsBetween(1, 5) is true. When i is above i2, no value
        /// qualifies. A double NaN is neither between nor not between, because every comparison
        /// with NaN is false.
        /// </summary>
        public static bool IsBetween(this short value, short i, short i2) { return (value >= i && value <= i2); }
        public static bool IsBetween(this int value, int i, int i2) { return (value >= i && value <= i2); }
        public static bool IsBetween(this Int64 value, Int64 i, Int64 i2) { return (value >= i && value <= i2); }
        public static bool IsBetween(this byte value, byte i, byte i2) { return (value >= i && value <= i2); }
        public static bool IsBetween(this double value, double i, double i2) { return (value >= i && value <= i2); }
        public static bool IsBetween(this decimal value, decimal i, decimal i2) { return (value >= i && value <= i2); }
        public static bool IsBetween(this DateTime value, DateTime i, DateTime i2) { return (value >= i && value <= i2); }
        /// <summary>
        /// The exact complement of IsBetween for every value except double NaN.
        /// </summary>
        public static bool IsNotBetween(this short value, short i, short i2) { return (value < i || value > i2); }
        public static bool IsNotBetween(this int value, int i, int i2) { return (value < i || value > i2); }
        public static bool IsNotBetween(this Int64 value, Int64 i, Int64 i2) { return (value < i || value > i2); }
        public static bool IsNotBetween(this byte value, byte i, byte i2) { return (value < i || value > i2); }
        public static bool IsNotBetween(this double value, double i, double i2) { return (value < i || value > i2); }
        public static bool IsNotBetween(this decimal value, decimal i, decimal i2) { return (value < i || value > i2); }
        public static bool IsNotBetween(this DateTime value, DateTime i, DateTime i2) { return (value < i || value > i2); }


        /// <summary>
        /// Tests, ignoring case, whether s contains any of the given fragments, lowering both sides
        /// with ToLower under the current culture. An empty s or an empty s2 gives false. Because
        /// string has its own Contains(string), a call with a single string argument binds to that
        /// case-sensitive instance method; this one is reached with two or more fragments or an
        /// array.
        /// </summary>
        public static bool Contains(this string s, params string[] s2 )
        {
            if( s.IsEmpty() || s2.IsEmpty()) return false;
            string s_lower = s.ToLower();

            foreach (string ss in s2)
            {
                if (s_lower.Contains(ss.ToLower())) return true;
            }

            return false;
        }

        #endregion
        

        #region image
        public static Icon ToIcon(this System.Drawing.Bitmap img) { return CFuncs.ToIcon(img);  }
        public static Icon ToIcon(this System.Drawing.Image img) { return CFuncs.ToIcon(img); }
        /// <summary>
        /// Stretches Img to exactly Width by Height and ignores its aspect ratio. The new Bitmap
        /// uses the default 32-bit ARGB format; the caller owns it and disposes it, and Img is left
        /// untouched. The Graphics object is disposed before the return, so drawing is finished by
        /// then.
        /// </summary>
        public static System.Drawing.Image Resize(this System.Drawing.Image Img, int Width, int Height, InterpolationMode InterpolationMode)
        {
            System.Drawing.Image i = new Bitmap(Width, Height);
            using (Graphics g = Graphics.FromImage(i))
            {
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.InterpolationMode = InterpolationMode;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.DrawImage(Img, 0, 0, Width, Height);
            }
            return i;
        }
        /// <summary>
        /// Uses HighQualityBicubic interpolation by default.
        /// </summary>
        public static System.Drawing.Image Resize(this System.Drawing.Image Img, int Width, int Height)
        {
            return Resize(Img, Width, Height, InterpolationMode.HighQualityBicubic);
        }
        #endregion


        #region Stringbuilder

        /// <summary>
        /// Searches character by character from startIndex and returns -1 when nothing matches.
        /// maxSearchLength is one past the last start that still leaves room for value. With sb
        /// "abcde" and value "cd" it is 4, so starts 0 to 3 are tried and 2 is returned. A value
        /// longer than sb makes it zero or less, so no start is tried. ignoreCase compares
        /// char.ToLower of both sides.
        /// </summary>
        public static int IndexOf(this StringBuilder sb, string value, int startIndex, bool ignoreCase)
        {
            int index;
            int length = value.Length;
            int maxSearchLength = (sb.Length - length) + 1;

            if (ignoreCase)
            {
                for (int i = startIndex; i < maxSearchLength; ++i)
                {
                    if (char.ToLower(sb[i]) == char.ToLower(value[0]))
                    {
                        // A match on the first character starts an inner walk, and index reaching
                        // length means every character of value matched.
                        index = 1;
                        while ((index < length) && (char.ToLower(sb[i + index]) == char.ToLower(value[index]))) ++index;
                        if (index == length) return i;
                    }
                }
                return -1;
            }

            for (int i = startIndex; i < maxSearchLength; ++i)
            {
                if (sb[i] == value[0])
                {
                    index = 1;
                    while ((index < length) && (sb[i + index] == value[index])) ++index;
                    if (index == length) return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Finds start_str and then end_str, both ignoring case, and stores in result.str the span
        /// from the start of start_str through the end of end_str. The start search begins at
        /// result.prev_pos2 as it stands after result.Clear(). Example: sb "x&lt;a&gt;y&lt;/a&gt;"
        /// with "&lt;a&gt;" and "&lt;/a&gt;" gives pos1 1, pos2 5, and str "&lt;a&gt;y&lt;/a&gt;"
        /// of length (5-1)+4 = 8.
        /// </summary>
        public static CExtractStringResult ExtractString(this StringBuilder sb, string start_str, string end_str, CExtractStringResult result)
        {
            result.Clear();

            result.pos1 = sb.IndexOf(start_str, result.prev_pos2, true);
            // When there is no start marker, result comes back with a negative pos1 and every
            // other field as Clear left it.
            if (result.pos1 < 0) return result;

            string return_value = string.Empty;
            // The end search begins one past pos1, so with "|" as both markers it finds the next
            // bar rather than the same one. When no end marker is found, str stays as Clear set
            // it.
            result.pos2 = sb.IndexOf(end_str, result.pos1+1, true);
            if( result.pos2 > 0)
            {
                result.str = sb.ToString(result.pos1, (result.pos2- result.pos1)+ end_str.Length);
            }

            return result;
        }

        #endregion

        /// <summary>
        /// A null obj gives null; otherwise the property is read by name through _GetPropValue.
        /// </summary>
        public static object GetValueIfNotNull<T>(this T obj, string prop_name)
        {
            return IsNotNull(obj) ? obj._GetPropValue(prop_name) : null;
        }

        public static string WrapText(this string s, string prefix, string postfix)
        {
            return prefix + s.ToStr() + postfix;
        }


        /// <summary>
        /// An empty result text, or "ok" under IsEqual, counts as success. IsResultFailed treats
        /// any other text as a failure.
        /// </summary>
        public static bool IsResultOK(this string s)
        {
            return s.IsEmpty() || s.IsEqual("ok");
        }

        public static bool IsResultFailed(this string s)
        {
            return !s.IsResultOK();
        }

        /// <summary>
        /// Adds an English ordinal suffix chosen from the last digit, with the whole values 11, 12
        /// and 13 taking "th". Examples: 1 gives "1st", 22 gives "22nd", 12 gives "12th", and 4
        /// gives "4th".
        /// </summary>
        public static string ProperNumber(this int i)
        {
            string s;
            string right_value;

            s = i.ToStr();
            right_value = s.Right(1);

            if (s.IsIn("11", "12", "13"))
            {
                s += "th";
            }
            else if (right_value == "1")
            {
                s += "st";
            }
            else if (right_value == "2")
            {
                s += "nd";
            }
            else if (right_value == "3")
            {
                s += "rd";
            }
            else
            {
                s += "th";
            }

            return s;
        }

        /// <summary>
        /// Encoding.Unicode is UTF-16 little-endian, and GetBytes writes no byte order mark, so
        /// "AB" gives four bytes. Text that IsEmpty rejects gives null rather than an empty array.
        /// </summary>
        public static byte[] ToByteArray(this string s)
        {
            if (s.IsEmpty()) return null;
            return System.Text.Encoding.Unicode.GetBytes(s);
        }


    }
}
