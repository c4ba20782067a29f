/*
 * Holds a start and end date and builds display text for a date range, optionally led by a period
 * code, in a plain dash form or a worded "from ... to" form.
 */
using System;
using System.Linq;

namespace Alnovo.Common
{
    public class CDateRange
    {
        public DateTime start_date { get; set; }
        public DateTime end_date { get; set; }

        public override string ToString()
        {
            return string.Format("{0} - {1}", start_date.FmtDateTime_proper(), end_date.FmtDateTime_proper());
        }

        public void Clear()
        {
            // MinValue is the cleared state; Format(start_dt) also passes it as the missing end
            // date.
            start_date = DateTime.MinValue;
            end_date = DateTime.MinValue;
        }

        public static string Format(DateTime start_dt)
        {
            return Format(start_dt, DateTime.MinValue, null);
        }

        public static string Format(DateTime start_dt, DateTime end_dt)
        {
            return Format(start_dt, end_dt, null);
        }

        public static string Format(DateTime start_dt, DateTime end_dt, string period_code)
        {
            return Format (start_dt, end_dt, period_code, false);
        }

        public static string Format(DateTime start_dt, DateTime end_dt, string period_code, bool with_word)
        {
            // With no period code, a start date alone or a start equal to the end gives a single
            // date and not a range.
            if ((start_dt.IsNotEmpty() && end_dt.IsEmpty() && period_code.IsEmpty()) ||
                 start_dt == end_dt && period_code.IsEmpty())
            {
                return start_dt.FmtDate();
            }
            else if (start_dt.IsNotEmpty() && end_dt.IsNotEmpty() && period_code.IsEmpty())
            {
                // Both dates are present and no code is given, so the result is a plain range,
                // such as "start - end" or "From start to end".
                string format;
                if (with_word)
                    format = "From {0} to {1}";
                else
                    format = "{0} - {1}";
                return CDbFuncsExtension.FormatString(format, start_dt.FmtDate(), end_dt.FmtDate());
            }
            else
            {
                // Every other case, including any non-empty period code, puts the code first and
                // the range in parentheses; for example, code Q1 with with_word false gives "Q1
                // (start - end)".
                string format;
                if (with_word)
                    format = "{0} (from {1} to {2})";
                else
                    format = "{0} ({1} - {2})";
                return CDbFuncsExtension.FormatString(format, period_code, start_dt.FmtDate(), end_dt.FmtDate());
            }
        }
    }
}
