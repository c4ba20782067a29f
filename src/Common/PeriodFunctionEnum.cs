/*
 * Values are implicit, USER_DEFINED 0 through TODAY 11, so reordering members changes their
 * numbers.
 */
namespace Alnovo.Common
{
    public enum PeriodFunctionEnum
    {
        USER_DEFINED, 
        YEAR, MONTH, WEEK, 
        LAST_YEAR, LAST_MONTH, LAST_WEEK, YESTERDAY, 
        THIS_YEAR, THIS_MONTH, THIS_WEEK, TODAY
    }
}
