using System;
using System.Xml;

using Alnovo.Common;
using Alnovo.Schedule.Data;

namespace Alnovo.Schedule
{
    /// <summary>
    /// Schedule definition (minute, hourly, daily, weekly, monthly) and the calculation of the next process time.
    /// </summary>
    public class CSchedule : ISchedule
    {

        public const string SCHEDULES = "schedules";
        public const string SCHEDULE_ID = "schedule_id";

        public const string SCHEDULE_TYPE = "schedule_type";
        public const string SCHEDULE_TYPE_MINUTE = "n";
        public const string SCHEDULE_TYPE_HOURLY = "h";
        public const string SCHEDULE_TYPE_DAILY = "d";
        public const string SCHEDULE_TYPE_WEEKLY = "w";
        public const string SCHEDULE_TYPE_MONTHLY = "m";

        public const string INTERVAL_TYPE = "interval_type";
        public const string INTERVAL_TYPE_MINUTE = "n"; // run every N minutes
        public const string INTERVAL_TYPE_HOUR = "h"; // run every N hours

        public const string INTERVAL = "interval";
        public const string RUN_AT = "run_at";
        public const string STOP_AT = "stop_at";
        public const string REPEAT_ON = "repeat_on";

        protected int _iInterval = 0;
        protected IntervalTypeEnum _eInterval_type = IntervalTypeEnum.UNKNOWN;
        protected ScheduleTypeEnum _eSchedule_type = ScheduleTypeEnum.UNKNOWN;
        protected string _sSchedule_id = String.Empty;
        protected DateTime _dtRun_at = DateTime.MinValue;
        protected DateTime _dtStop_at = DateTime.MinValue;
        protected string _sRepeat_on = string.Empty;
        /// <summary>
        /// Starts one minute in the past so a new schedule is already due. The first interval step
        /// then moves it forward from the current time, not from this value.
        /// </summary>
        protected DateTime _next_process_time = DateTime.Now.AddMinutes(-1);

        public event CurrentDateTimeHandler OnGetCurrentDateTime;

        public IntervalTypeEnum IntervalType
        {
            get { return _eInterval_type; }
        }

        public int Interval
        {
            get { return _iInterval; }
        }

        public ScheduleTypeEnum ScheduleType
        {
            get { return _eSchedule_type; }
        }

        public string ScheduleId
        {
            get { return _sSchedule_id; }
        }

        public DateTime NextProcessTime
        {
            get { return _next_process_time; }
        }

        public DateTime RunAt
        {
            get { return _dtRun_at; }
        }

        public DateTime StopAt
        {
            get { return _dtStop_at; }
        }

        public string RepeatOn
        {
            get { return _sRepeat_on; }
        }

        /// <summary>
        /// The values are stored as given. They are not checked here, and the calculation methods
        /// decide how unset or zero values behave.
        /// </summary>
        public CSchedule(String sSchedule_id, ScheduleTypeEnum eSchedule_type, IntervalTypeEnum eInterval_type, int iInterval, String sRepeat_on, DateTime dt_run_at, DateTime dt_stop_at)
        {
            _sSchedule_id = sSchedule_id;
            _eSchedule_type = eSchedule_type;
            _eInterval_type = eInterval_type;
            _iInterval = iInterval;
            _sRepeat_on = sRepeat_on;
            _dtRun_at = dt_run_at;
            _dtStop_at = dt_stop_at;
        }

        /// <summary>
        /// This copies the settings but not the next process time or the clock handler. The copy
        /// starts with its own default time and the system clock.
        /// </summary>
        public CSchedule(ISchedule iSchedule)
        {
            _sSchedule_id = iSchedule.ScheduleId;
            _eSchedule_type = iSchedule.ScheduleType;
            _eInterval_type = iSchedule.IntervalType;
            _iInterval = iSchedule.Interval;
            _sRepeat_on = iSchedule.RepeatOn;
            _dtRun_at = iSchedule.RunAt;
            _dtStop_at = iSchedule.StopAt;
        }

