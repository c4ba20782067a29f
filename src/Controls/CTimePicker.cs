/*
 * Text box for times of day that loads the jQuery time picker script and its stylesheet outside
 * the designer and keeps Text in 24-hour HH:mm form. Text assignments are parsed from 12- or
 * 24-hour input and stored as HH:mm, or stored unchanged if parsing fails. Value parses the text
 * the same way into a DateTime and returns DateTime.MinValue on failure. SetTime builds a value
 * from an hour and minute.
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
    public class CTimePicker : TextBox
    {
        public const string TIME_FORMAT= "HH:mm";

        public CTimePicker()
        {
            this.CssClass = "txt_input timepicker";
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (this.DesignMode.IsFalse())
            {
                IncludeJQuery_datepicker();
                string[] files = new string[] { "~/css/calendrical.css" };
                CFuncs.AddCssToPage(this.Page, files);
            }
        }


        public static void IncludeJQuery_datepicker()
        {
            JsFunctionLib.IncludeJQuery();
            JsFunctionLib.IncludeJQuery_timepicker();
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
                // null clears the box instead of being parsed.
                if (value.IsNull())
                {
                    base.Text = string.Empty;
                }
                else
                {
                    try
                    {
                        string s = value;
                        int idx = s.IndexOf(':');
                        // Input like "2:30 pm" becomes hour "2" and minute "30", then "14:30". A
                        // trailing "pm" adds 12 except to hour 12, and "12 am" becomes hour 0.
                        string hour = CFuncs.Left(s, idx);
                        // Minute is the two characters after the first colon, so "9:05pm" gives
                        // "05"; the suffix checks below are case-insensitive.
                        string minute = CFuncs.Mid(s, idx + 1, 2);
                        if (s.ToLower().Contains("pm") && s.ToLower().EndsWith("pm"))
                        {
                            hour = (hour.ToInt() % 12 + 12).ToString();
                        }
                        else if (s.ToLower().EndsWith("am") && hour.ToInt() == 12)
                        {
                            hour = "0";
                        }
                        DateTime dt = CFuncs.ToTime(hour, minute);
                        base.Text = dt.ToString(TIME_FORMAT);
                    }
                    catch
                    {
                        // When parsing throws, the raw input is kept, so Text may hold text that
                        // is not in HH:mm form.
                        base.Text = value;
                    }
                }
            }
        }

        [Browsable(false), Bindable(true)]
        public virtual DateTime Value
        {
            get
            {
                try
                {
                    // Mirrors the parsing in the Text setter, so text stored there in HH:mm form,
                    // such as "14:30", reads back as 14:30 with no am/pm branch taken.
                    string s = this.Text.ToLower();
                    int idx = s.IndexOf(':');
                    string hour = CFuncs.Left(s, idx);
                    string minute = CFuncs.Mid(s, idx + 1, 2);
                    if( s.ToLower().Contains("pm") && s.ToLower().EndsWith("pm"))
                    {
                        hour = (hour.ToInt() % 12 + 12).ToString();
                    }
                    else if (s.EndsWith("am") && hour.ToInt() == 12)
                    {
                        hour = "0";
                    }
                    DateTime dt = CFuncs.ToTime(hour, minute);
                    return dt;
                }
                catch
                {
                    // DateTime.MinValue stands for text that could not be parsed.
                    return DateTime.MinValue;
                }
            }
            set
            {
                try
                {
                    if (value.IsEmpty())
                    {
                        base.Text = string.Empty;
                    }
                    else
                    {
                        // Only hour and minute are kept; the date part is dropped.
                        base.Text = value.ToString(TIME_FORMAT);
                    }
                }
                catch
                {
                    base.Text = string.Empty;
                }
            }
        }

        public string ToTimeString()
        {
            return CFuncs.ToTimeString(this.Value);
        }

        public void SetTime(int hour, int minute)
        {
            // The date is fixed at 1 January of year 1 because only the time is written to Text.
            // An hour outside 0-23 or a minute outside 0-59 makes the DateTime constructor throw
            // here, outside the setter's catch.
            this.Value = new DateTime(1, 1, 1, hour, minute, 0);
        }
        public void SetTime(int hour)
        {
            this.SetTime(hour, 0);
        }

    }
}
