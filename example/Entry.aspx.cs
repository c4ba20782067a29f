using System;
using Alnovo.Common;
using Alnovo.Controls;
using Alnovo.Web;
using Alnovo.Web.Data;

/// <summary>
/// The data-entry page of CItem: loaded by ?id=, saved, deleted and cancelled through its
/// CDataEntryController, for visitors who have signed in.
/// </summary>
public partial class EntryPage : CDataEntryPage
{
    private CListBoxItemMover _mover;

    protected override void OnInit(EventArgs e)
    {
        if (CFuncs.GetCurrentUserObjByIUser() == null)
        {
            CUrl.SaveUrlRequest();
            CUrl.Redirect(ResolveUrl("~/SignIn.aspx"));
        }
        base.OnInit(e);
    }

    public override void OnInitSettings(CDataEntryController data_entry)
    {
        data_entry.RefreshDataMethod = CDataEntryController.RefreshDataEnum.GetRowGuidFromQueryString;
        data_entry.BusinessObjectType = typeof(CItem);
        data_entry.DeleteSettings.Button = delete;
        data_entry.DeleteSettings.RedirectUrl = "List.aspx";
        data_entry.Security.MainPageUrl = "List.aspx";
        data_entry.OnAfterSaveCompleted += (biz, parent, ad) => row_guid.Text = ((CItem)biz).row_guid.ToString();
        // A loaded item shows its uploaded image (upload/<row_guid>/), through CLoadImage.
        data_entry.OnAfterRefreshData += (biz, parent, ad) =>
        {
            if (biz != null)
            {
                photo.ImageUrl = ResolveUrl("~/Image.axd?id=" + ((CItem)biz).row_guid);
            }
        };
        _mover = new CListBoxItemMover(lst_from, lst_to, btn_all, btn_one, btn_back, btn_none);
    }
}