        /// <summary>
        /// Returns the current date/time, or the value supplied by the OnGetCurrentDateTime handler when one is attached (for testing).
        /// </summary>
        public DateTime GetCurrentDateTime()
        {
            DateTime dt_current_date_time = DateTime.Now;
             
            // If the handler throws, the exception is swallowed and the system clock is used. A
            // failing handler never stops the calculation.
            if (OnGetCurrentDateTime != null)
            {
                try
                {
                    dt_current_date_time = OnGetCurrentDateTime();
                }
                catch
                {
                    // ignored
                }
            }

            return (dt_current_date_time);
        }


        /// <summary>
        /// Builds a schedule from the attributes schedule_id, schedule_type, interval_type, interval, run_at, stop_at and repeat_on.
        /// </summary>
        /// <param name="Attributes"></param>
        /// <returns></returns>
        public static CSchedule ParseXmlNodeAttribute(XmlAttributeCollection Attributes)
        {
            String sSchedule_id = String.Empty;
            ScheduleTypeEnum eSchedule_type = ScheduleTypeEnum.UNKNOWN;
            IntervalTypeEnum eInterval_type = IntervalTypeEnum.UNKNOWN;
            int iInterval;
            String sRepeat_on = String.Empty;
            DateTime dt_run_at = DateTime.MinValue;
            DateTime dt_stop_at = DateTime.MinValue;

            // The interval attribute must be present. A missing attribute returns null here, and
            // reading .Value on it throws a NullReferenceException.
            iInterval = CFuncs.ToInt(Attributes[INTERVAL].Value);

            if (Attributes[INTERVAL_TYPE] != null)
            {
                // Matching ignores case because the value is lowercased first. An unrecognised
                // code leaves the type as UNKNOWN, so no interval step is taken for it.
                string sInterval_type = Attributes[INTERVAL_TYPE].Value.ToLower();

                if (CFuncs.IsEqual(sInterval_type, INTERVAL_TYPE_HOUR))
                {
                    eInterval_type = IntervalTypeEnum.HOUR;
                }
                else if (CFuncs.IsEqual(sInterval_type, INTERVAL_TYPE_MINUTE))
                {
                    eInterval_type = IntervalTypeEnum.MINUTE;
                }
            }

            if (Attributes[SCHEDULE_TYPE] != null)
            {
                string sSchedule_type = Attributes[SCHEDULE_TYPE].Value.ToLower();

                if (CFuncs.IsEqual(sSchedule_type, SCHEDULE_TYPE_DAILY))
                {
                    eSchedule_type = ScheduleTypeEnum.DAILY;
                }
                else if (CFuncs.IsEqual(sSchedule_type, SCHEDULE_TYPE_HOURLY))
                {
                    eSchedule_type = ScheduleTypeEnum.HOURLY;
                }
                else if (CFuncs.IsEqual(sSchedule_type, SCHEDULE_TYPE_MINUTE))
                {
                    eSchedule_type = ScheduleTypeEnum.MINUTE;
                }
                else if (CFuncs.IsEqual(sSchedule_type, SCHEDULE_TYPE_MONTHLY))
                {
                    eSchedule_type = ScheduleTypeEnum.MONTHLY;
                }
                else if (CFuncs.IsEqual(sSchedule_type, SCHEDULE_TYPE_WEEKLY))
                {
                    eSchedule_type = ScheduleTypeEnum.WEEKLY;
                }
            }

            if (Attributes[SCHEDULE_ID] != null)
            {
                // The schedule id is lowercased as well, so ids that differ only in case are
                // treated as the same id.
                sSchedule_id = Attributes[SCHEDULE_ID].Value.ToLower();
            }

            if (Attributes[RUN_AT] != null)
            {
                string sStart_time = Attributes[RUN_AT].Value.ToLower();
                // run_at and stop_at are parsed as dates, but the calculation uses only their time
                // of day.
                dt_run_at = CTimeZone.ToDate(sStart_time);
            }

            if (Attributes[STOP_AT] != null)
            {
                string sStop_time = Attributes[STOP_AT].Value.ToLower();
                dt_stop_at = CTimeZone.ToDate(sStop_time);
            }

            if (Attributes[REPEAT_ON] != null)
            {
                sRepeat_on = Attributes[REPEAT_ON].Value.ToLower();
            }

            CSchedule SchedulerDetail = new CSchedule(sSchedule_id, eSchedule_type, eInterval_type, iInterval, sRepeat_on, dt_run_at, dt_stop_at);

            return (SchedulerDetail);
        }

