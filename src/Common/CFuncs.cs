using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Alnovo.Security;

namespace Alnovo.Common
{

	/// <summary>
	/// General helpers: conversions, formatting, dates, strings, files, reflection, configuration,
	/// and the session, page, query string and cache of the current request.
	/// </summary>
	public static class CFuncs
	{
		#region Constants

		public const string CRLF = "\r\n";
		public const string DateFmt = "d-MMM-yy";
		public const string DateWithLongYearFmt = "d-MMM-yyyy";
		public const string DateWithoutYearFmt = "d-MMM";
		public const string ProperDateFmt = "d MMM yyyy";
		public const string SysDateFmt = "yyyyMMdd";

		private static readonly ConcurrentDictionary<string, object> _cache_lock_objects = new ConcurrentDictionary<string, object>();

		#endregion

		#region Conversion

		public static string ToStr(object obj)
		{
			if (obj == null || obj is DBNull) return string.Empty;
			return obj.ToString();
		}

		/// <summary>
		/// Null and DBNull stay null; any other value is turned into its text.
		/// </summary>
		public static string ToNullStr(object obj)
		{
			if (obj == null || obj is DBNull) return null;
			return obj.ToString();
		}

		/// <summary>
		/// A number past the range is cut to int.MinValue or int.MaxValue.
		/// </summary>
		public static int ToInt(object obj)
		{
			return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, Math.Truncate(ToDbl(obj))));
		}

		public static long ToLong(object obj)
		{
			return (long)Math.Max(long.MinValue, Math.Min(long.MaxValue, Math.Truncate(ToDbl(obj))));
		}

		/// <summary>
		/// Null, DBNull and text that is no number give 0. Booleans give 1 or 0.
		/// </summary>
		public static decimal ToDbl(object obj)
		{
			if (obj == null || obj is DBNull) return 0m;
			if (obj is bool) return BoolToInt((bool)obj);
			if (obj is Enum) return Convert.ToInt64(obj);
			if (obj is string)
			{
				decimal d;
				string s = ((string)obj).Trim();
				if (decimal.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out d)) return d;
				if (decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d)) return d;
				return 0m;
			}
			try
			{
				return Convert.ToDecimal(obj);
			}
			catch
			{
				return 0m;
			}
		}

		public static double ToDouble(object obj)
		{
			if (obj is double) return (double)obj;
			if (obj is float) return (float)obj;
			return (double)ToDbl(obj);
		}

		/// <summary>
		/// True for true, any non-zero number, and the texts "true", "yes", "y", "t", "on" and
		/// non-zero numbers, in any case.
		/// </summary>
		public static bool ToBool(object obj)
		{
			if (obj == null || obj is DBNull) return false;
			if (obj is bool) return (bool)obj;
			if (obj is string) return ToBool((string)obj);
			return ToDbl(obj) != 0m;
		}

		public static bool ToBool(string str)
		{
			string s = ToStr(str).Trim().ToLower();
			if (IsIn(s, new string[] { "true", "yes", "y", "t", "on" })) return true;
			return ToDbl(s) != 0m;
		}

		public static int BoolToInt(bool b)
		{
			return b ? 1 : 0;
		}

		/// <summary>
		/// Null, DBNull and text that is no Guid give Guid.Empty.
		/// </summary>
		public static Guid ToGuid(object obj)
		{
			if (obj is Guid) return (Guid)obj;
			if (obj is byte[] && ((byte[])obj).Length == 16) return new Guid((byte[])obj);
			return ToGuid(ToStr(obj));
		}

		public static Guid ToGuid(string str)
		{
			Guid g;
			if (Guid.TryParse(ToStr(str).Trim(), out g)) return g;
			return Guid.Empty;
		}

		/// <summary>
		/// Null, DBNull and empty text give DateTime.MinValue, which IsEmpty treats as empty. Text in
		/// the system format (yyyyMMdd) is read as well; other text that is no date throws FormatException.
		/// </summary>
		public static DateTime ToDate(object obj)
		{
			if (obj is DateTime) return (DateTime)obj;
			string s = ToStr(obj).Trim();
			DateTime dt;
			if (IsEmpty(s)) return DateTime.MinValue;
			if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out dt)) return dt;
			if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)) return dt;
			dt = FromSysDate2(s);
			if (dt == DateTime.MinValue) throw new FormatException("Not a date: " + s);
			return dt;
		}

		public static DateTime ToTime(string s) { return CTime.ToTime(s); }
		public static DateTime ToTime(string hour, string minutes) { return CTime.ToTime(hour, minutes); }
		public static DateTime ToTime(DateTime dt) { return CTime.ToTime(dt); }
		public static string ToTimeString(DateTime dt) { return CTime.ToTimeString(dt); }

		/// <summary>
		/// Reads a time such as "9:05 PM" or "21:05" into a time on 1/1/0001.
		/// </summary>
		public static DateTime FromTimeString(string hhmmAMPM)
		{
			DateTime dt;
			if (DateTime.TryParse(ToStr(hhmmAMPM), CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out dt))
			{
				return ToTime(dt);
			}
			return DateTime.MinValue;
		}

		/// <summary>
		/// Turns a value into the given type; null and DBNull give the type's empty value ("" for
		/// strings, 0, Guid.Empty, DateTime.MinValue, null for nullable types).
		/// </summary>
		public static object ToSafeValue(Type type, object value)
		{
			Type base_type = Nullable.GetUnderlyingType(type);
			if (value == null || value is DBNull)
			{
				if (type == typeof(string)) return string.Empty;
				if (type.IsValueType && base_type == null) return Activator.CreateInstance(type);
				return null;
			}
			if (base_type == null) base_type = type;
			if (base_type.IsInstanceOfType(value)) return value;

			if (base_type == typeof(string)) return ToStr(value);
			if (base_type == typeof(Guid)) return ToGuid(value);
			if (base_type == typeof(DateTime)) return ToDate(value);
			if (base_type == typeof(bool)) return ToBool(value);
			if (base_type.IsEnum)
			{
				if (value is string && !IsNumeric(value)) return Enum.Parse(base_type, (string)value, true);
				return Enum.ToObject(base_type, ToLong(value));
			}
			if (base_type == typeof(double) || base_type == typeof(float)) return Convert.ChangeType(ToDouble(value), base_type);
			if (base_type.IsPrimitive || base_type == typeof(decimal)) return Convert.ChangeType(ToDbl(value), base_type);
			return Convert.ChangeType(value, base_type);
		}

		public static bool IsNumeric(object obj)
		{
			if (obj == null || obj is DBNull || obj is bool) return false;
			if (obj is string)
			{
				decimal d;
				return decimal.TryParse(((string)obj).Trim(), NumberStyles.Any, CultureInfo.CurrentCulture, out d);
			}
			return obj.GetType().IsPrimitive || obj is decimal;
		}

		#endregion

		#region IsEmpty & IsEqual

		/// <summary>
		/// Null, DBNull and the empty value of a known type (blank text, 0, Guid.Empty, an empty
		/// date, a collection without items) are empty.
		/// </summary>
		public static bool IsEmpty(object obj)
		{
			if (obj == null || obj is DBNull) return true;
			if (obj is string) return IsEmpty((string)obj);
			if (obj is Guid) return IsEmpty((Guid)obj);
			if (obj is DateTime) return IsEmpty((DateTime)obj);
			if (obj is DataTable) return IsEmpty((DataTable)obj);
			if (obj is ICollection) return IsEmpty((ICollection)obj);
			if (IsNumeric(obj)) return ToDbl(obj) == 0m;
			return false;
		}

		public static bool IsEmpty(string s) { return IsEmpty(s, true); }

		/// <summary>
		/// With bTrim false, text made of spaces counts as not empty.
		/// </summary>
		public static bool IsEmpty(string s, bool bTrim)
		{
			if (s == null) return true;
			return (bTrim ? s.Trim() : s).Length == 0;
		}

		public static bool IsEmpty(int i) { return i == 0; }
		public static bool IsEmpty(long i) { return i == 0; }
		public static bool IsEmpty(decimal d) { return d == 0m; }
		public static bool IsEmpty(Guid g) { return g == Guid.Empty; }
		public static bool IsEmpty(DateTime dt) { return dt == DateTime.MinValue || dt == DummyDate(); }
		public static bool IsEmpty(DataTable tb) { return tb == null || tb.Rows.Count == 0; }
		public static bool IsEmpty(IList list) { return list == null || list.Count == 0; }
		public static bool IsEmpty(ICollection coll) { return coll == null || coll.Count == 0; }

		/// <summary>
		/// The date that stands for "no date" where a database keeps no null (1 Jan 1900).
		/// </summary>
		public static DateTime DummyDate()
		{
			return new DateTime(1900, 1, 1);
		}

		/// <summary>
		/// Compares ignoring case; null equals "".
		/// </summary>
		public static bool IsEqual(string str1, string str2)
		{
			return string.Equals(ToStr(str1), ToStr(str2), StringComparison.OrdinalIgnoreCase);
		}

		public static bool IsIn(string s, string[] list)
		{
			if (list == null) return false;
			foreach (string s2 in list)
			{
				if (IsEqual(s, s2)) return true;
			}
			return false;
		}

		public static bool ContainsLowerString(string s1, string s2)
		{
			return ToStr(s1).ToLower().Contains(ToStr(s2).ToLower());
		}

		#endregion

		#region Strings

		public static string Left(string str, int iLength)
		{
			str = ToStr(str);
			if (iLength <= 0) return string.Empty;
			return str.Length <= iLength ? str : str.Substring(0, iLength);
		}

		public static string Right(string str, int iLength)
		{
			str = ToStr(str);
			if (iLength <= 0) return string.Empty;
			return str.Length <= iLength ? str : str.Substring(str.Length - iLength);
		}

		/// <summary>
		/// iStart is 0-based: Mid("abcd", 1) gives "bcd".
		/// </summary>
		public static string Mid(string str, int iStart)
		{
			str = ToStr(str);
			if (iStart < 0) iStart = 0;
			return iStart >= str.Length ? string.Empty : str.Substring(iStart);
		}

		public static string Mid(string str, int iStart, int iLen)
		{
			return Left(Mid(str, iStart), iLen);
		}

		public static void EmptyStringBuilder(StringBuilder sb)
		{
			sb.Length = 0;
		}

		/// <summary>
		/// The text between the first start marker and the end marker after it, markers left
		/// out; "" when either is missing.
		/// </summary>
		public static string ExtractString(string str, string start_str, string end_str)
		{
			str = ToStr(str);
			int iStart = str.IndexOf(start_str);
			if (iStart < 0) return string.Empty;
			iStart += start_str.Length;
			int iEnd = str.IndexOf(end_str, iStart);
			if (iEnd < 0) return string.Empty;
			return str.Substring(iStart, iEnd - iStart);
		}

		public static string ExtractString(string str, char start_char, char end_char)
		{
			return ExtractString(str, start_char.ToString(), end_char.ToString());
		}

		/// <summary>
		/// Splits on the separator (";" when none is given) and leaves out empty entries.
		/// </summary>
		public static string[] StrToArray(string str, string separator = ";")
		{
			return ToStr(str).Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries);
		}

		public static string ArrayToStr(IEnumerable list, string separator)
		{
			return ArrayToStr(list.GetEnumerator(), separator);
		}

		public static string ArrayToStr(IEnumerator list, string separator)
		{
			StringBuilder sb = new StringBuilder();
			while (list.MoveNext())
			{
				if (sb.Length > 0) sb.Append(separator);
				sb.Append(ToStr(list.Current));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Keeps the braces: {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}.
		/// </summary>
		public static string GuidToString(Guid g)
		{
			return g.ToString("B");
		}

		public static string Format(object value, string format)
		{
			if (IsEmpty(format)) return ToStr(value);
			if (value is IFormattable) return ((IFormattable)value).ToString(format, null);
			return string.Format(format, value);
		}

		#endregion

		#region Formatting

		public static string FmtDate(object obj)
		{
			DateTime dt = ToDate(obj);
			return IsEmpty(dt) ? string.Empty : dt.ToString(DateFmt);
		}

		public static string FmtDateWithLongYear(object obj)
		{
			DateTime dt = ToDate(obj);
			return IsEmpty(dt) ? string.Empty : dt.ToString(DateWithLongYearFmt);
		}

		public static string FmtDateTime(object obj)
		{
			DateTime dt = ToDate(obj);
			return IsEmpty(dt) ? string.Empty : dt.ToString(DateFmt + " HH:mm");
		}

		public static string FmtDateTimeWithMs(object obj)
		{
			DateTime dt = ToDate(obj);
			return IsEmpty(dt) ? string.Empty : dt.ToString(DateFmt + " HH:mm:ss.fff");
		}

		public static string FmtDateTime_proper(object obj)
		{
			return FmtDateTime_proper(obj, true);
		}

		public static string FmtDateTime_proper(object obj, bool bInclude_time)
		{
			DateTime dt = ToDate(obj);
			if (IsEmpty(dt)) return string.Empty;
			return dt.ToString(bInclude_time ? ProperDateFmt + " h:mm tt" : ProperDateFmt, CultureInfo.InvariantCulture);
		}

		public static string FmtDateTimeShort_proper(DateTime dt, string null_text)
		{
			if (IsEmpty(dt)) return null_text;
			return dt.ToString(DateWithoutYearFmt + " h:mm tt", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The system date text: yyyyMMdd, then HHmm and ss when asked for (20091210, 200912101530,
		/// 20091210153045). FromSysDate2 reads it back.
		/// </summary>
		public static string FmtToSysDate(DateTime dt, bool bInclude_hours_minutes, bool bInclude_seconds)
		{
			string sFmt = SysDateFmt;
			if (bInclude_hours_minutes) sFmt += "HHmm";
			if (bInclude_seconds) sFmt += "ss";
			return dt.ToString(sFmt, CultureInfo.InvariantCulture);
		}

		public static string FmtToSysDate(DateTime dt)
		{
			return FmtToSysDate(dt, false, false);
		}

		public static string FmtToSysDate(object obj)
		{
			return FmtToSysDate(ToDate(obj));
		}

		/// <summary>
		/// Reads the text of FmtToSysDate (8, 12 or 14 digits); anything else gives
		/// DateTime.MinValue. A date passes unchanged.
		/// </summary>
		public static DateTime FromSysDate2(object obj)
		{
			if (obj is DateTime) return (DateTime)obj;
			string s = ToStr(obj).Trim();
			string sFmt = SysDateFmt + (s.Length >= 12 ? "HHmm" : "") + (s.Length == 14 ? "ss" : "");
			DateTime dt;
			if (DateTime.TryParseExact(s, sFmt, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)) return dt;
			return DateTime.MinValue;
		}

		public static string FmtBool(bool b)
		{
			return b ? "Yes" : "No";
		}

		public static string FmtToYesNo(bool b)
		{
			return FmtBool(b);
		}

		public static string FmtCurrency(object obj)
		{
			return FmtCurrency(ToDbl(obj));
		}

		public static string FmtCurrency(decimal d)
		{
			return FmtCurrency(d, false, false, true);
		}

		/// <summary>
		/// Two decimals; -5 gives "(5.00)" with negative_to_bracket, 0 gives "-" with zero_to_dash.
		/// </summary>
		public static string FmtCurrency(decimal d, bool negative_to_bracket, bool zero_to_dash, bool with_thousand_separator)
		{
			if (zero_to_dash && d == 0m) return CConst.DASH;
			string sFmt = with_thousand_separator ? "#,0.00" : "0.00";
			if (negative_to_bracket && d < 0m) return "(" + (-d).ToString(sFmt) + ")";
			return d.ToString(sFmt);
		}

		public static string FmtInteger(int i)
		{
			return i.ToString("#,0");
		}

		public static string FmtInteger(object obj)
		{
			return ToLong(obj).ToString("#,0");
		}

		public static string FmtToDecimalPoint(object obj, int no_of_decimal)
		{
			return ToDbl(obj).ToString("#,0." + new string('0', no_of_decimal)).TrimEnd('.');
		}

		public static string FmtPercentage(object obj)
		{
			return FmtPercentage(ToDbl(obj));
		}

		public static string FmtPercentage(object obj, bool bShow_pct_symbol)
		{
			return FmtPercentage(ToDbl(obj), bShow_pct_symbol);
		}

		public static string FmtPercentage(decimal d)
		{
			return FmtPercentage(d, true);
		}

		public static string FmtPercentage(decimal d, bool bShow_pct_symbol)
		{
			return FmtPercentage(d, bShow_pct_symbol, false);
		}

		/// <summary>
		/// d is already in percent: 12.5 gives "12.50%".
		/// </summary>
		public static string FmtPercentage(decimal d, bool bShow_pct_symbol, bool show_dash_when_zero)
		{
			if (show_dash_when_zero && d == 0m) return CConst.DASH;
			return d.ToString("#,0.00") + (bShow_pct_symbol ? "%" : string.Empty);
		}

		public static string FmtTimeSpan(TimeSpan ts)
		{
			return string.Format("{0}:{1:00}:{2:00}.{3:000}", (int)ts.TotalHours, ts.Minutes, ts.Seconds, ts.Milliseconds);
		}

		#endregion

		#region Dates

		public static DateTime GetDateBeginOfDay(DateTime dt)
		{
			return dt.Date;
		}

		public static DateTime GetDateEndOfDay(DateTime dt)
		{
			return dt.Date.AddDays(1).AddSeconds(-1);
		}

		/// <summary>
		/// The first day of dt's month.
		/// </summary>
		public static DateTime GetStartDate(DateTime dt)
		{
			return new DateTime(dt.Year, dt.Month, 1);
		}

		/// <summary>
		/// The last day of dt's month.
		/// </summary>
		public static DateTime GetEndDate(DateTime dt)
		{
			return GetStartDate(dt).AddMonths(1).AddDays(-1);
		}

		/// <summary>
		/// Whole years from the birth date to today.
		/// </summary>
		public static int GetAge(DateTime dt)
		{
			DateTime today = DateTime.Today;
			int iAge = today.Year - dt.Year;
			if (dt.Date > today.AddYears(-iAge)) iAge--;
			return iAge;
		}

		#endregion

		#region Files & Folders

		/// <summary>
		/// The application's folder, ending with a separator.
		/// </summary>
		public static string GetAppDir()
		{
			string sDir = HttpRuntime.AppDomainAppPath;
			if (IsEmpty(sDir)) sDir = AppDomain.CurrentDomain.BaseDirectory;
			if (!sDir.EndsWith(Path.DirectorySeparatorChar.ToString())) sDir += Path.DirectorySeparatorChar;
			return sDir;
		}

		public static string PathCombine(string path1, string path2)
		{
			return Path.Combine(path1, path2);
		}

		/// <summary>
		/// The folder of appSettings upload_path; with bPhysical_path a relative or "~/" path is
		/// taken from the application's folder.
		/// </summary>
		public static string GetUploadPath(bool bPhysical_path)
		{
			string sPath = ReadConfig(CConst.UPLOAD_PATH);
			if (bPhysical_path && !Path.IsPathRooted(sPath))
			{
				sPath = PathCombine(GetAppDir(), sPath.TrimStart('~', '/', '\\'));
			}
			return sPath;
		}

		public static bool IsFileExists(string sFile_name)
		{
			return !IsEmpty(sFile_name) && File.Exists(sFile_name);
		}

		public static bool IsFolderExists(string sFolder)
		{
			return !IsEmpty(sFolder) && Directory.Exists(sFolder);
		}

		public static void CreateFolder(string sFolder)
		{
			Directory.CreateDirectory(sFolder);
		}

		/// <summary>
		/// Replaces the destination when it exists.
		/// </summary>
		public static void MoveFile(string sSource, string sDestination)
		{
			if (File.Exists(sDestination)) File.Delete(sDestination);
			File.Move(sSource, sDestination);
		}

		/// <summary>
		/// The extension with its dot (".png"), "" when there is none.
		/// </summary>
		public static string GetFileExt(string sFile_name)
		{
			return Path.GetExtension(ToStr(sFile_name));
		}

		public static string GetFileName(string sPath, bool bWithout_ext)
		{
			return bWithout_ext ? Path.GetFileNameWithoutExtension(sPath) : Path.GetFileName(sPath);
		}

		/// <summary>
		/// DateTime.MinValue when the file does not exist.
		/// </summary>
		public static DateTime GetFileModificationTime(string sFile_name)
		{
			return IsFileExists(sFile_name) ? File.GetLastWriteTime(sFile_name) : DateTime.MinValue;
		}

		/// <summary>
		/// The file's content, or null when it does not exist.
		/// </summary>
		public static byte[] ReadFromFile_bytes(string sFile_name)
		{
			return IsFileExists(sFile_name) ? File.ReadAllBytes(sFile_name) : null;
		}

		public static byte[] FileToBytes(string sFile_name)
		{
			return ReadFromFile_bytes(sFile_name);
		}

		public static void BytesToFile(byte[] data, string sFile_name)
		{
			File.WriteAllBytes(sFile_name, data);
		}

		#endregion

		#region Reflection

		public static object Class_GetPropValue(object obj, string sProp_name)
		{
			PropertyInfo pi = obj.GetType().GetProperty(sProp_name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
			return pi == null ? null : pi.GetValue(obj, null);
		}

		/// <summary>
		/// The value is first turned into the property's type (ToSafeValue).
		/// </summary>
		public static void Class_SetPropValue(object obj, PropertyInfo pi, object value)
		{
			pi.SetValue(obj, ToSafeValue(pi.PropertyType, value), null);
		}

		public static void Class_SetPropValue(object obj, string sProp_name, object value)
		{
			PropertyInfo pi = obj.GetType().GetProperty(sProp_name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
			if (pi == null) throw new ArgumentException("Property not found: " + sProp_name);
			Class_SetPropValue(obj, pi, value);
		}

		/// <summary>
		/// Copies each readable property of src to the writable property of the same name in
		/// dest, except the excluded ones (case ignored) and those marked ThisIsNotTableField,
		/// which stand for another property (such as _record_unique_id for the key).
		/// </summary>
		public static void Class_CopyClass(object src, object dest, string[] excluded_properties)
		{
			foreach (PropertyInfo pi in src.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!pi.CanRead || pi.GetIndexParameters().Length > 0 || IsIn(pi.Name, excluded_properties)
					|| pi.IsDefined(typeof(Alnovo.DB.ThisIsNotTableField), true)) continue;
				PropertyInfo pi2 = dest.GetType().GetProperty(pi.Name, BindingFlags.Public | BindingFlags.Instance);
				if (pi2 != null && pi2.CanWrite)
				{
					Class_SetPropValue(dest, pi2, pi.GetValue(src, null));
				}
			}
		}

		/// <summary>
		/// "Class.Method" of the frame iDepth steps up from here: 1 is the method that calls
		/// WhoCalledMe, 2 its caller.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string WhoCalledMe(int iDepth)
		{
			MethodBase mb = new StackFrame(iDepth).GetMethod();
			if (mb == null) return string.Empty;
			return (mb.DeclaringType == null ? string.Empty : mb.DeclaringType.Name + ".") + mb.Name;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string WhoCalledMe()
		{
			return WhoCalledMe(2);
		}

		public static string WhoCalledMe_FullStack()
		{
			return new StackTrace(1, true).ToString();
		}

		#endregion

		#region Configuration

		/// <summary>
		/// The appSettings value, "" when the key is missing.
		/// </summary>
		public static string ReadConfig(string sKey)
		{
			return ToStr(ConfigurationManager.AppSettings[sKey]);
		}

		/// <summary>
		/// The .config file of the assembly that defines the object's class.
		/// </summary>
		public static System.Configuration.Configuration GetDllConfig(object obj_class)
		{
			return GetDllConfig(obj_class.GetType().Assembly.Location + ".config");
		}

		/// <summary>
		/// Opens the given .config file; null when it does not exist.
		/// </summary>
		public static System.Configuration.Configuration GetDllConfig(string sConfig_file)
		{
			if (!IsFileExists(sConfig_file)) return null;
			ExeConfigurationFileMap map = new ExeConfigurationFileMap();
			map.ExeConfigFilename = sConfig_file;
			return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
		}

		#endregion

		#region Session, Page & Query String

		public static Page GetCurrentPage()
		{
			return HttpContext.Current == null ? null : HttpContext.Current.Handler as Page;
		}

		private static System.Web.SessionState.HttpSessionState GetSession()
		{
			return HttpContext.Current == null ? null : HttpContext.Current.Session;
		}

		public static object SessParamToObject(string sName)
		{
			var sess = GetSession();
			return sess == null ? null : sess[sName];
		}

		public static string SessParamToStr(string sName) { return ToStr(SessParamToObject(sName)); }
		public static int SessParamToInt(string sName) { return ToInt(SessParamToObject(sName)); }

		public static void SetSessionParam(string sName, object value)
		{
			var sess = GetSession();
			if (sess != null) sess[sName] = value;
		}

		public static void SessParamRemove(string sName)
		{
			var sess = GetSession();
			if (sess != null) sess.Remove(sName);
		}

		/// <summary>
		/// A session key for a control of the current page: the page's prefix (Items
		/// "sess_param_name_prefix", else its path) and the name.
		/// </summary>
		public static string GetPgSessParam(string sName)
		{
			Page pg = GetCurrentPage();
			if (pg == null) return sName;
			string sPrefix = ToStr(pg.Items[CConst.SESS_PARAM_NAME_PREFIX]);
			if (IsEmpty(sPrefix)) sPrefix = pg.AppRelativeVirtualPath;
			return sPrefix + "." + sName;
		}

		public static string QueryStringToStr(string sName)
		{
			return HttpContext.Current == null ? string.Empty : ToStr(HttpContext.Current.Request.QueryString[sName]);
		}

		public static int QueryStringToInt(string sName) { return ToInt(QueryStringToStr(sName)); }
		public static long QueryStringToLong(string sName) { return ToLong(QueryStringToStr(sName)); }
		public static Guid QueryStringToGuid(string sName) { return ToGuid(QueryStringToStr(sName)); }

		/// <summary>
		/// The signed-in user, kept in session under CConst.USER_OBJ; null when there is none.
		/// </summary>
		public static IUser GetCurrentUserObjByIUser()
		{
			return SessParamToObject(CConst.USER_OBJ) as IUser;
		}

		/// <summary>
		/// The login id of the signed-in user, "" when there is none.
		/// </summary>
		public static string GetCurrentUid()
		{
			IUser user = GetCurrentUserObjByIUser();
			return user != null ? ToStr(user.LoginID) : SessParamToStr(CConst.SESS_USER_LOGIN_ID);
		}

		/// <summary>
		/// "login@machine"; outside a session the login is the account the process runs under.
		/// </summary>
		public static string GetCurrentUidWithPcName()
		{
			string sUid = GetCurrentUid();
			if (IsEmpty(sUid)) sUid = Environment.UserName;
			return sUid + "@" + Environment.MachineName;
		}

		public static Guid GetCurrentSessUid() { return ToGuid(SessParamToObject(CConst.USER_SESS_UID)); }
		public static Guid GetCurrentSecuritySessUid() { return ToGuid(SessParamToObject(CConst.USER_SECURITY_SESS_UID)); }

		#endregion

		#region Cache

		public static Cache Cache_GetWebCache()
		{
			return HttpRuntime.Cache;
		}

		public static object Cache_GetItem(string sName)
		{
			return HttpRuntime.Cache[sName];
		}

		/// <summary>
		/// Get or add: the cached value, else the value that get_value gives, cached from then on.
		/// </summary>
		public static object Cache_GetItem(string sName, Func<object> get_value)
		{
			lock (Cache_GetLockObject(sName))
			{
				object obj = Cache_GetItem(sName);
				if (obj == null)
				{
					obj = get_value();
					if (obj != null) Cache_AddItem(sName, obj, null);
				}
				return obj;
			}
		}

		/// <summary>
		/// Replaces any item of that name; without minutes it does not expire.
		/// </summary>
		public static void Cache_AddItem(string sName, object obj, int? expire_in_minutes, CacheDependency dependency = null)
		{
			DateTime expire_on = expire_in_minutes.HasValue ? DateTime.Now.AddMinutes(expire_in_minutes.Value) : Cache.NoAbsoluteExpiration;
			HttpRuntime.Cache.Insert(sName, obj, dependency, expire_on, Cache.NoSlidingExpiration);
		}

		public static void Cache_RemoveItem(string sName)
		{
			HttpRuntime.Cache.Remove(sName);
		}

		/// <summary>
		/// One lock object per cache name.
		/// </summary>
		public static object Cache_GetLockObject(string sName)
		{
			return _cache_lock_objects.GetOrAdd(sName, s => new object());
		}

		#endregion

		#region Web Controls & Html

		public static void Cbo_SetSelVal(DropDownList cbo, string sValue)
		{
			ListItem item = cbo.Items.FindByValue(sValue);
			if (item == null) return;
			cbo.ClearSelection();
			item.Selected = true;
		}

		/// <summary>
		/// Shows or hides the columns whose header text or data field is col_name.
		/// </summary>
		public static void GridView_ShowCol(GridView gv, string col_name, bool show)
		{
			foreach (DataControlField col in gv.Columns)
			{
				if (IsEqual(col.HeaderText, col_name) || (col is BoundField && IsEqual(((BoundField)col).DataField, col_name)))
				{
					col.Visible = show;
				}
			}
		}

		public static void ShowMsg(Label lbl, string sMsg)
		{
			lbl.Text = sMsg;
			lbl.Visible = !IsEmpty(sMsg);
		}

		public static void AddCssToPage(Page pg, string css_file_name)
		{
			AddCssToPage(pg, new string[] { css_file_name });
		}

		/// <summary>
		/// Adds a stylesheet link to the page's head (runat="server") for each file, once.
		/// </summary>
		public static void AddCssToPage(Page pg, string[] css_file_name)
		{
			if (pg == null || pg.Header == null) return;
			foreach (string sFile in css_file_name)
			{
				string sKey = "css:" + sFile;
				if (pg.Items.Contains(sKey)) continue;
				pg.Items[sKey] = true;
				HtmlLink link = new HtmlLink();
				link.Href = sFile;
				link.Attributes["rel"] = "stylesheet";
				link.Attributes["type"] = "text/css";
				pg.Header.Controls.Add(link);
			}
		}

		/// <summary>
		/// Registers the client function change_css(obj_id, cls_name) that the grids' row mouse
		/// handlers call.
		/// </summary>
		public static void Js_add_chg_class(Page pg, string js_name)
		{
			if (pg.ClientScript.IsClientScriptBlockRegistered(pg.GetType(), js_name)) return;
			string js = "function change_css(obj_id, cls_name) { var x = document.getElementById(obj_id); if (x != null) x.className = cls_name; }";
			pg.ClientScript.RegisterClientScriptBlock(pg.GetType(), js_name, js, true);
		}

		public static string Html_popup_url(string sUrl, string sText)
		{
			return string.Format("<a href=\"{0}\" target=\"_blank\">{1}</a>", sUrl, sText);
		}

		public static string Html_CrlfToBR(string s)
		{
			return ToStr(s).Replace("\r\n", CConst.HTML_BR).Replace("\n", CConst.HTML_BR);
		}

		/// <summary>
		/// appSettings html_crlf_to_br; on when the key is missing.
		/// </summary>
		public static bool Html_should_convert_CrlfToBR()
		{
			string s = ReadConfig("html_crlf_to_br");
			return IsEmpty(s) || ToBool(s);
		}

		#endregion

		#region Image

		public static Icon ToIcon(System.Drawing.Image img)
		{
			using (Bitmap bmp = new Bitmap(img))
			{
				return Icon.FromHandle(bmp.GetHicon());
			}
		}

		#endregion
	}
}
