/*
 * Holds one report schedule row for table tb_rpt_schedule and reads or writes it through CAdapter.
 * LoadMetaInfo describes the table, its key and its columns, and caches that description in
 * CMetaInfoRegistry. The explicit ISchedule members give a scheduler converted views of the raw
 * columns. Integer ids are cast to enums, the run_at and stop_at strings are parsed by
 * CTime.ToTime, and an unset next time reads as the current time. SetNextProcessTime only changes
 * the field in memory, so Update must be called afterwards to store the new time.
 */
using Alnovo.Common;
using Alnovo.DB.DataLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Alnovo.Schedule.Data
{
public class CRpt_Schedule : ISchedule, ILoadMetaInfo
{

      /// <summary>
      /// Each private field backs the public property of the same name, and these names are the
      /// column names registered in LoadMetaInfo.
      /// </summary>
      private int _alert_count;
      private string _created_by;
      private System.DateTime _created_on;
      private int _interval;
      private int _interval_type_id;
      private string _modified_by;
      private System.DateTime _modified_on;
      private string _msg_for_failure;
      private string _msg_for_success;
      /// <summary>
      /// DateTime.MinValue here means no next time has been stored, and ISchedule.NextProcessTime
      /// then reports the current time instead.
      /// </summary>
      private System.DateTime _next_process_time;
      private string _repeat_on;
      private System.Guid _row_guid;
      private int _rpt_id;
      private string _rpt_schedule_code;
      private string _rpt_schedule_desc;
      private int _rpt_schedule_id;
      /// <summary>
      /// run_at and stop_at are stored as strings, registered as 20-character columns, and
      /// converted through CTime.ToTime each time ISchedule reads them.
      /// </summary>
      private string _run_at;
      private int _schedule_type_id;
      private string _stop_at;
      private string _subject_for_failure;
      private string _subject_for_success;

      public int alert_count
      {
             get { return _alert_count; }
             set { _alert_count = value; }
      }

      public string created_by
      {
             get { return _created_by; }
             set { _created_by = value; }
      }

      public System.DateTime created_on
      {
             get { return _created_on; }
             set { _created_on = value; }
      }

      public int interval
      {
             get { return _interval; }
             set { _interval = value; }
      }

      public int interval_type_id
      {
             get { return _interval_type_id; }
             set { _interval_type_id = value; }
      }

      public string modified_by
      {
             get { return _modified_by; }
             set { _modified_by = value; }
      }

      public System.DateTime modified_on
      {
             get { return _modified_on; }
             set { _modified_on = value; }
      }

      public string msg_for_failure
      {
             get { return _msg_for_failure; }
             set { _msg_for_failure = value; }
      }

      public string msg_for_success
      {
             get { return _msg_for_success; }
             set { _msg_for_success = value; }
      }

      public System.DateTime next_process_time
      {
             get { return _next_process_time; }
             set { _next_process_time = value; }
      }

      public string repeat_on
      {
             get { return _repeat_on; }
             set { _repeat_on = value; }
      }

      public System.Guid row_guid
      {
             get { return _row_guid; }
             set { _row_guid = value; }
      }

      public int rpt_id
      {
             get { return _rpt_id; }
             set { _rpt_id = value; }
      }

      public string rpt_schedule_code
      {
             get { return _rpt_schedule_code; }
             set { _rpt_schedule_code = value; }
      }

      public string rpt_schedule_desc
      {
             get { return _rpt_schedule_desc; }
             set { _rpt_schedule_desc = value; }
      }

      public int rpt_schedule_id
      {
             get { return _rpt_schedule_id; }
             set { _rpt_schedule_id = value; }
      }

      public string run_at
      {
             get { return _run_at; }
             set { _run_at = value; }
      }

      public int schedule_type_id
      {
             get { return _schedule_type_id; }
             set { _schedule_type_id = value; }
      }

      public string stop_at
      {
             get { return _stop_at; }
             set { _stop_at = value; }
      }

      public string subject_for_failure
      {
             get { return _subject_for_failure; }
             set { _subject_for_failure = value; }
      }

      public string subject_for_success
      {
             get { return _subject_for_success; }
             set { _subject_for_success = value; }
      }

      /// <summary>
      /// Uses none of this instance's values: a fresh CRpt_Schedule is the template for an
      /// unfiltered Select. The adapter is disposed when the using block ends, and the cast throws
      /// if Select returns any other list type.
      /// </summary>
      public List<CRpt_Schedule> GetDataList                  ()
      {
          using (CAdapter ad = new CAdapter())
          {
              CRpt_Schedule c = new CRpt_Schedule();
              return (List<CRpt_Schedule>)ad.Select(c);
          }
      }

    /// <summary>
    /// Same query as GetDataList but on the caller's adapter, so the caller keeps ownership and
    /// this method does not dispose it.
    /// </summary>
    public static List<CRpt_Schedule> GetAllSchedules(CAdapter ad)
    {
        CRpt_Schedule c = new CRpt_Schedule();
        return (List<CRpt_Schedule>)ad.Select(c);
    }
    /// <summary>
    /// Get the schedule by report id
    /// </summary>
    /// <param name="iRpt_id"></param>
    /// <returns></returns>
    public static CRpt_Schedule GetDataListByRpt_id(int iRpt_id)
    {
        CSql csql = new CSql();
        csql.ParentObject = new CRpt_Schedule();
        // The filter column name comes from CRpt_ScheduleEnum.rpt_id.ToString(), so it matches the
        // property name only while the enum member keeps that name.
        csql.WhereFields.Add(typeof(CRpt_Schedule), CRpt_ScheduleEnum.rpt_id.ToString(), iRpt_id);

        List<CRpt_Schedule> li;
        using (CAdapter ad = new CAdapter())
        {
            CRpt_Schedule c = new CRpt_Schedule();
            li = (List<CRpt_Schedule>)ad.Select(c, csql);
        }
        // Only the first matching row is returned, and any further schedules for the same rpt_id
        // are dropped. A null list or an empty list gives null.
        if (li != null && li.Count > 0)
            return li[0];
        else
            return null;
    }

    /// <summary>
    /// Writes this instance through a new adapter and returns the adapter's integer result. The
    /// next process time is logged once before the write and once after it.
    /// </summary>
    public int Update()
    {
        CLogEx.AppendAuditLog("(DEBUG MESSAGE) Update=> the next process date is " + this._next_process_time.ToString());

        using (CAdapter ad = new CAdapter())
        {
            int iRetVal = ad.Update(this);
            // This line runs only after ad.Update returns, so if the write throws, only the first
            // log entry is written.
            CLogEx.AppendAuditLog(String.Format("rpt_id={0} - CRpt_Shedule.Update()=> changing the next process date to {1}", rpt_id, CFuncs.FmtDateTime_proper(next_process_time, true)));
            return iRetVal;
        }
        

    }
    /// <summary>
    /// A plain cast with no range check: a stored id that no IntervalTypeEnum member has still
    /// converts, to an undefined enum value.
    /// </summary>
    IntervalTypeEnum ISchedule.IntervalType
    {
        get { return (IntervalTypeEnum)this._interval_type_id; }
    }

    int ISchedule.Interval
    {
        get { return this._interval; }
    }

    ScheduleTypeEnum ISchedule.ScheduleType
    {
        get { return (ScheduleTypeEnum)this.schedule_type_id; }
    }

    /// <summary>
    /// The integer key is turned into text, for example rpt_schedule_id 42 gives "42".
    /// </summary>
    string ISchedule.ScheduleId
    {
        get { return this.rpt_schedule_id.ToString(); }
    }

    DateTime ISchedule.NextProcessTime
    {
        get 
        {
            // This fallback uses DateTime.Now directly and not GetCurrentDateTime, so an attached
            // clock handler does not affect it.
            if (this._next_process_time == DateTime.MinValue)
                return DateTime.Now;
            else
                return this._next_process_time; 
        }
    }


    DateTime ISchedule.RunAt
    {
        get { return CTime.ToTime(_run_at); }
    }

    DateTime ISchedule.StopAt
    {
        get { return CTime.ToTime(_stop_at); }
    }


    string ISchedule.RepeatOn
    {
        get { return _repeat_on; }
    }

    /// <summary>
    /// Sets the field in memory only; the database row keeps the old value until Update is called.
    /// </summary>
    void ISchedule.SetNextProcessTime(DateTime dt_next_process_time)
    {
        this._next_process_time = dt_next_process_time;
    }


    /// <summary>
    /// A private event behind the explicit interface event, so handlers can be added or removed
    /// only through an ISchedule reference.
    /// </summary>
    private event CurrentDateTimeHandler _OnGetCurrentDateTime;
    
    event CurrentDateTimeHandler ISchedule.OnGetCurrentDateTime
    {
        add { this._OnGetCurrentDateTime += value; }
        remove { this._OnGetCurrentDateTime -= value; }
    }


    /// <summary>
    /// Starts from DateTime.Now and replaces it with the handler's result. With several handlers,
    /// the delegate call returns the last one's value. Any exception is swallowed, so the earlier
    /// DateTime.Now value is kept.
    /// </summary>
    DateTime ISchedule.GetCurrentDateTime()
    {
        DateTime dtRetVal = DateTime.Now;
        if (_OnGetCurrentDateTime != null)
        {
            try
            {
                dtRetVal = _OnGetCurrentDateTime();
            }
            catch
            { }
        }
        return dtRetVal;
    }

    /// <summary>
    /// Builds the table description once per type. Later calls return the registered instance from
    /// CMetaInfoRegistry.
    /// </summary>
    public CMetaInfo LoadMetaInfo()
    {
        if (CMetaInfoRegistry.MetaInfos.Exists(typeof(CRpt_Schedule)))
        {
            return CMetaInfoRegistry.MetaInfos[typeof(CRpt_Schedule)];
        }
        else
        {
            // Table name tb_rpt_schedule with an empty alias, so columns are used without a table
            // prefix.
            CMetaInfo metaInfo = new CMetaInfo(typeof(CRpt_Schedule), "tb_rpt_schedule", new CObjectFactory<CRpt_Schedule>());
            metaInfo.TableAlias = String.Empty;
            // rpt_schedule_id is the only primary key column, matching the value exposed as
            // ISchedule.ScheduleId.
            metaInfo.PrimaryKey.Add("rpt_schedule_id");

            // The column names added here repeat the property names declared above, one entry for
            // each of the 21 fields.
            metaInfo.Fields.Add("alert_count", DbType.Int32, 0, 0, 0);
            metaInfo.Fields.Add("created_by", DbType.String, 255);
            metaInfo.Fields.Add("created_on", DbType.DateTime);
            metaInfo.Fields.Add("interval", DbType.Int32, 0, 0, 0);
            metaInfo.Fields.Add("interval_type_id", DbType.Int32, 0, 0, 0);
            metaInfo.Fields.Add("modified_by", DbType.String, 255);
            metaInfo.Fields.Add("modified_on", DbType.DateTime);
            metaInfo.Fields.Add("msg_for_failure", DbType.String);
            metaInfo.Fields.Add("msg_for_success", DbType.String);
            metaInfo.Fields.Add("next_process_time", DbType.DateTime);
            metaInfo.Fields.Add("repeat_on", DbType.String, 255);
            metaInfo.Fields.Add("row_guid", DbType.Guid);
            metaInfo.Fields.Add("rpt_id", DbType.Int32, 0, 0, 0);
            metaInfo.Fields.Add("rpt_schedule_code", DbType.String, 20);
            metaInfo.Fields.Add("rpt_schedule_desc", DbType.String, 255);
            metaInfo.Fields.Add("rpt_schedule_id", DbType.Int32, 0, 0, 0);
            metaInfo.Fields.Add("run_at", DbType.String, 20);
            metaInfo.Fields.Add("schedule_type_id", DbType.Int32, 0, 0, 0);
            metaInfo.Fields.Add("stop_at", DbType.String, 20);
            metaInfo.Fields.Add("subject_for_failure", DbType.String, 255);
            metaInfo.Fields.Add("subject_for_success", DbType.String, 255);

            // The common before-insert and before-update triggers are attached in that order to
            // this table description.
            metaInfo.Triggers.Add(new CTriggerCommon_BeforeInsert());
            metaInfo.Triggers.Add(new CTriggerCommon_BeforeUpdate());


            // After this registration, the Exists check above succeeds and the stored description
            // is reused.
            CMetaInfoRegistry.MetaInfos.Add(metaInfo);


            return metaInfo;
        }
    }
}
}