        /// <summary>
        /// Recalculate the next "next_process_time".
        /// </summary>
        /// <returns></returns>
        public DateTime UpdateNextProcessTime()
        {
            // This stores the result on the instance. The static overload works only through
            // SetNextProcessTime on the schedule it is given.
            _next_process_time = UpdateNextProcessTime(this);
            return (_next_process_time);
        }

        public void SetNextProcessTime(DateTime dt_next_process_time)
        {
            _next_process_time = dt_next_process_time;
        }

        /// <summary>
        /// The steps run in a fixed order: pick the date (weekly or monthly), add the interval,
        /// raise the time to run_at on its day, then push past stop_at to a later day. Each step
        /// reads the NextProcessTime left by the step before it. Reordering them changes the result.
        /// </summary>
        public static DateTime UpdateNextProcessTime(ISchedule obj_schedule)
        {
            CLogEx.AppendAuditLog("(DEBUG MESSAGE) UpdateNextProcessTime (value passed in) => the next process date is " + CFuncs.FmtDateTime_proper(obj_schedule.NextProcessTime, true));

            if (obj_schedule.ScheduleType == ScheduleTypeEnum.WEEKLY)
            {
                DoCalculateWeeklySchType(obj_schedule);
            }
            else if (obj_schedule.ScheduleType == ScheduleTypeEnum.MONTHLY)
            {
                DoCalculateMonthlySchType(obj_schedule);
            }
            else if (obj_schedule.ScheduleType == ScheduleTypeEnum.DAILY)
            {
                // No calculation performed, the next process time  is the "next_process_time" now, no more additional calculation necessary.                
            }

            // An interval of zero still gets here. DoProcessInterval turns zero into 1 hour or 60
            // minutes, so the next time always moves forward.
            if (obj_schedule.IntervalType != IntervalTypeEnum.UNKNOWN && obj_schedule.Interval >= 0)
            {
                DoProcessInterval(obj_schedule);
            }

            // RunAt and StopAt are not applied to RUN_ONCE. Their MinValue default means "not
            // set", so neither step runs for an unset bound.
            if (obj_schedule.IntervalType != IntervalTypeEnum.RUN_ONCE)
            {
                if (obj_schedule.RunAt != DateTime.MinValue)
                {
                    DoProcessStartTime(obj_schedule);
                }

                if (obj_schedule.StopAt != DateTime.MinValue)
                {
                    DoProcessEndTime(obj_schedule);
                }
            }

            CLogEx.AppendAuditLog("(DEBUG MESSAGE)UpdateNextProcessTime (value to be return) => the next process date is " + CFuncs.FmtDateTime_proper(obj_schedule.NextProcessTime, true));

            return (obj_schedule.NextProcessTime);
        }

