/*
 * Maps the example's items and their notes onto the tables tb_item and tb_item_note and lets the
 * data-entry framework load, validate, save and delete them through a CAdapter. Each class
 * describes its columns, key and triggers once in LoadMetaInfo and keeps that description in
 * CMetaInfoRegistry. The adapter uses it when it selects, saves or deletes these objects. The save
 * and delete methods turn the adapter's row count into 0 for success and 1 for anything else.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Alnovo.Common;
using Alnovo.ComponentModel;
using Alnovo.DB.DataLib;

/// <summary>
/// The example's business class: one row of tb_item, saved by the data-entry page.
/// </summary>
public class CItem : ILoadMetaInfo, IDataEntry
{
    public long item_id { get; set; }
    public Guid row_guid { get; set; }
    public string item_name { get; set; }
    public decimal price { get; set; }
    public DateTime due_on { get; set; }
    public DateTime due_time { get; set; }
    public string category { get; set; }
    public int priority { get; set; }
    public int op { get; set; }
    public string tags { get; set; }
    public string size { get; set; }
    public int urgent { get; set; }
    public int output_fmt { get; set; }
    public string color { get; set; }
    public bool is_active { get; set; }
    public DateTime created_on { get; set; }
    public string created_by { get; set; }
    public DateTime modified_on { get; set; }
    public string modified_by { get; set; }

    public CMetaInfo LoadMetaInfo()
    {
        // Later calls return the registered description, so the fields and triggers below are
        // added only on the first call for this type.
        if (CMetaInfoRegistry.MetaInfos.Exists(typeof(CItem))) return CMetaInfoRegistry.MetaInfos[typeof(CItem)];
        CMetaInfo m = new CMetaInfo(typeof(CItem), "tb_item", new CObjectFactory<CItem>());
        m.TableAlias = "";
        m.PrimaryKey.Add("item_id");
        m.Fields.Add("item_id", DbType.Int64, 0, 0, 0);
        m.Fields.Add("row_guid", DbType.Guid);
        m.Fields.Add("item_name", DbType.String, 100);
        m.Fields.Add("price", DbType.Decimal);
        m.Fields.Add("due_on", DbType.DateTime);
        m.Fields.Add("due_time", DbType.DateTime);
        m.Fields.Add("category", DbType.String, 20);
        m.Fields.Add("priority", DbType.Int32, 0, 0, 0);
        m.Fields.Add("op", DbType.Int32, 0, 0, 0);
        m.Fields.Add("tags", DbType.String, 100);
        m.Fields.Add("size", DbType.String, 10);
        m.Fields.Add("urgent", DbType.Int32, 0, 0, 0);
        m.Fields.Add("output_fmt", DbType.Int32, 0, 0, 0);
        m.Fields.Add("color", DbType.String, 20);
        m.Fields.Add("is_active", DbType.Boolean);
        m.Fields.Add("created_on", DbType.DateTime);
        m.Fields.Add("created_by", DbType.String, 50);
        m.Fields.Add("modified_on", DbType.DateTime);
        m.Fields.Add("modified_by", DbType.String, 50);
        // The standard triggers are looked up in the registry by name, so they must be registered
        // before this first runs.
        m.Triggers.Add(CMetaInfoRegistry.Triggers["__std_before_insert_trigger"]);
        m.Triggers.Add(CMetaInfoRegistry.Triggers["__std_before_update_trigger"]);
        CMetaInfoRegistry.MetaInfos.Add(m);
        return m;
    }

    /// <summary>
    /// Selects every item, since no where field is set, sorted by name; the new CItem only tells
    /// the adapter which type to read.
    /// </summary>
    public static List<CItem> GetDataList(CAdapter ad)
    {
        CSql sql = new CSql();
        sql.OrderBy.Add("item_name");
        return (List<CItem>)ad.Select(new CItem(), sql);
    }

    /// <summary>
    /// Any item may be deleted; nothing is checked.
    /// </summary>
    public bool CanDelete(object biz_object, CAdapter ad, object parameter) { return true; }

    public int DeleteData(object biz_object, CAdapter ad, object parameter)
    {
        // Success means exactly one row: a count of 1 gives 0, while a count of 0 or 2 gives 1.
        return ad.Delete(biz_object) == 1 ? 0 : 1;
    }

    public int SaveData(object biz_object, CAdapter ad, object parameter)
    {
        return ad.Save(biz_object) == 1 ? 0 : 1;
    }

    /// <summary>
    /// The result is always true; the only check on the name is the NotAllowEmpty call with its
    /// message.
    /// </summary>
    public bool ValidateData(object biz_object, CAdapter ad, object parameter)
    {
        ((CItem)biz_object).item_name.NotAllowEmpty("Item name is required.");
        return true;
    }

    /// <summary>
    /// Finds the item by row_guid, the id that the entry page reads from the query string, and
    /// returns the first match or null when there is none.
    /// </summary>
    public object RefreshData(Guid id, CAdapter ad, object parameter)
    {
        CSql sql = new CSql();
        sql.WhereFields.Add("row_guid", id);
        List<CItem> list = (List<CItem>)ad.Select(new CItem(), sql);
        return list.Count > 0 ? list[0] : null;
    }
}

/// <summary>
/// A note kept for an item, entered in the user control inside the data-entry page.
/// </summary>
public class CItemNote : ILoadMetaInfo, IDataEntry
{
    public long note_id { get; set; }
    public long item_id { get; set; }
    public string note { get; set; }

    public CMetaInfo LoadMetaInfo()
    {
        if (CMetaInfoRegistry.MetaInfos.Exists(typeof(CItemNote))) return CMetaInfoRegistry.MetaInfos[typeof(CItemNote)];
        CMetaInfo m = new CMetaInfo(typeof(CItemNote), "tb_item_note", new CObjectFactory<CItemNote>());
        m.TableAlias = "";
        m.PrimaryKey.Add("note_id");
        m.Fields.Add("note_id", DbType.Int64, 0, 0, 0);
        m.Fields.Add("item_id", DbType.Int64, 0, 0, 0);
        m.Fields.Add("note", DbType.String, 200);
        // Only the insert trigger is attached here; CItem also attaches the update trigger.
        m.Triggers.Add(CMetaInfoRegistry.Triggers["__std_before_insert_trigger"]);
        CMetaInfoRegistry.MetaInfos.Add(m);
        return m;
    }

    /// <summary>
    /// No order is given, so when an item has several notes, the one returned depends on the
    /// database; null means the item has no note.
    /// </summary>
    public static CItemNote GetByItem(CAdapter ad, long item_id)
    {
        CSql sql = new CSql();
        sql.WhereFields.Add("item_id", item_id);
        List<CItemNote> list = (List<CItemNote>)ad.Select(new CItemNote(), sql);
        return list.Count > 0 ? list[0] : null;
    }

    public bool CanDelete(object biz_object, CAdapter ad, object parameter) { return true; }
    public int DeleteData(object biz_object, CAdapter ad, object parameter) { return ad.Delete(biz_object) == 1 ? 0 : 1; }
    public bool ValidateData(object biz_object, CAdapter ad, object parameter) { return true; }
    /// <summary>
    /// Notes are never reloaded by id; this always returns null.
    /// </summary>
    public object RefreshData(Guid id, CAdapter ad, object parameter) { return null; }

    public int SaveData(object biz_object, CAdapter ad, object parameter)
    {
        return ad.Save(biz_object) == 1 ? 0 : 1;
    }
}
