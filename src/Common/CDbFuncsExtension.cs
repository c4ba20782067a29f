/*
 * Extension methods that build SQL WHERE text in a StringBuilder and turn .NET values into SQL
 * literals or database parameter values. The typed AppendToWhere and AppendToWhere_Between
 * overloads format their value first: strings, dates and Guids go through CDbFuncs, and decimals
 * use the invariant culture. Every one of them ends in one of two string-based core methods, which
 * add an AND/OR connector only when the builder already holds a condition. The IfNotEmpty and LIKE
 * helpers skip empty values, so optional filters can be chained without checks, and
 * AppendWHERE_clause finishes the text once every condition is in. The ToSql, NotAllowEmpty and
 * ToDbValue groups are thin wrappers over CDbFuncs or map empty values to DBNull.
 */
using System;
using System.Globalization;
using System.Text;
using Alnovo.Common.Data;

namespace Alnovo.Common
{
    public static class CDbFuncsExtension
    {
        public static void AppendToWhere(this StringBuilder sbWhere, string sFld_name, string sFld_value)
        {
            // The value is passed through CDbFuncs.SqlStr before use, while the int and long
            // overloads below append the raw digits; every typed overload joins with AND and,
            // through the overload at 41, compares with EQUAL.
            AppendToWhere(sbWhere, sFld_name, CDbFuncs.SqlStr(sFld_value), CDbFuncs.SqlStmBitOperatorEnum.AND);
        }

        public static void AppendToWhere(this StringBuilder sbWhere, string sFld_name, DateTime sFld_value, bool bInclude_time_value)
        {
            AppendToWhere(sbWhere, sFld_name, CDbFuncs.SqlDate(sFld_value, bInclude_time_value), CDbFuncs.SqlStmBitOperatorEnum.AND);
        }

        public static void AppendToWhere(this StringBuilder sbWhere, string sFld_name, int sFld_value)
        {
            AppendToWhere(sbWhere, sFld_name, sFld_value.ToString(), CDbFuncs.SqlStmBitOperatorEnum.AND);
        }

        public static void AppendToWhere(this StringBuilder sbWhere, string sFld_name, long sFld_value)
        {
            AppendToWhere(sbWhere, sFld_name, sFld_value.ToString(), CDbFuncs.SqlStmBitOperatorEnum.AND);
        }

        public static void AppendToWhere(this StringBuilder sbWhere, string sFld_name, decimal sFld_value)
        {
            // The invariant culture keeps the decimal point a dot whatever the thread culture, so
            // 1.5m is written as 1.5.
            AppendToWhere(sbWhere, sFld_name, sFld_value.ToString(CultureInfo.InvariantCulture), CDbFuncs.SqlStmBitOperatorEnum.AND);
        }

        public static void AppendToWhere(this StringBuilder sbWhere, string sFld_name, Guid sFld_value)
        {
            AppendToWhere(sbWhere, sFld_name, sFld_value.ToSql(), CDbFuncs.SqlStmBitOperatorEnum.AND);
        }

        public static void AppendToWhere(this StringBuilder sbWhere, string sFld_name, string sFld_value, CDbFuncs.SqlStmBitOperatorEnum eBitOperator)
        {
            // This fixes the comparison to EQUAL; use the five-argument overload for IN, LIKE or
            // any other operator.
            AppendToWhere(sbWhere, sFld_name, sFld_value.ToString(), eBitOperator, CDbFuncs.SqlStmOperatorEnum.EQUAL);
        }

        public static void AppendToWhere_Between(this StringBuilder sbWhere, string sFld_name, decimal start_value, decimal end_value)
        {
            AppendToWhere_Between(sbWhere, sFld_name, start_value.ToString(CultureInfo.InvariantCulture), end_value.ToString(CultureInfo.InvariantCulture));
        }

        public static void AppendToWhere_Between(this StringBuilder sbWhere, string sFld_name, int start_value, int end_value)
        {
            AppendToWhere_Between(sbWhere, sFld_name, start_value.ToString(), end_value.ToString());
        }

        public static void AppendToWhere_Between(this StringBuilder sbWhere, string sFld_name, long start_value, long end_value)
        {
            AppendToWhere_Between(sbWhere, sFld_name, start_value.ToString(), end_value.ToString());
        }