        protected static DateTime DoCalculateWeeklySchType(ISchedule obj_schedule)
        {
            DayOfWeek eDow = DayOfWeek.Sunday;

            if (CFuncs.IsEmpty(obj_schedule.RepeatOn) == false)
            {
                CDayOfWeek obj_dow = new CDayOfWeek();
                obj_dow.SelectDow(obj_schedule.RepeatOn);

                eDow = obj_dow.GetDayAfter(Now(obj_schedule).DayOfWeek);

                obj_dow = null;
            }

            // If NextProcessTime already falls on the chosen weekday, it is kept as it is, time
            // included. With an empty repeat_on the target day is Sunday.
            if (eDow != obj_schedule.NextProcessTime.DayOfWeek)
            {
                // no change to "NextProcessTime" if eDow == obj_schedule.NextProcessTime 

                DateTime OccurenceDate = Now(obj_schedule).Date;

                if (eDow == OccurenceDate.DayOfWeek)
                {
                    obj_schedule.SetNextProcessTime(OccurenceDate);
                }
                else
                {
                    // take the next week
                    for (int iCnt = 1; iCnt <= 7; iCnt++)
                    {
                        OccurenceDate = OccurenceDate.AddDays(1);

                        if (eDow == OccurenceDate.DayOfWeek) // OccurenceDate.DayOfWeek are: sunday, monday, ... saturday, just like DayOfWeek enum
                        {
                            obj_schedule.SetNextProcessTime(OccurenceDate);
                            break;
                        }
                    }   // For iCnt
                }  // no match, take the next clossest day
            }

            CLogEx.AppendAuditLog("(DEBUG MESSAGE)DoCalculateWeeklySchType (value to be return) => the next process date is " + CFuncs.FmtDateTime_proper(obj_schedule.NextProcessTime, true));

            return (obj_schedule.NextProcessTime);
        }

        protected static DateTime DoCalculateMonthlySchType(ISchedule obj_schedule)
        {
            int iAbsDay = 1; // default the 1st day of the month
            int iSystem_day;
            bool bDay_found;
            int iCnt;
            bool bNext_month = false;

            if (CFuncs.IsEmpty(obj_schedule.RepeatOn) == false)
            {
                string[] arrDays = CFuncs.StrToArray(obj_schedule.RepeatOn);
                iSystem_day = Now(obj_schedule).Day; // get current day of the month

                bDay_found = false;

                 // sort all days from lower to higher value, ex: 1,10,13,2,3,4,5 => 1,2,3,4,5,10,13
                Array.Sort(arrDays, (x, y) => CFuncs.ToInt(x).CompareTo(CFuncs.ToInt(y)));

                // This picks the first listed day on or after today. For example, with repeat_on
                // "5,20", today the 12th gives the 20th and today the 25th gives the 5th of next
                // month. When no listed day is that late, the smallest one of next month is used.
                for (iCnt = 0; iCnt < arrDays.Length; iCnt++)
                {
                    if (CFuncs.ToInt(arrDays[iCnt]) >= iSystem_day)
                    {
                        iAbsDay = CFuncs.ToInt(arrDays[iCnt]);
                        bDay_found = true;
                        break;
                    }
                }  // For iCnt

                if (bDay_found == false) // no match, take the 1st value from arrDays in the next month
                {
                    iAbsDay = CFuncs.ToInt(arrDays[0]);
                    bNext_month = true;
                }
            }

            // If NextProcessTime is already on the chosen day of the month, it is left unchanged.
            if (iAbsDay != obj_schedule.NextProcessTime.Day)
            {
                // no change if iAbsDay == obj_schedule.NextProcessTime.Day

                DateTime OccurenceDate = Now(obj_schedule);
                if (bNext_month) OccurenceDate = OccurenceDate.AddMonths(1);

                try
                {
                    // The DateTime constructor throws ArgumentOutOfRangeException for a day the
                    // month does not have, for example 31 in February. That exception sends the
                    // code into the catch, which tries the next month.
                    obj_schedule.SetNextProcessTime(new DateTime(OccurenceDate.Year, OccurenceDate.Month, iAbsDay));

                }
                catch   // month = 2, day = 31, this is invalid, so try next month
                {
                    int iMonth = OccurenceDate.Month + 1;

                    try     // add one month
                    {
                        obj_schedule.SetNextProcessTime(new DateTime(OccurenceDate.Year, iMonth, iAbsDay));
                    }
                    catch
                    {
                        iMonth = OccurenceDate.Month + 1;

                        obj_schedule.SetNextProcessTime(new DateTime(OccurenceDate.Year, iMonth, iAbsDay));
                    }
                }
            }

            CLogEx.AppendAuditLog("(DEBUG MESSAGE)DoCalculateMonthlySchType (value to be return) => the next process date is " + CFuncs.FmtDateTime_proper(obj_schedule.NextProcessTime, true));

            return (obj_schedule.NextProcessTime);
        }

