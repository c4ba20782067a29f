/*
 * Builds lists of date ranges, each with a start, an end and display text, for a chosen kind of
 * period. GetData picks one generator by enum value. The year, month and week generators walk a
 * span of years. The relative generators (last or this year, month or week, yesterday, today)
 * build a single range from the local clock. GetAllFunctions pairs each kind with a label for
 * selection lists, and the name helpers return the current culture's month and day names.
 * Everything is static and no state is shared between calls.
 */
using System;
using System.Collections.Generic;

namespace Alnovo.Common
{
	/// <summary>
	/// Each instance is one range. Where a generator here builds the end date itself, EndDate is
	/// midnight of the last day included rather than an exclusive bound, and Description is text
	/// already formatted for that range.
	/// </summary>
	public class CPeriodFunction
	{
        public string Description { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Dispatches to exactly one generator. year_start and year_end matter only for YEAR, MONTH
        /// and WEEK; the relative kinds read DateTime.Now instead. USER_DEFINED, and any value no
        /// case names, leaves functions null, so callers must check for null rather than for an
        /// empty list.
        /// </summary>
        public static List<CPeriodFunction> GetData(PeriodFunctionEnum period_type, int year_start, int year_end)
        {
            List<CPeriodFunction> functions = null;
            switch (period_type)
            {
                case PeriodFunctionEnum.USER_DEFINED:
                    break;
                case PeriodFunctionEnum.YEAR:
                    functions = GetYears(year_start, year_end); 
                    break;
                case PeriodFunctionEnum.MONTH:
                    functions = GetMonths(year_start, year_end);
                    break;
                case PeriodFunctionEnum.WEEK:
                    functions = GetWeeks(year_start, year_end);
                    break;
                case PeriodFunctionEnum.LAST_YEAR:
                    functions =  GetLastYear();
                    break;
                case PeriodFunctionEnum.LAST_MONTH:
                    functions = GetLastMonth();
                    break;
                case PeriodFunctionEnum.LAST_WEEK:
                    functions = GetLastWeek();
                    break;
                case PeriodFunctionEnum.YESTERDAY:
                    functions = GetYesterday();
                    break;
                case PeriodFunctionEnum.THIS_YEAR:
                    functions = GetThisYear();
                    break;
                case PeriodFunctionEnum.THIS_MONTH:
                    functions = GetThisMonth();
                    break;
                case PeriodFunctionEnum.THIS_WEEK:
                    functions = GetThisWeek();
                    break;
                case PeriodFunctionEnum.TODAY:
                    functions = GetToday();
                    break;
            }

            return functions;
        }

	    /// <summary>
	    /// Makes one entry per calendar year from start to end inclusive: a two-year span gives two
	    /// entries, each from 1 January to 31 December, with the year number as Description. If
	    /// start is greater than end, the list is empty; a year outside 1 to 9999 makes the
	    /// DateTime constructor throw.
	    /// </summary>
	    public static List<CPeriodFunction> GetYears(int start, int end)   
        {
	        List<CPeriodFunction> functions = new List<CPeriodFunction>(); 
	        CPeriodFunction function;
        
            for(int i=start; i <= end; i ++)
            {
                function = new CPeriodFunction();
                function.StartDate = new DateTime(i, 1, 1);
                function.EndDate = new DateTime(i, 12, 31);
                function.Description = i.ToString();
                functions.Add(function);
            }
            return functions;
        }

        /// <summary>
        /// Makes twelve entries per year in calendar order, so three years give 36. Each starts on
        /// the first of the month and takes its end from CFuncs.GetEndDate.
        /// </summary>
        public static List<CPeriodFunction> GetMonths(int year_start, int year_end)  
        {
	       List<CPeriodFunction> functions = new List<CPeriodFunction>(); 
	        CPeriodFunction function;
	        DateTime dtStart;
        
	        int iYear = year_start;
	        for(; iYear <= year_end; iYear ++)
            {
                for(int iMonth=1; iMonth <= 12; iMonth ++)
                {
                    function = new CPeriodFunction();
                    dtStart = new DateTime(iYear, iMonth, 1);
                    function.StartDate = dtStart;
                    function.EndDate = CFuncs.GetEndDate(dtStart);
                    // The MMM pattern uses the current culture's abbreviated month name, so this
                    // text follows the thread culture.
                    function.Description = dtStart.ToString("MMM yyyy");
                    functions.Add(function);
                }
            }

            return functions;
        }

	    /// <summary>
	    /// Weeks here are counted from 1 January whatever its weekday, not aligned to Monday as in
	    /// GetThisWeek and GetLastWeek. Each week runs seven days, and a week that would cross into
	    /// the next year is cut at 31 December.
	    /// </summary>
	    public static List<CPeriodFunction> GetWeeks(int year_start, int year_end) 
        {
    	      List<CPeriodFunction> functions = new List<CPeriodFunction>(); 
	        CPeriodFunction function;
 
	        DateTime dtStart, dated;
	        int iYear = year_start;
	        for(; iYear <= year_end; iYear ++)
            {
                dtStart = new DateTime(iYear, 1, 1);

                // 52 full weeks cover days 1 to 364, so week 53 always starts on day 365 and every
                // year yields 53 entries. In a 365-day year, week 53 is 31 December alone; in a
                // leap year it is 30 and 31 December.
                for(int iWeek=1; iWeek <= 53; iWeek ++)
                {
                    // This check keeps any start that has crossed into the next year from being
                    // emitted as a week of iYear.
                    if (dtStart.Year == iYear)  
                    {
                        function = new CPeriodFunction();
                        function.StartDate = dtStart;
                        dated = dtStart.AddDays(6);
                        // Clipping keeps the last week inside its year; without it, week 53 would
                        // end six days into the following year.
                        if (dated.Year > iYear) dated = new DateTime(iYear, 12, 31);
                        function.EndDate = dated;
                        function.Description = @"Week " + iWeek.ToString() + ", " + iYear.ToString();
                        functions.Add(function);

                        // The next week starts the day after this week's end. After the clipped
                        // week 53, that day is 1 January of the next year.
                        dated = dated.AddDays(1); // next date
                        dtStart = dated;
                    }
                }
            }

            return functions;
        }
       
        /// <summary>
        /// Uses the local clock through DateTime.Now, so the result depends on the machine's time
        /// zone and changes at the local new year.
        /// </summary>
        public static List<CPeriodFunction> GetLastYear()
        { 
    	    List<CPeriodFunction> functions = new List<CPeriodFunction>(); 
	        CPeriodFunction function;

            int iYear = DateTime.Now.Year - 1;

            function = new CPeriodFunction();
            function.StartDate = new DateTime(iYear, 1, 1);
            function.EndDate = new DateTime(iYear, 12, 31);
            function.Description = iYear.ToString();
            functions.Add(function);

            return functions;
        }

        /// <summary>
        /// Covers the whole current year, including days still to come, not just up to today.
        /// </summary>
        public static List<CPeriodFunction> GetThisYear() 
        {
	        List<CPeriodFunction> functions = new List<CPeriodFunction>(); 
	        CPeriodFunction function;

	        int iYear = DateTime.Now.Year;

	        function = new CPeriodFunction();
	        function.StartDate = new DateTime(iYear, 1, 1);
	        function.EndDate = new DateTime(iYear, 12, 31);
	        function.Description = iYear.ToString();
	        functions.Add(function);
        
            return functions;
        }

        public static List<CPeriodFunction> GetLastMonth()
        {
	        List<CPeriodFunction> functions = new List<CPeriodFunction>(); 
	        CPeriodFunction function;
        
	        int iYear = DateTime.Now.Year;
	        int iMonth = DateTime.Now.Month;

	        function = new CPeriodFunction();
	        // The code steps back from the first of the current month instead of building the date
	        // from iMonth - 1, so AddMonths carries the year. Run in January, it gives December of
	        // the previous year, where iMonth - 1 would be 0 and the constructor would throw.
	        function.StartDate = new DateTime(iYear, iMonth, 1).AddMonths(-1);
	        function.EndDate = CFuncs.GetEndDate(function.StartDate);
	        function.Description = function.StartDate.ToString("MMM yyyy");
	        functions.Add(function);
        
            return functions;
        }
  
        /// <summary>
        /// Same construction as GetLastMonth without the step back, so the range is the whole
        /// current month, including future days.
        /// </summary>
        public static List<CPeriodFunction> GetThisMonth()
        {
	        List<CPeriodFunction> functions = new List<CPeriodFunction>(); 
	        CPeriodFunction function;
        
	        int iYear = DateTime.Now.Year;
	        int iMonth = DateTime.Now.Month;

	        function = new CPeriodFunction();
	        function.StartDate = new DateTime(iYear, iMonth, 1);
	        function.EndDate = CFuncs.GetEndDate(function.StartDate);
	        function.Description = function.StartDate.ToString("MMM yyyy");
	        functions.Add(function);
        
	        return functions;
        }

        public static List<CPeriodFunction> GetLastWeek() 
        {
	        List<CPeriodFunction> functions = new List<CPeriodFunction>(); 
	        CPeriodFunction function;
        
	        DateTime dated = DateTime.Now.Date;
	        while(dated.DayOfWeek != DayOfWeek.Monday) dated = dated.AddDays(-1);
	        // The loop above moves back zero to six days to reach this week's Monday (zero steps
	        // when run on a Monday). Subtracting seven more lands on the previous Monday, and the
	        // range ends six days later on Sunday.
	        dated = dated.AddDays(-7); // minus 1 week

	        function = new CPeriodFunction();
	        function.StartDate = dated;
	        function.EndDate = dated.AddDays(6);
	        // The start is shown without a year and the end with a long year, using format strings
	        // held in CFuncs.
	        function.Description = string.Format("Last week ({0}-{1})", 
		        function.StartDate.ToString(CFuncs.DateWithoutYearFmt), 
		        function.EndDate.ToString(CFuncs.DateWithLongYearFmt));
	        functions.Add(function);
        
	        return functions;
        }

        public static List<CPeriodFunction> GetThisWeek() 
        {
	        List<CPeriodFunction> functions = new List<CPeriodFunction>(); 
	        CPeriodFunction function;
        
	        // Finds this week's Monday the same way as GetLastWeek but without the extra week
	        // back. On a Sunday the range runs from six days ago to today; on a Monday it runs
	        // from today to the coming Sunday.
	        DateTime dated = DateTime.Now.Date;
	        while(dated.DayOfWeek != DayOfWeek.Monday) dated = dated.AddDays(-1);

	        function = new CPeriodFunction();
	        function.StartDate = dated;
	        function.EndDate = dated.AddDays(6);
	        function.Description = string.Format("This week ({0}-{1})", 
		        function.StartDate.ToString(CFuncs.DateWithoutYearFmt), 
		        function.EndDate.ToString(CFuncs.DateWithLongYearFmt));
	        functions.Add(function);
        
	        return functions;
        }

        public static List<CPeriodFunction> GetYesterday() 
        {
	        List<CPeriodFunction> functions = new List<CPeriodFunction>(); 
	        CPeriodFunction function;
	        DateTime dated;
        
	        dated = DateTime.Now;   
	        // Truncating to the date before subtracting a day gives midnight of yesterday.
	        // StartDate and EndDate are then equal, which is how a one-day range is expressed
	        // here.
	        dated = dated.Date;
	        dated = dated.AddDays(-1);

	        function = new CPeriodFunction();
	        function.StartDate = dated;
	        function.EndDate = dated;
	        function.Description = dated.ToString(CFuncs.ProperDateFmt);
	        functions.Add(function);
        
	        return functions;
        }

        public static List<CPeriodFunction> GetToday()
        {
	        List<CPeriodFunction> functions = new List<CPeriodFunction>(); 
	        CPeriodFunction function;
	        DateTime dated;
        
	        // Today's date at midnight is used for both ends, formatted with CFuncs.ProperDateFmt
	        // like GetYesterday.
	        dated = DateTime.Now.Date;

	        function = new CPeriodFunction();
	        function.StartDate = dated;
	        function.EndDate = dated;
	        function.Description = dated.ToString(CFuncs.ProperDateFmt);
	        functions.Add(function);
        
	        return functions;
        }

        /// <summary>
        /// Pairs a period kind with its label for selection lists. Because it is nested, outside
        /// code names it CPeriodFunction.CPeriodFunctionInfo.
        /// </summary>
        public class CPeriodFunctionInfo
        {
            public CPeriodFunctionInfo(PeriodFunctionEnum f, string desc)
            {
                this.PeriodFunction = f;
                this.Description = desc;
            }
            public PeriodFunctionEnum PeriodFunction { get; set; }
            public string Description { get; set; }

        }
	
	    /// <summary>
	    /// Returns twelve entries, one for each case GetData handles, in the same order as its
	    /// switch. A kind added to GetData needs an entry here to appear in such lists.
	    /// </summary>
	    public static List<CPeriodFunctionInfo> GetAllFunctions()
        { 
	        List<CPeriodFunctionInfo> functions = new List<CPeriodFunctionInfo>();
        
            functions.Add(new CPeriodFunctionInfo(PeriodFunctionEnum.USER_DEFINED, "User define"));
            functions.Add(new CPeriodFunctionInfo(PeriodFunctionEnum.YEAR, "Yearly"));
            functions.Add(new CPeriodFunctionInfo(PeriodFunctionEnum.MONTH, "Monthly"));
            functions.Add(new CPeriodFunctionInfo(PeriodFunctionEnum.WEEK, "Weekly"));
            functions.Add(new CPeriodFunctionInfo(PeriodFunctionEnum.LAST_YEAR, "Last year"));
            functions.Add(new CPeriodFunctionInfo(PeriodFunctionEnum.LAST_MONTH, "Last month"));
            functions.Add(new CPeriodFunctionInfo(PeriodFunctionEnum.LAST_WEEK, "Last week"));
            functions.Add(new CPeriodFunctionInfo(PeriodFunctionEnum.YESTERDAY, "Yesterday"));
            functions.Add(new CPeriodFunctionInfo(PeriodFunctionEnum.THIS_YEAR, "This year"));
            functions.Add(new CPeriodFunctionInfo(PeriodFunctionEnum.THIS_MONTH, "This month"));
            functions.Add(new CPeriodFunctionInfo(PeriodFunctionEnum.THIS_WEEK, "This week"));
            functions.Add(new CPeriodFunctionInfo(PeriodFunctionEnum.TODAY, "Today"));

            return functions;
        }

	    public static string[] GetMonthName_short() 
        {
	        // Comes from the current culture and has 13 elements, the last empty for twelve-month
	        // calendars, so index 0 is January.
	        string[] s = System.Globalization.DateTimeFormatInfo.CurrentInfo.AbbreviatedMonthNames;
	        return s;
        }

	    public static string[] GetMonthName()
        {
	        string[] s = System.Globalization.DateTimeFormatInfo.CurrentInfo.MonthNames;
	        return s;
        }

	    public static string[] GetWeekDayName_short() 
        {
	        // AbbreviatedDayNames starts with Sunday, matching DayOfWeek numbering rather than the
	        // Monday-first weeks built above.
	        string[] s = System.Globalization.DateTimeFormatInfo.CurrentInfo.AbbreviatedDayNames;
	        return s;
        }

	    public static string[] GetWeekDayName() {
	        string[] s = System.Globalization.DateTimeFormatInfo.CurrentInfo.DayNames;
	        return s;
        }
	}
}
