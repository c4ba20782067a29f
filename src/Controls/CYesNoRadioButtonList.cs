/*
 * Radio list refilled with Yes (value "1") and No ("0") after whatever AppendBlankItem adds, and
 * its first item selected.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Alnovo.Common;

namespace Alnovo.Controls
{
    public class CYesNoRadioButtonList : CRadioButtonList
    {
        public override void RefreshData()
        {
            this.Items.Clear();
            AppendBlankItem();
            this.Items.Add(new ListItem("Yes", "1"));
            this.Items.Add(new ListItem("No", "0"));
            this.SelectedIndex = 0;
        }
    }
}
