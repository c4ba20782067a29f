using System;
using System.IO;
using Alnovo.Common;
using Alnovo.Controls;
using Alnovo.Web;

/// <summary>
/// The list page: a grid of the items, a paged and sorted grid view, remembered filters, a list
/// filled from the database, the uploaded files, and the client-script helpers.
/// </summary>
public partial class ListPage : CPageBase
{
    private readonly CPageParameters _param = new CPageParameters();
    private CItemGrid _grid;

    protected string NewItemUrl
    {
        get
        {
            CUrl url = new CUrl();
            url.PageUrl = ResolveUrl("~/Entry.aspx");
            url.AppendIdParam(Guid.Empty);
            return url.ToString();
        }
    }

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        if (CFuncs.GetCurrentUserObjByIUser() == null)
        {
            CUrl.SaveUrlRequest();
            CUrl.Redirect(ResolveUrl("~/SignIn.aspx"));
        }
        CVisitorInfo.SaveData();

        _grid = new CItemGrid();
        _grid.ID = "grid";
        _grid.UseDefaultStyles();
        ph_grid.Controls.Add(_grid);

        CListControlDataLoader loader = new CListControlDataLoader(new CItemSource { TableName = "tb_item" }, true, "category", "category",
            "select distinct category from tb_item where category is not null order by category");
        loader.GetData += sql => CDbFuncs.GetTable(CDbFuncs.GetConn2(), sql);
        loader.LoadData(cbo_category, true);

        _param.AddParam(txt_filter, string.Empty);
        _param.AddParam(cbo_category, "0");
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        _param.RestoreParamValue();
        int count = CDbFuncs.GetCount(CDbFuncs.GetConn2(), "tb_item", "").ToInt();
        cbo_range.RefreshData_pg_idx(count);
        lbl_count.Text = count.ToStr();

        string dir = Path.Combine(CFuncs.GetUploadPath(true), "files");
        if (CFuncs.IsFolderExists(dir))
        {
            // Remove: only the file name part is taken, so nothing outside the folder is touched.
            string remove = Path.GetFileName(CFuncs.QueryStringToStr("remove"));
            if (remove.IsNotEmpty()) File.Delete(Path.Combine(dir, remove));
            foreach (string file in Directory.GetFiles(dir))
            {
                string name = Path.GetFileName(file);
                CUrl remove_url = new CUrl();
                remove_url.PageUrl = ResolveUrl("~/List.aspx");
                remove_url.AppendParam("remove", name);
                files.Rows.Add(new CWebFileList.CWebFileListRow(name, name, ResolveUrl("~/upload/files/" + name), remove_url.ToString()));
            }
        }

        lit_html.Text = CHtml.WrapWithTABLE_BEGIN("info") + CHtml.WrapWithTD("filter: " + txt_filter.Text) + CHtml.TABLE_END;

        JsFunctionLib.IncludeJQuery();
        Alnovo.Controls.JQuery.CAutoCompleteFormatter autocomplete = new Alnovo.Controls.JQuery.CAutoCompleteFormatter();
        autocomplete.IncludeJavascriptReference();
        autocomplete.LoadScript(false, txt_filter.ClientID, ResolveUrl("~/AutoComplete.aspx"));
        JsFunctionLib.ToDbl_script();
        CAjax.AppendPageEndScriptToSession("document.title = 'Items (' + ToDbl('" + count + "') + ')';");
        // Each load of the page, full or partial, puts the cursor in the filter and, after a
        // partial update, sets its autocomplete up again.
        CAjax.AppendPageLoadScriptToSession("$get('" + txt_filter.ClientID + "').focus();");
        CAjax.AddPageEndRequestHandler("setup_autocomplete_" + txt_filter.ClientID);
        CAjax.AddToClientScript();
    }

    protected void btn_search_Click(object sender, EventArgs e)
    {
        _grid.Cleanup();
        gv.DataBind();
    }

    protected void btn_msg_Click(object sender, EventArgs e)
    {
        this.ShowMsgWithJs("msg", "It's saved");
    }
}