        protected static DateTime DoProcessInterval(ISchedule obj_schedule)
        {
            int iInterval = obj_schedule.Interval;

            CLogEx.AppendAuditLog(string.Format("(DEBUG MESSAGE) DoProcessInterval (value passed in) => interval is '{0}', original next process date is {1}", iInterval, CFuncs.FmtDateTime_proper(obj_schedule.NextProcessTime, true)));

            if (obj_schedule.IntervalType == IntervalTypeEnum.HOUR)
            {
                // A non-positive hour interval becomes 1 hour, so the time always moves forward.
                if (iInterval <= 0) { iInterval = 1; };
                obj_schedule.SetNextProcessTime(obj_schedule.NextProcessTime.AddHours(iInterval));

                // This is a catch-up step. If adding one interval still leaves the time in the
                // past, it restarts from the current time instead. For example, next 08:00, every
                // 2 hours, now 13:30: 10:00 is still past, so the result is 15:30.
                if (obj_schedule.NextProcessTime < Now(obj_schedule)) // / in case the scheduler did not run in a while
                {
                    obj_schedule.SetNextProcessTime(Now(obj_schedule).AddHours(iInterval));
                }

                CLogEx.AppendAuditLog(string.Format("(DEBUG MESSAGE) DoProcessInterval (obj_schedule.IntervalType == IntervalTypeEnum.HOUR) => interval is '{0}', the next process date is {1}", iInterval, CFuncs.FmtDateTime_proper(obj_schedule.NextProcessTime, true)));
            }
            else if (obj_schedule.IntervalType == IntervalTypeEnum.MINUTE)
            {
                // A non-positive minute interval becomes 60 minutes.
                if (iInterval <= 0) { iInterval = 60; };
                obj_schedule.SetNextProcessTime(obj_schedule.NextProcessTime.AddMinutes(iInterval));

                if (obj_schedule.NextProcessTime < Now(obj_schedule)) // // in case the scheduler did not run in a while
                {
                    obj_schedule.SetNextProcessTime(Now(obj_schedule).AddMinutes(iInterval));
                }

                CLogEx.AppendAuditLog(string.Format("(DEBUG MESSAGE)DoProcessInterval (obj_schedule.IntervalType == IntervalTypeEnum.MINUTE) => interval is '{0}', the next process date is {1}", iInterval, CFuncs.FmtDateTime_proper(obj_schedule.NextProcessTime, true)));
            }
            else if (obj_schedule.IntervalType == IntervalTypeEnum.RUN_ONCE)
            {
                ForwardToNextDay(obj_schedule);
                CLogEx.AppendAuditLog("(DEBUG MESSAGE)DoProcessInterval (obj_schedule.IntervalType == IntervalTypeEnum.RUN_ONCE) => the next process date is {1}" + CFuncs.FmtDateTime_proper(obj_schedule.NextProcessTime, true));
            }

            return (obj_schedule.NextProcessTime);
        }

