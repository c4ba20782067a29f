/*
 * Declares the relationship building blocks: join kinds, a factory for one object or a list, a
 * named index over ordered fields, a loader of relationship lists, and a settable parent object.
 */
using System.Web.UI;

using Alnovo.DB;

namespace Alnovo.DB.DataLib {
    public enum ObjectJoinEnum {
        INNER_JOIN,
        LEFT_OUTER_JOIN,
        RIGHT_OUTER_JOIN,
        FULL_JOIN,
        MERGE
    }

    public interface IObjectFactory {

        object CreateObject();
        object CreateList();
    }

    public interface IIndex {

        string Name { get; }
        COrderBy Fields { get; }
    }

    public interface ILoadObjectRelationship {

        CObjectRelationshipList LoadObjectRelationship();
    }

    public interface IParentObject {

        object ParentObject { get; set; }
    }
}
