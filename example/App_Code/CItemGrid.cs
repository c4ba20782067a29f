using System.Data;
using System.Data.Common;
using Alnovo.Common;
using Alnovo.Controls;

/// <summary>
/// The items as an HTML grid; the rows are kept in session per user (CGridBase.CacheData) until
/// the list page's Search clears them.
/// </summary>
public class CItemGrid : CGridBase
{
    protected override void OnInitColHeader()
    {
        _col_headers.Add(new CGridColumnHeaderBase("Name", "item_name"));
        _col_headers.Add(new CGridColumnHeaderBase("Price", "price"));
    }

    protected override DataTable OnGetData()
    {
        return CItemSource.Select("item_name, price", "item_name");
    }
}

/// <summary>
/// The items for the paged and sorted grid view.
/// </summary>
public class CItemSource : ITableName
{
    public string TableName { get; set; }

    public DataTable GetItems()
    {
        return Select("item_name, price, row_guid", "item_id");
    }

    /// <summary>
    /// The items whose name starts with the list page's remembered filter and, when one is
    /// chosen, of its remembered category (CPageParameters keeps both in session).
    /// </summary>
    public static DataTable Select(string fields, string order_by)
    {
        using (DbConnection cn = CDbFuncs.GetConn2())
        using (DbCommand cmd = cn.CreateCommand())
        {
            cmd.CommandText = "select " + fields + " from tb_item where item_name like @name"
                + " and (@category in ('', '0') or category = @category) order by " + order_by;
            CDbFuncs.AddParam_String(cmd, "name", 100).Value = CFuncs.SessParamToStr(CFuncs.GetPgSessParam("txt_filter")) + "%";
            CDbFuncs.AddParam_String(cmd, "category", 20).Value = CFuncs.SessParamToStr(CFuncs.GetPgSessParam("cbo_category"));
            return CDbFuncs.GetTable(cmd);
        }
    }
}