        protected static DateTime DoProcessStartTime(ISchedule obj_schedule)
        {
            DateTime dt_now;
            DateTime dt_run_at = obj_schedule.RunAt;

            // Only the time of day of RunAt is used, placed on today's date, or on the date of the
            // next time when that is a later day. For example, RunAt 09:00 with next 07:10 today
            // gives 09:00 today, and with next Friday 00:00 gives Friday 09:00. A next time
            // already after 09:00 is kept.
            dt_now = Now(obj_schedule).Date;
            if (obj_schedule.NextProcessTime.Date > dt_now) dt_now = obj_schedule.NextProcessTime.Date;
            dt_now = dt_now + dt_run_at.TimeOfDay;

            if (obj_schedule.NextProcessTime < dt_now) // check the RunAt property
            {
                obj_schedule.SetNextProcessTime(dt_now);
            }

            CLogEx.AppendAuditLog("(DEBUG MESSAGE)DoProcessStartTime => the next process date is " + obj_schedule.NextProcessTime.ToString());

            return (obj_schedule.NextProcessTime);
        }

        protected static DateTime DoProcessEndTime(ISchedule obj_schedule)
        {
            DateTime stop_at = obj_schedule.StopAt;
            // Only the time of day of StopAt is used, on today's date, or on the date of the next
            // time when that is a later day. For example, StopAt 17:00 with next 17:30 today moves
            // the run to a later day at the RunAt time, while next Friday 09:00 is kept.
            DateTime dt_now = Now(obj_schedule).Date;
            if (obj_schedule.NextProcessTime.Date > dt_now) dt_now = obj_schedule.NextProcessTime.Date;
            dt_now = dt_now + stop_at.TimeOfDay;

            if (obj_schedule.NextProcessTime > dt_now)
            {
                ForwardToNextDay(obj_schedule);
            }

            CLogEx.AppendAuditLog("(DEBUG MESSAGE)DoProcessEndTime => the next process date is " + obj_schedule.NextProcessTime.ToString());

            return (obj_schedule.NextProcessTime);
        }

        /// <summary>
        /// All time reads go through the schedule's own GetCurrentDateTime. This lets an attached
        /// OnGetCurrentDateTime handler control every step of the calculation.
        /// </summary>
        public static DateTime Now(ISchedule obj_schedule)
        {
            DateTime d = obj_schedule.GetCurrentDateTime();

            return (d);
        }

        public static DateTime ForwardToNextDay(ISchedule obj_schedule)
        {
            DateTime dtNow = Now(obj_schedule).Date;

            dtNow = ForwardToNewDate(obj_schedule, dtNow);

            return (dtNow);
        }

        public static DateTime ForwardToNewDate(ISchedule obj_schedule, DateTime dt_new)
        {
            // The new date always counts from today's date from the schedule's clock, not from the
            // current NextProcessTime. The time of day comes from RunAt. An unset RunAt (MinValue)
            // has a zero TimeOfDay, which gives midnight.
            DateTime dtNow = Now(obj_schedule).Date;

            if (obj_schedule.ScheduleType == ScheduleTypeEnum.DAILY || obj_schedule.ScheduleType == ScheduleTypeEnum.HOURLY)
            {
                dtNow = dtNow.Date.AddDays(1);
                dtNow = dtNow + obj_schedule.RunAt.TimeOfDay;
            }
            else if (obj_schedule.ScheduleType == ScheduleTypeEnum.MINUTE)
            {
                dtNow = dtNow.Date.AddDays(1);
                dtNow = dtNow + obj_schedule.RunAt.TimeOfDay;
            }
            else if (obj_schedule.ScheduleType == ScheduleTypeEnum.MONTHLY)
            {
                // AddMonths keeps the day but limits it to the length of the month. For example,
                // 31 January plus one month gives the last day of February.
                dtNow = dtNow.Date.AddMonths(1);
                dtNow = dtNow + obj_schedule.RunAt.TimeOfDay;
            }
            else if (obj_schedule.ScheduleType == ScheduleTypeEnum.WEEKLY)
            {
                // Weekly schedules move exactly seven days from today, whatever repeat_on holds.
                dtNow = dtNow.Date.AddDays(7);
                dtNow = dtNow + obj_schedule.RunAt.TimeOfDay;
            }
            else // this should never happen
            {
                dtNow = dtNow.Date.AddDays(1);
                dtNow = dtNow + obj_schedule.RunAt.TimeOfDay;
            }

            obj_schedule.SetNextProcessTime(dtNow);

            CLogEx.AppendAuditLog("ForwardToNewDate => the next process date is " + obj_schedule.NextProcessTime.ToString());

            return (dtNow);
        }

