/*
 * Numeric text box that picks a client-side input script from its CSS class and formats assigned
 * numbers into Text the same way. OnInit loads the script outside the designer. CssClassForJs,
 * no_of_integer, no_of_decimal and allow_negative are kept in ViewState and only matter when the
 * class names none of the four preset formats. OnLoad copies a posted value back in for read-only
 * boxes, and Value and ValueInt convert between numbers and Text.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Alnovo.Common;
using Alnovo.Controls.JQuery;
using Alnovo.Web;

namespace Alnovo.Controls
{
    public class CNumericBox : TextBox
    {

        public CNumericBox()
        {
            // Money formatting is the default; a class set in markup replaces it before OnInit
            // reads it.
            this.CssClass = "money_input";
        }

      

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if(this.DesignMode.IsFalse())
            {
                IncludeJQuery_numeric();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // ASP.NET does not load posted data into a read-only TextBox, so the raw form value is
            // read by UniqueID here. Assigning through Value reformats it for the current class.
            if( this.ReadOnly && Page.IsPostBack)
            {
                string s= this.Page.Request.Form[this.UniqueID];
                if( s.IsNotEmpty() && s.ToDbl()!= this.Text.ToDbl() )
                {
                    this.Value = s.ToDbl();
                }
            }
        }

        public void IncludeJQuery_numeric()
        {
            JsFunctionLib.IncludeJQuery();
            CNumericBoxFormatter f = new CNumericBoxFormatter();
            string n = this.CssClass.ToLower();

            // Matching is by substring on the lowercased class, so "money_input_positive" also
            // loads the money script.
            if(n.Contains("integer_input"))
            {
                f.LoadScript_integer_input();
            }
            else if(n.Contains("money_input"))
            {
                f.LoadScript_money_input();
            }
            else if(n.Contains("four_decimal_input"))
            {
                f.LoadScript_four_decimal_input();
            }
            else if(n.Contains("six_decimal_input"))
            {
                f.LoadScript_six_decimal_input();
            }
            else
            {
                // Custom formats fall back to the box's own class when CssClassForJs is empty, so
                // the script targets that class with the digit limits below.
                n= this.CssClassForJs;
                if(n.IsEmpty())
                {
                    n= this.CssClass;
                }
                f.LoadScript(false, n, no_of_integer, no_of_decimal, allow_negative);
            }
        }

        public string CssClassForJs
        {
            get
            {
                return this.ViewState["CssClassForJs"].ToStr();
            }
            set
            {
                this.ViewState["CssClassForJs"]= value;
            }
        }

        [DefaultValue(12)]
		public int no_of_integer
		{
			get
			{
                int n= this.ViewState["no_of_integer"].ToInt();
				// A stored value of 0 or less becomes 12 integer digits, while no_of_decimal below
				// only replaces negatives, so 0 decimals is kept.
				if( n<= 0)
				{
					n= 12;
				}
				return n;
			}
			set
			{
				this.ViewState["no_of_integer"]= value;
			}
		}
		
		[DefaultValue(2)]
		public int no_of_decimal
		{
			get
			{
                int n= this.ViewState["no_of_decimal"].ToInt();
				if( n< 0)
				{
					n= 2;
				}
				return n;
			}
			set
			{
				this.ViewState["no_of_decimal"]= value;
			}
		}
		
		[DefaultValue(true)]
		public bool allow_negative
		{
			get
			{
				// DefaultValue(true) only guides the designer; the getter returns whatever ToBool
				// makes of the stored entry.
				bool b= this.ViewState["allow_negative"].ToBool();
				return b;
			}
			set
			{
				this.ViewState["allow_negative"]= value;
			}
		}

        [Browsable(false ),Bindable(true)]
        public virtual decimal Value
        {
            get
            {
                return this.Text.ToDbl();
            }
            set
            {
                // Unlike the script choice, these are whole-class matches, so a class with extra
                // names falls to the last branch and is formatted as currency.
                if( this.CssClass.IsEqual("integer_input") || this.CssClass.IsEqual("integer_input_positive") )
                {
                    this.Text= value.FmtInteger();
                }
                else if( this.CssClass.IsEqual("money_input") || this.CssClass.IsEqual("money_input_positive") )
                {
                    this.Text= value.FmtCurrency(false, false, true);
                }
                else if( this.CssClass.IsEqual("four_decimal_input") || this.CssClass.IsEqual("four_decimal_input_positive") )
                {
                    this.Text= value.ToString("#0.0000");
                }
                else if( this.CssClass.IsEqual("six_decimal_input") || this.CssClass.IsEqual("six_decimal_input_positive") )
                {
                    this.Text= value.ToString("#0.000000");
                }
                else
                {
                    this.Text= value.FmtCurrency(false, false, true);
                }
            }
        }
        [Browsable(false), Bindable(true)]
        public virtual int ValueInt
        {
            get
            {
                return this.Text.ToInt();
            }
            set
            {
                // Thousands separators are removed so the text holds a plain integer.
                this.Text = value.FmtInteger().Replace(",", "");
            }
        }
    }
}
