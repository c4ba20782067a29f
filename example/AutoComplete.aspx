<%@ Page Language="C#" %>
<%-- The server side of the autocomplete request: the item names that start with ?q=, one a line. --%>
<script runat="server">
    protected override void OnLoad(EventArgs e)
    {
        var formatter = new Alnovo.Controls.JQuery.CAutoCompleteFormatter();
        var param = formatter.GetQueryParam();
        Response.ContentType = Alnovo.Common.CContentTypeConst.TEXT;
        using (var cn = Alnovo.Common.CDbFuncs.GetConn2())
        using (var cmd = cn.CreateCommand())
        {
            cmd.CommandText = "select item_name from tb_item where item_name like @q order by item_name";
            Alnovo.Common.CDbFuncs.AddParam_String(cmd, "q", 100).Value = param.search_string + "%";
            var tb = Alnovo.Common.CDbFuncs.GetTable(cmd);
            for (int i = 0; i < tb.Rows.Count && (param.limit <= 0 || i < param.limit); i++)
            {
                formatter.WriteItem(tb.Rows[i][0].ToString());
            }
        }
        Response.End();
    }
</script>
