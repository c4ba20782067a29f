/*
 * UNKNOWN is 0, the value of any field of this type that is never assigned.
 */
namespace Alnovo.Common
{
    public enum RecordStatusEnum
    {
        UNKNOWN = 0,
        ACTIVE = 1,
        INACTIVE = 2
    }
}
