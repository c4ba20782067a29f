/*
 * Extension methods on DateTime for comparing at day or full-timestamp precision, moving forward
 * to a given weekday and finding the calendar quarter. The Date variants drop the time of day
 * first, so 09:00 and 17:00 on one day count as equal; the DateTime variants compare the full
 * value.
 */
using System;
using Dbg1 = System.Diagnostics.Debug;

namespace Alnovo.Common
{
    public static class CDateExtension
    {
        public static bool IsDateEqual(this DateTime dt1, DateTime dt2)
        {
            return (dt1.Date.CompareTo(dt2.Date) == 0);
        }

        public static bool IsDateTimeEqual(this DateTime dt1, DateTime dt2)
        {
            return (dt1.CompareTo(dt2) == 0);
        }

        public static bool IsDateFutureThan(this DateTime dt1, DateTime dt2)
        {
            return (DateTime.Compare(dt1.Date, dt2.Date) > 0);
        }

        public static bool IsDateTimeFutureThan(this DateTime dt1, DateTime dt2)
        {
            return (DateTime.Compare(dt1, dt2) > 0);
        }

        public static bool IsDateOlderThan(this DateTime dt1, DateTime dt2)
        {
            return (DateTime.Compare(dt1.Date, dt2.Date) < 0);
        }

        public static bool IsDateTimeOlderThan(this DateTime dt1, DateTime dt2)
        {
            return (DateTime.Compare(dt1, dt2) < 0);
        }

        public static DateTime MoveToNextWeekday(this DateTime dt, DayOfWeek day)
        {
            // The change flag is thrown away; the overload below never reads its incoming value.
            bool has_Changees = false;
            return MoveToNextWeekday(dt, day, ref has_Changees);
        }

        /// <summary>
        /// Adds one day at a time until the weekday matches, so a date already on that day comes
        /// back unchanged and at most six days are added; hasChanges is only ever set to true,
        /// never back to false, so the caller must initialise it.
        /// </summary>
        public static DateTime MoveToNextWeekday(this DateTime dt, DayOfWeek day, ref bool hasChanges)
        {
            while (dt.DayOfWeek != day)
            {
                dt = dt.AddDays(1);
                hasChanges = true;
            }
            return dt;
        }

        public static int Quarter(this DateTime dt)
        {
            // Each block of three months maps to one quarter: May (5) fails the 10 and 7 tests and
            // passes 4, giving 2.
            int m = dt.Month;

            if (m >= 10)
                return 4;
            else if (m >= 7)
                return 3;
            else if (m >= 4)
                return 2;
            else
                return 1;
        }
    }
}
