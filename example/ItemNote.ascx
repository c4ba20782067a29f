<%@ Control Language="C#" Inherits="Alnovo.Web.Data.CDataEntryUserControl" %>
<script runat="server">
    // The note of the item on the page: loaded by the item's id, saved with the item.
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        DataEntry.BusinessObjectType = typeof(CItemNote);
        DataEntry.OnRefreshData += args =>
        {
            var item = (CItem)new CItem().RefreshData(Alnovo.Common.CFuncs.QueryStringToGuid("id"), args.Adapter, null);
            args.BusinessObject = item == null ? null : CItemNote.GetByItem(args.Adapter, item.item_id);
        };
        DataEntry.OnBeforeSave += (biz, parent, ad) =>
        {
            CItemNote note = (CItemNote)biz;
            note.item_id = ((CItem)parent).item_id;
            CItemNote old = CItemNote.GetByItem(ad, note.item_id);
            if (old != null) note.note_id = old.note_id;
        };
    }
</script>
Note: <asp:TextBox ID="note" runat="server" />
