using System;
using System.Collections.Generic;
using System.Reflection;
using System.Data;
using Alnovo.Common;
using Alnovo.Reflection;

namespace Alnovo.DB
{
    /// <summary>
    /// 加總 Table's content with its content type class object.
    /// Only adding up those fields with type: int, long, short, byte, decimal, float, double
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CSumTable<T> where T : class, new()
    {
        protected List<string> _list_excluded_properties = new List<string>();
        protected List<string> _list_included_properties = new List<string>();

        public CSumTable()
        {
        }

        /// <summary>
        /// add excluded field/property/column name
        /// </summary>
        /// <param name="sProperty_name"></param>
        public void AddExcluded_property_name(string sProperty_name)
        {
            _list_excluded_properties.Add(sProperty_name);
        }

        /// <summary>
        /// remove excluded field/property/column name
        /// </summary>
        /// <param name="sProperty_name"></param>
        public void RemoveExcluded_property_name(string sProperty_name)
        {
            if (_list_excluded_properties.Contains(sProperty_name))
            {
                _list_excluded_properties.Remove(sProperty_name);
            }
        }

        /// <summary>
        /// add included field/property/column name
        /// </summary>
        /// <param name="sProperty_name"></param>
        public void AddIncluded_property_name(string sProperty_name)
        {
            _list_included_properties.Add(sProperty_name);
        }

        /// <summary>
        /// remove included field/property/column name
        /// </summary>
        /// <param name="sProperty_name"></param>
        public void RemoveIncluded_property_name(string sProperty_name)
        {
            if (_list_included_properties.Contains(sProperty_name))
            {
                _list_included_properties.Remove(sProperty_name);
            }
        }

        /// <summary>
        /// 加總時, 只加總在收入的清單內的欄位
        /// </summary>
        /// <param name="tb"></param>
        /// <returns></returns>
        public T SumAllRecords_with_included_proerties(DataTable tb)
        {
            return DoSumAllRecords(tb, false);
        }

        /// <summary>
        /// 加總時, OMIT 在排除在外的 fields
        /// </summary>
        /// <param name="tb"></param>
        /// <returns></returns>
        public T SumAllRecords(DataTable tb)
        {
            return DoSumAllRecords(tb, true);
        }

        /// <summary>
        /// Returns a new T when the table is null or has no rows, and a plain row copy when it has
        /// one row.
        /// </summary>
        protected T DoSumAllRecords(DataTable tb, bool bUse_excluded_properties)
        {
            T instance = new T();
            if (tb == null) return instance;        // return emtpy(initiated) object
            if (tb.Rows.Count == 0)
            {
                // do nothing here...
            }
            else if (tb.Rows.Count == 1)
            {
                // 如果只有 1 筆, 什麼事也不用作, just using DataRowToClass conversion
                // 也就是不走後面的程式, 所以不用考慮後面的 method 會有 bug, 這樣比較簡單
                // 如果有 1 筆時, 就使用 DataRowToClass 進行轉換即可
                CDbFuncs.DataRowToClass(tb.Rows[0], instance);
            }
            else if (tb.Rows.Count > 1)
            {
                // more than 1 rows
                // 欲加總的 field/property 的 property type 如果是 int, long, short, byte, decimal, float, double 就進行加總
                T tmp = new T();
                // tmp and instance are both T, so the two dictionaries hold the same property
                // names and targetDic[pi.Name] is always found.
                CPropertyInfoDictionary srcDic = new CPropertyInfoDictionary(tmp.GetType().GetProperties());
                CPropertyInfoDictionary targetDic = new CPropertyInfoDictionary(instance.GetType().GetProperties());
                System.Collections.IEnumerator enumerator = srcDic.Values.GetEnumerator();
                PropertyInfo pi;
                decimal value1, value2;
                for (int row = 0; row < tb.Rows.Count; row++)
                {
                    CDbFuncs.DataRowToClass(tb.Rows[row], tmp);

                    // The same enumerator is reused for each row, so it must be reset to the start
                    // every time.
                    enumerator.Reset();
                    while (enumerator.MoveNext())
                    {
                        pi = (PropertyInfo)enumerator.Current;

                        if (bUse_excluded_properties)
                        {
                            // 使用 exclusive 的方式時
                            if (_list_excluded_properties.Contains(pi.Name)) continue;
                        }
                        else
                        {
                            // 使用 inclusive 的方式時
                            if (_list_included_properties.Contains(pi.Name) == false) continue;
                        }

                        // Non-numeric properties of instance keep their default value when several
                        // rows are summed.
                        if (pi.PropertyType == typeof(long) || pi.PropertyType == typeof(short) || pi.PropertyType == typeof(int) || pi.PropertyType == typeof(byte) ||
                            pi.PropertyType == typeof(decimal) || pi.PropertyType == typeof(float) || pi.PropertyType == typeof(double))
                        {
                            // Values are summed as decimal, e.g. 1.5 plus 2.25 gives 3.75, then
                            // written back to the property's own type.
                            value1 = CFuncs.ToDbl(pi.GetValue(tmp, null));    // value from DB row ==> source
                            value2 = CFuncs.ToDbl(targetDic[pi.Name].GetValue(instance, null)); // value from Object ==> target
                            value2 += value1;
                            CFuncs.Class_SetPropValue(instance, targetDic[pi.Name], value2);
                        }
                    }
                }

                srcDic.Clear();
                srcDic = null;
                targetDic.Clear();
                targetDic = null;
            }
            return instance;
        }
    }