        public static CSchedule CreateMinuteSchedule(int iMinute_interval, DateTime dt_run_at, DateTime dt_stop_at)
        {
            CSchedule sched = CreateSchedule(ScheduleTypeEnum.MINUTE , IntervalTypeEnum.MINUTE, iMinute_interval, string.Empty, dt_run_at, dt_stop_at, String.Empty);
            return (sched);
        }

        public static CSchedule CreateHourlySchedule(int iHours_interval, DateTime dt_run_at, DateTime dt_stop_at)
        {
            CSchedule sched = CreateSchedule(ScheduleTypeEnum.HOURLY  , IntervalTypeEnum.HOUR, iHours_interval, string.Empty, dt_run_at, dt_stop_at, String.Empty);
            return (sched);
        }

        public static CSchedule CreateDailySchedule(IntervalTypeEnum eInterval_type, int iInterval, DateTime dt_run_at, DateTime dt_stop_at)
        {
            CSchedule sched = CreateSchedule(ScheduleTypeEnum.DAILY, eInterval_type, iInterval, string.Empty, dt_run_at, dt_stop_at, String.Empty);
            return (sched);
        }

        public static CSchedule CreateWeeklySchedule(IntervalTypeEnum eInterval_type, int iInterval, string sRepeat_on, DateTime dt_run_at, DateTime dt_stop_at)
        {
            CSchedule sched = CreateSchedule(ScheduleTypeEnum.WEEKLY, eInterval_type, iInterval, sRepeat_on, dt_run_at, dt_stop_at, String.Empty);
            return (sched);
        }

        public static CSchedule CreateMonthlySchedule(IntervalTypeEnum eInterval_type, int iInterval, string sRepeat_on, DateTime dt_run_at, DateTime dt_stop_at)
        {
            CSchedule sched = CreateSchedule(ScheduleTypeEnum.MONTHLY, eInterval_type, iInterval, sRepeat_on, dt_run_at, dt_stop_at, String.Empty);
            return (sched);
        }

        public static CSchedule CreateSchedule(ScheduleTypeEnum eSchedule_type, IntervalTypeEnum eInterval_type, int iInterval, String sRepeat_on, DateTime dt_run_at, DateTime dt_stop_at, String sSchedule_id)
        {
            CSchedule sched = new CSchedule(sSchedule_id, eSchedule_type, eInterval_type, iInterval, sRepeat_on, dt_run_at, dt_stop_at);
            return (sched);
        }

        public static CRpt_Schedule GetScheduleForReport(int iRpt_id)
        {
            CRpt_Schedule schedule = CRpt_Schedule.GetDataListByRpt_id(iRpt_id);
            return (schedule);

        }

