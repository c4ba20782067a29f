using System.Data;
using Alnovo.Common;
using Alnovo.Controls;

/// <summary>
/// The items as an HTML grid; the rows are kept in session per user (CGridBase.CacheData).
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
        return CDbFuncs.GetTable(CDbFuncs.GetConn2(), "select item_name, price from tb_item order by item_name");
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
        return CDbFuncs.GetTable(CDbFuncs.GetConn2(), "select item_name, price, row_guid from tb_item");
    }
}
