/*
 * Keeps a set of selected weekdays as a bit mask, with one flag per day from MONDAY (0x0001) to
 * SUNDAY (0x0040), and converts between that mask, System.DayOfWeek values and the lowercase names
 * sun to sat. Select methods take flags, a DayOfWeek, its integer value or a name string, turn
 * each into a flag and OR it into the mask; the Remove methods clear the same bits. The name array
 * is built once per instance, Sunday first, so a matched index can be cast straight to
 * System.DayOfWeek, whose Sunday is 0. The read-back methods list days Sunday first, while
 * GetDayAfter searches in flag order, Monday first.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Globalization;
using System.Collections.Generic;

using Dbg1 = System.Diagnostics.Debug;

namespace Alnovo.Common
{
    public class CDayOfWeek
    {
        public const int MONDAY = 0x0001;
        public const int TUESDAY = 0x0002;
        public const int WEDNESDAY = 0x0004;
        public const int THURSDAY = 0x0008;
        public const int FRIDAY = 0x0010;
        public const int SATURDAY = 0x0020;
        public const int SUNDAY = 0x0040;
        /// <summary>
        /// Bit mask of the selected days: 0 means none and 0x7F, all seven flags, means the whole
        /// week.
        /// </summary>
        private int _select_dow = 0;
        /// <summary>
        /// Filled on first use by GetShortWeekDayArray and reused after that.
        /// </summary>
        private string[] _week_days_arr = null;

        public CDayOfWeek()
        {
        }

        public void Clear()
        {
            _select_dow = 0;
        }

        public void SelectDow(bool monday, bool tuesday, bool wednesday,
                bool thursday, bool friday, bool saturday, bool sunday)
        {
            // The mask starts from zero and the Monday line assigns rather than ORs, so this
            // replaces any earlier selection instead of adding to it.
            _select_dow = 0;
            if (monday) _select_dow = MONDAY;
            if (tuesday) _select_dow |= TUESDAY;
            if (wednesday) _select_dow |= WEDNESDAY;
            if (thursday) _select_dow |= THURSDAY;
            if (friday) _select_dow |= FRIDAY;
            if (saturday) _select_dow |= SATURDAY;
            if (sunday) _select_dow |= SUNDAY;
        }

        public void SelectDow(int dow)
        {
            // ORs the given flags into the mask, so earlier days stay selected; several flags can
            // be passed at once, for example MONDAY | FRIDAY = 0x11.
            _select_dow |= dow;
        }

        public void SelectDowByDayValue(int dow)
        {
            // Takes the numeric System.DayOfWeek value, Sunday = 0 through Saturday = 6, not an
            // internal flag.
            SelectDow((System.DayOfWeek)dow);
        }

        public void SelectDow(System.DayOfWeek dow)
        {
            SelectDow(TranslateDotNetDow(dow));
        }

        public void SelectDow(string dow)
        {
            string[] week_days = GetShortWeekDayArray();
            // Each part is lowercased and compared with CFuncs.IsEqual against the names; the
            // first matching index, read as a DayOfWeek, is selected, and a part that matches no
            // name adds nothing.
            string[] arr = CFuncs.StrToArray(dow);
            string value;

            for (int i = 0; i < arr.Length; i++)
            {
                value = arr[i].ToLower();
                for (int k = 0; k < week_days.Length; k++)
                {
                    if (CFuncs.IsEqual(value, week_days[k]))
                    {
                        System.DayOfWeek dotnet_dow = (System.DayOfWeek)k;
                        SelectDow(dotnet_dow);
                        break;
                    }
                }
            }
        }

        public void SelectWholeWeek()
        {
            _select_dow = SUNDAY | MONDAY | TUESDAY | WEDNESDAY
                    | THURSDAY | FRIDAY | SATURDAY;
        }

        public bool IsSelectedWholeWeek()
        {
            return _select_dow == (SUNDAY | MONDAY | TUESDAY | WEDNESDAY
                    | THURSDAY | FRIDAY | SATURDAY);
        }

        public bool IsSelectedNone()
        {
            return _select_dow == 0;
        }

        public bool HasSelectedDow(int dow)
        {
            // True only when every bit in dow is selected, so a combined argument needs all of its
            // days; dow 0 always gives true.
            return (dow & _select_dow) == dow;
        }

        public bool HasSelectedDowByDayValue(int dow)
        {
            return HasSelectedDow((System.DayOfWeek)dow);
        }

        public bool HasSelectedDow(System.DayOfWeek dow)
        {
            return HasSelectedDow(TranslateDotNetDow(dow));
        }

        public bool HasSelectedDow(string dow)
        {
            // Goes through TranslateDowStr, so an unknown name is tested as Sunday.
            return HasSelectedDow(TranslateDowStr(dow));
        }

        public int GetSelectedDow()
        {
            return _select_dow;
        }

        public string GetSelectedDowStr()
        {
            return CFuncs.ArrayToStr(GetSelectedDowStrArray().GetEnumerator(), ";");
        }

        public string[] GetSelectedDowStrArray()
        {
            // Sunday comes first here to match the name indices 0 to 6, which is not the flag
            // order.
            string[] shorted_week_days = GetShortWeekDayArray();
            List<string> al = new List<string>();
            if (HasSelectedDow(SUNDAY)) al.Add(shorted_week_days[0]);
            if (HasSelectedDow(MONDAY)) al.Add(shorted_week_days[1]);
            if (HasSelectedDow(TUESDAY)) al.Add(shorted_week_days[2]);
            if (HasSelectedDow(WEDNESDAY)) al.Add(shorted_week_days[3]);
            if (HasSelectedDow(THURSDAY)) al.Add(shorted_week_days[4]);
            if (HasSelectedDow(FRIDAY)) al.Add(shorted_week_days[5]);
            if (HasSelectedDow(SATURDAY)) al.Add(shorted_week_days[6]);

            return al.ToArray();
        }

        public string GetSelectedDowValue()
        {
            return CFuncs.ArrayToStr(GetSelectedDowValueArray().GetEnumerator(), ";");
        }

        public int[] GetSelectedDowValueArray()
        {
            List<int> playDays = new List<int>();

            // Returns flag values, not DayOfWeek numbers, listed Sunday first; GetDayAfter sorts
            // them back into flag order.
            if (HasSelectedDow(SUNDAY)) playDays.Add(SUNDAY);
            if (HasSelectedDow(MONDAY)) playDays.Add(MONDAY);
            if (HasSelectedDow(TUESDAY)) playDays.Add(TUESDAY);
            if (HasSelectedDow(WEDNESDAY)) playDays.Add(WEDNESDAY);
            if (HasSelectedDow(THURSDAY)) playDays.Add(THURSDAY);
            if (HasSelectedDow(FRIDAY)) playDays.Add(FRIDAY);
            if (HasSelectedDow(SATURDAY)) playDays.Add(SATURDAY);

            return playDays.ToArray();
        }


        public int TranslateDotNetDow(System.DayOfWeek dow)
        {
            // Maps each DayOfWeek to its flag; a value outside the enum gives 0, which selects or
            // removes nothing but counts as selected in HasSelectedDow.
            int res = 0;

            switch (dow)
            {
                case System.DayOfWeek.Friday:
                    res = FRIDAY;
                    break;
                case System.DayOfWeek.Monday:
                    res = MONDAY;
                    break;
                case System.DayOfWeek.Saturday:
                    res = SATURDAY;
                    break;
                case System.DayOfWeek.Sunday:
                    res = SUNDAY;
                    break;
                case System.DayOfWeek.Thursday:
                    res = THURSDAY;
                    break;
                case System.DayOfWeek.Tuesday:
                    res = TUESDAY;
                    break;
                case System.DayOfWeek.Wednesday:
                    res = WEDNESDAY;
                    break;
            }
            return res;
        }

        public static int DowToArrayIdx(System.DayOfWeek dow)
        {
            // Gives the same 0 to 6 positions as the enum's own numbering, with Sunday at 0; an
            // unknown value maps to 0.
            int idx_res = 0;

            switch (dow)
            {
                case System.DayOfWeek.Friday:
                    idx_res = 5;
                    break;
                case System.DayOfWeek.Monday:
                    idx_res = 1;
                    break;
                case System.DayOfWeek.Saturday:
                    idx_res = 6;
                    break;
                case System.DayOfWeek.Sunday:
                    idx_res = 0;
                    break;
                case System.DayOfWeek.Thursday:
                    idx_res = 4;
                    break;
                case System.DayOfWeek.Tuesday:
                    idx_res = 2;
                    break;
                case System.DayOfWeek.Wednesday:
                    idx_res = 3;
                    break;
            }
            return idx_res;
        }

        public System.DayOfWeek TranslateDowStr(string dow)
        {
            // dow must not be null because ToLower is called on it; a name that matches nothing
            // yields Sunday, the same as "sun".
            dow = dow.ToLower();
            string[] week_days = this.GetShortWeekDayArray();
            System.DayOfWeek dotnetDow = System.DayOfWeek.Sunday;

            for (int k = 0; k < week_days.Length; k++)
            {
                if (CFuncs.IsEqual(dow, week_days[k]))
                {
                    dotnetDow = (System.DayOfWeek)k;
                    break;
                }
            }
            return dotnetDow;
        }

        public void SetDayNameToLabel(Label lbl_mon, Label lbl_tue, Label lbl_wed,
                Label lbl_thu, Label lbl_fri, Label lbl_sat, Label lbl_sun)
        {
            // Show text.
            DateTimeFormatInfo dtfi = new DateTimeFormatInfo();
            // A new DateTimeFormatInfo is culture-invariant, so the labels get the invariant
            // English abbreviations whatever the current culture; AbbreviatedDayNames starts at
            // Sunday, which is why DowToArrayIdx supplies the index.
            string[] shortDay = dtfi.AbbreviatedDayNames;
                lbl_sun.Text = shortDay[DowToArrayIdx(System.DayOfWeek.Sunday)];
                lbl_mon.Text = shortDay[DowToArrayIdx(System.DayOfWeek.Monday)];
                lbl_tue.Text = shortDay[DowToArrayIdx(System.DayOfWeek.Tuesday)];
                lbl_wed.Text = shortDay[DowToArrayIdx(System.DayOfWeek.Wednesday)];
                lbl_thu.Text = shortDay[DowToArrayIdx(System.DayOfWeek.Thursday)];
                lbl_fri.Text = shortDay[DowToArrayIdx(System.DayOfWeek.Friday)];
                lbl_sat.Text = shortDay[DowToArrayIdx(System.DayOfWeek.Saturday)];
        }

        public string GetShortWeekDayStr()
        {
                // The order must stay Sunday first, because matched indices are cast to
                // System.DayOfWeek.
                return "sun;mon;tue;wed;thu;fri;sat";
        }

        public string[] GetShortWeekDayArray()
        {
            if (_week_days_arr == null)
                _week_days_arr = CFuncs.StrToArray(GetShortWeekDayStr());
            return _week_days_arr;
        }

        public void RemoveDow(int dow)
        {
            // Clears only the given bits, so days that are not selected are unaffected and 0
            // changes nothing.
            _select_dow &= ~dow;
        }

        public void RemoveDowByDayValue(int i)
        {
            this.RemoveDow((System.DayOfWeek)i);
        }

        public void RemoveDow(System.DayOfWeek dow)
        {
            RemoveDow(TranslateDotNetDow(dow));
        }

        public void RemoveDow(string dow)
        {
            // Works like SelectDow(string) but clears each matched day instead of setting it.
            string[] week_days = GetShortWeekDayArray();
            string[] arr = CFuncs.StrToArray(dow);
            string value;

            for (int i = 0; i < arr.Length; i++)
            {
                value = arr[i].ToLower();
                for (int k = 0; k < week_days.Length; k++)
                {
                    if (CFuncs.IsEqual(value, week_days[k]))
                    {
                        System.DayOfWeek dotnet_dow = (System.DayOfWeek)k;
                        RemoveDow(dotnet_dow);
                        break;
                    }
                }
            }
        }

        public static string GetCurrentDowStr()
        {
            // Reads the local clock through DateTime.Now.
            return GetDowStr(DateTime.Now);
        }

        public static string GetDowStr(DateTime dt)
        {
            System.DayOfWeek dow = dt.DayOfWeek;
            // DayOfWeek names are English, so lowercasing and keeping three characters with
            // CFuncs.Left gives sun to sat, the same form as the name array.
            string str = dow.ToString().ToLower();
            return CFuncs.Left(str, 3);
        }

        public System.DayOfWeek GetDayAfter(string dow)
        {
            return GetDayAfter(TranslateDowStr(dow));
        }

        /// <summary>
        /// Walks the selected days in flag order (Monday first) and returns the first whose flag is
        /// at least the flag for dow, wrapping to the first selected day when none is; with Sunday
        /// and Tuesday selected and dow Monday, this gives Tuesday.
        /// </summary>
        public System.DayOfWeek GetDayAfter(System.DayOfWeek dow)
        {
            // With nothing selected the result defaults to Sunday, which also stops
            // selected_dow[0] below from indexing an empty array.
            if (IsSelectedNone()) return System.DayOfWeek.Sunday;

            int dow_arr = TranslateDotNetDow(dow);

            int[] selected_dow = GetSelectedDowValueArray();
            // In flag order Monday (0x01) is lowest and Sunday (0x40) highest, so the search runs
            // Monday to Sunday even though the array is built Sunday first.
            Array.Sort(selected_dow);
            for (int i = 0; i < selected_dow.Length; i++)
            {
                // Because the test is >=, dow itself is returned when it is selected.
                if (selected_dow[i] >= dow_arr)
                {
                    System.DayOfWeek res = TranslateToDotNetDow(selected_dow[i]);
                    return res;
                }
            }

            // No selected flag reaches the flag of dow, so the search wraps to the lowest one;
            // with only Monday selected and dow Friday, this gives Monday.
            return TranslateToDotNetDow(selected_dow[0]);
        }

        public System.DayOfWeek TranslateToDotNetDow(int internal_dow)
        {
            // Reverses TranslateDotNetDow for single flags; a combined or zero value falls through
            // to Sunday.
            switch (internal_dow)
            {
                case SUNDAY:
                    return System.DayOfWeek.Sunday;
                case FRIDAY:
                    return System.DayOfWeek.Friday;
                case MONDAY:
                    return System.DayOfWeek.Monday;
                case TUESDAY:
                    return System.DayOfWeek.Tuesday;
                case WEDNESDAY:
                    return System.DayOfWeek.Wednesday;
                case THURSDAY:
                    return System.DayOfWeek.Thursday;
                case SATURDAY:
                    return System.DayOfWeek.Saturday;
            }
            return System.DayOfWeek.Sunday;
        }
    }
}
