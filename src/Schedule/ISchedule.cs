/*
 * Gives a read-only view of a schedule's timing and recurrence. The only setter is for the next
 * process time. The current time comes from a method, and an event of type CurrentDateTimeHandler
 * is also declared.
 */
using System;

using Alnovo.Schedule.Data;


namespace Alnovo.Schedule {
    public interface ISchedule {

        IntervalTypeEnum IntervalType { get; }

        int Interval { get; }

        ScheduleTypeEnum ScheduleType { get; }

        string ScheduleId { get; }

        DateTime NextProcessTime { get; }

        DateTime RunAt { get; }

        DateTime StopAt { get; }
        
        string RepeatOn { get; }        

        void SetNextProcessTime(DateTime dt_next_process_time);

        event CurrentDateTimeHandler OnGetCurrentDateTime;

        DateTime GetCurrentDateTime();
    }
}
