/*
 * Text box for dates that keeps its text in the dd-MMM-yyyy form. Outside the designer, it
 * includes jQuery and its datepicker script on the page at Init. Text and Value both go through
 * that format, so a date assigned in another parsable form is rewritten on assignment.
 */
using System;
using System.ComponentModel;
using Alnovo.Common;
using Alnovo.Web;

namespace Alnovo.Controls
{
    public class CDatePicker : System.Web.UI.WebControls.TextBox
    {
        public const string DATE_FORMAT = "dd-MMM-yyyy";
        public const string CSS_CLASS = "datepicker";

        public CDatePicker()
        {
            // Both classes are written onto the input; CSS_CLASS marks every instance of this
            // control.
            this.CssClass = "txt_input " + CSS_CLASS;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (this.DesignMode.IsFalse() == true)
            {
                IncludeJQuery_datepicker();
            }
        }

        public static void IncludeJQuery_datepicker()
        {
            JsFunctionLib.IncludeJQuery();
            JsFunctionLib.IncludeJQuery_datepicker();
        }

        [Browsable(false)]
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                // Empty text stays empty, and text whose conversion throws also becomes empty
                // rather than raising an error. The month is written as the current culture's
                // abbreviated name.
                try
                {
                    if (value.IsNotEmpty() == true)
                    {
                        System.DateTime dt = value.ToDate();
                        base.Text = dt.ToString(DATE_FORMAT);
                    }
                    else
                    {
                        base.Text = string.Empty;
                    }

                }
                catch
                {
                    base.Text = string.Empty;
                }

            } // end-set

        } // end-prop

        [Browsable(false)]
        [Bindable(true)]
        public virtual System.DateTime Value
        {
            get
            {
                // Returns DateTime.MinValue when converting the current text throws.
                try
                {
                    System.DateTime d = base.Text.ToDate();
                    return d;
                }
                catch
                {
                    return DateTime.MinValue;
                }

            } // end-get

            set
            {
                try
                {
                    // A date that the IsEmpty extension treats as empty clears the box.
                    if (value.IsEmpty() == true)
                    {
                        base.Text = string.Empty;
                    }
                    else
                    {
                        base.Text = value.ToString(DATE_FORMAT);
                    }
                }
                catch
                {
                    base.Text = string.Empty;
                }

            } // end-set

        } // end-prop

    } // end-class-def

    
} // end-namespace
