/*
 * Values are explicit; UNKNOWN 0 is what an unassigned field of this type holds.
 */
namespace Alnovo.Common
{
    public enum PeriodTypeEnum
    {
        UNKNOWN = 0,
        WEEK = 1,
        QUARTER = 2,
        YEAR = 3,
        PERIOD = 4,
        PUBLIC_HOLIDAY = 5,
        SPECIAL_EVENT = 6,
    }
}
