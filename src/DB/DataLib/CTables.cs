/*
 * Declares the trigger contract for data operations. A trigger names its operation and runs before
 * with the object and after with the old and new objects. Both runs return an int, and
 * CResultConst gives SUCCESS as 0 and FAILED as 1. The connection and transaction are settable on
 * the trigger.
 */
using System.Data;

using Alnovo.DB.OODB;

namespace Alnovo.DB.DataLib {
    public struct CResultConst {
        public const int SUCCESS = 0;
        public const int FAILED = 1;
    }

    public enum TriggerOperationEnum {
        INSERT,
        UPDATE,
        DELETE,
        SELECT,
        EXECUTE
    }

    public enum TriggerTimingEnum {
        BEFORE,
        AFTER
    }

    public delegate int TriggerExecuteBeforeHandler(object obj);
    public delegate int TriggerExecuteAfterHandler(object old_obj, object new_obj);

    public interface ITrigger {

        int ExecuteBefore(object obj);
        int ExecuteAfter(object old_obj, object new_obj);
        TriggerOperationEnum Operation { get; }
        string Name { get; }
        IDbConnection DbConn { get; set; }
        IDbTransaction DbTrans { get; set; }
    }
}
