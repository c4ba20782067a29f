namespace Alnovo.Common {
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Globalization;
    using System.Threading; 

    /// <summary>
    /// <para mbr="G">
    /// Class <b>Period</b> provides the utility for period.
    /// </para>
    /// </summary>
    /// <example>
    /// <code>
    /// <![CDATA[ 
    /// 
    ///     private void DoPeriod()
    ///     {
    ///         int iPeriodID = CPeriod.ToPeriodId(2006, 6);
    ///         
    ///         CPeriod period = new CPeriod();
    ///         DataTable dt = period.GetMonth();
    ///         System.Console.WriteLine("Month");
    ///         CFuncs.PrintDataTable(dt);
    ///         
    ///         DataTable dt2 = period.GetYear(2004, 2005);
    ///         System.Console.WriteLine("Year");
    ///         CFuncs.PrintDataTable(dt2);
    ///     }
    /// ]]>
    /// </code>
    /// </example>
    /// <seealso cref="CFuncs" />
    [DataObject(true)]
    public sealed class CPeriod
    {
        #region Constructor(s) and destructor.

        #endregion

        #region Public methods.

        /// <summary>
        /// Get 12 months.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public DataTable GetMonth()
        {
            // Uses the UI culture, so month names follow the current user's language.
            DateTimeFormatInfo dtfo = Thread.CurrentThread.CurrentUICulture.DateTimeFormat;
            string[] sMonth = dtfo.AbbreviatedMonthNames;

            // Create new month period tables
            DataTable dt = new System.Data.DataTable();
            dt.Columns.Add(FIELD_MONTH_ID, typeof(int));
            dt.Columns.Add("dt_str", typeof(string));
            dt.Columns.Add(FIELD_MONTH, typeof(string));

            DataRow r;

            DateTime dt2;
            // The array has 13 entries, and the last is empty in most calendars. Blank names are
            // skipped so only real months become rows.
            for (int i = 0; i < sMonth.Length; i++)
            {
                if (sMonth[i].Trim() != string.Empty)
                {
                    // The first day of each month in the current year, formatted as the date
                    // string.
                    dt2 = new DateTime(DateTime.Now.Year, i + 1, 1);

                    r = dt.NewRow();
                    // Month ids start at 1, matching DateTime and ToPeriodId.
                    r[FIELD_MONTH_ID] = i + 1;
                    r["dt_str"] = CFuncs.FmtToSysDate(dt2);
                    r[FIELD_MONTH] = sMonth[i];
                    dt.Rows.Add(r);
                }

            }

            return dt;
        }

        /// <summary>
        /// Get years.
        /// </summary>
        /// <param name="iYear_start">This parameter defaults to the processing year.</param>
        /// <param name="iYear_end">This parameter defaults to the processing year + 1.</param>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public DataTable GetYear(int iYear_start, int iYear_end)
        {
            DataTable dt = new DataTable();

            dt.Columns.Add("yr_idx", typeof(int));
            dt.Columns.Add(FIELD_YEAR, typeof(string));

            // Zero means default. The range covers the current year and the next.
            if (iYear_start == 0)
                iYear_start = DateTime.Now.Year;

            if (iYear_end == 0)
                iYear_end = DateTime.Now.Year + 1;

            DataRow r;
            // Both ends are included. When the start is after the end, the table is empty.
            for (int i = iYear_start; i <= iYear_end; i++)
            {
                r = dt.NewRow();
                r["yr_idx"] = i;
                r[FIELD_YEAR] = i.ToString();
                dt.Rows.Add(r);
            }

            return dt;
        }

        /// <summary>
        /// Convert to Period ID.
        /// </summary>
        /// <param name="iYear"></param>
        /// <param name="iMonth"></param>
        public static int ToPeriodId(int iYear, int iMonth)
        {
            // This condition can never be true, so the year is not range checked.
            if (iYear < 0 && iYear > 9999)
                throw new Exception("The year value must fall within 0 and 9999");
            if (iMonth < 1 || iMonth > 12)
                throw new Exception("The month value must fall within 1 and 12");

            // Packs the period as yyyyMM, for example 2006, 6 gives 200606. This matches
            // PERIOD_ID_FORMAT.
            return iYear * 100 + iMonth;
        }

        /// <summary>
        /// Convert to Period ID.
        /// </summary>
        /// <param name="dt"></param>
        public static int ToPeriodId(System.DateTime dt)
        {
            return ToPeriodId(dt.Year, dt.Month);
        }

        #endregion

        #region Constants.

        public const string PERIOD_ID_FORMAT = "yyyyMM";

        public const string FIELD_MONTH = "mth";
        public const string FIELD_MONTH_ID = "mth_idx";
        public const string FIELD_YEAR = "year";

        #endregion
    }
}
