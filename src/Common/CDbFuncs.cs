/*
 * Builds SQL text fragments (quoted strings, date literals, WHERE criteria, aggregate queries) and
 * runs them over ADO.NET connections, commands and tables. Formatting settings such as the quote
 * characters and date formats are read from the application config on first use and then cached in
 * static fields, so a setter or UpdateDbSettings changes all later output process-wide. Most query
 * helpers take a connection and an optional transaction, open the connection when needed, build a
 * text command, and then either fill a DataTable through a data reader or call
 * ExecuteScalar/ExecuteNonQuery. A static list keyed by connection string remembers whether a
 * connection reaches MS SQL and whether that server runs on the local machine, and
 * GetServerDateTime uses it to skip a round trip. HandleDeadlock wraps a unit of work in a local
 * transaction and runs it again after lock-related failures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Configuration;
using SqlClient = System.Data.SqlClient;

namespace Alnovo.Common
{

	/// <summary>
	/// Helper methods for building SQL fragments and working with database connections, commands and tables.
	/// </summary>
	public static class CDbFuncs
	{
		#region Configs

		/// <summary>
		/// Cached values behind the Configs properties. An empty value means "not loaded yet", so a
		/// getter reloads from config when it finds one empty, and assigning null or empty through
		/// a setter forces a fresh config read on the next get.
		/// </summary>
		private static string _date_prefix;
		private static string _date_format_string;
		private static string _date_time_format_string;
		private static string _sql_str_prefix;
		private static string _sql_str_postfix;

		/// <summary>
		/// Character written on both sides of a date literal by SqlDate and ToSqliteDate. It comes
		/// from appSetting sql_date_symbol and falls back to a single quote; UpdateDbSettings may
		/// replace it with # for Jet OLE DB.
		/// </summary>
		public static string DatePrefix
		{
			get
			{
				if (CFuncs.IsEmpty(_date_prefix))
				{
					try
					{
						// Any failure while reading config is swallowed, so the default assigned
						// below still applies.
						_date_prefix = ConfigurationManager.AppSettings[ "sql_date_symbol" ];
					}
					catch
					{
					}
					if (CFuncs.IsEmpty(_date_prefix))
					{
						_date_prefix = "'";
					}
				}
				return _date_prefix;
			}
			set
			{
				_date_prefix = value;
			}
		}

		/// <summary>
		/// Format used by SqlDate when no time is wanted. Lookup order: key sql_date_format_string,
		/// then the namespaced key, then yyyyMMdd, which gives eight digits (year, month, day) with
		/// no separators.
		/// </summary>
		public static string DateFormatString
		{
			get
			{
				if (CFuncs.IsEmpty(_date_format_string))
				{
					try
					{
						_date_format_string = CFuncs.ReadConfig("sql_date_format_string");
					}
					catch
					{
					}
					if (CFuncs.IsEmpty(_date_format_string))
					{
						// The namespaced key is only tried when the short key gave nothing, and
						// unlike the first read it is outside any try/catch.
						_date_format_string = CFuncs.ReadConfig("Alnovo.Common.CDbFuncs.DateFormatString");
					}
					if (CFuncs.IsEmpty(_date_format_string))
					{
						_date_format_string = "yyyyMMdd";
					}
				}
				return _date_format_string;
			}
			set
			{
				_date_format_string = value;
			}
		}

		/// <summary>
		/// Format used by SqlDate when time is included. It uses the same lookup chain as
		/// DateFormatString, with the default yyyyMMdd HH:mm:ss: eight date digits, a space, then a
		/// 24-hour time such as 14:05:09.
		/// </summary>
		public static string DateTimeFormatString
		{
			get
			{
				if (CFuncs.IsEmpty(_date_time_format_string))
				{
					try
					{
						_date_time_format_string = CFuncs.ReadConfig("sql_date_time_format_string");
					}
					catch
					{
					}
					if (CFuncs.IsEmpty(_date_time_format_string))
					{
						_date_time_format_string = CFuncs.ReadConfig(
							"Alnovo.Common.CDbFuncs.DateTimeFormatString");
					}
					if (CFuncs.IsEmpty(_date_time_format_string))
					{
						_date_time_format_string = "yyyyMMdd HH:mm:ss";
					}
				}
				return _date_time_format_string;
			}
			set
			{
				_date_time_format_string = value;
			}
		}

		/// <summary>
		/// Opening quote written by SqlStr. Unlike the other settings, the namespaced key is
		/// checked before the short sql_str_prefix key.
		/// </summary>
		public static string SqlStrPrefix
		{
			get
			{
				if (CFuncs.IsEmpty(_sql_str_prefix))
				{
					_sql_str_prefix = CFuncs.ReadConfig("Alnovo.Common.CDbFuncs.SqlStrPrefix");
					// The fallback to the short key happens only when the namespaced key gave an
					// empty value; only this second read is guarded by try/catch.
					if (_sql_str_prefix.IsEmpty())
					{
						try
						{
							_sql_str_prefix = CFuncs.ReadConfig("sql_str_prefix");
						}
						catch
						{
						}
					}
					if (CFuncs.IsEmpty(_sql_str_prefix))
					{
						_sql_str_prefix = "'";
					}
				}
				return _sql_str_prefix;
			}
			set
			{
				_sql_str_prefix = value;
			}
		}

		/// <summary>
		/// Closing quote written by SqlStr. It reads the short key first and the namespaced key
		/// second, which is the reverse of SqlStrPrefix, so the two settings can come from
		/// different keys.
		/// </summary>
		public static string SqlStrPostfix
		{
			get
			{
				if (CFuncs.IsEmpty(_sql_str_postfix))
				{
					try
					{
						_sql_str_postfix = CFuncs.ReadConfig("sql_str_postfix");
					}
					catch
					{
					}
					if (CFuncs.IsEmpty(_sql_str_postfix))
					{
						_sql_str_postfix = CFuncs.ReadConfig(
							"Alnovo.Common.CDbFuncs.SqlStrPostfix");
					}
					if (CFuncs.IsEmpty(_sql_str_postfix))
					{
						_sql_str_postfix = "'";
					}
				}
				return _sql_str_postfix;
			}
			set
			{
				_sql_str_postfix = value;
			}
		}
		#endregion Configs

		#region SQL Formatting Functions

		/// <summary>
		/// Turns text into a SQL string literal. Every single quote is doubled and the result is
		/// wrapped in SqlStrPrefix/SqlStrPostfix; with the default quotes, it's becomes 'it''s'.
		/// </summary>
		public static string SqlStr(string str)
		{
			// A null input is first passed through CFuncs.ToStr, so Contains and Replace below
			// work on its result rather than on null.
			if (str == null)
			{
				str = CFuncs.ToStr(str);
			}

			// Only single quotes are doubled, whatever characters SqlStrPrefix and SqlStrPostfix
			// are configured to.
			if (str.Contains("'"))
			{
				return SqlStrPrefix + str.Replace("'", "''") + SqlStrPostfix;
			}
			else
			{
				return SqlStrPrefix + str + SqlStrPostfix;
			}
		}

		/// <summary>
		/// Builds a comma-separated list of quoted literals, suited to an IN (...) value. For
		/// {"a","b"} the result is 'a','b'; an empty array gives an empty string.
		/// </summary>
		public static string SqlStr(string[] arr)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < arr.Length; i++)
			{
				// The comma is written whenever the builder already holds text, which places it
				// before every element after the first.
				if (sb.Length > 0)
				{
					sb.Append(",");
				}
				sb.Append(SqlStr(arr[ i ]));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Builds a date literal for SQL text using DateTimeFormatString or DateFormatString,
		/// wrapped in DatePrefix. DateTime.MinValue stands for "no date" and returns the bare
		/// keyword null, with no quotes.
		/// </summary>
		public static string SqlDate(DateTime dt, bool bIncludeTime)
		{
			if (dt == DateTime.MinValue)
			{
				return "null";
			}

			string sDateTimeFormat;
			if (bIncludeTime)
			{
				sDateTimeFormat = DateTimeFormatString;
			}
			else
			{
				sDateTimeFormat = DateFormatString;
			}

			// When the prefix is # (the Jet OLE DB setting made by UpdateDbSettings) the
			// configured formats are bypassed and yyyy/MM/dd is used, so the time part is dropped
			// even if bIncludeTime is true.
			if (DatePrefix == "#")
			{
				return DatePrefix + dt.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + DatePrefix;
			}
			else
			{
				// The invariant culture keeps digits and separators independent of the thread's
				// regional settings.
				return DatePrefix + dt.ToString(sDateTimeFormat, CultureInfo.InvariantCulture) + DatePrefix;
			}
		}

		/// <summary>
		/// Uses fixed dash-separated patterns with a 24-hour time instead of the configured
		/// formats, but still wraps the text in DatePrefix. There is no MinValue check here, so an
		/// empty date is written out as a literal instead of null.
		/// </summary>
		public static string ToSqliteDate(DateTime dt, bool bIncludeTime)
		{
			string ret;
			if (bIncludeTime)
			{
				ret = DatePrefix + dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + DatePrefix;
			}
			else
			{
				ret = DatePrefix + dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + DatePrefix;
			}
			return ret;
		}

		/// <summary>
		/// Date-only shorthand for SqlDate: the MinValue-to-null rule applies and DateFormatString
		/// is used.
		/// </summary>
		public static string SqlDate(DateTime dt)
		{
			return SqlDate(dt, false);
		}

		/// <summary>
		/// Date-and-time shorthand for SqlDate, formatted with DateTimeFormatString unless
		/// DatePrefix is #.
		/// </summary>
		public static string SqlDateTime(DateTime dt)
		{
			return SqlDate(dt, true);
		}


		/// <summary>
		/// Format the GUID from Guid to SQL string
		/// </summary>
		/// <param name="guid"></param>
		/// <returns>
		/// The 36-character GUID text enclosed in single quotes</returns>
		public static string SqlGuid(Guid guid)
		{
			// Guid.ToString() with no format argument gives the hyphenated form without braces;
			// the quote here is a literal single quote, not SqlStrPrefix.
			return "'" + guid.ToString() + "'";
		}


		/// <summary>
		/// Upper bound for a whole day: the time is reset to midnight and then 23 hours, 59 minutes
		/// and 57 seconds are added, so any input time on a given day becomes 23:59:57 of that day.
		/// The result is formatted with time.
		/// </summary>
		public static string SqlDateEndOfDay(DateTime dt)
		{
			if (dt == DateTime.MinValue)
			{
				return "null";
			}
			// Date strips the time part first, so the additions below always start from midnight
			// regardless of what dt carried.
			dt = dt.Date;
			dt = dt.AddHours(23);
			dt = dt.AddMinutes(59);
			dt = dt.AddSeconds(57);
			return SqlDate(dt, true);
		}

		/// <summary>
		/// Lower bound for a day: only the date part is formatted, with DateFormatString, so the
		/// literal stands for midnight. MinValue still gives null.
		/// </summary>
		public static string SqlDateBeginOfDay(DateTime dt)
		{
			if (dt == DateTime.MinValue)
			{
				return "null";
			}
			dt = dt.Date;
			return SqlDate(dt, false);
		}

		#endregion

		#region Where Clauses & Where Strings

		/// <summary>
		/// Append a string with default "equal" to and default "and" as binary operator.
		/// </summary>
		/// <param name="sbWhere">passed by reference</param>
		/// <param name="sFld_name"></param>
		/// <param name="sFld_value"></param>
		public static void AppendToWhere(StringBuilder sbWhere, string sFld_name, string sFld_value)
		{
			// The value is quoted here with SqlStr and then passed as ready-made SQL to the
			// operator overload, which uses = and AND.
			AppendToWhere(sbWhere, sFld_name, SqlStr(sFld_value), SqlStmBitOperatorEnum.AND);
		}

		/// <summary>
		/// Append a date with default "equal" to and default "and" as binary operator.
		/// </summary>
		/// <param name="sbWhere"></param>
		/// <param name="sFld_name"></param>
		/// <param name="sFld_value"></param>
		public static void AppendToWhere(StringBuilder sbWhere, string sFld_name, DateTime sFld_value,
		                                 bool bInclude_time_value)
		{
			// SqlDate turns DateTime.MinValue into the keyword null, so the criterion reads "field
			// = null" in that case.
			AppendToWhere(sbWhere, sFld_name, SqlDate(sFld_value, bInclude_time_value), SqlStmBitOperatorEnum.AND);
		}

		/// <summary>
		/// Append a integer with default "equal" to and default "and" as binary operator.
		/// </summary>
		/// <param name="sbWhere"></param>
		/// <param name="sFld_name"></param>
		/// <param name="sFld_value"></param>
		public static void AppendToWhere(StringBuilder sbWhere, string sFld_name, Int32 sFld_value)
		{
			// Numbers go into the criterion unquoted, as their ToString text.
			AppendToWhere(sbWhere, sFld_name, sFld_value.ToString(), SqlStmBitOperatorEnum.AND);
		}

		/// <summary>
		/// Append a long with default "equal" to and default "and" as binary operator.
		/// </summary>
		/// <param name="sbWhere"></param>
		/// <param name="sFld_name"></param>
		/// <param name="sFld_value"></param>
		public static void AppendToWhere(StringBuilder sbWhere, string sFld_name, Int64 sFld_value)
		{
			AppendToWhere(sbWhere, sFld_name, sFld_value.ToString(), SqlStmBitOperatorEnum.AND);
		}

		public static void AppendToWhere(StringBuilder sbWhere, string sFld_name, Decimal sFld_value)
		{
			// decimal.ToString() uses the current culture, so the decimal separator in the SQL
			// follows the thread's regional settings.
			AppendToWhere(sbWhere, sFld_name, sFld_value.ToString(), SqlStmBitOperatorEnum.AND);
		}

		public static void AppendToWhere(StringBuilder sbWhere, string sFld_name, Guid sFld_value)
		{
			// The Guid is wrapped in braces before quoting, giving '{xxxxxxxx-...}', unlike
			// SqlGuid and Sql(Guid), which write it without braces.
			AppendToWhere(sbWhere, sFld_name, SqlStr("{" + sFld_value.ToString() + "}"), SqlStmBitOperatorEnum.AND);
		}

		public static void AppendToWhere(StringBuilder sbWhere, string sFld_name, string sFld_value, SqlStmBitOperatorEnum eBitOperator)
		{
			// sFld_value must already be a SQL literal here; no quoting happens, and calling
			// ToString on a string returns the same text.
			AppendToWhere(sbWhere, sFld_name, sFld_value.ToString(), eBitOperator,
			              SqlStmOperatorEnum.EQUAL);
		}

		public static void AppendToWhere_Between(StringBuilder sbWhere, string sFld_name, decimal start_value,
		                                         decimal end_value)
		{
			// Numeric bounds are written unquoted and the criterion is joined to earlier ones with
			// AND.
			AppendToWhere_Between(sbWhere, sFld_name, start_value.ToString(), end_value.ToString(),
			                      SqlStmBitOperatorEnum.AND);
		}

		public static void AppendToWhere_Between(StringBuilder sbWhere, string sFld_name, int start_value,
		                                         int end_value)
		{
			AppendToWhere_Between(sbWhere, sFld_name, start_value.ToString(), end_value.ToString(),
			                      SqlStmBitOperatorEnum.AND);
		}

		public static void AppendToWhere_Between(StringBuilder sbWhere, string sFld_name, long start_value,
		                                         long end_value)
		{
			AppendToWhere_Between(sbWhere, sFld_name, start_value.ToString(), end_value.ToString(),
			                      SqlStmBitOperatorEnum.AND);
		}

		public static void AppendToWhere_Between(StringBuilder sbWhere, string sFld_name, DateTime dtStart_value,
		                                         DateTime dtEnd_value)
		{
			AppendToWhere_Between(sbWhere, sFld_name, dtStart_value, dtEnd_value, false);
		}

		public static void AppendToWhere_Between(StringBuilder sbWhere, string sFld_name, DateTime dtStart_value,
		                                         DateTime dtEnd_value, bool bInclude_time)
		{
			// With time included, CFuncs.GetDateBeginOfDay and GetDateEndOfDay adjust the start
			// and end before formatting. Without time, SqlDate writes date-only literals for the
			// bounds as given.
			if (bInclude_time)
			{
				dtStart_value = CFuncs.GetDateBeginOfDay(dtStart_value);
				dtEnd_value = CFuncs.GetDateEndOfDay(dtEnd_value);
			}
			AppendToWhere_Between(sbWhere, sFld_name, SqlDate(dtStart_value, bInclude_time),
			                      SqlDate(dtEnd_value, bInclude_time), SqlStmBitOperatorEnum.AND);
		}

		public static void AppendToWhere_Between(StringBuilder sbWhere, string sFld_name, string sStart_value,
		                                         string sEnd_value)
		{
			// Both bounds are quoted with SqlStr before reaching the generic overload, which
			// expects formatted literals.
			AppendToWhere_Between(sbWhere, sFld_name, SqlStr(sStart_value), SqlStr(sEnd_value), SqlStmBitOperatorEnum.AND);
		}

		public static void AppendToWhere_Between(StringBuilder sbWhere, string sFld_name, string sStart_value,
		                                         string sEnd_value, SqlStmBitOperatorEnum eBitOperator)
		{
			// Core BETWEEN writer; the bounds must already be SQL literals. For field qty with
			// bounds 1 and 5 on a builder holding "a = 1", the result is "a = 1  AND  (qty BETWEEN
			// 1 AND 5) ". On an empty builder no operator is written first.
			if (sbWhere.Length > 0)
			{
				sbWhere.AppendFormat(" {0} ", GetSqlStmBitOperator(eBitOperator));
			}

			// append the new criterion
			sbWhere.AppendFormat(" ({0} {1} {2} AND {3}) ", sFld_name,
			                     GetSqlStmOperator(SqlStmOperatorEnum.BETWEEN), sStart_value, sEnd_value);
		}


		public static void AppendToWhere(StringBuilder sbWhere, string sFld_name, string sFld_value,
		                                 SqlStmBitOperatorEnum eBitOperator, SqlStmOperatorEnum eOperator)
		{
			// Core criterion writer that every value-typed AppendToWhere overload ends in. The
			// connecting operator is written only when earlier criteria exist, so the first
			// criterion never starts with AND or OR.
			if (sbWhere.Length > 0)
			{
				sbWhere.AppendFormat(" {0} ", GetSqlStmBitOperator(eBitOperator));
			}

			// append the new criterion
			string sFormat;
			// IN and NOT IN put the value in parentheses. Passing SqlStr(new[]{"a","b"}) with IN
			// gives " status IN ('a','b') ".
			if (eOperator == SqlStmOperatorEnum.IN || eOperator == SqlStmOperatorEnum.NOT_IN)
			{
				sFormat = " {0} {1} ({2}) ";
			}
			else
			{
				sFormat = " {0} {1} {2} ";
			}
			sbWhere.AppendFormat(sFormat, sFld_name, GetSqlStmOperator(eOperator), sFld_value);
		}

		public static string GetSqlStmBitOperator(SqlStmBitOperatorEnum eBitOperator)
		{
			// Maps the connector enum to its keyword; any value other than AND or OR yields an
			// empty string.
			string ret = string.Empty;
			switch (eBitOperator)
			{
				case SqlStmBitOperatorEnum.AND:	ret = "AND"; break;
				case SqlStmBitOperatorEnum.OR: ret = "OR"; break;
			}
			return ret;
		}

		public static string GetSqlStmOperator(SqlStmOperatorEnum eOperator)
		{
			// Maps the comparison enum to its SQL text for AppendToWhere and
			// AppendToWhere_Between; an unlisted value yields an empty string.
			string ret = string.Empty;
			switch (eOperator)
			{
				case SqlStmOperatorEnum.LIKE: ret = "LIKE"; break;
				case SqlStmOperatorEnum.EQUAL: ret = "="; break;
				case SqlStmOperatorEnum.NOT_EQUAL: ret = "<>"; break;
				case SqlStmOperatorEnum.GREATER_THAN: ret = ">"; break;
				case SqlStmOperatorEnum.GREATER_EQUAL: ret = ">="; break;
				case SqlStmOperatorEnum.LESS_THAN: ret = "<"; break;
				case SqlStmOperatorEnum.LESS_EQUAL: ret = "<="; break;
				case SqlStmOperatorEnum.IN: ret = "IN"; break;
				case SqlStmOperatorEnum.NOT_IN: ret = "NOT IN"; break;
				case SqlStmOperatorEnum.BETWEEN: ret = "BETWEEN"; break;				
				case SqlStmOperatorEnum.IS: ret = "IS"; break;
				case SqlStmOperatorEnum.IS_NOT: ret = "IS NOT"; break;
                case SqlStmOperatorEnum.NOT_LIKE: ret = "NOT LIKE"; break;
            }
			return ret;
		}

		public static string GetSqlStmKeyword(SqlStmKeywordEnum eKeyword)
		{
			// Keyword text that the AppendWhereToSelectStm methods use both as a Regex.Split
			// pattern and when writing the keyword back. Every value is letters and single spaces,
			// so it works as a regex pattern unchanged.
			string ret = string.Empty;
			switch (eKeyword)
			{
                case SqlStmKeywordEnum.SELECT: ret = "SELECT"; break;
                case SqlStmKeywordEnum.JOIN: ret = "JOIN"; break;
				case SqlStmKeywordEnum.LEFT_OUTER_JOIN: ret = "LEFT OUTER JOIN"; break;
				case SqlStmKeywordEnum.RIGHT_OUTER_JOIN: ret = "RIGHT OUTER JOIN"; break;
				case SqlStmKeywordEnum.INNER_JOIN: ret = "INNER JOIN"; break;
				case SqlStmKeywordEnum.WHERE: ret = "WHERE"; break;
				case SqlStmKeywordEnum.ORDER_BY: ret = "ORDER BY"; break;
				case SqlStmKeywordEnum.GROUP_BY: ret = "GROUP BY"; break;
				case SqlStmKeywordEnum.HAVING: ret = "HAVING"; break;
			}
			return ret;
		}

		// May not work when the original string is in this kind of format: ...GROUP BY...ORDER BY...
		//				Use AppendWhereToSelectStm() instead
		public static void AppendWhereToSelectStm_old(string sOrig_select, string sWhere,
		                                          out StringBuilder sbModified_select)
		{
			// initialized the output arg
			sbModified_select = new StringBuilder(sOrig_select.Length + sWhere.Length + 50);

			// try to find the keyword "GROUP BY" or "ORDER BY" if any
			bool bFound_Order_keyword = false;

			// GROUP BY is tried first, and ORDER BY only when GROUP BY is absent. Matching ignores
			// case, and the matched keyword is removed from the parts, so it has to be written
			// back later.
			string[] parts = Regex.Split(sOrig_select, GetSqlStmKeyword(SqlStmKeywordEnum.GROUP_BY),
			                             RegexOptions.IgnoreCase);
			if (parts.Length == 1)
			{
				parts = Regex.Split(sOrig_select, GetSqlStmKeyword(SqlStmKeywordEnum.ORDER_BY), RegexOptions.IgnoreCase);
				// This flag is set whenever GROUP BY is absent, whether or not ORDER BY was found;
				// it only takes effect when parts has a second entry.
				bFound_Order_keyword = true;
			}

			// append the first part (before "GROUP BY" or "ORDER BY")
			sbModified_select.Append(parts[ 0 ]);

			// append the where clause, if any
			if (sWhere.Length > 0)
			{
				// Lowercase snapshot of the text before the split keyword, used only to look for
				// an existing WHERE.
				string rep = sbModified_select.ToString().ToLower();

				// "Where" in the select clause does not mean a where clause exists unless it comes after "FROM"
				int where_pos = rep.LastIndexOf("where");
				int from_pos = rep.LastIndexOf("from");

				bool bAny_where_found = true;
				// A WHERE after the last FROM means the statement already filters, so the new
				// condition is ANDed onto it. For example, "select * from t where a=1" with "b=2"
				// becomes "select * from t where a=1 AND b=2 ".
				if (where_pos > 0)
				{
					if (where_pos > from_pos)
					{
						sbModified_select.AppendFormat(" AND {0} ", sWhere);
						bAny_where_found = false;
					}
				}

				if (bAny_where_found)
				{
					sbModified_select.AppendFormat(" {0} {1}", GetSqlStmKeyword(SqlStmKeywordEnum.WHERE), sWhere);
				}
			}

			// append the second part (after "GROUP BY" or "ORDER BY"), if any
			if (parts.Length > 1)
			{
				if (bFound_Order_keyword)
				{
					sbModified_select.AppendFormat(" {0} {1}", GetSqlStmKeyword(SqlStmKeywordEnum.ORDER_BY),
					                               parts[ 1 ]);
				}
				else
				{
					sbModified_select.AppendFormat(" {0} {1}", GetSqlStmKeyword(SqlStmKeywordEnum.GROUP_BY),
					                               parts[ 1 ]);
				}
			}
		}

		// Able to produce more complex query, use this one to replace all it's predecessors.
		public static void AppendWhereToSelectStm(string sOrig_select, string sWhere,
		                                          out StringBuilder sbModified_select)
		{
			// initialized the output arg
			sbModified_select = new StringBuilder(sOrig_select.Length + sWhere.Length + 50);

			// try to find the keyword "GROUP BY" or "ORDER BY" if any
			bool bFound_Order_keyword = false;
			// Records which keyword produced the split, so that same keyword can be restored
			// between the parts and before the last one.
			bool bFound_Group_keyword = false;

			// GROUP BY takes precedence: when it is found, any ORDER BY stays inside the last part
			// and ends up after the inserted WHERE and GROUP BY.
			string[] parts = Regex.Split(sOrig_select, GetSqlStmKeyword(SqlStmKeywordEnum.GROUP_BY),
			                             RegexOptions.IgnoreCase);
			if (parts.Length == 1)
			{
				parts = Regex.Split(sOrig_select, GetSqlStmKeyword(SqlStmKeywordEnum.ORDER_BY), RegexOptions.IgnoreCase);
				// Here the ORDER BY flag is only true when the split actually found the keyword.
				bFound_Order_keyword = parts.Length > 1;
			}
			else
			{
				bFound_Group_keyword = true;
			}

			// With no keyword the whole statement is one part, and the where clause goes at its
			// end.
			if (parts.Length == 1)
			{
				// append first part only
				sbModified_select.Append(parts[ 0 ]);
			}
			else
			{
				// append all parts but the last, putting the "GROUP BY" or "ORDER BY" keyword back in between
				for (int i = 0; i < parts.Length - 1; i++)
				{
					// All parts except the last are rejoined with the keyword restored between
					// them, so the where clause lands before the last occurrence. For example,
					// "select a from t group by a" splits into "select a from t " and " a", and
					// produces "select a from t  WHERE x GROUP BY  a".
					if (i > 0)
					{
						if (bFound_Order_keyword)
						{
							sbModified_select.Append(" ").Append(GetSqlStmKeyword(SqlStmKeywordEnum.ORDER_BY));
						}
						else if (bFound_Group_keyword)
						{
							sbModified_select.Append(" ").Append(GetSqlStmKeyword(SqlStmKeywordEnum.GROUP_BY));
						}
					}
					sbModified_select.Append(parts[ i ]);
				}
			}

			// append the where clause, if any
			if (sWhere.Length > 0)
			{
				string rep = sbModified_select.ToString().ToLower();

				// "Where" in the select clause does not mean a where clause exists unless it comes after "FROM"
				int where_pos = rep.LastIndexOf("where");
				int from_pos = rep.LastIndexOf("from");

				bool bAny_where_found = true;
				// A "where" found at index 0, or one that is not after the last "from", does not
				// count as an existing clause, so a new WHERE keyword is written.
				if (where_pos > 0)
				{
					if (where_pos > from_pos)
					{
						sbModified_select.AppendFormat(" AND {0} ", sWhere);
						bAny_where_found = false;
					}
				}

				if (bAny_where_found)
				{
					sbModified_select.AppendFormat(" {0} {1}", GetSqlStmKeyword(SqlStmKeywordEnum.WHERE), sWhere);
				}
			}

			// append the last part (after "GROUP BY" or "ORDER BY"), if any
			if (parts.Length > 1)
			{
				if (bFound_Order_keyword)
				{
					sbModified_select.AppendFormat(" {0} {1}", GetSqlStmKeyword(SqlStmKeywordEnum.ORDER_BY),
					                               parts[ parts.Length - 1 ]);
				}
				else if (bFound_Group_keyword)
				{
					sbModified_select.AppendFormat(" {0} {1}", GetSqlStmKeyword(SqlStmKeywordEnum.GROUP_BY),
					                               parts[ parts.Length - 1 ]);
				}
			}
		}

		#endregion

		#region Connection string & Connection Methods

		/// <summary>
		/// Reads an entry by position in ConfigurationManager.ConnectionStrings; positions count
		/// every entry the configuration system exposes, including inherited ones.
		/// </summary>
		public static string GetConnStr(int index)
		{
			return
				ConfigurationManager.ConnectionStrings[ index ].ConnectionString;
		}

		/// <summary>
		/// Lookup by name; an unknown name makes the collection return null, so reading
		/// ConnectionString then throws NullReferenceException.
		/// </summary>
		public static string GetConnStr(string sConnection_string_name)
		{
			return
				ConfigurationManager.ConnectionStrings[ sConnection_string_name ].
					ConnectionString;
		}

		/// <summary>
		/// Returns a connection string name, not its value. Priority: the default_conn_str_name
		/// setting, then the name of entry 1 if its string is non-empty, then entry 2, then the
		/// literal name ConnectionString.
		/// </summary>
		public static string GetConnStrName_BestGuess()
		{
			string sConn_str_name = "";

			// Let the config file guide us
			sConn_str_name = CFuncs.ReadConfig("default_conn_str_name");
			if (!CFuncs.IsEmpty(sConn_str_name))
			{
				return sConn_str_name;
			}

			// Try connection string 1 ("local") first, then 2 ("server")
			sConn_str_name = GetConnStr(1);
			if (CFuncs.IsEmpty(sConn_str_name))
			{
				sConn_str_name = GetConnStr(2);
				if (CFuncs.IsEmpty(sConn_str_name))
				{
					sConn_str_name = "ConnectionString";
				}
				else
				{
					sConn_str_name = ConfigurationManager.ConnectionStrings[ 2 ].Name;
				}
			}
			else
			{
				sConn_str_name = ConfigurationManager.ConnectionStrings[ 1 ].Name;
			}
			return sConn_str_name;
		}

		/// <summary>
		/// Returns a connection string value. A value already held in _current_conn_str wins;
		/// otherwise the named default is looked up and stored there, so later calls skip the
		/// config read.
		/// </summary>
		public static string GetConnStr_BestGuess()
		{
			string sConn_str_name = string.Empty;

			if (!CFuncs.IsEmpty(_current_conn_str))
			{
				return _current_conn_str;
			}

			// Let the config file guide us
			sConn_str_name = CFuncs.ReadConfig("default_conn_str_name");
			if (!CFuncs.IsEmpty(sConn_str_name))
			{
				string sConn_str_value_tmp = ConfigurationManager.ConnectionStrings[ sConn_str_name ].ConnectionString;
				// The looked-up value is stored even when empty; an empty stored value is ignored
				// by the check above, so config is consulted again on the next call.
				SetCurrentConnStr(sConn_str_value_tmp);
				if (!CFuncs.IsEmpty(sConn_str_value_tmp))
				{
					return _current_conn_str;
				}
			}

			// Try connection string 1 ("local") first, then 2 ("server")
			sConn_str_name = GetConnStr(1);
			if (CFuncs.IsEmpty(sConn_str_name))
			{
				sConn_str_name = GetConnStr(2);
				if (CFuncs.IsEmpty(sConn_str_name))
				{
					sConn_str_name = ConfigurationManager.ConnectionStrings[ "ConnectionString" ].ConnectionString;
				}
			}
			return sConn_str_name;
		}

		public static void SetCurrentConnStr(string conn_str)
		{
			// _current_conn_str is static, so this override applies to the whole process; setting
			// it to empty brings back the config lookup in GetConnStr_BestGuess.
			_current_conn_str = conn_str;
		}

		public static string GetCurrentManuallySetConnStr()
		{
			return _current_conn_str;
		}

		#endregion

        #region Count / Sum / etc.

		/// <summary>
		/// Runs the query as a scalar on a new default CDb2 connection and returns the first column
		/// of the first row; the using block disposes the CDb2 before the value reaches the caller.
		/// </summary>
		public static object GetFieldValue(string sql)
		{
			using (CDb2 cn = new CDb2())
			{
				return GetFieldValue(cn.DbConn, null, sql);
			}
		}

		/// <summary>
		/// Builds "SELECT agg(field) AS expr1 FROM table [WHERE ...]" through the IDbConnection
		/// overload, on a CDb2 connection that is disposed afterwards.
		/// </summary>
		public static object GetFieldValue(SQLAggregateFuncEnum eAgg_func, string sFld_name, string sTb_name,
		                                   string sWhere)
		{
			using (CDb2 cn = new CDb2())
			{
				return GetFieldValue(cn.DbConn, eAgg_func, sFld_name, sTb_name, sWhere);
			}
		}


		/// <summary>
		/// Runs a non-query on a new default CDb2 connection and returns ExecuteNonQuery's count.
		/// </summary>
		public static int ExecSql(string sql)
		{
			using (CDb2 cn = new CDb2())
			{
				return ExecSql(cn.DbConn, null, sql);
			}
		}

		#endregion

		#region Datarow & Class Functions

		/// <summary>
		/// Stamps the audit columns using CFuncs.GetCurrentUid as the user id.
		/// </summary>
		public static void UpdateRecInfo(DataRow row)
		{
			string sUid = CFuncs.GetCurrentUid();
			UpdateRecInfo(row, sUid);
		}

		/// <summary>
		/// Creation columns are only touched for rows that are Added or Detached; modified_on and
		/// modified_by are set for every row. Each assignment has its own try/catch, so a table
		/// missing a column, or with an incompatible column type, just skips that column.
		/// </summary>
		public static void UpdateRecInfo(DataRow row, string sUid)
		{
			// Only an exactly empty id becomes (Unknown); a null sUid stays null.
			if (sUid == string.Empty) sUid = "(Unknown)";
			if (row.RowState == DataRowState.Added || row.RowState == DataRowState.Detached)
			{
				try
				{
					row[ "created_on" ] = DateTime.Now;
				}
				catch (Exception)
				{
				}
				try
				{
					// An existing creator is kept: created_by is filled only when CFuncs.IsEmpty
					// reports the current cell empty.
					if (CFuncs.IsEmpty(row[ "created_by" ])) row[ "created_by" ] = sUid;
				}
				catch (Exception)
				{
				}
			}
			try
			{
				row[ "modified_on" ] = DateTime.Now;
			}
			catch (Exception)
			{
			}
			try
			{
				row[ "modified_by" ] = sUid;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Updates caller-owned audit fields by reference. With a current IUser, modified_by
		/// becomes its LoginID; without one, existing values are kept and only empty ones become
		/// (Unknown). modified_on is set to DateTime.Now on every call, and created_on only while
		/// it has no value.
		/// </summary>
		public static void UpdateRecInfo(ref DateTime? modified_on, ref string modified_by,
		                                 ref DateTime? created_on, ref string created_by)
		{
			Alnovo.Security.IUser obUser = CFuncs.GetCurrentUserObjByIUser();
			if (obUser != null)
			{
				modified_by = obUser.LoginID;
				if (CFuncs.ToStr(created_by) == string.Empty) created_by = obUser.LoginID;
			}
			else
			{
				if (CFuncs.ToStr(modified_by) == string.Empty) modified_by = "(Unknown)";
				if (CFuncs.ToStr(created_by) == string.Empty) created_by = "(Unknown)";
			}
			modified_on = DateTime.Now;
			try
			{
				if (!created_on.HasValue) created_on = DateTime.Now;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Same rules as the nullable overload, except that an unset created_on is recognised by
		/// year 1, which is what default(DateTime) holds.
		/// </summary>
		public static void UpdateRecInfo(ref DateTime modified_on, ref string modified_by, ref DateTime created_on,
		                                 ref string created_by)
		{
            Alnovo.Security.IUser obUser = CFuncs.GetCurrentUserObjByIUser();
		    if (obUser != null)
			{
				modified_by = obUser.LoginID;
				if (CFuncs.ToStr(created_by) == string.Empty) created_by = obUser.LoginID;
			}
			else
			{
				if (CFuncs.ToStr(modified_by) == string.Empty) modified_by = "(Unknown)";
				if (CFuncs.ToStr(created_by) == string.Empty) created_by = "(Unknown)";
			}
			modified_on = DateTime.Now;
			try
			{
				if (created_on.Year == 1) created_on = DateTime.Now;
			}
			catch (Exception)
			{
			}
		}

		public static void SetTxRef(DbDataAdapter ad, DbTransaction tx)
		{
			// Each non-null adapter command is enlisted, because providers such as SqlClient
			// reject a command that runs on a connection with a pending local transaction unless
			// the command carries that transaction.
			if (ad.InsertCommand != null) ad.InsertCommand.Transaction = tx;
			if (ad.UpdateCommand != null) ad.UpdateCommand.Transaction = tx;
			if (ad.DeleteCommand != null) ad.DeleteCommand.Transaction = tx;
			if (ad.SelectCommand != null) ad.SelectCommand.Transaction = tx;
		}

		public static void SetTxRef(DbCommand[] cmd, DbTransaction tx)
		{
			// Every element is dereferenced, so the array must contain no null commands.
			foreach (DbCommand command in cmd)
			{
				command.Transaction = tx;
			}
		}

		public static void SetTxRef(DbDataAdapter ad, DbCommand[] cmd, DbTransaction tx)
		{
			// The two assignments are independent, so the order of the calls does not change the
			// result.
			SetTxRef(cmd, tx);
			SetTxRef(ad, tx);
		}

		/// <summary>
		/// Formatting a DataRow value type as a string, for using within the SQL string easily.
		/// </summary>
		/// <param name="obFldValue">DataRow value</param>
		/// <param name="dbType">Type of the DataRow value type</param>
		/// <returns>SQL literal.</returns>
		public static string SqlFmtFldValue(object obFldValue, Type dbType)
		{
			string sRet = string.Empty;
			// null and DBNull short-circuit to the NULL keyword before the type switch.
			if (obFldValue == null || obFldValue == DBNull.Value)
				return "NULL";
			// The switch uses the column's declared type, not the value's runtime type, and
			// converts the value to match with CFuncs helpers.
			switch (Type.GetTypeCode(dbType))
			{
				// Booleans become 1 or 0 unquoted, from CFuncs.ToBool applied to the value's text.
				case TypeCode.Boolean:
					if (CFuncs.ToBool(obFldValue.ToString()))
						sRet = "1";
					else
						sRet = "0";
					break;
				// Byte, SByte, and any Object type other than Guid throw. A byte[] column has
				// TypeCode Object, so a row with binary data cannot be formatted.
				case TypeCode.Byte:
					throw new Exception("Unsupported data type in FmtFldValue()");
				case TypeCode.Char:
					sRet = SqlStr(CFuncs.ToStr(obFldValue));
					break;
				case TypeCode.DBNull:
					sRet = "NULL";
					break;
				case TypeCode.DateTime:
					// Dates always include time through SqlDate, so a DateTime.MinValue value is
					// written as null.
					sRet = SqlDate(CFuncs.ToDate(obFldValue), true);
					break;
				// All numeric types go through CFuncs.ToDbl and come back as text from
				// CFuncs.ToStr, unquoted.
				case TypeCode.Double:
				case TypeCode.Decimal:
					sRet = CFuncs.ToStr(CFuncs.ToDbl(obFldValue));
					break;
				case TypeCode.Empty:
					sRet = "NULL";
					break;
				case TypeCode.Int16:
				case TypeCode.Int32:
				case TypeCode.Int64:
					sRet = CFuncs.ToStr(CFuncs.ToDbl(obFldValue));
					break;
				case TypeCode.Object:
					// Guid is the one supported Object type; its ToString text, without braces, is
					// quoted through SqlStr.
					if (dbType.FullName.Equals("System.Guid"))
						sRet = SqlStr(obFldValue.ToString());
					else
						throw new Exception("Unsupported data type in FmtFldValue()");
					break;
				case TypeCode.SByte:
					throw new Exception("Unsupported data type in FmtFldValue()");
				case TypeCode.Single:
					sRet = CFuncs.ToStr(CFuncs.ToDbl(obFldValue));
					break;
				case TypeCode.String:
					sRet = SqlStr(CFuncs.ToStr(obFldValue));
					break;
				case TypeCode.UInt16:
				case TypeCode.UInt32:
				case TypeCode.UInt64:
					sRet = CFuncs.ToStr(CFuncs.ToDbl(obFldValue));
					break;
			} //switch
			return sRet;
		}

		public static void CopyTb(DataTable src_tb, DataTable dst_tb)
		{
			// Delegates to the three-argument overload with bRaise_err_when_fld_missing set to
			// false.
			CopyTb(src_tb, dst_tb, false);
		}

		public static void CopyTb(DataTable src_tb, DataTable dst_tb, bool bRaise_err_when_fld_missing)
		{
			// The copy itself is done by a throwaway CTable instance.
			CTable t = new CTable();
			t.CopyTb(src_tb, dst_tb, bRaise_err_when_fld_missing);
			t = null;
		}

		/// <summary>
		/// Get all possible value for a specified field in a DataTable.
		/// </summary>
		/// <param name="tb">Source DataTable</param>
		/// <param name="sFld_name">Name of the field for the unique value</param>
		/// <returns>ArrayList containing field value</returns>
		public static ArrayList GetDistinctValue(DataTable tb, string sFld_name)
		{
			if (tb == null)
				throw new Exception("Parameter 'tb' cannot be null");
			if (CFuncs.IsEmpty(sFld_name))
				throw new Exception("Parameter 'sFld_name' cannot be blank/null");
			// ArrayList.Contains uses Equals, so boxed values compare by value and DBNull.Value
			// appears at most once. Values keep first-seen order, and each row scans the list
			// built so far.
			ArrayList al = new ArrayList();
			DataRow r;
			for (int i = 0; i < tb.Rows.Count; i++)
			{
				r = tb.Rows[ i ];
				if (!al.Contains(r[ sFld_name ]))
					al.Add(r[ sFld_name ]);
			}
			return al;
		}

		/// <summary>
		/// Will return TRUE if original value has been modified. Will return FALSE if row state is Added or Deleted 
		/// because no Original version availabled.
		/// </summary>
		/// <param name="row"></param>
		/// <param name="sFld_name"></param>
		/// <returns></returns>
		public static bool HasChangesInFld(DataRow row, string sFld_name)
		{
			// Rows without an Original version, such as new or detached rows, return false before
			// any cell is read.
			if (!row.HasVersion(DataRowVersion.Original))
			{
				return false;
			}
			else
			{
				// The current value picks the comparison mode. Numeric values are compared as
				// doubles, so 5 and 5.00 count as unchanged; anything else is compared as
				// CFuncs.ToStr text with string.CompareTo, which is culture-sensitive.
				bool ret
					= CFuncs.IsNumeric(row[ sFld_name ])
					  ? CFuncs.ToDbl(row[ sFld_name, DataRowVersion.Current ]).
					  	CompareTo(CFuncs.ToDbl(row[ sFld_name, DataRowVersion.Original ])) != 0
					  : CFuncs.ToStr(row[ sFld_name, DataRowVersion.Current ]).
					  	CompareTo(CFuncs.ToStr(row[ sFld_name, DataRowVersion.Original ])) != 0;
				return ret;
			}
		}

		/// <summary>
		/// Will return TRUE if original value has been modified. Will return FALSE if row state is Added or Deleted 
		/// because no Original version availabled.
		/// </summary>
		/// <param name="row"></param>
		/// <param name="sFld_name"></param>
		/// <returns></returns>
		public static bool DataRow_HasChanges(DataRow row, string sFld_name)
		{
			// Alias of HasChangesInFld with the same result.
			return HasChangesInFld(row, sFld_name);
		}

		/// <summary>
		/// Maps the Current version of the row onto obj.
		/// </summary>
		public static void DataRowToClass(DataRow row, object obj)
		{
			DataRowToClass(row, obj, DataRowVersion.Current);
		}

		/// <summary>
		/// Copies cells into same-named writable public properties of obj from the requested row
		/// version. Every writable property needs a matching column, because the row indexer throws
		/// for an unknown name. DBNull cells leave the property as it was.
		/// </summary>
		public static void DataRowToClass(DataRow row, object obj, DataRowVersion row_version)
		{
			PropertyInfo[] obProp_list = obj.GetType().GetProperties();
			object obFld_value;
			for (int i = 0; i < obProp_list.Length; i++)
			{
				if (obProp_list[ i ].CanWrite)
				{
					obFld_value = row[ obProp_list[ i ].Name, row_version ];
					if (!(obFld_value is DBNull))
					{
						CFuncs.Class_SetPropValue(obj, obProp_list[ i ], obFld_value);
					}
				}
			}
		}
	    
	    /// <summary>
    	/// Creates one object of type tObject for each row of the table and adds it to the list.
    	/// </summary>
    	/// <param name="tb"></param>
    	/// <param name="tObject"></param>
    	/// <param name="list"></param>
	    public static void DataTableToList(DataTable tb, Type tObject, IList list)
        {
    	    // A null table is rejected up front; a null list is only reached, and fails, when the
    	    // table has rows.
    	    if (tb == null)
    	    {
    		    throw new ArgumentNullException();
    	    }
    	    // Instances are created through the type's own assembly by full name, which needs a
    	    // public parameterless constructor; CreateInstance throws when there is none.
    	    Assembly assm = Assembly.GetAssembly(tObject);

    	    object obj;
            for (int i = 0; i < tb.Rows.Count; i++)
    	    {
    	        // Rows are mapped in tb.Rows order with the Current version, so list order follows
    	        // the table.
    	        obj = assm.CreateInstance(tObject.FullName);
    		    DataRowToClass(tb.Rows[ i ], obj);
    		    list.Add(obj);
    	    }
    	    obj = null;
    	    assm = null;
	    }

		/// <summary>
		/// r.Table is read outside any try, so a null row throws here, while a null table in the
		/// other overload returns false.
		/// </summary>
		public static bool IsFieldExist(DataRow r, string sFld_name)
		{
			return IsFieldExist(r.Table, sFld_name);
		}

		/// <summary>
		/// Linear search by column name using the IsEqual extension. Any exception, including a
		/// null table, is caught and reported as false.
		/// </summary>
		public static bool IsFieldExist(DataTable tb, string sFld_name)
		{
			try
			{
				foreach (DataColumn c in tb.Columns)
				{
					if (c.ColumnName.IsEqual(sFld_name))
					{
                        return true;
                    }
				}
                return false;
			}
			catch
			{
				return false;
			}
		}

        #endregion

        #region Db Type

		public static bool IsJetOleDb(string sConnection_string)
		{
			// True when "jet.oledb" occurs, ignoring case, after the first character, as it does
			// inside a Provider= entry.
			bool bIsJetOleDb = sConnection_string.ToLower().IndexOf("jet.oledb") > 0;
			return bIsJetOleDb;
		}

		/// <summary>
		/// Recognizes an MS SQL connection by the "sqloledb" provider or a SqlConnection object.
		/// </summary>
		/// <param name="cn"></param>
		/// <returns></returns>
		public static bool IsMsSqlDb(IDbConnection cn)
		{
			// Recognised by a provider name containing sqloledb after index 0 or by a
			// SqlConnection instance; any other provider or driver does not count.
			bool bIsMsSql = ((cn.ConnectionString.ToLower().IndexOf("sqloledb") > 0) || (cn is SqlClient.SqlConnection));
			return bIsMsSql;
		}

		public static void UpdateDbSettings()
		{
			// Switches DatePrefix to # when the best-guess connection string uses Jet OLE DB,
			// which makes SqlDate emit #yyyy/MM/dd# literals. It only sets #, never resets it, and
			// reading DatePrefix here may first load it from config.
			string sConn_str = CDbFuncs.GetConnStr_BestGuess();
			if (CDbFuncs.IsJetOleDb(sConn_str) && CDbFuncs.DatePrefix != "#")
			{
				CDbFuncs.DatePrefix = "#";
			}
		}

        #endregion


        public static void CopyTableSchema(DataTable src_tb, DataTable dst_tb)
		{
			// Delegates to CTable.CopySchema.
			CTable.CopySchema(src_tb, dst_tb);
		}


		/// <summary>
		/// Wrap the SQL function "month" with parameter.
		/// </summary>
		/// <param name="sFld_name">Should include table name or alias, e.g. "Order""</param>
		/// <returns></returns>
		public static string SqlMonth(string sFld_name)
		{
			// Produces month(field), for example month(o.order_date); the field text is inserted
			// as given, without quoting.
			string month_abbr = "month";
			string str = string.Format("{0}({1})", month_abbr, sFld_name);
			return str;
		}

		#region Validations

		public static void NotAllowEmpty(string fld_value, string err_msg)
		{
			// Throws CValidationException with the caller's message. HandleDeadlock rethrows this
			// exception type straight to its caller without retrying.
			if (CFuncs.IsEmpty(fld_value))
			{
				throw new CValidationException(err_msg);
			}
		}

		public static void NotAllowEmpty(DateTime fld_value, string err_msg)
		{
			// What counts as an empty date or Guid is decided by the CFuncs.IsEmpty overloads.
			if (CFuncs.IsEmpty(fld_value))
			{
				throw new CValidationException(err_msg);
			}
		}

		public static void NotAllowEmpty(Guid fld_value, string err_msg)
		{
			if (CFuncs.IsEmpty(fld_value))
			{
				throw new CValidationException(err_msg);
			}
		}

		public static void NotAllowEmpty(int fld_value, string err_msg)
		{
			// For int only zero counts as empty; negative values pass.
			if (fld_value == 0)
			{
				throw new CValidationException(err_msg);
			}
		}

		public static void NotAllowEmpty(int fld_value, string err_msg, int min_value)
		{
			// Here "empty" means below min_value: with min_value 1, a value of 0 throws and 1
			// passes.
			if (fld_value < min_value)
			{
				throw new CValidationException(err_msg);
			}
		}

		public static void NotAllowEmpty(decimal fld_value, string err_msg, decimal min_value)
		{
			if (fld_value < min_value)
			{
				throw new CValidationException(err_msg);
			}
		}

		public static void CheckMinValue(int fld_value, string err_msg, int min_value)
		{
			// Same test as the NotAllowEmpty(int, string, int) overload.
			if (fld_value < min_value)
			{
				throw new CValidationException(err_msg);
			}
		}

		public static void CheckMinValue(DateTime fld_value, string err_msg, DateTime min_value)
		{
			// Both date bounds are inclusive: only values strictly before min_value, or strictly
			// after max_value, throw.
			if (fld_value < min_value)
			{
				throw new CValidationException(err_msg);
			}
		}

		public static void CheckMaxValue(DateTime fld_value, string err_msg, DateTime max_value)
		{
			if (fld_value > max_value)
			{
				throw new CValidationException(err_msg);
			}
		}
		#endregion

		#region Common Sql expression generating...

		public static string Sql(Guid id)
		{
			// Short aliases for building SQL values. The Guid is written without braces through
			// SqlGuid, whereas AppendToWhere(Guid) adds braces.
			return SqlGuid(id);
		}

		public static string Sql(string s)
		{
			return SqlStr(s);
		}

		public static string Sql(int i)
		{
			// int text comes from CFuncs.ToStr, while long and short use ToString directly.
			return CFuncs.ToStr(i);
		}

		public static string Sql(long i)
		{
			return i.ToString();
		}

		public static string Sql(short i)
		{
			return i.ToString();
		}

		public static string Sql(DateTime d)
		{
			// Date only, through SqlDate: MinValue gives null.
			return SqlDate(d);
		}

		public static string Sql(DateTime d, bool include_time)
		{
			return SqlDate(d, include_time);
		}
		#endregion Common Sql expression generating...

        #region Common SQL operation

        public static string Sql<T>(IList list, Func<T, string> sql_callback)
        {
            // Joins the callback's results with commas, for example into an IN list; items 1, 2, 3
            // with x => Sql(x) give 1,2,3. foreach casts each element to T, so a list holding
            // other types throws InvalidCastException, and an empty list gives an empty string.
            string ret = string.Empty;
            foreach (T entity in list)
            {
                if (ret.IsNotEmpty())
                {
                    ret += ",";
                }
                ret += sql_callback(entity);
            }
            return ret;
        }

        #endregion Common SQL operation

        #region Db Engine support methods

        /// <summary>
        /// Entry in IsMsSQL's cache, one per distinct connection string: whether the server
        /// answered as MS SQL, and whether its server name contains the client host name.
        /// </summary>
        private class CDbInfo
        {
            public string connection_string { get; set; }
            public bool is_mssql { get; set; }
            public bool is_running_on_the_server { get; set; }
            public CDbInfo()
            {
            }
        }

        /// <summary>
        /// Process-wide connection string returned first by GetConnStr_BestGuess; it is filled by
        /// SetCurrentConnStr or by a successful config lookup and starts empty.
        /// </summary>
        private static string _current_conn_str = string.Empty;

        // a list of db engine.
        private static List<CDbInfo> _db_info_list = null;

        public static bool IsMsSQL(IDbConnection cn)
        {
            if (cn == null)
            {
                throw new ArgumentNullException("cn cannot be null");
            }

            // Only SqlConnection and OleDbConnection are probed; any other connection type returns
            // false without querying or caching.
            bool bSupported_db_type = false;
            if (cn is SqlClient.SqlConnection)
            {
                bSupported_db_type = true;
            }
            else if (cn is OleDbConnection)
            {
                bSupported_db_type = true;
            }

            if (bSupported_db_type)
            {
                // create a list of db engine.
                if (_db_info_list == null)
                {
                    // The first call only creates the list and skips the lookup, which would find
                    // nothing anyway.
                    _db_info_list = new List<CDbInfo>();
                }
                else
                {
                    // A cached answer for the same connection string, compared with
                    // CFuncs.IsEqual, is returned without touching the server.
                    CDbInfo info = _db_info_list.Find(
                        delegate(CDbInfo p)
                        {
                            return CFuncs.IsEqual(p.connection_string, cn.ConnectionString);
                        });
                    if (info != null)
                    {
                        return info.is_mssql;
                    }
                }

                CDbInfo new_info = new CDbInfo();
                new_info.connection_string = cn.ConnectionString;
                // The entry is cached before probing. The probe runs on cn as it is, so it needs
                // an open connection, and whatever the first probe concludes, including false
                // after an exception, is reused for every later call with that string.
                _db_info_list.Add(new_info);
                try
                {
                    using (IDbCommand cmd = cn.CreateCommand())
                    {
                        // The reported version text is searched for the SQL Server product name to
                        // decide the engine.
                        cmd.CommandText = "select @@version";
                        string str = CFuncs.ToStr(cmd.ExecuteScalar());
                        if (str.Contains("Microsoft SQL Server"))
                        {
                            new_info.is_mssql = true;

                            // now, retrieve further info to detect if "db on this machine" or not.
                            cmd.CommandText = "select @@servername as svr_name, host_name() as pc_name";
                            // The server name from @@servername is compared with host_name(), the
                            // client's machine name. When it contains the client name, for example
                            // server MYPC\INST and host MYPC, the database is treated as running
                            // on this machine.
                            using (DataTable tb = GetTable(cmd))
                            {
                                if (tb != null && tb.Rows.Count > 0 &&
                                    CFuncs.ToStr(tb.Rows[ 0 ][ "svr_name" ]).Contains(
                                        CFuncs.ToStr(tb.Rows[ 0 ][ "pc_name" ])))
                                {
                                    new_info.is_running_on_the_server = true;
                                }
                            }

                            // True is returned only after both probes; a version text without the
                            // product name falls through to false.
                            return true;
                        }
                    }
                }
                catch
                {
                    new_info.is_mssql = false;
                }
            }
            return false;
        }

        public static DateTime GetServerDateTime(IDbConnection cn, IDbTransaction tx)
        {
            // Returns the server's clock from select getdate() only for MS SQL on another machine;
            // otherwise it returns DateTime.Now. A non-null connection that is not MS SQL returns
            // at once, before the try block.
            if (cn != null && !IsMsSQL(cn))
            {
                return DateTime.Now;
            }
            IDbConnection local_cn = null;
            try
            {
                if (cn == null)
                {
                    local_cn = GetConn2();
                    if (!IsMsSQL(local_cn))
                    {
                        return DateTime.Now;
                    }
                }
                else
                {
                    local_cn = cn;
                }

                // Relies on IsMsSQL having filled _db_info_list; when the server runs on this
                // machine the local clock is taken as the server clock, saving a query.
                if (_db_info_list != null && _db_info_list.Count > 0)
                {
                    CDbInfo info = _db_info_list.Find(
                        delegate(CDbInfo p)
                        {
                            return CFuncs.IsEqual(p.connection_string, local_cn.ConnectionString);
                        });
                    if (info != null && info.is_running_on_the_server)
                    {
                        return DateTime.Now;
                    }
                }

                string sql = "select getdate()";
                using (IDbCommand cmd = local_cn.CreateCommand())
                {
                    // tx is attached so the query can run on a connection that has a pending
                    // transaction.
                    cmd.Transaction = tx;
                    cmd.CommandText = sql;
                    DateTime dtRet = (DateTime) CFuncs.ToDate(cmd.ExecuteScalar());
                    return dtRet;
                }
            }
            catch
            {
                // Any failure also falls back to the local clock, so a caller cannot tell which
                // source supplied the value.
                return DateTime.Now;
            }
            finally
            {
                // Only a connection created here through GetConn2 is disposed; a caller's cn is
                // left as it was.
                if (cn == null && local_cn != null)
                {
                    local_cn.Dispose();
                    local_cn = null;
                }
            }
        }

        public static bool IsSqlite(IDbConnection cn)
        {
            if (cn != null)
            {
                // The runtime type name is compared instead of referencing the SQLite assembly, so
                // this check needs no reference to that assembly.
                return CFuncsExtension.IsEqual(cn.GetType().ToString(), "System.Data.SQLite.SQLiteConnection");
            }
            return false;
        }

        #endregion Db Engine support methods

        #region Deadlock handling

        public enum DbProcessResult
        {
            /// <summary>
            /// NotYetRun is never returned by HandleDeadlock itself; the other three values are its
            /// possible outcomes.
            /// </summary>
            NotYetRun,
            Success,
            Failed,
            FailedDueToDeadlock

        }

        /// <summary>
        /// Cached retry limit; null means it has not been read yet. Because the field is public,
        /// clearing it to null forces a fresh config read.
        /// </summary>
        public static int? _max_retry_on_db_processs = null;

        /// <summary>
        /// Reads the namespaced key once and defaults to 5; the text is parsed by the ToInt
        /// extension.
        /// </summary>
        public static int MaxRetyrOnDbProcess
        {
            get
            {
                if (!_max_retry_on_db_processs.HasValue)
                {
                    string val = CFuncs.ReadConfig("Alnovo.Common.CDbFuncs.MaxRetyrOnDbProcess");
                    if (val.IsEmpty())
                    {
                        val = "5";
                    }
					_max_retry_on_db_processs = val.ToInt();
                }
                return _max_retry_on_db_processs.Value;
            }
            set { _max_retry_on_db_processs = value; }
        }

        /// <summary>
        /// Re-runs the action when a deadlock is detected, up to max_retry times.
        /// A negative max_retry uses MaxRetyrOnDbProcess.
        /// </summary>
        /// <param name="ad"></param>
        /// <param name="axn"></param>
        /// <param name="max_retry"></param>
        /// <param name="use_db_tx"></param>
        /// <returns></returns>
        public static DbProcessResult HandleDeadlock(Alnovo.DB.DataLib.CAdapter ad, Action<Alnovo.DB.DataLib.CAdapter> axn, int max_retry = 0, bool use_db_tx = true)
        {
            // iTry counts failed attempts, and the loop allows max_retry + 1 runs, so the default
            // max_retry of 0 means a single attempt. With max_retry 2, failures one and two retry;
            // the third sets iTry to 3, which is greater than 2, so the method returns.
            int iTry = 0;
            Alnovo.DB.DataLib.CLocalDbTrans tx2 = null;

            if (max_retry < 0)
            {
                max_retry = CDbFuncs.MaxRetyrOnDbProcess;
            }
            while (iTry <= max_retry)
            {
                // A new CLocalDbTrans is opened on the adapter for every attempt, so each retry
                // runs in a fresh transaction.
                if (use_db_tx)
                {
                    tx2 = new Alnovo.DB.DataLib.CLocalDbTrans(ad);
                }
                try
                {
                    // The action receives the same adapter on every attempt, so any state it
                    // leaves on ad carries into the next attempt.
                    axn(ad);

                     if (use_db_tx)
                    {
                        tx2.Commit();
                    }
                    return DbProcessResult.Success;
                }
                catch (CValidationException)
                {
                    // Validation failures are rolled back and passed on at once; they are not
                    // logged or retried here.
                    if (use_db_tx)
                    {
                        if (tx2 != null)
                        {
                            tx2.Rollback();
                        }
                    }
                    throw; // avoid catch by catch( sqlex )
                }
                catch (System.Data.SqlClient.SqlException sqlex)
                {
					// Every SqlException is rolled back, logged and counted. The two listed error
					// numbers pause through SleepAWhile(50, 200) and retry. Other SqlExceptions
					// leave this catch without continue or throw, so the loop also reruns the
					// action until the limit is reached.
					if (use_db_tx)
					{
						if (tx2 != null)
						{
							tx2.Rollback();
						}
					}
					CLogEx.AppendError(sqlex);
					iTry++;

                    // deadlock candidate
                    if (sqlex.Number == 1205 || sqlex.Number == 1222)
                    {
                        Threading.CThreadFuncs.SleepAWhile(50, 200);
                        if (use_db_tx)
                        {
                            // Dropping the reference keeps the rolled-back transaction from being
                            // reused; the next pass creates a new one.
                            tx2 = null;
                        }
                        if (iTry > max_retry)
                        {
                            return DbProcessResult.FailedDueToDeadlock;
                        }
                        continue;
                    }

                }
                catch (Exception ex)
				{
					// Other exceptions are classified by message text, so deadlock or lock-timeout
					// messages from other sources also retry. Anything else is rolled back, logged
					// and rethrown.
					if (use_db_tx)
					{
						if (tx2 != null)
						{
							tx2.Rollback();
						}
					}
					CLogEx.AppendError(ex);
					iTry++;
                    string sMsg = ex.Message.ToLower();
                    if (sMsg.Contains("deadlock") || sMsg.Contains("lock request time out"))
                    {
                        Threading.CThreadFuncs.SleepAWhile(50, 200);
                        if (use_db_tx)
                        {
                            tx2 = null;
                        }
                        if (iTry > max_retry)
                        {
                            return DbProcessResult.FailedDueToDeadlock;
                        }
                        continue;
                    }
                    throw;
                }
            }
            // Reached when a SqlException outside the listed numbers uses up the last allowed
            // attempt, or when the limit is below zero so no attempt runs at all.
            return DbProcessResult.Failed;
        }

        #endregion Deadlock handling

        #region DbConnection & DbCommand

        #region CDb2 support methods

        // use the connection string from config file that to make the CDb2 object using .NET 2.0 methods
        public static DbConnection GetConn2(string sConnStrName)
        {
            string sConnStr = string.Empty;
            // Any failure resolving the name, including an unknown name whose entry is null,
            // returns null instead of throwing.
            try
            {
                sConnStr = ConfigurationManager.ConnectionStrings[ sConnStrName ].ConnectionString;
            }
            catch (Exception)
            {
                return null;
            }

            // use the .NET 2.0 methods and provider that to create DbConnection, and CDb2 object.
            if (CFuncs.IsEmpty(sConnStr)) return null;
            // The returned connection comes from GetDbConn on a local CDb2 object that is neither
            // kept nor disposed here.
            CDb2 db = new CDb2(sConnStr);
            DbConnection cn = db.GetDbConn();
            return cn;
        }

        public static DbConnection GetConn2()
        {
            // Returns the DbConn of a new default CDb2. Callers in this class dispose it
            // themselves, as GetFieldValue2 does with using.
            CDb2 db = new CDb2();
            return db.DbConn;
        }

        public static DbProviderFactory GetDbProviderFactory()
        {
            // The provider is either set in the config ("db_engine")
            // or detected from the configured connection string.

            string sDb_engine = string.Empty;
            // When set, appSetting db_engine is taken as a provider invariant name and passed
            // straight to DbProviderFactories.
            try
            {
                sDb_engine = ConfigurationManager.AppSettings[ "db_engine" ];
            }
            catch
            {
            }

            DbProviderFactory factory = null;
            if (CFuncs.IsEmpty(sDb_engine))
            {
                // Detecting provider
                string sConn_str = GetConnStr_BestGuess();
                // Provider detection needs a connection string, so an empty best guess throws with
                // a message.
                if (CFuncs.IsEmpty(sConn_str)) throw new Exception("ConnectionString is missing in the config file.");
                factory = GetDbProviderFactory(sConn_str);
            }
            else
            {
                factory = DbProviderFactories.GetFactory(sDb_engine);
            }
            return factory;
        }

        public static DbProviderFactory GetDbProviderFactory(string sConnection_string)
        {
            // Maps a connection string to a provider invariant name. ODBC markers give
            // System.Data.Odbc, and SQLNCLI or SqlClient markers give System.Data.SqlClient. With
            // no "provider" text, the whole string is taken as the name; otherwise the Provider=
            // value is used. Empty or OLE DB-like names end as System.Data.OleDb.
            string sUpper = sConnection_string.ToUpper();
            string sProvider = string.Empty;
            if (sUpper.IndexOf("PROVIDER=MSDASQL") >= 0 || sUpper.IndexOf("DRIVER=") >= 0 ||
                sUpper.IndexOf("SYSTEM.DATA.ODBC") >= 0)
            {
                sProvider = "System.Data.Odbc";
            }
            else if (sUpper.IndexOf("PROVIDER=SQLNCLI") >= 0 || sUpper.IndexOf("SYSTEM.DATA.SQLCLIENT") >= 0)
            {
                sProvider = "System.Data.SqlClient";
            }

            // if "provider=" not found, it means the whole conn str is the provider name.
            else if (sUpper.IndexOf("PROVIDER") == -1)
            {
                // For example, passing System.Data.SQLite, which contains no "provider" text, uses
                // it verbatim as the invariant name.
                sProvider = sConnection_string;
            }

            else
            {
                // The first ;-separated entry containing "provider" is used. For example,
                // "Provider=SQLOLEDB;Data Source=x" yields SQLOLEDB, which the check below turns
                // into System.Data.OleDb. An entry with more than one '=' leaves the name empty,
                // which also ends as OleDb.
                string[] parameters = sConnection_string.Split(';');
                foreach (string parameter in parameters)
                {
                    if (parameter.ToUpper().Contains("PROVIDER"))
                    {
                        string[] parts = parameter.Split('=');
                        if (parts.Length == 2)
                        {
                            sProvider = parts[ 1 ];
                        }
                        break;
                    }
                }
            }

            // An empty result and any name containing OLEDB map to the OleDb provider.
            if (CFuncs.IsEmpty(sProvider) || sProvider.ToUpper().StartsWith("SQLOLEDB") ||
                sProvider.ToUpper().Contains("OLEDB"))
            {
                sProvider = "System.Data.OleDb";
            }

            // GetFactory throws when the invariant name is not registered.
            DbProviderFactory factory = DbProviderFactories.GetFactory(sProvider);
            return factory;
        }

        private static bool _has_reg_sqlite_provider = false;

        public static void RegisterSqliteProvider()
        {
            // Adds a System.Data.SQLite row to the in-memory provider table returned for the
            // system.data section, so DbProviderFactories.GetFactory can find it without a config
            // entry. The flag is set only when a row is added; if a registration already exists,
            // the check repeats on the next call.
            if (_has_reg_sqlite_provider)
            {
                return;
            }

            DataSet factories = ConfigurationManager.GetSection("system.data") as DataSet;

            if (factories != null && factories.Tables.Count > 0)
            {
                // Select filters on the InvariantName column; an existing registration, for
                // example from config, prevents a duplicate row.
                DataRow[] f = factories.Tables[ 0 ].Select("InvariantName='System.Data.SQLite'");
                if (f == null || f.Length == 0)
                {
                    string provider_name = "System.Data.SQLite";
                    string desc = "SQLite Data Provider";
                    string invariant_provider_name = provider_name;
                    string assembly_ver_info = "1.0.74.0";
                    string provider_fullname = string.Format("{0}.SQLiteFactory, {0}, Version={1}, Culture=neutral, PublicKeyToken=db937bc2d44ff139", provider_name, assembly_ver_info);

                    // The columns are filled in table order (Name, Description, InvariantName,
                    // AssemblyQualifiedName), with desc used for both of the first two.
                    factories.Tables[ 0 ].Rows.Add(
                        desc
                        , desc
                        , invariant_provider_name
                        , provider_fullname
                    );
                    _has_reg_sqlite_provider = true;
                }
            }
        }

        public static bool IsMySql()
        {
            // Reads appSetting db_engine_type on every call. A missing key gives null, whose
            // ToLower throws, and that is caught and reported as false.
            bool bIsMySql = false;
            string sProductName = string.Empty;
            try
            {
                sProductName = ConfigurationManager.AppSettings[ "db_engine_type" ];
                if (sProductName.ToLower() == DB_ENGINE_TYPE_MYSQL) bIsMySql = true;
            }
            catch
            {
                bIsMySql = false;
            }
            return bIsMySql;
        }

        public const string DB_ENGINE_TYPE_MYSQL = "mysql";

        public static string SqlToLong(DbConnection cn, string sFld_name)
        {
            // Wraps a field in the engine's integer cast: CLNG(f) for Jet OLE DB, CAST(f AS
            // signed) when config says mysql, otherwise CAST( f AS INT ). Jet is detected from
            // cn's connection string, MySQL only from config.
            string str;
            if (IsJetOleDb(cn.ConnectionString)) str = string.Format("CLNG( {0})", sFld_name);
            else if (IsMySql()) str = string.Format("CAST({0} AS signed)", sFld_name);
            else str = string.Format("CAST( {0} AS INT )", sFld_name);
            return str;
        }

        #endregion CDb2 support methods

        #region DbDataTable Fill

# region Fill DataTable using DbConnection

        public static DataTable GetTable(DbConnection cn, string sql)
        {
            return GetTable(cn, null, sql);
        }

        public static DataTable GetTable(DbConnection cn, DbTransaction tx, string sql)
        {
            // The new table is filled through FillTable2, which opens cn when needed and reads
            // through a data reader.
            DataTable tb = new DataTable();
            FillTable(cn, tx, sql, tb);
            return tb;
        }

        public static DataTable GetTable(DbCommand cmd)
        {
            DataTable tb = new DataTable();
            FillTable(cmd, tb);
            return tb;
        }

        public static DataTable GetTable(IDbCommand cmd)
        {
            // Unlike the DbCommand overload, this one goes through the schema-aware FillTable, so
            // AllowDBNull and string MaxLength follow the database.
            DataTable tb = new DataTable();
            FillTable(cmd, tb);
            return tb;
        }

        public static void FillTable(DbConnection cn, string sql, DataTable tb)
        {
            FillTable(cn, null, sql, tb);
        }

        public static void FillTable(DbConnection cn, DbTransaction tx, string sql, DataTable tb)
        {
            FillTable2(cn, tx, sql, tb);
        }

        /// <summary>
        /// Opens cn when needed and fills tb through the DbCommand FillTable, the same steps as
        /// FillTable2.
        /// </summary>
        [Obsolete("20-Oct-09-dev-")]
        public static void FillTable(DbProviderFactory factory, DbConnection cn,
                                     DbTransaction tx, string sql, DataTable tb)
        {
            // Retrieves A connection
            if (cn.State != ConnectionState.Open)
            {
                cn.Open();
            }

            // Creates a new command
            using (DbCommand cmd = cn.CreateCommand())
            {
                cmd.Transaction = tx;
                cmd.CommandText = sql;
                cmd.CommandType = CommandType.Text;

                // The table is filled through a data reader, not a data adapter.
                FillTable(cmd, tb);
            }
        }

        
        /// <summary>
        /// Opens cn when it is not open and leaves it open; the command is disposed once the reader
        /// has filled tb.
        /// </summary>
        public static void FillTable2(DbConnection cn, DbTransaction tx, string sql, DataTable tb)
        {
            // Retrieves A connection
            if (cn.State != ConnectionState.Open)
            {
                cn.Open();
            }

            // Creates a new command
            using (DbCommand cmd = cn.CreateCommand())
            {
                cmd.Transaction = tx;
                cmd.CommandText = sql;
                cmd.CommandType = CommandType.Text;

                FillTable(cmd, tb);
            }
        }

        public static void FillTable(DbCommand cmd, DataTable tb)
        {
            // Adds one column per reader field, using the field's name and CLR type, then copies
            // the rows. Columns are appended to what tb already has, so a table that already has a
            // column of the same name throws DuplicateNameException.
            if (cmd == null)
            {
                throw new ArgumentNullException();
            }
            if (tb == null)
            {
                throw new ArgumentNullException();
            }
            using (DbDataReader rd = cmd.ExecuteReader())
            {
                Type fld_data_type;
                DataRow row;
                for (int i = 0; i < rd.FieldCount; i++)
                {
                    fld_data_type = rd.GetFieldType(i);
                    tb.Columns.Add(rd.GetName(i), fld_data_type);
                }
                // BeginLoadData suspends notifications, index maintenance and constraints during
                // the load; EndLoadData restores them and throws if the loaded data breaks a
                // constraint.
                tb.BeginLoadData();
                while (rd.Read())
                {
                    row = tb.NewRow();
                    for (int j = 0; j < rd.FieldCount; j++)
                    {
                        row[ j ] = rd.GetValue(j);
                    }
                    tb.Rows.Add(row);
                }
                // AcceptChanges marks the loaded rows Unchanged, so a later adapter Update sees no
                // pending inserts.
                tb.AcceptChanges();
                tb.EndLoadData();
            }
        }

# endregion Fill DataTable using DbConnection

        public static DataSet GetTableWrapIntoDataSet(DbConnection cn, string sql)
        {
            DataSet ds = new DataSet();
            DataTable tb = GetTable(cn, sql);
            // A table added without a name receives a default name from the DataSet.
            ds.Tables.Add(tb);
            return ds;
        }

    # endregion DbDataTable Fill
        
        #region Fill FieldValue

        public static object GetFieldValue2(string sql)
        {
            // Same as GetFieldValue(string), but on a connection from GetConn2 that the using
            // block disposes.
            using (DbConnection cn = GetConn2())
            {
                return GetFieldValue(cn, null, sql);
            }
        }
        public static object GetFieldValue2(DbConnection cn, string sql)
        {
            return GetFieldValue(cn, null, sql);
        }

        public static object GetFieldValue(DbConnection cn, string sql)
        {
            return GetFieldValue(cn, null, sql);
        }


        public static object GetFieldValue(DbConnection cn, DbTransaction tx, string sql)
        {
            return GetFieldValue((IDbConnection)cn, (IDbTransaction)tx, sql);
        }

        public static object GetFieldValue(IDbConnection cn, IDbTransaction tx, string sql)
        {
            // Every GetFieldValue overload ends here. cn is opened only when Closed, so other
            // states such as Broken are left untouched.
            using (IDbCommand cmd = cn.CreateCommand())
            {
                if (cn.State == ConnectionState.Closed)
                {
                    cn.Open();
                }
                cmd.Connection = cn;
                cmd.Transaction = tx;
                cmd.CommandText = sql;
                cmd.CommandType = CommandType.Text;

                // Retrieves the query result
                object ob = cmd.ExecuteScalar();

                // ExecuteScalar gives the first column of the first row, null when there are no
                // rows, and DBNull.Value for a SQL NULL.
                return ob;
            }
        }

        public static object GetFieldValue2(SQLAggregateFuncEnum eAgg_func, string sFld_name,
                                            string sTb_name, string sWhere)
        {
            using (DbConnection cn = GetConn2())
            {
                return GetFieldValue(cn, eAgg_func, sFld_name, sTb_name, sWhere);
            }
        }

        public static object GetFieldValue(DbConnection cn, SQLAggregateFuncEnum eAgg_func, string sFld_name,
                                           string sTb_name, string sWhere)
        {
            return GetFieldValue(cn, null, eAgg_func, sFld_name, sTb_name, sWhere);
        }

        public static object GetFieldValue(DbConnection cn, DbTransaction tx, SQLAggregateFuncEnum eAgg_func,
                                           string sFld_name, string sTb_name, string sWhere)
        {
            return GetFieldValue((IDbConnection)cn, (IDbTransaction)tx, eAgg_func, sFld_name, sTb_name, sWhere);
        }

        public static object GetFieldValue(IDbConnection cn, IDbTransaction tx, SQLAggregateFuncEnum eAgg_func,
                                   string sFld_name, string sTb_name, string sWhere)
        {
            // Wraps the field in the chosen aggregate. For agg_Max, field seq, table t and where
            // a=1, the text is "SELECT MAX(seq) AS expr1 FROM t  WHERE a=1"; sWhere is inserted
            // after WHERE exactly as given.
            string sAgg_func_wrapper = string.Empty;
            switch (eAgg_func)
            {
                case SQLAggregateFuncEnum.agg_Average: sAgg_func_wrapper = string.Format("AVG({0})", sFld_name); break;
                case SQLAggregateFuncEnum.agg_Count: sAgg_func_wrapper = string.Format("COUNT({0})", sFld_name); break;
                case SQLAggregateFuncEnum.agg_GetFieldValue: sAgg_func_wrapper = string.Format("{0}", sFld_name); break;
                case SQLAggregateFuncEnum.agg_Max: sAgg_func_wrapper = string.Format("MAX({0})", sFld_name); break;
                case SQLAggregateFuncEnum.agg_Min: sAgg_func_wrapper = string.Format("MIN({0})", sFld_name); break;
                case SQLAggregateFuncEnum.agg_Sum: sAgg_func_wrapper = string.Format("SUM({0})", sFld_name); break;
                // An enum value outside the six cases throws before any SQL is built.
                default: throw new Exception("Invalid aggregate function.");
            }

            // Should not add "where 1 = 1" here, since where clauses built elsewhere may start with "AND",
            //          and prefixing "1 = 1" would give a script error - ... WHERE 1=1 AND AND ...

            // Format, Concate the full SQL
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat("SELECT {0} AS expr1 FROM {1} ", sAgg_func_wrapper, sTb_name);

            if (!CFuncs.IsEmpty(sWhere))
            {
                sb.AppendFormat(" WHERE {0}", sWhere);
            }

            // return the value
            return GetFieldValue(cn, tx, sb.ToString());
        }


        #endregion Fill FieldValue

        #region Exec

        public static int ExecSql(DbConnection cn, string sql)
        {
            return ExecSql(cn, null, sql);
        }

        public static int ExecSql(DbConnection cn, DbTransaction tx, string sql)
        {
            // cn is opened only when Closed, and the return value is ExecuteNonQuery's count,
            // which ADO.NET reports as -1 for statements other than INSERT, UPDATE and DELETE.
            using (DbCommand cmd = cn.CreateCommand())
            {
                if (cn.State == ConnectionState.Closed)
                {
                    cn.Open();
                }
                cmd.Connection = cn;
                cmd.Transaction = tx;
                cmd.CommandText = sql;
                cmd.CommandType = CommandType.Text;

                return cmd.ExecuteNonQuery();
            }
        }

        #endregion

        #region Count, Max

        /// <summary>
        /// Count the records of a table
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="sTbName"></param>
        /// <param name="sWhere"></param>
        /// <returns></returns>
        public static long GetCount(DbConnection cn, string sTbName, string sWhere)
        {
            return GetCount(cn, null, sTbName, sWhere);
        }

        public static long GetCount(DbConnection cn, DbTransaction tx, string sTbName, string sWhere)
        {
            // Counts rows with COUNT(*) and converts the scalar through its string form.
            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendFormat("SELECT COUNT(*) FROM {0} ", sTbName);
            if (!CFuncs.IsEmpty(sWhere))
            {
                sbSql.AppendFormat(" WHERE {0}", sWhere);
            }

            object ob = GetFieldValue(cn, tx, sbSql.ToString());
            if (ob != null)
            {
                return CFuncs.ToLong(ob.ToString());
            }
            // -1 signals that ExecuteScalar returned null, which is distinct from a count of 0.
            return -1;
        }

        public static object GetMax(DbConnection cn, string sFldName, string sTbName, string sWhere)
        {
            // MAX of the field, with no transaction.
            object o = GetFieldValue(cn, SQLAggregateFuncEnum.agg_Max, sFldName, sTbName, sWhere);
            return o;
        }

        public static long GetNextSeq(DbConnection cn, DbTransaction tx, string sTb_name, string sWhere)
        {
            // Next value of a column named seq: CFuncs.ToLong of MAX(seq) within sWhere, plus 1,
            // so a current maximum of 7 gives 8.
            long ret = CFuncs.ToLong(GetMax(cn, tx, "seq", sTb_name, sWhere)) + 1;
            return ret;
        }

        public static long GetNextSeq(DbConnection cn, string sTb_name, string sWhere)
        {
            long ret = CFuncs.ToLong(GetMax(cn, null, "seq", sTb_name, sWhere)) + 1;
            return ret;
        }

        public static object GetMax(DbConnection cn, DbTransaction tx, string sFldName, string sTbName, string sWhere)
        {
            object o = GetFieldValue(cn, tx, SQLAggregateFuncEnum.agg_Max, sFldName, sTbName, sWhere);
            return o;
        }

        #endregion Count, Max

        #region Check-In-Use

        public static bool IsRecInUse(DbConnection cn, string[] sTbArray, string sWhereClause, out string sUsedInTbName)
        {
            return IsRecInUse(cn, null, sTbArray, sWhereClause, out sUsedInTbName);
        }

        public static bool IsRecInUse(DbConnection cn, DbTransaction tx, string[] sTbArray, string sWhereClause, out string sUsedInTbName)
        {
            // Probes each table in turn with "SELECT TOP 1 * FROM t WHERE sWhereClause" and stops
            // at the first one that returns a row, naming it in sUsedInTbName. The same where
            // clause runs against every table, so each table needs the columns it references.
            if (cn.State != ConnectionState.Open)
            {
                cn.Open();
            }

            string sTb = string.Empty;
            sUsedInTbName = string.Empty;
            bool bIsRecordInUse = false;
            using (DbCommand cmd = cn.CreateCommand())
            {
                cmd.Transaction = tx;
                // For an ordinary zero-based array this walks 0 to Length-1; an empty array skips
                // the loop and returns false.
                for (int i = sTbArray.GetLowerBound(0); i <= sTbArray.GetUpperBound(0); i++)
                {
                    sTb = sTbArray[ i ];
                    cmd.CommandText = string.Format("SELECT TOP 1 * FROM {0} WHERE {1}", sTb, sWhereClause);
                    using (DbDataReader rd = cmd.ExecuteReader())
                    {
                        // Each reader is closed by its using block before the next query runs,
                        // which matters on providers that allow only one open reader per
                        // connection.
                        bIsRecordInUse = rd.Read();
                        if (bIsRecordInUse)
                        {
                            sUsedInTbName = sTb;
                            return true;
                        }
                    }
                }
            }
            return bIsRecordInUse;
        }

        #endregion Check-In-Use

        #region DbCommand & Parameters Processing

# region DbCommand

    public static DbCommand CreateCommand2(string sql)
		{
			// The connection stays open with the command; the caller disposes cmd.Connection.
			DbConnection cn = GetConn2();
			// GetConn2 supplies a new default connection, and CreateCommand opens it.
			return CreateCommand(cn, null, sql);
		}

		public static DbCommand CreateCommand(DbConnection cn, string sql)
		{
			return CreateCommand(cn, null, sql);
		}

		public static DbCommand CreateCommand(DbConnection cn, DbTransaction tx, string sql)
		{
			// The command comes back ready to execute, with cn opened when it was Closed and tx
			// attached; the caller owns and disposes the command.
			DbCommand cmd = cn.CreateCommand();
			if (cn.State == ConnectionState.Closed)
			{
				cn.Open();
			}
			cmd.Connection = cn;
			cmd.Transaction = tx;
			cmd.CommandText = sql;
			cmd.CommandType = CommandType.Text;
			return cmd;
		}


		public static int CopyToAuditLogTb(DataRow source_row, string destination_tb, DbConnection cn, DbTransaction tx)
		{
			// Convenience overload that adds no extra fields.
			return CopyToAuditLogTb(source_row, destination_tb, cn, tx, null);
		}

		/// <summary>
		/// Copy the original version of the DataRow to a normal table of same schema. e.g. detail_audit_log table. 
		/// Used for data modification tracing.
		/// </summary>
		/// <param name="source_row">DataRow object</param>
		/// <param name="destination_tb">string type</param>
		/// <returns></returns>
		public static int CopyToAuditLogTb(DataRow source_row, string destination_tb, DbConnection cn, DbTransaction tx, DataTable additional_fld_val_tb)
		{
			// The column list and the value list are built in parallel, one entry per column in
			// column order, so names and values stay aligned.
			StringBuilder sb_fld_list = new StringBuilder();
			StringBuilder sb_fld_val_list = new StringBuilder();
			string sFmt_fld_value;
			string sFmt;
			DataColumn source_fld;
			object ob_fld_value;
			for (int i = 0; i < source_row.ItemArray.Length; i++)
			{
				source_fld = source_row.Table.Columns[ i ];
				// A comma is written before every entry after the first, based on whether the
				// builder already holds text.
				if (sb_fld_list.Length > 0) sFmt = ",{0}"; else sFmt = "{0}";
				sb_fld_list.AppendFormat(sFmt, source_fld.ColumnName);

				if (sb_fld_val_list.Length > 0) sFmt = ",{0}"; else sFmt = "{0}";

				// The Original version is read, so the row must have one: an Added row makes this
				// indexer throw. The values written are the ones held before the pending edit.
				ob_fld_value = source_row[ i, DataRowVersion.Original ];
				sFmt_fld_value = SqlFmtFldValue(ob_fld_value, source_fld.DataType);
				sb_fld_val_list.AppendFormat(sFmt, sFmt_fld_value);
			}

			// migrate the additional fields
			if (additional_fld_val_tb != null)
			{
				// Only the first row of additional_fld_val_tb is used, so it needs at least one
				// row. Its columns are appended after the source columns, with their Current
				// values.
				DataRow add_row = additional_fld_val_tb.Rows[ 0 ];
				for (int i = 0; i < add_row.ItemArray.Length; i++)
				{
					source_fld = add_row.Table.Columns[ i ];
					if (sb_fld_list.Length > 0) sFmt = ",{0}"; else sFmt = "{0}";
					sb_fld_list.AppendFormat(sFmt, source_fld.ColumnName);

					if (sb_fld_val_list.Length > 0) sFmt = ",{0}"; else sFmt = "{0}";

					ob_fld_value = add_row[ i ];
					sFmt_fld_value = SqlFmtFldValue(ob_fld_value, source_fld.DataType);
					sb_fld_val_list.AppendFormat(sFmt, sFmt_fld_value);
				}
			}

			// build and run the insert statement
			string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2});", destination_tb, sb_fld_list.ToString(), sb_fld_val_list.ToString());
			// For string columns name and code with originals a and b and destination log, the
			// statement is INSERT INTO log (name,code) VALUES ('a','b');. CreateCommand attaches
			// tx, so the insert joins the caller's transaction.
			if (cn.State != ConnectionState.Open)
				cn.Open();
			using (DbCommand cmd = CreateCommand(cn, tx, sql))
			{
				int ret = cmd.ExecuteNonQuery();
				return ret;
			}
		}

# endregion DbCommand

        #region DbCommand Parmeter related

        public static DbParameter AddParam(DbCommand cmd, string sFieldName, DbType type, int iFieldSize)
		{
			// Creates a provider-specific parameter named @field with SourceColumn set to the same
			// field, so an adapter can bind it to a DataTable column. The generic DbType is set
			// first, then refined for SqlClient, OleDb or ODBC depending on the runtime parameter
			// type.
			DbParameter parameter = cmd.CreateParameter();
			parameter.DbType = type;
			parameter.ParameterName = "@" + sFieldName;
			parameter.SourceColumn = sFieldName;
			switch (type)
			{
				case DbType.String:
				case DbType.StringFixedLength:
				case DbType.AnsiString:
				case DbType.AnsiStringFixedLength:
					// Sizes below -1 are clamped to -1, which ADO.NET uses to mean maximum length.
					if (iFieldSize < -1)
					{
						iFieldSize = -1;
					}
					parameter.Size = iFieldSize;

					// the only case we need this extra line
					if (iFieldSize == int.MaxValue)
					{
						// Only AddParam_Memo passes int.MaxValue. For SqlClient the size is kept
						// and the type set to NVarChar; for OleDb the size becomes -1.
						if (parameter is SqlClient.SqlParameter)
						{
							SqlClient.SqlParameter param = (SqlClient.SqlParameter)parameter;
							param.SqlDbType = SqlDbType.NVarChar;
						}
						else if (parameter is OleDbParameter)
						{
							parameter.Size = -1;
						}
					}
					break;
				// DbType.Date maps to SqlDbType.DateTime for SqlClient parameters.
				case DbType.Date:
					if (parameter is SqlClient.SqlParameter)
					{
						SqlClient.SqlParameter param = (SqlClient.SqlParameter)parameter;
						param.SqlDbType = SqlDbType.DateTime;
					}
					break;
				// For OleDb, Jet connections get OleDbType.Date and others DBTimeStamp.
				// cmd.Connection is read here, so it must be set before an OleDb date-time
				// parameter is added.
				case DbType.DateTime:
					if (parameter is OleDbParameter)
					{
						OleDbParameter param = (OleDbParameter)parameter;
						if (IsJetOleDb(cmd.Connection.ConnectionString))
						{
							param.OleDbType = OleDbType.Date;
						}
						else
						{
							param.OleDbType = OleDbType.DBTimeStamp;
						}
					}
					else if (parameter is System.Data.Odbc.OdbcParameter)
					{
						System.Data.Odbc.OdbcParameter param = (System.Data.Odbc.OdbcParameter)parameter;
						param.OdbcType = System.Data.Odbc.OdbcType.DateTime;
					}
					else if (parameter is SqlClient.SqlParameter)
					{
						SqlClient.SqlParameter param = (SqlClient.SqlParameter)parameter;
						param.SqlDbType = SqlDbType.DateTime;
					}
					break;
				case DbType.Boolean:
					if (parameter is SqlClient.SqlParameter)
					{
						SqlClient.SqlParameter param = (SqlClient.SqlParameter)parameter;
						param.SqlDbType = SqlDbType.Bit;
					}
					break;
				case DbType.Currency:
					if (parameter is SqlClient.SqlParameter)
					{
						SqlClient.SqlParameter param = (SqlClient.SqlParameter)parameter;
						param.SqlDbType = SqlDbType.Money;
					}
					break;
				case DbType.Double:
					if (parameter is SqlClient.SqlParameter)
					{
						SqlClient.SqlParameter param = (SqlClient.SqlParameter)parameter;
						param.SqlDbType = SqlDbType.Float;
					}
					break;
				case DbType.Guid:
					if (parameter is SqlClient.SqlParameter)
					{
						SqlClient.SqlParameter param = (SqlClient.SqlParameter)parameter;
						param.SqlDbType = SqlDbType.UniqueIdentifier;
					}
					break;
				case DbType.Int32:
					if (parameter is SqlClient.SqlParameter)
					{
						SqlClient.SqlParameter param = (SqlClient.SqlParameter)parameter;
						param.SqlDbType = SqlDbType.Int;
					}
					break;
				case DbType.Int64:
					if (parameter is SqlClient.SqlParameter)
					{
						SqlClient.SqlParameter param = (SqlClient.SqlParameter)parameter;
						param.SqlDbType = SqlDbType.BigInt;
					}
					break;
				case DbType.Binary:
					// Make sure the size is set on the param for binary fields
					if (parameter is SqlClient.SqlParameter)
					{
						SqlClient.SqlParameter param = (SqlClient.SqlParameter)parameter;
						param.SqlDbType = SqlDbType.VarBinary;
						param.Size = iFieldSize;
					}
					break;
			}
			// The parameter is added to cmd and also returned, so the caller can set Value or
			// Direction.
			cmd.Parameters.Add(parameter);
			return parameter;
		}

		public static DbParameter AddParam_DateTime(DbCommand cmd, string sFieldName)
		{
			return AddParam(cmd, sFieldName, DbType.DateTime, 0);
		}

		public static DbParameter AddParam_Date(DbCommand cmd, string sFieldName)
		{
			return AddParam(cmd, sFieldName, DbType.Date, 0);
		}

		public static DbParameter AddParam_Currency(DbCommand cmd, string sFieldName)
		{
			return AddParam(cmd, sFieldName, DbType.Currency, 0);
		}

		public static DbParameter AddParam_Int32(DbCommand cmd, string sFieldName)
		{
			return AddParam(cmd, sFieldName, DbType.Int32, 0);
		}

		public static DbParameter AddParam_Int64(DbCommand cmd, string sFieldName)
		{
			return AddParam(cmd, sFieldName, DbType.Int64, 0);
		}

		public static DbParameter AddParam_Bool(DbCommand cmd, string sFieldName)
		{
			return AddParam(cmd, sFieldName, DbType.Boolean, 0);
		}

		public static DbParameter AddParam_String(DbCommand cmd, string sFieldName, int iFieldSize)
		{
			return AddParam(cmd, sFieldName, DbType.String, iFieldSize);
		}

		public static DbParameter AddParam_Binary(DbCommand cmd, string sFieldName, int iFieldSize)
		{
			return AddParam(cmd, sFieldName, DbType.Binary, iFieldSize);
		}

		public static DbParameter AddParam_Memo(DbCommand cmd, string sFieldName)
		{
			// int.MaxValue triggers the maximum-length handling in AddParam's string branch.
			const int cMax_Blob_size = int.MaxValue;
			return AddParam(cmd, sFieldName, DbType.String, cMax_Blob_size);
		}

		/// <summary>
		/// Give field "sFieldName" a DBType "double", and further gives it a precision and a scale.
		/// Precision : # of total digits, can also be considered as "total field length"
		/// Scale     : # of digits on the right side of the decimal point, e.g. the 0.24 in 245.24 
		/// </summary>
		/// <param name="cmd"></param>
		/// <param name="sFieldName"></param>
		/// <param name="iPrecision"></param>
		/// <param name="iScale"></param>
		/// <returns></returns>
		public static DbParameter AddParam_Double(DbCommand cmd, string sFieldName, byte iPrecision, byte iScale)
		{
			// Precision and scale are set through the provider's concrete type. Any other provider
			// throws after the parameter has already been added to cmd.
			DbParameter param = AddParam(cmd, sFieldName, DbType.Double, 0);
			if (param is OleDbParameter)
			{
				OleDbParameter d = (OleDbParameter)param;
				d.Precision = iPrecision;
				d.Scale = iScale;
			}
			else if (param is System.Data.Odbc.OdbcParameter)
			{
				System.Data.Odbc.OdbcParameter d = (System.Data.Odbc.OdbcParameter)param;
				d.Precision = iPrecision;
				d.Scale = iScale;
			}
			else if (param is SqlClient.SqlParameter)
			{
				SqlClient.SqlParameter d = (SqlClient.SqlParameter)param;
				d.Precision = iPrecision;
				d.Scale = iScale;
			}
			else
			{
				throw new Exception("Unsupported data provider");
			}
			return param;
		}

		public static DbParameter AddParam_Guid(DbCommand cmd, string sFieldName)
		{
			// 16 is the byte length of a Guid, but AddParam only applies a size for string and
			// binary types, so it has no effect here.
			return AddParam(cmd, sFieldName, DbType.Guid, 16);
		}

		#endregion DbCommand Parmeter related

        #endregion DbCommand & Parameters Processing

        #region Scoped Data Related Functions

		public static void DeleteSessionData(string sTb_name)
		{
			// Deletes the current session's rows on a new default CDb2 connection that is disposed
			// afterwards.
			using (CDb2 destroyer = new CDb2())
			{
				DeleteSessionData(destroyer.DbConn, null, sTb_name);
			}
		}

		public static void DeleteSessionData(DbConnection cn, string sTb_name)
		{
			// The session id comes from CFuncs.GetCurrentSessUid, and there is no transaction.
			DeleteSessionData(cn, null, CFuncs.GetCurrentSessUid(), new string[] {sTb_name});
		}

		public static void DeleteSessionData(DbConnection cn, DbTransaction tx, string sTb_name)
		{
			DeleteSessionData(cn, tx, CFuncs.GetCurrentSessUid(), new string[] {sTb_name});
		}

		/// <summary>
		/// Clear all scoped data in a list of table.
		/// </summary>
		/// <param name="sTb_name"></param>
		public static void DeleteSessionData(DbConnection cn, string[] sTb_name)
		{
			DeleteSessionData(cn, null, CFuncs.GetCurrentSessUid(), sTb_name);
		}

		public static void DeleteSessionData(DbConnection cn, DbTransaction tx, Guid sess_uid, string sTb_name)
		{
			DeleteSessionData(cn, tx, sess_uid, new string[] {sTb_name});
		}

		public static void DeleteSessionData(DbConnection cn, DbTransaction tx, string sess_uid, string sTb_name)
		{
			DeleteSessionData(cn, tx, sess_uid, new string[] {sTb_name});
		}

		public static void DeleteSessionData(DbConnection cn, DbTransaction tx, string sess_uid, string[] sTb_name)
		{
			string sql;
			// For each table, runs DELETE FROM t WHERE sess_uid='...', with the id quoted as a
			// string. Errors are logged through CLogEx and swallowed per table, so one failing
			// table does not stop the rest and the caller never sees an exception.
			for (int i = 0; i < sTb_name.Length; i++)
			{
				sql = string.Format(@"
DELETE FROM {0}
WHERE sess_uid={1}
", sTb_name[ i ]
									, SqlStr(sess_uid)
					);
				try
				{
					int ret = ExecSql(cn, tx, sql);
				}
				catch (Exception e)
				{
					CLogEx.AppendError(e);
				}
			}
		}


		public static void DeleteSessionData(DbConnection cn, DbTransaction tx, Guid sess_uid, string[] sTb_name)
		{
			string sql;
			// Guid variant: the id is quoted with SqlGuid (hyphenated, no braces); otherwise it
			// behaves like the string overload.
			for (int i = 0; i < sTb_name.Length; i++)
			{
				sql = string.Format(@"
DELETE FROM {0}
WHERE sess_uid={1}
", sTb_name[ i ]
									, SqlGuid(sess_uid)
					);
				try
				{
					int ret = ExecSql(cn, tx, sql);
				}
				catch (Exception e)
				{
					CLogEx.AppendError(e);
				}
			}
		}

		#endregion Scoped Data Related Functions

		#region Conn related

		/// <summary>
		/// Create connection directly from the assembly file
		/// </summary>
		/// <param name="provider_file_name">Full path of the assembly file</param>
		/// <param name="provider_class_name">Name of the class to instantiate</param>
		/// <returns></returns>
		public static IDbConnection GetConnFromDll(string provider_file_name, string provider_class_name)
		{
			// LoadFile requires an absolute path and loads that exact file. CreateInstance returns
			// null when the class name is not found, and the cast passes that null through as the
			// result.
			Assembly assm = System.Reflection.Assembly.LoadFile(provider_file_name);

			// Managed connection provider
			IDbConnection cn = (IDbConnection) assm.CreateInstance(provider_class_name);

			return cn;
		}

		#endregion

		#region Db Engine Immediate Execution Support 

		public static DataTable
			GetTable(IDbConnection cn, string sql)
		{
			return GetTable(cn, null, sql);
		}

		public static DataTable GetTable(IDbConnection cn, string sql, int iNumber_records)
		{
			// iNumber_records caps how many rows are loaded; -1 means no limit.
			return GetTable(cn, null, sql, iNumber_records);
		}

		public static DataTable GetTable(IDbConnection cn, IDbTransaction tx, string sql)
		{
			DataTable tb = new DataTable();
			FillTable(cn, tx, sql, tb);

			return tb;
		}

		public static DataTable GetTable(IDbConnection cn, IDbTransaction tx, string sql, int iNumber_records)
		{
			DataTable tb = new DataTable();
			FillTable(cn, tx, sql, tb, iNumber_records);

			return tb;
		}

		public static void FillTable(IDbConnection cn, IDbTransaction tx, string sql, DataTable tb)
		{
			FillTable(cn, tx, sql, tb, -1);
		}

		public static void FillTable(IDbConnection cn, IDbTransaction tx, string sql, DataTable tb,
									 int iNumber_records)
		{
			// Retrieves A connection
			if (cn.State != ConnectionState.Open)
			{
				cn.Open();
			}

			// Creates a new command
			using (IDbCommand cmd = cn.CreateCommand())
			{
				cmd.Transaction = tx;
				cmd.CommandText = sql;
				cmd.CommandType = CommandType.Text;

				FillTable(cmd, tb, iNumber_records);
			}
		}

		public static void FillTable(IDbCommand cmd, DataTable tb)
		{
			FillTable(cmd, tb, -1);
		}

        public static void FillTable(IDbCommand cmd, DataTable tb, int iNumber_records)
        {
            DataTable obDummy;
            FillTable(cmd, tb, iNumber_records, out obDummy, false);
        }

        public static void FillTable(IDbCommand cmd, DataTable tb, int iNumber_records, out DataTable tb_schema)
        {
            FillTable( cmd, tb, iNumber_records, out tb_schema, false );
        }
        
        public static void FillTable(IDbCommand cmd, DataTable tb, int iNumber_records, out DataTable tb_schema, bool ignore_null_column_setting)
        {
			// Builds columns from the reader's GetSchemaTable, so AllowDBNull and string MaxLength
			// come from the database unless ignore_null_column_setting makes every column
			// nullable. The schema table, or null, is handed back through tb_schema.
			if (cmd == null)
			{
				throw new ArgumentNullException();
			}
			if (tb == null)
			{
				throw new ArgumentNullException();
			}

			using (IDataReader rd = cmd.ExecuteReader())
			{
				tb_schema = rd.GetSchemaTable();

				// When the reader reports no schema, as for a statement that returns no result
				// set, tb is left unchanged.
				if (tb_schema != null)
				{
					Type fld_data_type;
					DataRow schema_row;
					DataColumn col;

					for (int i = 0; i < tb_schema.Rows.Count; i++)
					{
						schema_row = tb_schema.Rows[i];
						// Schema row i and reader field i describe the same column, so one index
						// serves both.
						fld_data_type = rd.GetFieldType(i);

						col = new DataColumn(CFuncs.ToStr(schema_row[ "ColumnName" ]), fld_data_type);
						if (ignore_null_column_setting)
						{
							col.AllowDBNull = true;
						}
						else
						{
							col.AllowDBNull = CFuncs.ToBool(schema_row[ "AllowDBNull" ]);
						}

						// With MaxLength set, the DataTable throws when a longer string is
						// assigned to the column, at load or on later edits.
						if (fld_data_type == typeof(string))
						{
							// some rule of process on string width - allow over-width data, to cause error in some level but not all levels.
							col.MaxLength = CFuncs.ToInt(schema_row[ "ColumnSize" ]);
						}

						tb.Columns.Add(col);
					}

					tb.BeginLoadData();
					while (rd.Read())
					{
						// The limit is checked after Read, so with a limit of 10 the eleventh row
						// is read but not added. A limit of 0 loads no rows, and -1 loads all of
						// them.
						if (iNumber_records != -1 && tb.Rows.Count == iNumber_records)
						{
							break;
						}
						DataRow row = tb.NewRow();
						for (int j = 0; j < rd.FieldCount; j++)
						{
							row[j] = rd.GetValue(j);
						}

						tb.Rows.Add(row);
					}
					// The loaded rows are marked Unchanged before EndLoadData re-enables
					// constraints.
					tb.AcceptChanges();
					tb.EndLoadData();
				}
			}
		}

		/// <summary>
		/// Fill the dataset with one command, fill every ResultSets into dataset as dataTable.
		/// </summary>
		/// <param name="cmd">
		/// Db command which contain DML to query the DB. Could be multiple sets of commands.
		/// All resultSets return from the command would be loaded into dataset object
		/// </param>
		/// <param name="ds">
		/// dataset for resultSets to load
		/// </param>
		public static void FillTable(IDbCommand cmd, DataSet ds)
		{
			FillTable(cmd, ds, -1, null);
		}

		public static void FillTable(IDbCommand cmd, DataSet ds, int iNumber_records, System.Collections.Generic.List< DataTable > tb_schema_list)
		{
			// Loads every result set of one command into ds as tables named 1, 2, 3 and so on,
			// after clearing ds.Tables and tb_schema_list.
			if (cmd == null)
			{
				throw new ArgumentNullException("cmd cannot be null");
			}
			if (ds == null)
			{
				throw new ArgumentNullException("ds cannot be null");
			}

			using (IDataReader rd = cmd.ExecuteReader())
			{
				Type fld_data_type;
				DataTable tb;
				DataTable schema;
				DataRow row;
				DataColumn col;
				int tb_count = 1;
				ds.Tables.Clear();

				// callback schema info
				if (tb_schema_list != null)
				{
					tb_schema_list.Clear();
				}

				// EndInit sits in finally, so a failed read still ends the DataSet's
				// initialization.
				ds.BeginInit();
				try
				{
					do
					{
						// populate the dataset with the current resultset
						schema = rd.GetSchemaTable();

						if (schema != null)
						{
							if (tb_schema_list != null)
							{
								tb_schema_list.Add(schema);
							}

							// Create the datatable columns from the resultset schema.
							tb = ds.Tables.Add(tb_count.ToString());
							// Schema rows and reader fields share index i, as in the single-table
							// overload.
							for (int i = 0; i < schema.Rows.Count; i++)
							{
								row = schema.Rows[ i ];

								fld_data_type = rd.GetFieldType(i);

								col = new DataColumn(CFuncs.ToStr(row[ "ColumnName" ]), fld_data_type);
								// AllowDBNull always follows the database here; there is no option
								// to ignore it.
								col.AllowDBNull = CFuncs.ToBool(row[ "AllowDBNull" ]);
								if (fld_data_type == typeof(string))
								{
									// some rule of process on string width - allow over-width data, to cause error in some level but not all levels.
									col.MaxLength = CFuncs.ToInt(row[ "ColumnSize" ]);
								}
								tb.Columns.Add(col);
							}

							// without column specifications, the following will not work.
							// Enter the rows
							tb.BeginLoadData();
							while (rd.Read())
							{
								// Same per-set row cap. After a break, NextResult skips the
								// remaining rows of that set.
								if (iNumber_records != -1 && tb.Rows.Count == iNumber_records)
								{
									break;
								}
								row = tb.NewRow();
								for (int j = 0; j < rd.FieldCount; j++)
								{
									row[ j ] = rd.GetValue(j);
								}

								tb.Rows.Add(row);
							}
							tb.AcceptChanges();
							tb.EndLoadData();

						}

						// The counter advances even for a result without schema, so table names
						// can skip numbers, for example 1 and 3.
						tb_count++;

						// finally, try to get the next resultset if any
					} while (rd.NextResult());
				}
				finally
				{
					ds.EndInit();
				}
			}
		}

		public static DataSet GetDataSet(DbCommand cmd)
		{
			// The app-level factory is used only to create the adapter; cmd keeps its own
			// connection and should belong to the same provider. Fill opens a closed connection
			// and closes it again, and names the tables Table, Table1 and so on.
			DbProviderFactory factory = GetDbProviderFactory();
			if (factory != null)
			{
				using (DbDataAdapter ad = factory.CreateDataAdapter())
				{
					ad.SelectCommand = cmd;
					DataSet ds = new DataSet();
					ad.Fill(ds);
					return ds;
				}
			}
			return null;
		}

		public static int ExecSql(IDbConnection cn, string sql)
		{
			return ExecSql(cn, null, sql);
		}

		public static int ExecSql(IDbConnection cn, IDbTransaction tx, string sql)
		{
			// Interface counterpart of the DbConnection ExecSql, usable with connections such as
			// those from GetConnFromDll; cn is opened only when Closed.
			using (IDbCommand cmd = cn.CreateCommand())
			{
				if (cn.State == ConnectionState.Closed)
				{
					cn.Open();
				}
				cmd.Connection = cn;
				cmd.Transaction = tx;
				cmd.CommandText = sql;
				cmd.CommandType = CommandType.Text;

				return cmd.ExecuteNonQuery();
			}
		}

		public static bool IsRecInUse(IDbConnection cn, string[] sTbArray, string sWhereClause, out string sUsedInTbName)
		{
			return IsRecInUse(cn, null, sTbArray, sWhereClause, out sUsedInTbName);
		}

		public static bool IsRecInUse(IDbConnection cn, IDbTransaction tx, string[] sTbArray, string sWhereClause, out string sUsedInTbName)
		{
			// Interface counterpart of the DbConnection IsRecInUse, with the same per-table TOP 1
			// probe and early return.
			if (cn.State != ConnectionState.Open)
			{
				cn.Open();
			}

			string sTb = string.Empty;
			sUsedInTbName = string.Empty;
			bool bIsRecordInUse = false;
			using (IDbCommand cmd = cn.CreateCommand())
			{
				cmd.Transaction = tx;
				for (int i = sTbArray.GetLowerBound(0); i <= sTbArray.GetUpperBound(0); i++)
				{
					sTb = sTbArray[ i ];
					cmd.CommandText = string.Format("SELECT TOP 1 * FROM {0} WHERE {1}", sTb, sWhereClause);
				
					using (IDataReader rd = cmd.ExecuteReader())
					{
						bIsRecordInUse = rd.Read();
						if (bIsRecordInUse)
						{
							sUsedInTbName = sTb;
							return true;
						}
					}
				}
			}
			return bIsRecordInUse;
		}

		#endregion Db engine transaction type related

		#endregion

		#region Enums

		/// <summary>
		/// Chooses the wrapper GetFieldValue puts around the field; agg_GetFieldValue leaves the
		/// field unwrapped.
		/// </summary>
		public enum SQLAggregateFuncEnum
		{
			agg_Average = 0,
			agg_Count = 1,
			agg_GetFieldValue = 2,
			agg_Max = 3,
			agg_Min = 4,
			agg_Sum = 5
		}

		/// <summary>
		/// Connectors that AppendToWhere writes between criteria, with text from
		/// GetSqlStmBitOperator.
		/// </summary>
		public enum SqlStmBitOperatorEnum
		{
			AND = 0,
			OR = 1
		}

		/// <summary>
		/// Keywords mapped by GetSqlStmKeyword; WHERE, ORDER_BY and GROUP_BY drive
		/// AppendWhereToSelectStm.
		/// </summary>
		public enum SqlStmKeywordEnum
		{
			SELECT = 0,
			JOIN = 1,
			LEFT_OUTER_JOIN = 2,
			RIGHT_OUTER_JOIN = 3,
			INNER_JOIN = 4,
			WHERE = 5,
			ORDER_BY = 6,
			GROUP_BY = 7,
			HAVING = 8
		}

		/// <summary>
		/// Operators mapped by GetSqlStmOperator. IN and NOT_IN make AppendToWhere add parentheses,
		/// and BETWEEN is used by AppendToWhere_Between.
		/// </summary>
		public enum SqlStmOperatorEnum
		{
			EQUAL = 0,
			LIKE = 1,
			NOT_EQUAL = 2,
			GREATER_THAN = 3,
			GREATER_EQUAL = 4,
			LESS_THAN = 5,
			LESS_EQUAL = 6,
			IN = 7,
			NOT_IN = 8,
			BETWEEN = 9,
			IS = 10,
			IS_NOT = 11,
			NOT_LIKE = 12
		}

		#endregion Enums

	}
}
