/*
 * Static helpers for the adapter layer. They copy values between object properties and DataRow
 * columns by reflection, render values and field names as SQL text, name joins, find the config
 * folder, log exceptions and check a meta info for blob fields. The text-building members read
 * static settings: table prefix, quote character, field qualifier and audit postfix. Changing one
 * through its property affects every later caller in the application domain. Both row-mapping
 * directions skip properties that carry ThisIsNotTableField, so each other public property name
 * must match a column of the row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using Alnovo.Common;

namespace Alnovo.DB.DataLib {
    public class CAdapterFuncs {
        /// <summary>
        /// Shared setting that meta info puts in front of the class-derived name when it composes a
        /// table name.
        /// </summary>
        private static string _sTb_name_prefix = "tb_";
        /// <summary>
        /// Quote written on both sides of a Guid by FmtValueForSqlStatement.
        /// </summary>
        private static string _sSql_prefix_char_type = "'";
        /// <summary>
        /// Empty by default, so FmtFieldName returns names unchanged until a qualifier is assigned.
        /// </summary>
        private static string _sField_name_qualifier = string.Empty;
        private static string _sAudit_tb_name_postfix = "_al";

        public CAdapterFuncs() {
        }

        /// <summary>
        /// Fill object properties from the current version of a data row.
        /// </summary>
        public static void ObjectFromDataRow(object obj, DataRow row) {
            ObjectFromDataRow(obj, row, DataRowVersion.Current);
        }

        /// <summary>
        /// Fill object properties from the given version of a data row.
        /// Properties marked with ThisIsNotTableField are skipped.
        /// </summary>
        public static void ObjectFromDataRow(object obj, DataRow row, DataRowVersion version) {
            PropertyInfo[] props = obj.GetType().GetProperties();
            string sField_name;
            object value;
            object[] attr_list;

            for (int i = 0; i < props.Length; i++) {
                attr_list = props[i].GetCustomAttributes(typeof(ThisIsNotTableField), true);

                if (CFuncs.IsEmpty((IList)attr_list)) {
                    sField_name = props[i].Name;
                    // The row indexer throws if the table has no column with this property's name,
                    // or if the row lacks the requested version, such as Original on a newly added
                    // row.
                    value = row[sField_name, version];
                    CFuncs.Class_SetPropValue(obj, props[i], value);
                }
            }
        }

        /// <summary>
        /// Copy object properties into a data row.
        /// Properties marked with ThisIsNotTableField are skipped.
        /// </summary>
        public static void ObjectToDataRow(object obj, DataRow row) {
            PropertyInfo[] props = obj.GetType().GetProperties();
            string sField_name;
            object value;
            object[] attr_list;

            for (int i = 0; i < props.Length; i++) {
                attr_list = props[i].GetCustomAttributes(typeof(ThisIsNotTableField), true);

                if (CFuncs.IsEmpty((IList)attr_list)) {
                    sField_name = props[i].Name;
                    value = props[i].GetValue(obj, null);
                    // The indexer by name throws when the row's table has no column matching the
                    // property name.
                    row[sField_name] = value;
                }
            }
        }

        public static string TableNamePrefix {
            get { return _sTb_name_prefix; }
            set { _sTb_name_prefix = value; }
        }

        public static string CharTypePrefix {
            get { return _sSql_prefix_char_type; }
            set { _sSql_prefix_char_type = value; }
        }

        public static string FieldNameQualifier {
            get { return _sField_name_qualifier; }
            set { _sField_name_qualifier = value; }
        }

        public static string FmtValueForSqlStatement(object value) {
            return FmtValueForSqlStatement(value, true);
        }

        /// <summary>
        /// Format a value so that it can be placed in a SQL statement.
        /// </summary>
        public static string FmtValueForSqlStatement(object value, bool bInclude_time_value) {
            string s;

            if (value == null) {
                s = "null";
            }
            else {
                // The type checks are exact matches, so a boxed short, byte or uint does not hit
                // the numeric branch and goes to the string branch instead.
                if (value.GetType() == typeof(Guid)) {
                    s = _sSql_prefix_char_type + Convert.ToString(value) + _sSql_prefix_char_type;
                }
                else if (value.GetType() == typeof(DateTime)) {
                    DateTime dt = Convert.ToDateTime(value);

                    // DateTime.MinValue is treated as an unset date and written as SQL null.
                    if (dt == DateTime.MinValue) {
                        s = "null";
                    }
                    else {
                        //no time part, so only the date is written
                        if (dt.Hour == 0 && dt.Minute == 0 && dt.Second == 0) {
                            bInclude_time_value = false;
                        }

                        // The output is DatePrefix, then yyyy-MM-dd, a space and HH:mm:ss, then
                        // DatePrefix again. The invariant culture keeps the digits and separators
                        // independent of the thread culture.
                        if (bInclude_time_value) {
                            s = CDbFuncs.DatePrefix + dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + " " + dt.ToString("HH:mm:ss", CultureInfo.InvariantCulture) + CDbFuncs.DatePrefix;
                        }
                        else {
                            s = CDbFuncs.DatePrefix + dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + CDbFuncs.DatePrefix;
                        }
                    }
                }
                else if (value.GetType() == typeof(bool)) {
                    bool b = Convert.ToBoolean(value);

                    // Booleans are written as 1 and 0 rather than as true and false literals.
                    if (b) {
                        s = "1";
                    }
                    else {
                        s = "0";
                    }
                }
                else if (value.GetType() == typeof(int) || value.GetType() == typeof(decimal) || value.GetType() == typeof(long) || value.GetType() == typeof(float) || value.GetType() == typeof(double)) {
                    // Formatting with the invariant culture keeps a period as the decimal
                    // separator, so 1.5 stays 1.5 even under a culture that uses commas.
                    s = Convert.ToDouble(value).ToString(CultureInfo.InvariantCulture);
                }
                else {
                    // Every other type, strings and enums included, is turned to text by
                    // CFuncs.ToStr and then passed to CDbFuncs.SqlStr.
                    s = CDbFuncs.SqlStr(CFuncs.ToStr(value));
                }
            }

            return s;
        }

        public static string FmtFieldName(string sFld_name) {
            // Example: with the qualifier set to a double quote, Name becomes "Name"; with the
            // default empty qualifier it stays Name.
            string s = _sField_name_qualifier + sFld_name + _sField_name_qualifier;
            return s;
        }

        public static string TranslateJoinType(ObjectJoinEnum join_type) {
            string s;

            // MERGE renders as a comma, as in a FROM a, b list. Other members replace underscores
            // with spaces, so INNER_JOIN gives INNER JOIN.
            if (join_type == ObjectJoinEnum.MERGE) {
                s = ",";
            }
            else {
                s = join_type.ToString().Replace("_", " ");
            }

            return s;
        }

        public static string GetDefaultConfigFolderName() {
            // The result ends in a backslash, so callers can append a file name directly.
            return AppDomain.CurrentDomain.BaseDirectory + "config\\";
        }

        /// <summary>
        /// This overload records the exception through AppendError. The overload with remarks
        /// instead appends the formatted exception and the remarks to the audit log.
        /// </summary>
        public static void LogException(Exception ex, string proc_name) {
            CLogEx.AppendError(ex, 0, proc_name);
        }

        public static void LogException(Exception ex, string proc_name, string remarks) {
            string s = CLog.FmtException(ex) + "\nAdditional Info=>" + remarks;
            CLogEx.AppendAuditLog(s, 0, proc_name);
        }

        public static string AuditTableNamePostfix {
            get { return _sAudit_tb_name_postfix; }
            set { _sAudit_tb_name_postfix = value; }
        }

        public static bool HasBlobFields(CMetaInfo mi) {
            foreach (IField f in mi.Fields) {
                // Object, Binary and Byte count as blob types. The loop returns on the first
                // match, and the result is false for a meta info with no fields.
                if (f.DataType == DbType.Object || f.DataType == DbType.Binary || f.DataType == DbType.Byte) {
                    return true;
                }
            }

            return false;
        }
    }
}
