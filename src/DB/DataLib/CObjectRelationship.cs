/*
 * Describes a parent-to-child link between two types as paired property names, and turns it into
 * an SQL join condition. Both constructors go through one validating Init. Properties pair by
 * position: the i-th parent property matches the i-th child property. Table metadata for the
 * condition is fetched from the shared CMetaInfoRegistry each time the condition is built.
 */
using System;
using System.Text;

namespace Alnovo.DB.DataLib {
    [Serializable]
    public class CObjectRelationship {
        #region Constructor

        public CObjectRelationship(Type parent_type, Type child_type,
            string sParent_prop, string sChild_prop) {

            Init(parent_type, child_type, new string[] { sParent_prop },
                new string[] { sChild_prop });
        }

        public CObjectRelationship(Type parent_type, Type child_type,
            string[] sParent_prop, string[] sChild_prop) {

            Init(parent_type, child_type, sParent_prop, sChild_prop);
        }

        /// <summary>
        /// Null types, or null or empty property arrays, throw ArgumentNullException. The arrays
        /// are stored as given, not copied, so later changes the caller makes to them show through
        /// here and in the property getters.
        /// </summary>
        private void Init(Type parent_type, Type child_type,
            string[] sParent_prop, string[] sChild_prop) {

            if (parent_type == null) {
                throw new ArgumentNullException("parent_type");
            }

            if (child_type == null) {
                throw new ArgumentNullException("child_type");
            }

            if (sParent_prop == null || sParent_prop.Length == 0) {
                throw new ArgumentNullException("sParent_prop");
            }

            if (sChild_prop == null || sChild_prop.Length == 0) {
                throw new ArgumentNullException("sChild_prop");
            }

            _parent_type = parent_type;
            _child_type = child_type;
            _parent_prop = sParent_prop;
            _child_prop = sChild_prop;

            // The count check runs after the fields are set because the exception message uses
            // Name, which reads both types.
            if (_child_prop.Length != _parent_prop.Length) {
                throw new CRelationPropertyCountMismatchException(Name);
            }
        }
        #endregion 

        #region Member

        private Type _parent_type;
        private Type _child_type;
        private string[] _parent_prop;
        private string[] _child_prop;

        #endregion

        #region Property

        #region Relationship Name

        /// <summary>
        /// Built from the short Type.Name values, so Order and OrderLine give "Order_OrderLine";
        /// namespaces are not part of it.
        /// </summary>
        public string Name {
            get {
                return _parent_type.Name + "_" + _child_type.Name;
            }
        }
        #endregion

        #region Generate String

        /// <summary>
        /// Writes one child=parent equality per position, joined by " AND ". With parent {"A","B"}
        /// and child {"X","Y"} it gives alias(X)=alias(A) AND alias(Y)=alias(B), where each side
        /// goes through its own type's InsertTableAlias.
        /// </summary>
        public string GenRelationshipForSql(ObjectJoinEnum joint) {
            CMetaInfo parent_mi = CMetaInfoRegistry.MetaInfos[_parent_type];
            CMetaInfo child_mi = CMetaInfoRegistry.MetaInfos[_child_type];

            StringBuilder sb = new StringBuilder(100);
            for (int i = 0; i < _parent_prop.Length; i++) {
                if (i > 0) { sb.Append(" AND "); }
                sb.Append(child_mi.InsertTableAlias(_child_prop[i]));
                sb.Append("=");
                sb.Append(parent_mi.InsertTableAlias(_parent_prop[i]));
            }

            return sb.ToString();
        }
        #endregion
        #region ParentType

        public Type ParentType {
            get {
                return _parent_type;
            }
        }

        #endregion

        #region ChildType

        public Type ChildType {
            get {
                return _child_type;
            }
        }

        #endregion

        #region Parent Properties

        public string[] ParentProperties {
            get {
                return _parent_prop;
            }
        }
        #endregion

        #region Child Properties

        public string[] ChhildProperties {
            get {
                return _child_prop;
            }
        }

        #endregion


        #endregion
    }
}
