/*
 * Date input built from three drop-down lists for day, month and year, exposed as a DateTime
 * through Value. CreateChildControls creates the lists, and every member that touches them reaches
 * it through EnsureChildControls. The lists are filled during OnInit with a "--" placeholder first
 * and today's parts preselected. Value reads the three selections back through IsValid, and writes
 * them either from a date or by resetting all three to the placeholder. The year range comes from
 * MinYear and MaxYear, which are kept in view state.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using Alnovo.Common;

namespace Alnovo.Controls
{
    [DefaultProperty("Value")]
    [ControlValueProperty("Value")]
    [Obsolete("Please use Alnovo.Controls.CDatePicker which is JQuery control.")]
    [ToolboxItem(false)]
    public class CDateControl : System.Web.UI.WebControls.CompositeControl
    {
        private System.Web.UI.WebControls.DropDownList _day_cbo = null;
        private System.Web.UI.WebControls.DropDownList _mth_cbo = null;
        private System.Web.UI.WebControls.DropDownList _yr_cbo = null;
        public CDateControl()
        {
        }

        [Bindable(true)]
        [Browsable(true)]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public object Value
        {
            get
            {
                EnsureChildControls();
                DateTime dt;
                // Any combination the DateTime constructor rejects, such as day 31 with month 2 or
                // a placeholder part, comes back as DateTime.MinValue instead of an exception.
                if (IsValid(out dt) == true)
                {
                    return dt;
                }

                return DateTime.MinValue;
            }
            set
            {
                this.EnsureChildControls();

                DateTime dt = Alnovo.Common.CFuncs.ToDate(value);
                // MinValue and the library's dummy date both mean no date, shown as "--" in all
                // three lists.
                if (dt == DateTime.MinValue || dt == Alnovo.Common.CFuncs.DummyDate())
                {
                    _day_cbo.SelectedValue = "0";
                    _mth_cbo.SelectedValue = "0";
                    _yr_cbo.SelectedValue = "0";
                }
                else
                {
                    // Item values are unpadded, as RefreshData adds them, so day 5 is looked up as
                    // "5", matching dt.Day.ToString().
                    Alnovo.Common.CFuncs.Cbo_SetSelVal(_day_cbo, dt.Day.ToString());
                    Alnovo.Common.CFuncs.Cbo_SetSelVal(_mth_cbo, dt.Month.ToString());
                    Alnovo.Common.CFuncs.Cbo_SetSelVal(_yr_cbo, dt.Year.ToString());
                }

            } // end-set

        }  // end-prop

        /// <summary>
        /// Returns false, with dt left at MinValue, whenever building the date throws. A true
        /// result means the three selections form a real calendar date.
        /// </summary>
        public System.Boolean IsValid(out System.DateTime dt)
        {
            dt = System.DateTime.MinValue;

            try
            {
                dt = new System.DateTime(CFuncs.ToInt(_yr_cbo.SelectedValue), CFuncs.ToInt(_mth_cbo.SelectedValue), CFuncs.ToInt(_day_cbo.SelectedValue));
                return true;
            }
            catch 
            {
                return false;
            }

        } // end-sub

        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Table);
            // The table tag is already open, so this class attribute goes onto the next tag begun,
            // which is the row.
            writer.AddAttribute("class", "cell_text");

            writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Tr);

            writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Td);
            this._day_cbo.RenderControl(writer);
            writer.RenderEndTag();

            writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Td);
            this._mth_cbo.RenderControl(writer);
            writer.RenderEndTag();

            writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Td);
            this._yr_cbo.RenderControl(writer);
            writer.RenderEndTag();

            writer.RenderEndTag();
            writer.RenderEndTag();


        } // end-sub

        protected override void CreateChildControls()
        {
            // Cleared first so a rebuild leaves exactly these three lists, in this order, in
            // Controls.
            this.Controls.Clear();

            _day_cbo = new System.Web.UI.WebControls.DropDownList();
            _day_cbo.Width = System.Web.UI.WebControls.Unit.Pixel(47);
            _day_cbo.CssClass = "txt_input";

            _mth_cbo = new System.Web.UI.WebControls.DropDownList();
            _mth_cbo.Width = System.Web.UI.WebControls.Unit.Pixel(47);
            _mth_cbo.CssClass = "txt_input";

            _yr_cbo = new System.Web.UI.WebControls.DropDownList();
            _yr_cbo.Width = System.Web.UI.WebControls.Unit.Pixel(90);
            _yr_cbo.CssClass = "txt_input";

            this.Controls.Add(_day_cbo);
            this.Controls.Add(_mth_cbo);
            this.Controls.Add(_yr_cbo);

        }

        /// <summary>
        /// Fills the lists on every request, postbacks included. MinYear and MaxYear must hold
        /// their values by Init, for example from markup. The private RefreshData is not called
        /// anywhere else, so later changes to them don't rebuild the year list.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
           RefreshData();
        }

        private void RefreshData()
        {

            this.EnsureChildControls();

            _day_cbo.Items.Clear();
            _day_cbo.Items.Add(new System.Web.UI.WebControls.ListItem("--", "0"));

            // The day list always offers 1 to 31 whatever the month; impossible dates are caught
            // only when read back through IsValid.
            for (int i = 1; i <= 31; i++)
            {
                _day_cbo.Items.Add(i.ToString());
                if (i == System.DateTime.Now.Day)
                {
                    _day_cbo.SelectedValue = i.ToString();
                }
            }

            _mth_cbo.Items.Clear();
            _mth_cbo.Items.Add(new System.Web.UI.WebControls.ListItem("--", "0"));

            for (int i = 1; i <= 12; i++)
            {
                _mth_cbo.Items.Add(i.ToString());
                if (i == System.DateTime.Now.Month)
                {
                    _mth_cbo.SelectedValue = i.ToString();
                }
            }

            int min_year = this.MinYear;
            int max_year = this.MaxYear;

            _yr_cbo.Items.Clear();
            _yr_cbo.Items.Add(new System.Web.UI.WebControls.ListItem("--", "0"));

            // With no stored limits, MinYear gives the current year and MaxYear the next one, so
            // the list holds the placeholder and two years.
            for (int i = min_year; i <= max_year; i++)
            {
                _yr_cbo.Items.Add(i.ToString());
                if (i == System.DateTime.Now.Year)
                {
                    _yr_cbo.SelectedValue = i.ToString();
                }
            }

        } // end-sub


        public Int32 MinYear
        {
            get
            {
                Int32 n = CFuncs.ToInt(this.ViewState["MinYear"]);
                // A missing or non-positive value falls back to the current year, which is then
                // stored so later reads return the same number.
                if (n <= 0)
                {
                    n = System.DateTime.Now.Year;
                    this.ViewState["MinYear"] = n;
                }
                return n;
            }
            set
            {
                this.ViewState["MinYear"] = value;
            }
        }

        public Int32 MaxYear
        {
            get
            {
                Int32 n = CFuncs.ToInt(this.ViewState["MaxYear"]);
                if (n <=0)
                {
                    n = System.DateTime.Now.Year + 1;
                    this.ViewState["MaxYear"] = n;
                }
                return n;
            }
            set
            {
                this.ViewState["MaxYear"] = value;
            }
        }

        /// <summary>
        /// Building the children on any access means code that reaches Controls early still finds
        /// the three lists.
        /// </summary>
        public override System.Web.UI.ControlCollection Controls
        {
            get
            {
                this.EnsureChildControls();
                return base.Controls;
            }
        }

        public DateTime GetDate()
        {
            return CFuncs.ToDate(this.Value);
        }

        /// <summary>
        /// Reading reports the day list's color only; setting applies it to all three lists.
        /// </summary>
        public System.Drawing.Color BackColor
        {
            get
            {
                this.EnsureChildControls();
                return _day_cbo.BackColor;
            }
            set
            {
                this.EnsureChildControls();
                this._day_cbo.BackColor = value;
                this._mth_cbo.BackColor = value;
                this._yr_cbo.BackColor = value;
            }
        }

    } // end-class-def
}