        public static void AppendToWhere_Between(this StringBuilder sbWhere, string sFld_name, DateTime dtStart_value, DateTime dtEnd_value)
        {
            // Defaults to date-only bounds.
            AppendToWhere_Between(sbWhere, sFld_name, dtStart_value, dtEnd_value, false);
        }

        public static void AppendToWhere_Between(this StringBuilder sbWhere, string sFld_name, DateTime dtStart_value, DateTime dtEnd_value, bool bInclude_time)
        {
            // With time included, the range is widened to whole days: the start moves to the
            // beginning of its day and the end to the end of its day before both are formatted
            // with their time part. Without time, both dates go to SqlDate unchanged with the time
            // flag off.
            if (bInclude_time)
            {
                dtStart_value = dtStart_value.GetDateBeginOfDay();
                dtEnd_value = dtEnd_value.GetDateEndOfDay();
            }
            AppendToWhere_Between(sbWhere, sFld_name, CDbFuncs.SqlDate(dtStart_value, bInclude_time), CDbFuncs.SqlDate(dtEnd_value, bInclude_time));
        }

        public static void AppendToWhere_Between(this StringBuilder sbWhere, string sFld_name, string sStart_value, string sEnd_value)
        {
            AppendToWhere_Between(sbWhere, sFld_name, sStart_value, sEnd_value, CDbFuncs.SqlStmBitOperatorEnum.AND);
        }

        /// <summary>
        /// The bounds are inserted as given, so callers must already have turned them into SQL
        /// literals; the parentheses keep the BETWEEN's own AND inside one group.
        /// </summary>
        public static void AppendToWhere_Between(this StringBuilder sbWhere, string sFld_name, string sStart_value, string sEnd_value, CDbFuncs.SqlStmBitOperatorEnum eBitOperator)
        {
            // A connector is written only when a condition already exists, so the first condition
            // never gets a leading AND or OR.
            if (sbWhere.Length > 0)
            {
                sbWhere.AppendFormat(" {0} ", CDbFuncs.GetSqlStmBitOperator(eBitOperator));
            }
            //BETWEEN 20 AND 30
            sbWhere.AppendFormat(" ({0} {1} {2} AND {3}) ", sFld_name, CDbFuncs.GetSqlStmOperator(CDbFuncs.SqlStmOperatorEnum.BETWEEN), sStart_value, sEnd_value);
        }

        public static void AppendToWhere(this StringBuilder sbWhere, string sFld_name, string sFld_value, CDbFuncs.SqlStmBitOperatorEnum eBitOperator, CDbFuncs.SqlStmOperatorEnum eOperator)
        {
            if (sbWhere.Length > 0)
            {
                sbWhere.AppendFormat(" {0} ", CDbFuncs.GetSqlStmBitOperator(eBitOperator));
            }

            string sFormatStr;
            // IN and NOT_IN wrap the value in parentheses, so sFld_value must already be a
            // comma-separated list of literals; field year with value 2002,2003 yields year, the
            // operator text, then (2002,2003).
            if (eOperator == CDbFuncs.SqlStmOperatorEnum.IN || eOperator == CDbFuncs.SqlStmOperatorEnum.NOT_IN)
            {
                sFormatStr = " {0} {1} ({2}) "; //year in (2002,2003,2004)
            }
            else
            {
                sFormatStr = " {0} {1} {2} ";
            }
            sbWhere.AppendFormat(sFormatStr, sFld_name, CDbFuncs.GetSqlStmOperator(eOperator), sFld_value);
        }

        /// <summary>
        /// sFld_value goes in verbatim inside the parentheses, so list items must already be SQL
        /// literals.
        /// </summary>
        public static void AppendToWhere_IN(this StringBuilder sbWhere, string sFld_name, string sFld_value)
        {
            AppendToWhere(sbWhere, sFld_name, sFld_value, CDbFuncs.SqlStmBitOperatorEnum.AND, CDbFuncs.SqlStmOperatorEnum.IN);
        }

