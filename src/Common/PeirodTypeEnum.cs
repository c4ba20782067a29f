/*
 * Obsolete; values 1 to 5 match PeriodTypeEnum, which adds UNKNOWN 0 and SPECIAL_EVENT 6.
 */
using System;

namespace Alnovo.Common
{
    [Obsolete("Please use PeriodTypeEnum as this enum name was a typo-mistake")]
    public enum PeirodTypeEnum
    {
        WEEK = 1,
        QUARTER = 2,
        YEAR = 3,
        PERIOD = 4,
        PUBLIC_HOLIDAY = 5,
    }
}
