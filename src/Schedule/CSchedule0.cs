/*
 * Declares the scheduling enums for how often a schedule recurs, the interval unit and how the
 * next schedule is saved, plus a delegate that returns the current time.
 */
using System;


namespace Alnovo.Schedule {
    public enum ScheduleTypeEnum {
        UNKNOWN,
        MINUTE,
        HOURLY,
        DAILY,
        WEEKLY,
        MONTHLY,
        QUARTERLY
    }

    public enum IntervalTypeEnum {
        UNKNOWN,
        MINUTE,
        HOUR,
        RUN_ONCE
    }

    public enum SaveNextScheduleEnum {
        FORWARD,
        CALCULATE_NEXT_SCHEDULE_ON_THE_SAME_DAY,
        DO_NOT_RECALCULATE
    }

    public delegate DateTime CurrentDateTimeHandler();

}
