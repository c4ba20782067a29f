/*
 * Check box list laid out three columns across. A subclass supplies its items by overriding
 * RefreshData, and the selection is read and written as one comma-separated string of item values.
 */
using System;
using System.Web.UI.WebControls;
using Alnovo.Common;

namespace Alnovo.Controls
{
    public class CCheckBoxList : System.Web.UI.WebControls.CheckBoxList
    {
        public CCheckBoxList()
        {
            base.CssClass = "cell_text";

            this.RepeatColumns = 3;
            this.RepeatDirection = RepeatDirection.Horizontal;
        }

        protected override void OnPagePreLoad(object sender, EventArgs e)
        {
            base.OnPagePreLoad(sender, e);

            // Items are loaded only on the first request; on postback the existing items are kept
            // as they are.
            if (this.Page.IsPostBack == true)
                return;

            if (this.DesignMode == true)
                return;

            this.RefreshData();
        }

        public virtual void RefreshData()
        {
            // no action here
        }

        /// <summary>
        /// Joins selected values in item order: items 1, 2, 3 with 1 and 3 checked give "1,3", and
        /// none checked gives an empty string.
        /// </summary>
        public string GetSelectedValues()
        {
            string s = string.Empty;

            foreach (ListItem item in this.Items)
            {
                if (item.Selected == true)
                {
                    if (s.Length > 0)
                        s += ",";
                    s += item.Value;
                }
            }

            return s;
        }


        /// <summary>
        /// Clears every item first, so an empty argument leaves nothing checked. Parts are not
        /// trimmed, so "1, 3" matches 1 but not 3.
        /// </summary>
        public void SetSelectedValue(string values)
        {
            string[] strArr = null;

            if (values.IsNotEmpty())
                strArr = values.Split(',');

            foreach (ListItem item in this.Items)
            {
                item.Selected = false;
                if (strArr != null)
                {
                    if (item.Value.IsIn(strArr))
                        item.Selected = true;
                }
            }

        }
    } // end-class-def
}
