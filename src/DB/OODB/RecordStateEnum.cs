/*
 * Marks whether a record is active or deleted, and can be serialized.
 */
using System;

namespace Alnovo.DB.OODB {
    [Serializable()]
    public enum RecordStateEnum {
        active,
        deleted
    }
}
