/*
 * Declares the delegates for row add, update and delete events. Before-update receives the
 * DataRow, after-update receives the old and new objects, and each of the others receives one
 * object.
 */
using System.Data;

namespace Alnovo.DB {
    public delegate void BeforeAddRowHandler(object obj);
    public delegate void AfterAddRowHandler(object obj);

    public delegate void BeforeUpdateRowHandler(DataRow row);
    public delegate void AfterUpdateRowHandler(object old_obj, object new_obj);

    public delegate void BeforeDeleteRowHandler(object obj);
    public delegate void AfterDeleteRowHandler(object obj);

}
