/*
 * Handles durations and times of day as hours, minutes and seconds. CTime parses strings such as
 * 09:05 or 1:2:3 into three fields and converts them to a DateTime on day one of year one; its
 * static helpers build and format such values. The duration formatters join numbers with unit
 * symbols kept in static fields, shared by every caller in the process and switched as a set by
 * TimeSymbolStyle. CTimeZone builds a table of fixed-step time slots across one day and converts
 * between DateTime and four-digit HHmm strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel; // For data binding
using System.Text;

namespace Alnovo.Common
{
    public class CTime
    {
        public CTime() { }
        public CTime(string sDuration)
        {
            // Parses at construction, so a string with no colon makes the constructor throw
            // CInvalidTimeFormatException.
            ParseHoursMinutes(sDuration);
        }

        protected int _iMinutes = 0;
        private int _iHours = 0;
        private int _iSeconds = 0;

        public void ParseHoursMinutes(string sDuration)
        {
            // All three fields are reset first, so a blank string clears an earlier value instead
            // of throwing.
            _iHours = 0;
            _iMinutes = 0;
            _iSeconds = 0;

            if (CFuncs.IsEmpty(sDuration))  // blank 
            {
              // no need to be captured and throw error. 
              // should be for reset purpose.
            }
            else
            {
                // validate format
                int iFoundAt = sDuration.IndexOf(":");
                // A colon is required in any non-blank input.
                if (iFoundAt == -1) throw new CInvalidTimeFormatException();

                // parse Time from String
                if (sDuration.Trim().Length == 5)
                {
                    // format HH:mm
                    _iHours = CFuncs.ToInt(CFuncs.Left(sDuration, 2));
                    // The length test uses the trimmed text, but Left and Right read the untrimmed
                    // string, taking its first two and last two characters: 09:05 gives 9 hours
                    // and 5 minutes.
                    _iMinutes = CFuncs.ToInt(CFuncs.Right(sDuration, 2));
                }
                else
                {
                    // format => H:m[:s]
                    if (iFoundAt == -1) throw new CInvalidTimeFormatException();
                    // Other lengths are split on colons, so hours may exceed two digits. 123:45
                    // gives 123 hours and 45 minutes, 1:2:3 gives 1, 2 and 3, and any parts after
                    // the third are ignored.
                    string[] stimes = sDuration.Split(':');

                    _iHours = CFuncs.ToInt(stimes[0]);
                    if (stimes.Length >= 2) _iMinutes = CFuncs.ToInt(stimes[1]);
                    if (stimes.Length >= 3) _iSeconds = CFuncs.ToInt(stimes[2]);
                }
            }
            // end of if sDuration is empty

        }

        public int Minutes
        {
            get { return _iMinutes; }
        }

        public int Hours
        {
            get { return _iHours; }
        }

        public int Seconds
        {
            get { return _iSeconds; }
        }

        public int TotalMinutes
        {
            // Seconds are left out, so 1:30:45 gives 90.
            get { return (_iHours * 60) + _iMinutes; }
        }

        public DateTime ToTime()
        {
            // Day one of year one only carries the time. Hours above 23, or minutes or seconds
            // above 59, make this constructor throw, unlike the static ToTime(int, int, int),
            // which returns MinValue.
            DateTime ddate = new DateTime(1, 1, 1, _iHours, _iMinutes, _iSeconds);
            return ddate;
        }

        public static DateTime ToTime(string hhmm)
        {
            // Goes through the instance ToTime, so an out-of-range value such as 25:00 throws here
            // rather than returning DateTime.MinValue.
            CTime d = new CTime(hhmm);
            return d.ToTime();
        }

        public static DateTime ToTime(string hour, string minutes)
        {
            return ToTime(hour, minutes, "0");
        }

        public static DateTime ToTime(int hour, int minutes)
        {
            return ToTime(hour, minutes, 0);
        }

        public static DateTime ToTime(string hour, string minutes, string seconds)
        {
            return ToTime(CFuncs.ToInt(hour), CFuncs.ToInt(minutes), CFuncs.ToInt(seconds));
        }

        /// <summary>
        /// An invalid combination returns DateTime.MinValue. That is exactly what a valid 0, 0, 0
        /// produces, so the two cannot be told apart from the result.
        /// </summary>
        public static DateTime ToTime(int hour, int minutes, int seconds)
        {
            try
            {
                DateTime dtd = new DateTime(1, 1, 1, hour, minutes, seconds);
                return dtd;
            }
            catch
            {
                return DateTime.MinValue;
            }          
        }

        public static DateTime ToTime(DateTime dt)
        {
            // Keeps only dt's time of day, moved onto day one of year one.
            return ToTime(dt.Hour, dt.Minute, dt.Second);
        }

        public static string ToTimeString(int hour, int minutes)
        {
            // Out-of-range values throw here, because no catch wraps the constructor.
            DateTime dtd = new DateTime(1, 1, 1, CFuncs.ToInt(hour), CFuncs.ToInt(minutes), 0);
            return ToTimeString(dtd);
        }

        public static string ToTimeString(string hour, string minutes)
        {
            DateTime dtd = new DateTime(1, 1, 1, CFuncs.ToInt(hour), CFuncs.ToInt(minutes), 0);
            return ToTimeString(dtd);
        }

        public static string ToTimeString(DateTime dt)
        {
            // HH is the 24-hour clock, so two in the afternoon becomes 14:00.
            return dt.ToString("HH:mm");
        }

        public static string ToTimeString(DateTime dt, bool include_seconds)
        {
            if (include_seconds)
            {
                return dt.ToString("HH:mm:ss");
            }
            else
            {
                return dt.ToString("HH:mm");
            }

        }

        // format
        private static string _DaySymbol = "d";
        /// <summary>
        /// These initial values match the SYMBOL preset applied by TimeSymbolStyle.
        /// </summary>
        private static string _HourSymbol = "º";
        private static string _MinuteSymbol = "'";
        private static string _SecondSymbol = "\"";
        public enum TimeSymbolStyleEnum { DIGITAL, SYMBOL };
        /// <summary>
        /// This field and the symbols are static, so a change made for one output affects all later
        /// formatting anywhere in the process.
        /// </summary>
        private static TimeSymbolStyleEnum _current_time_symbol = TimeSymbolStyleEnum.SYMBOL;

        public static string DaySymbol
        {
            get { return CTime._DaySymbol; }
            set { CTime._DaySymbol = value; }
        }

        public static string HourSymbol
        {
            get { return CTime._HourSymbol; }
            set { CTime._HourSymbol = value; }
        }

        public static string MinuteSymbol
        {
            get { return CTime._MinuteSymbol; }
            set { CTime._MinuteSymbol = value; }
        }

        public static string SecondSymbol
        {
            get { return CTime._SecondSymbol; }
            set { CTime._SecondSymbol = value; }
        }

        public static TimeSymbolStyleEnum TimeSymbolStyle
        {
            get { return CTime._current_time_symbol; }
            // Setting the style overwrites all four symbols and discards any set individually, so
            // custom symbols must be assigned after the style.
            set
            {
                _current_time_symbol = value;

                if (CTime._current_time_symbol == TimeSymbolStyleEnum.DIGITAL)
                {
                    _DaySymbol = ".";
                    _HourSymbol = ":";
                    _MinuteSymbol = ":";
                    _SecondSymbol = ":";
                }
                else if (CTime._current_time_symbol == TimeSymbolStyleEnum.SYMBOL)
                {
                    _DaySymbol = "d";
                    _HourSymbol = "º";
                    _MinuteSymbol = "'";
                    _SecondSymbol = "\"";
                }
            }
        }

        public static string FmtToHoursWithMinutes(int duration_minutes)
        {
            TimeSpan ts = new TimeSpan(0, duration_minutes, 0);
            // 125 minutes becomes 2, the hour symbol, 5 and the minute symbol, that is 2º5' with
            // the defaults. Minutes are not zero-padded, and the #,0 pattern groups thousands of
            // hours by the current culture.
            return ((int)ts.TotalHours).ToString("#,0") + _HourSymbol + ts.Minutes.ToString() + _MinuteSymbol;
        }

        public static string FmtToHoursWithSeconds(int duration_seconds)
        {
            // 3725 seconds gives 1 hour, 2 minutes and 5 seconds, each followed by its symbol.
            // Below one hour the hour part is dropped, so 125 seconds gives 2 minutes and 5
            // seconds.
            TimeSpan ts = new TimeSpan(0, 0, duration_seconds);

            int iTotalHours = (int)ts.TotalHours;
            if (iTotalHours > 0)
            {
                return  iTotalHours.ToString("#,0") + _HourSymbol + ts.Minutes.ToString() + _MinuteSymbol + ts.Seconds.ToString() + _SecondSymbol;
            }
            else
            {
                return ts.Minutes.ToString()   + _MinuteSymbol + ts.Seconds.ToString() + _SecondSymbol;
            }
        }

        public static string FmtToMinutesWithSeconds(int duration_seconds)
        {

            TimeSpan ts = new TimeSpan(0, 0, duration_seconds);
            // Hours are folded into minutes: 3725 seconds gives 62 minutes and 5 seconds, and
            // under one minute only seconds are shown.
            int iTotalMinutes = (int)ts.TotalMinutes;
            if (iTotalMinutes > 0)
            {
                return iTotalMinutes.ToString("#,0") + _MinuteSymbol + ts.Seconds.ToString() + _SecondSymbol;
            }
            else
            {
                return ts.Seconds.ToString() + _SecondSymbol;
            }
        }

        public static string FmtToDay(int duration_seconds)
        {
            // 90061 seconds is 1 day, 1 hour, 1 minute and 1 second, and all four parts are shown.
            // Days appear only from one day up and hours only from one hour up, while minutes and
            // seconds always appear, even as 0.
            TimeSpan ts = new TimeSpan(0, 0, duration_seconds);
            int iTotalDays = (int)ts.TotalDays;
            if (iTotalDays > 0)
            {
                return ((int)ts.TotalDays).ToString("#,0") + _DaySymbol + ts.Hours.ToString() + _HourSymbol + ts.Minutes.ToString() + _MinuteSymbol + ts.Seconds.ToString() + _SecondSymbol;
            }
            else
            {
                int iTotalHours = (int)ts.TotalHours;
                if (iTotalHours > 0)
                {
                    return ts.Hours.ToString() + _HourSymbol + ts.Minutes.ToString() + _MinuteSymbol+ ts.Seconds.ToString() + _SecondSymbol;
                }
                else
                {
                    return ts.Minutes.ToString() + _MinuteSymbol + ts.Seconds.ToString() + _SecondSymbol;
                }
            }
        }

        /// <summary>
        /// dt = "2010/06/05 14:48"; hhmmss= "09:05" => output = "2010/06/05 09:05"
        /// </summary>
        public static DateTime ToTime(DateTime dt, string hhmmss)
        {
            // The time of day is replaced, not added to. The string is parsed through the instance
            // ToTime, so an invalid hour throws.
            dt = dt.Date;
            DateTime dt_time = ToTime(hhmmss);
            dt = dt.AddHours(dt_time.Hour).AddMinutes(dt_time.Minute).AddSeconds(dt_time.Second);
            return dt;
        }
    }

    [System.ComponentModel.DataObject(true)]
    public sealed class CTimeZone
    {
        /// <summary>
        /// Get time zone.
        /// </summary>
        /// <param name="minutes">The time zone in minutes e.g. 30 minutes</param>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public static System.Data.DataTable GetData(int minutes)
        {
            minutes = CFuncs.ToInt(minutes);

            // Zero or negative means the default 30-minute step; anything above 1440, one day,
            // throws.
            if (minutes <= 0) minutes = 30;
            else
                if (minutes > 1440) throw new Exception("The minutes value should not exceed 24 hours x 60 minutes.");

            System.Data.DataTable tb = new System.Data.DataTable();
            tb.Columns.Add("time", typeof(DateTime));
            tb.Columns.Add("sTime_zone", typeof(string));

            System.Data.DataRow r;
            DateTime dt = new DateTime();
            StringBuilder sb = new StringBuilder(5);

            // Starts at midnight of DateTime's default day and adds the step until the day
            // changes, so each row is one slot start. A step of 30 gives 48 rows from 0000 to
            // 2330, 45 gives 32 rows ending at 2315, and 1440 gives only 0000.
            for(;dt.Day == 1; dt = dt.AddMinutes(minutes))
            {
                int ibPrev_len = sb.Length;
                if (sb.Length > 0)
                {    
                    // clear buffer
                    sb.Remove(0, sb.Length);
                }
                // sTime_zone holds the slot start as four digits, for example 0930, the form
                // ToDate reads back.
                sb.Append(dt.ToString("HHmm"));

                r = tb.NewRow();
                r["time"] = dt;
                r["sTime_zone"] = sb.ToString();

                tb.Rows.Add(r);
            }
            
            return tb;
        }

        public static DateTime ToDate(string hhmm)
        {   
            DateTime dd = new DateTime();

            // Needs exactly four characters: 0930 gives 09:30 on day one of year one. AddHours
            // does not cap the hour, so 2500 rolls into the next day at 01:00.
            if (hhmm.Length == 4)
            {
                string sHr = hhmm.Substring(0, 2);
                dd = dd.AddHours(CFuncs.ToInt(sHr));

                string sMin = hhmm.Substring(2, 2);
                dd = dd.AddMinutes(CFuncs.ToInt(sMin));

                return dd;
            }
            else
            {
                throw new Exception("Invalid date format");
            }
        }

        public static string FromDateTime(DateTime dt)
        {
            // Inverse of ToDate for times within one day.
            string sVal= dt.ToString("HHmm");
            return sVal;
        }

        /// <param name="iMinutes">30 or 60 only</param>
        public static string ToTimeZone(DateTime dt, int iMinutes)
        {
            // Builds a label of two four-digit times joined by a dash for the step containing dt.
            // A zero or negative step returns an empty string before any division by it.
            if (iMinutes <= 0)
                return string.Empty;

            string sVal = string.Empty;

            int iHr = dt.Hour;
            int iMin = dt.Minute;
            int i;
            string sTmp;

            // from time
            i = iHr;
            sTmp = i.ToString();
            if (sTmp.Length == 1)
                sVal = "0" + sTmp;
            else
                sVal = sTmp;

            // The start minute is the step floor plus one: 09:40 with step 30 gives 31, so the
            // label starts 0931, and 09:10 gives 1, so it starts 0901.
            i = (iMin / iMinutes) * iMinutes + 1;
            sTmp = i.ToString();
            if (sTmp.Length == 1)
                sTmp = "0" + sTmp;
            sVal += sTmp;

            // to time
            DateTime ddd = new DateTime(1, 1, 1, iHr, (iMin / iMinutes) * iMinutes + 1, 0);
            // The end is one step after that start, with its minute floored back to the step:
            // 09:31 plus 30 is 10:01, floored to 10:00, giving 0931-1000. After 23:30 the end
            // wraps to hour 00, giving 2331-0000.
            ddd = ddd.AddMinutes(iMinutes);
            iHr = ddd.Hour;
            iMin = ddd.Minute;
            i = iHr;
            sTmp = i.ToString();
            if (sTmp.Length == 1)
                sTmp = "0" + sTmp;
            sVal += "-" + sTmp;

            i = (iMin / iMinutes) * iMinutes;
            sTmp = i.ToString();
            if (sTmp.Length == 1)
                sTmp = "0" + sTmp;
            sVal += sTmp;

            return sVal;
        }
    }
}