    /// <summary>
    /// Cache master table data into Memory Dictionary
    /// You may create this instance as a singleton
    /// You should control the reload by yourself: reset or re-create the instance source when master table changed.
    /// The internal dictionary uses the row index or the given key field's value as the dictionary key,
    /// so matching records can be found quickly.
    /// </summary>
    /// <typeparam name="TObject"></typeparam>
    public class CTableDictionary<TObject> : IDisposable where TObject : class, new()
    {
        /// <summary>
        /// Every key gets this prefix, so row index 3 is stored as "k3" and field value "A01" as
        /// "kA01".
        /// </summary>
        protected const string _key_prefix = "k";  // To avoid Int conversion, so use prefix
        protected Dictionary<string, TObject> _dictionary = new Dictionary<string, TObject>();

        public CTableDictionary()
        {
        }

        /// <summary>
        /// Create a Memory instance with a table.
        /// </summary>
        /// <param name="tb"></param>
        public CTableDictionary(DataTable tb)
        {
            TObject tmp;
            for (int i = 0; i < tb.Rows.Count; i++)
            {
                tmp = new TObject();
                CDbFuncs.DataRowToClass(tb.Rows[i], tmp);
                // Keys are row positions as text, "0" to Count-1, so callers look rows up by index
                // string.
                _dictionary.Add(GetInternalKey(i.ToString()), tmp);
            }
        }

        /// <summary>
        /// table data dictionary instance with customized way of generate the key.
        /// The second parameter must be one field inside the table.
        /// Warning: This field's value of all records must be unique.
        /// </summary>
        /// <param name="tb"></param>
        /// <param name="sKey_field_name"></param>
        public CTableDictionary(DataTable tb, string sKey_field_name)
        {
            TObject tmp;
            string key;
            for (int i = 0; i < tb.Rows.Count; i++)
            {
                tmp = new TObject();
                CDbFuncs.DataRowToClass(tb.Rows[i], tmp);
                // Dictionary.Add throws on a repeated key value; a null field value becomes a key
                // through ToStr.
                key = GetInternalKey(CFuncs.ToStr(tb.Rows[i][sKey_field_name]));   // use 'sKey_field_name' field value as index
                _dictionary.Add(key, tmp);
            }
        }

        public TObject this[string key]
        {
            get
            {
                // The key is prefixed here as well, so callers always pass the raw value; a
                // missing key throws KeyNotFoundException.
                return _dictionary[GetInternalKey(key)];
            }

            set
            {
                _dictionary[GetInternalKey(key)] = value;
            }
        }

        public Boolean ContainsKey(string key)
        {
            return _dictionary.ContainsKey(GetInternalKey(key));
        }

        protected string GetInternalKey(string key)
        {
            return _key_prefix + key;
        }

        public void Dispose()
        {
            _dictionary.Clear();
            // After Dispose the dictionary is null, so any further lookup throws.
            _dictionary = null;
        }
    }
}