        /// <summary>
        /// Extends the search value rather than the builder. A trailing % is always added, so abc
        /// becomes abc%; with full_search it becomes %abc%. The pattern is quoted through SqlStr
        /// and appended with AND and LIKE.
        /// </summary>
        public static void AppendToWhere_LIKE(this string fld_value, StringBuilder where, string fld_name
            , bool full_search = false)
        {
            if (fld_value.IsEmpty())
            {
                //no search value
                return;
            }

            //allow full text search using like '%
            if (full_search) fld_value = "%" + fld_value;

            
            CDbFuncs.AppendToWhere(where, fld_name, CDbFuncs.SqlStr(fld_value + "%")
                , CDbFuncs.SqlStmBitOperatorEnum.AND, CDbFuncs.SqlStmOperatorEnum.LIKE);
        }


        /// <summary>
        /// Adds an equality test only when IsNotEmpty accepts the value, so callers can apply
        /// optional filters unconditionally.
        /// </summary>
        public static void AppendToWhereIfNotEmpty(this Guid fld_value, StringBuilder where, string fld_name)
        {
            if (fld_value.IsNotEmpty())
            {
                where.AppendToWhere(fld_name, fld_value);
            }
        }

        public static void AppendToWhereIfNotEmpty(this string fld_value, StringBuilder where, string fld_name)
        {
            if (fld_value.IsNotEmpty())
            {
                where.AppendToWhere(fld_name, fld_value);
            }
        }


        public static void AppendToWhereIfNotEmpty(this int fld_value, StringBuilder where, string fld_name)
        {
            if (fld_value.IsNotEmpty())
            {
                where.AppendToWhere(fld_name, fld_value);
            }
        }

        public static void AppendToWhereIfNotEmpty(this long fld_value, StringBuilder where, string fld_name)
        {
            if (fld_value.IsNotEmpty())
            {
                where.AppendToWhere(fld_name, fld_value);
            }
        }

        /// <summary>
        /// The builder-first forms only swap the argument order and delegate to the value-first
        /// versions.
        /// </summary>
        public static void AppendToWhereIfNotEmpty(this StringBuilder where, long fld_value, string fld_name)
        {
            fld_value.AppendToWhereIfNotEmpty(where, fld_name);
        }

        public static void AppendToWhereIfNotEmpty(this StringBuilder where, string fld_value, string fld_name)
        {
            fld_value.AppendToWhereIfNotEmpty(where, fld_name);
        }

        /// <summary>
        /// Prepends the WHERE keyword only when conditions exist, so an empty builder never yields
        /// a bare WHERE. Call it once, after the last condition, since each call inserts the
        /// keyword again.
        /// </summary>
        public static void AppendWHERE_clause(this StringBuilder where)
        {
            if (where.Length > 0)
            {
                where.Insert(0, " where ");
            }
        }

        /// <summary>
        /// Returns the same builder so a condition can be appended in one chained expression.
        /// </summary>
        public static StringBuilder AppendANDIfNotEmpty(this StringBuilder where)
        {
            if (where.Length > 0)
            {
                where.Append(" AND ");
            }

            return where;
        }

        /// <summary>
        /// convert value to sql statement
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string ToSql(this string str)
        {
            string sSql = CDbFuncs.SqlStr(str);
            return sSql;
        }

        /// <summary>
        /// Empty input falls back to ToSql. Otherwise any % in the text is doubled and the text is
        /// wrapped in % on both sides before quoting, so ab%c becomes %ab%%c%.
        /// </summary>
        public static string ToSqlFullWildcard(this string str)
        {
            if (str.IsEmpty())
            {
                return str.ToSql();
            }
            else
            {
                return CDbFuncs.SqlStr("%" + str.ToStr().Replace("%","%%") + "%");
            }
        }


        public static string ToSql(this string[] arr)
        {
            string sSql = CDbFuncs.SqlStr(arr);
            return sSql;
        }

        public static string ToSql(this DateTime dt)
        {
            string sSql = CDbFuncs.SqlDate(dt);
            return sSql;
        }

        public static string ToSqliteDate(this DateTime dt, bool bIncludeTime)
        {
            return CDbFuncs.ToSqliteDate(dt, bIncludeTime);
        }

        public static string ToSql(this DateTime dt, bool bIncludeTime)
        {
            string sSql = CDbFuncs.SqlDate(dt, bIncludeTime);
            return sSql;
        }
        /// <summary>
        /// return sql for the date with its value toward the end of the day
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string ToSqlDateEndOfDay(this DateTime dt)
        {
            string sSql = CDbFuncs.SqlDateEndOfDay(dt);
            return sSql;
        }

