/*
 * Lays out one month as a 6-row by 7-column grid with Monday in column 0 and Sunday in column 6.
 * Each day's cell is recorded in date order, and each unused cell is recorded separately.
 */
using System;
using System.Collections.Generic;

namespace Alnovo.Common
{
    public class CalendarLayout
    {
        public List<Cell> out_of_range { get; private set; }
        public List<Cell> list { get; private set; }
        public DateTime[,] cal { get; private set; }
        public int curr_mth { get; private set; }
        public int curr_yr { get; private set; }
        public int day_count { get { return list.Count; } }

        /// <summary>
        /// Leaves list and the grid null, so day_count and getPosByDate fail until Parse or Clear
        /// runs.
        /// </summary>
        public CalendarLayout() { }

        public CalendarLayout(DateTime dt) { Parse(dt); }

        public void Clear()
        {
            cal = new DateTime[6, 7];
            list = new List<Cell>();
            out_of_range = new List<Cell>();
        }

        public void Parse(DateTime dt)
        {
            curr_mth = dt.Month;
            curr_yr = dt.Year;

            Clear();

            // DateTime.MinValue yields an empty grid with month 1 and year 1 recorded.
            if (dt == DateTime.MinValue) return;

            dt = new DateTime(curr_yr, curr_mth, 1);
            
            for (int r = 0; r < 6; r++)
                for (int c = 0; c < 7; c++)
                {
                    DateTime dt_iterator = DateTime.MinValue;
                    if (r == 0)
                    {
                        // DayOfWeek counts Sunday as 0, so subtracting 1 puts Monday at 0 and
                        // turns Sunday into -1, which is mapped to column 6. Example: a month
                        // starting on Wednesday gives 2, leaving columns 0 and 1 of row 0 empty;
                        // each following day's weekday then matches the next column.
                        int val = (int)dt.DayOfWeek - 1;
                        if (val == c || (val == -1 && c == 6)) dt_iterator = dt;
                    }
                    else if (dt.Month == curr_mth) dt_iterator = dt;

                    if (dt_iterator != DateTime.MinValue)
                    {
                        cal[r, c] = dt;
                        
                        list.Add(new Cell { dt = dt, row = r, col = c });
                        dt = dt.AddDays(1);
                    }
                    else
                    { 
                        cal[r, c] = DateTime.MinValue;
                        out_of_range.Add(new Cell { row = r, col = c });
                    }
                }
        }

        public Cell getPosByDate(DateTime dt)
        {
            // Days are appended in date order starting at day 1, so day N sits at list index N -
            // 1; dates in other months return null.
            if (dt.Month == curr_mth && dt.Year == curr_yr)
                return list[dt.Day - 1];
            else return null;
        }

        public class Cell
        {
            public int row { get; set; }
            public int col { get; set; }
            public DateTime dt { get; set; }
        }
    }

}
