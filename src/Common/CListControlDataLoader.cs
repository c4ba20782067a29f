/*
 * Fills an ASP.NET list control from a DataTable supplied by the GetData event. When automatic
 * caching is on, that table is also cached under a name built from the adapter's table name.
 * LoadData clears the control and may add a blank first item, then gets the table through
 * GetDataTable_for_cbo. It then either data-binds the table or, when FormatDataText has a handler,
 * adds one item per row with text from that handler. A GetData handler must be attached before
 * LoadData, or loading throws.
 */
using System;
using System.Web.UI.WebControls;
using System.Data;
using CDbFuncsExten = Alnovo.Common.CDbFuncsExtension;

namespace Alnovo.Common
{
    public class CListControlDataLoader
    {
        /// <summary>
        /// The adapter passed in, used only for its TableName, which names the cache entry.
        /// </summary>
        protected ITableName _tb;
        private string _sSql;
        protected bool _bAuto_clear_cache;     // if user has own cache management, let it be to false.
        protected string _sBlank_item_text = "--Select--";
        protected string _sData_text_field;
        protected string _sData_value_field;
        /// <summary>
        /// Suffix of the cache key. Example: TableName tb_item gives the key tb_item$cbo.
        /// </summary>
        protected const string _ctl_postfix = "$cbo";

        public CListControlDataLoader(
            object data_adapter, 
            bool bAuto_clear_cache,
            string sData_text_field,
            string sData_value_field,
            string sSql)
        {
            // Any object not implementing ITableName is refused, since the cache name needs its
            // TableName.
            if (!(data_adapter is ITableName))
            {
                throw new ArgumentException("The object must be implemented with Alnovo.Common.ITableName");
            }
            _tb = data_adapter as ITableName;
            _bAuto_clear_cache = bAuto_clear_cache;
            _sSql = sSql;
            _sData_text_field = sData_text_field;
            _sData_value_field = sData_value_field;
        }

        protected string GetCboCacheName()
        {
            string sCache_name = _tb.TableName + _ctl_postfix;
            return sCache_name;
        }

        /// <summary>
        /// Subclasses may override this to supply another query; the base version returns the SQL
        /// given to the constructor.
        /// </summary>
        protected virtual string GetSelectStm_for_cbo()
        {
            return _sSql;
        }

        public string BlankItemText
        {
            get 
            {
                return _sBlank_item_text;
            }
            set
            {
                _sBlank_item_text = value;
            }
        }

        public event GetDataDelegate GetData;
        public delegate DataTable GetDataDelegate(string sql);
        protected DataTable OnGetData(string sql)
        {
            if (GetData == null)
            {
                throw new Exception("GetData event cannot be null.");
            }
            return GetData(sql);
        }

        // Get or create the cache data this is used by the drop down control that needs to have data
        protected DataTable GetDataTable_for_cbo()
        {
            DataTable dt = null;
            if (_bAuto_clear_cache)
            {
                dt = (System.Data.DataTable)CCacheNameList.GetCache(GetCboCacheName(), CCacheNameList.CacheObjectType.CUSTOM, null);
                // A cached table with no rows counts as a miss, so an empty result is fetched
                // again on every load.
                if (dt != null && dt.Rows.Count > 0)
                {
                    return dt;  // If the cache is found, return the cache.
                }
            }

            dt = OnGetData(GetSelectStm_for_cbo());
            if (_bAuto_clear_cache)
            {
                // The freshly fetched table is stored for later loads. Without automatic caching,
                // every load runs the query.
                CCacheNameList.Add(dt, GetCboCacheName(), CCacheNameList.CacheObjectType.CUSTOM, null);
            }
            return dt;
        }

        // first sBlank_item is just display purpose and not included in database or data table
        public void LoadData(System.Web.UI.WebControls.ListControl cbo, bool bShow_sBlank_item)
        {
            LoadData(cbo, bShow_sBlank_item, string.Empty);
        }

        public void LoadData(System.Web.UI.WebControls.ListControl cbo,
            bool bShow_sBlank_item, string sel_value)
        {
            cbo.Items.Clear();

            if (bShow_sBlank_item)
            {
                // The blank item has value 0. AppendDataBoundItems keeps it in front when DataBind
                // adds the rows.
                cbo.Items.Add(new ListItem(this.BlankItemText, "0"));
                cbo.AppendDataBoundItems = true;
            }

            var dt = GetDataTable_for_cbo();

            if (FormatDataText==null)
            {
                cbo.DataSource = dt;
                cbo.DataTextField = _sData_text_field;
                cbo.DataValueField = _sData_value_field;
                cbo.DataBind();
            }
            else
            {
                // Reached only when a FormatDataText handler is attached. Each item's text comes
                // from the handler and its value from the value-field column.
                string s;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    s = OnFormatDataText(dt.Rows[i]);
                    cbo.Items.Add(new ListItem(s, CFuncs.ToStr(dt.Rows[i][_sData_value_field])));
                }
            }

            if (!CFuncs.IsEmpty(sel_value))
            {
                // A value not among the items is skipped, leaving the control's default selection.
                if (cbo.Items.FindByValue(sel_value) != null)
                {
                    cbo.SelectedValue = sel_value;
                }
            }
        }

        public delegate string FormatDataTextHandler(DataRow row);
        public event FormatDataTextHandler FormatDataText;

        /// <summary>
        /// Without a handler, falls back to the text-field column, then to an empty string when no
        /// text field is set.
        /// </summary>
        protected string OnFormatDataText(DataRow row)
        {
            if (FormatDataText != null)
            {
                return FormatDataText(row);
            }
            else if (!CFuncs.IsEmpty(_sData_text_field))
            {
                return CFuncs.ToStr(row[_sData_text_field]);
            }
            else
            {
                return string.Empty;
            }
        }

    }
}