        /// <summary>
        ///  Calculates the next process time of a report schedule.
        ///  FORWARD moves the next process time to the next day (week, month) at the run_at time and resets the alert count.
        ///  CALCULATE_NEXT_SCHEDULE_ON_THE_SAME_DAY recalculates the next process time from the schedule settings.
        ///  The schedule is saved to the database when bUpdate_database is true; otherwise the original in-memory
        ///  next process time is restored.  Returns the calculated next process time.
        ///</summary>
        public static DateTime SaveNextSchedule(CRpt_Schedule obj_rpt_schedule, SaveNextScheduleEnum eForward_to_next_day, bool bUpdate_database)
        {
            // The original value is kept so that it can be restored when the result must not be
            // saved.
            DateTime dt_original_value = obj_rpt_schedule.next_process_time;
            DateTime dt_saved_next_process_time;

            if (eForward_to_next_day == SaveNextScheduleEnum.FORWARD)
            {
                CLogEx.AppendAuditLog(string.Format("rpt_id={0}, CShedule.SaveNextSchedule =>  dt_original_value: {1}, GetCurrentDateTime(): {2}", obj_rpt_schedule.rpt_id, CFuncsExtension.FmtDateTime_proper(dt_original_value, true), CFuncsExtension.FmtDateTime_proper(((ISchedule)obj_rpt_schedule).GetCurrentDateTime().Date.AddDays(1), true)));
                // This moves to the next day, week or month at the run_at time, counted from
                // today.
                ForwardToNewDate(obj_rpt_schedule, ((ISchedule)obj_rpt_schedule).GetCurrentDateTime().Date.AddDays(1));
                // Moving forward starts a new period, so the alert count restarts at zero.
                obj_rpt_schedule.alert_count = 0;
                CLogEx.AppendAuditLog(string.Format("rpt_id={0} - CShedule.SaveNextSchedule (eForward_to_next_day == SaveNextScheduleEnum.FORWARD)=> changing the next process date to {1}", obj_rpt_schedule.rpt_id, CFuncs.FmtDateTime_proper(obj_rpt_schedule.next_process_time, true)));
            }
            else if (eForward_to_next_day == SaveNextScheduleEnum.CALCULATE_NEXT_SCHEDULE_ON_THE_SAME_DAY)
            {
                // A stored time from another day is replaced by the current time. This makes the
                // same-day calculation start from today rather than from an old date.
                if (obj_rpt_schedule.next_process_time.Date != ((ISchedule)obj_rpt_schedule).GetCurrentDateTime().Date)
                {
                    obj_rpt_schedule.next_process_time = ((ISchedule)obj_rpt_schedule).GetCurrentDateTime();
                    CLogEx.AppendAuditLog(string.Format("rpt_id={0} - SaveNextSchedule (eForward_to_next_day == SaveNextScheduleEnum.CALCULATE_NEXT_SCHEDULE_ON_THE_SAME_DAY) => changing the next process date to {1}", obj_rpt_schedule.rpt_id, CFuncs.FmtDateTime_proper(obj_rpt_schedule.next_process_time, true)));
                }

                // UpdateNextProcessTime() only updates the in-memory next process time, not the database
                UpdateNextProcessTime(obj_rpt_schedule);
                CLogEx.AppendAuditLog(string.Format("rpt_id={0} - SaveNextSchedule (eForward_to_next_day == SaveNextScheduleEnum.CALCULATE_NEXT_SCHEDULE_ON_THE_SAME_DAY) (2) => the next process date is {1} ", obj_rpt_schedule.rpt_id, CFuncs.FmtDateTime_proper(obj_rpt_schedule.next_process_time, true)));
            }
            else
            {
                CLogEx.AppendAuditLog(string.Format("rpt_id={0} - the next process date is {1}", obj_rpt_schedule.rpt_id, CFuncs.FmtDateTime_proper(obj_rpt_schedule.next_process_time, true)));
            }

            // The value is captured before the restore below, so the caller gets the calculated
            // time even when it is not saved.
            dt_saved_next_process_time = obj_rpt_schedule.next_process_time;

            if (bUpdate_database) // save the new schedule to the database
            {
                CLogEx.AppendAuditLog(string.Format("rpt_id={0} - saving the report schedule.", obj_rpt_schedule.rpt_id));
                // alright, we have a valid next_process_time for this schedule, save it to database:
                obj_rpt_schedule.Update();
            }
            else
            {
                ((ISchedule)obj_rpt_schedule).SetNextProcessTime(dt_original_value);
            }

            return (dt_saved_next_process_time);
        }
 
    }
}