        public static string ToSqlDateBeginOfDay(this DateTime dt)
        {
            string sSql = CDbFuncs.SqlDateBeginOfDay(dt);
            return sSql;
        }

        public static string ToSqlWithTimeSection(this DateTime dt)
        {
            string sSql = CDbFuncs.SqlDate(dt, true);
            return sSql;
        }

        public static string ToSql(this Guid guid)
        {
            string sSql = CDbFuncs.SqlGuid(guid);
            return sSql;
        }

        /// <summary>
        /// Numbers need no quoting, so they are returned as plain text.
        /// </summary>
        public static string ToSql(this long d)
        {
            return d.ToStr();
        }

        public static string ToSql(this int d)
        {
            return d.ToStr();
        }

        /// <summary>
        /// The NotAllowEmpty overloads only forward to CDbFuncs.NotAllowEmpty, which decides what
        /// empty means and how the failure is reported.
        /// </summary>
        public static void NotAllowEmpty(this string fld_value, string err_msg)
        {
            CDbFuncs.NotAllowEmpty(fld_value, err_msg);
        }

        public static void NotAllowEmpty(this Guid fld_value, string err_msg)
        {
            CDbFuncs.NotAllowEmpty(fld_value, err_msg);
        }

        public static void NotAllowEmpty(this DateTime fld_value, string err_msg)
        {
            CDbFuncs.NotAllowEmpty(fld_value, err_msg);
        }

        public static void NotAllowEmpty(this int fld_value, string err_msg)
        {
            CDbFuncs.NotAllowEmpty(fld_value, err_msg);
        }

        public static void NotAllowEmpty(this int fld_value, string err_msg, int min_value)
        {
            CDbFuncs.NotAllowEmpty(fld_value, err_msg, min_value);
        }

        public static void NotAllowEmpty(this decimal fld_value, string err_msg, decimal min_value)
        {
            CDbFuncs.NotAllowEmpty(fld_value, err_msg, min_value);
        }

        public static string FormatString(this string str, params object[] args)
        {
            string sOut = string.Format(str, args);
            return sOut;
        }

        /// <summary>
        /// A null builder returns the format string untouched; otherwise the builder's text becomes
        /// the single {0} argument.
        /// </summary>
        public static string FormatString(this string str, StringBuilder args)
        {
            if (args.IsNull())
            {
                return str;
            }

            string sOut = string.Format(str, args.ToString());
            return sOut;
        }

        /// <summary>
        /// Empty dates become DBNull.Value, so the parameter stores NULL.
        /// </summary>
        public static object ToDbDateValue(this DateTime dt)
        {
            if (dt.IsNotEmpty())
            {
                return dt;
            }
            else
            {
                return DBNull.Value;
            }
        }

        /// <summary>
        /// Unlike ToDbDateValue, an empty date gives a plain null instead of DBNull.Value.
        /// </summary>
        public static object ToControlDateValue(this DateTime dt)
        {
            if (dt.IsNotEmpty())
            {
                return dt;
            }
            else
            {
                return null;
            }
        }

        public static object ToDbValue(this string s)
        {
            if (s.IsNotEmpty())
            {
                return s;
            }
            else
            {
                return DBNull.Value;
            }
        }

        /// <summary>
        /// Numeric values are boxed as they are, so zero is passed as zero and is never mapped to
        /// DBNull.
        /// </summary>
        public static object ToDbValue(this int i)
        {
            return i;
        }

        public static object ToDbValue(this long i)
        {
            return i;
        }

        public static object ToDbValue(this decimal i)
        {
            return i;
        }

        public static object ToDbValue(this DateTime dt)
        {
            if (dt.IsNotEmpty())
            {
                return dt;
            }
            else
            {
                return DBNull.Value;
            }
        }

        public static object ToDbValue(this Guid s)
        {
            if (s.IsNotEmpty())
            {
                return s;
            }
            else
            {
                return DBNull.Value;
            }
        }

        public static object ToDbValue(this byte[] s)
        {
            if (s.IsNotEmpty())
            {
                return s;
            }
            else
            {
                return DBNull.Value;
            }
        }
    }
}
