/*
 * Declares lifecycle hooks for insert, update and delete. In one group the object implements a
 * void method per stage, plus a bool check before delete. In the other group the object returns an
 * Action<Object> for a stage, to be invoked with the affected object.
 */
using System;


using Alnovo.DB.DataLib;

namespace Alnovo.DB.Interface {
    public interface IOnBeforeInsert {

        void OnBeforeInsert();
    }

    public interface IOnAfterInsert {

        void OnAfterInsert();
    }

    public interface IOnBeforeUpdate {

        void OnBeforeUpdate();
    }

    public interface IOnAfterUpdate {

        void OnAfterUpdate();
    }

    public interface IOnCanDelete {

        bool OnCanDelete();
    }

    public interface IOnBeforeDelete {

        void OnBeforeDelete();
    }

    public interface IOnAfterDelete {

        void OnAfterDelete();
    }

    public interface IOnBeforeDeleteHandler {
        
        /// <summary>
        /// Delegates can be combined, so the single Action returned here may wrap several handlers.
        /// </summary>
        Action<Object> GetOnBeforeDeleteHandlers();
    }

    public interface IOnAfterDeleteHandler {

        Action<Object> GetOnAfterDeleteHandlers();
    }

    public interface IOnBeforeInsertHandler {

        Action<Object> GetOnBeforeInsertHandlers();
    }

    public interface IOnAfterInsertHandler {

        Action<Object> GetOnAfterInsertHandlers();
    }

    public interface IOnBeforeUpdateHandler {

        Action<Object> GetOnBeforeUpdateHandlers();
    }

    public interface IOnAfterUpdateHandler {

        Action<Object> GetOnAfterUpdateHandlers();
    }
}
