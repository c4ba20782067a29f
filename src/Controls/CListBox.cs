using System;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Alnovo.Common;
using System.ComponentModel;
using System.Web;

namespace Alnovo.Controls
{
    /// <summary>
    /// A alnovo enhanced listbox control.
    /// </summary>
    [ControlValueProperty("Value")] 
    public class CListBox : ListBox
    {
        /// <summary>
        /// Options load in OnInit through RefreshData; override RefreshData to fill the list.
        /// </summary>
        public CListBox()
        {
            this.CssClass = "txt_input";
        }
        #region override function
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (!this.DesignMode)
            {
                // Runs on every request, postbacks included, before ViewState is loaded.
                RefreshData();
            }
        }
        #endregion


        #region virtual functions
        /// <summary>
        /// override this function and refresh its options.
        /// </summary>
        public virtual void RefreshData()
        {
        }
        #endregion

        #region helper functions
        /// <summary>
        /// Alias of property SelectedValue
        /// </summary>
        [Browsable(false)]
        [Bindable(true)] 
        public virtual int Value
        {
            get
            {
                // Returns -1 when nothing is selected; a value that is not a number is converted
                // by CFuncs.ToInt.
                if ( SelectedIndex >= 0 )
                    return CFuncs.ToInt(SelectedValue);
                
                return -1;
            }
            set
            {
                // An unknown value selects the first item instead of clearing the selection; an
                // empty list is left unchanged.
                if (Items.FindByValue(value.ToString()) != null)
                {
                    SelectedValue = value.ToString();
                }
                else
                {
                    if (Items.Count > 0) SelectedIndex = 0;
                }
            }
        }

        [Browsable(false)]
        [Bindable(true)]
        public virtual string ValueString
        {
            get
            {
                return SelectedValue;
            }
            set
            {
                // A null value throws here, because of the ToString call.
                if (Items.FindByValue(value.ToString()) != null)
                {
                    SelectedValue = value.ToString();
                }
                else
                {
                    if (Items.Count > 0) SelectedIndex =0;
                }
            }
        }


        /// <summary>
        /// Get all values of the items, seperate by ','
        /// </summary>
        /// <returns></returns>
        public string GetSelectedItemValues()
        {
            return GetSelectedItemValues(",");
        }

        /// <summary>
        /// Get all values of the items, seperate by specific string
        /// </summary>
        /// <param name="sValue_separator">The separater returned, default is ','</param>
        /// <returns></returns>
        public string GetSelectedItemValues(string sValue_separator)
        {
            int[] arr;

            // Indices come in list order, so the values keep the item order, for example "3,7,9".
            arr = base.GetSelectedIndices();
            StringBuilder sb = new StringBuilder();
            foreach (int i in arr)
            {
                if (sb.Length > 0)
                {
                    sb.Append(sValue_separator);
                }
                sb.Append(base.Items[i].Value);
            }

            return sb.ToString();
        }


        /// <summary>
        /// Get all values of the items, seperate by ','
        /// </summary>
        /// <returns></returns>
        public string GetAllItemValues()
        {
            return GetAllItemValues(",");
        }

        /// <summary>
        /// Get all values of the items, seperate by specific string
        /// </summary>
        /// <param name="sValue_separator">The separater returned, default is ','</param>
        /// <returns></returns>
        public string GetAllItemValues(string sValue_separator)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < base.Items.Count; i++)
            {
                if (sb.Length > 0)
                {
                    sb.Append(sValue_separator);
                }
                sb.Append(base.Items[i].Value);
            }

            return sb.ToString();
        }
        #endregion
    }
}
