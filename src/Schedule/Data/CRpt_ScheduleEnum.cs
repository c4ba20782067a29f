/*
 * Names the columns of a report schedule record in alphabetical order. They cover timing,
 * recurrence, alert count, success and failure messages, and created and modified audit fields.
 * Enum values follow declaration order, so inserting a member renumbers every later one.
 */
using System.Runtime.Serialization.Formatters.Binary;

using Alnovo.DB.DataLib;
using Alnovo.DB.OODB;
using Alnovo.DB.Interface;


namespace Alnovo.Schedule.Data {
    public enum CRpt_ScheduleEnum {
        alert_count,
        created_by,
        created_on,
        interval,
        interval_type_id,
        modified_by,
        modified_on,
        msg_for_failure,
        msg_for_success,
        next_process_time,
        repeat_on,
        row_guid,
        rpt_id,
        rpt_schedule_code,
        rpt_schedule_desc,
        rpt_schedule_id,
        run_at,
        schedule_type_id,
        stop_at,
        subject_for_failure,
        subject_for_success
    }
}
