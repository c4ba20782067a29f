/*
 * Describes joins between object types. Each CJoinItem pairs a parent type with an optional child
 * type and a join kind. CJoins collects items through Add overloads that forward to the
 * constructors with null checks. CAdapterFuncs.TranslateJoinType turns the ObjectJoinEnum join
 * kind into SQL text.
 */
using System;
using System.Collections.Generic;

namespace Alnovo.DB.DataLib {
    [global::System.Serializable]
    public class CJoinItem {
        private Type _parent_type;
        private Type _child_type;
        private ObjectJoinEnum _join_type;

        #region constructor
        /// <summary>
        /// The parameterless constructor and the property setters do no null checks, so items built
        /// this way can hold null types.
        /// </summary>
        public CJoinItem() {

        }

        /// <summary>
        /// Parent-only item: the child stays null and the join type keeps default(ObjectJoinEnum).
        /// </summary>
        public CJoinItem(Type parent_type) {
            if (parent_type == null) {
                throw new ArgumentNullException("parent_type");
            }

            _parent_type = parent_type;
            _child_type = null;
        }

        public CJoinItem(Type parent_type, Type child_type) {
            if (parent_type == null) {
                throw new ArgumentNullException("parent_type");
            }

            if (child_type == null) {
                throw new ArgumentNullException("child_type");
            }

            _parent_type = parent_type;
            _child_type = child_type;
            // The two-type form defaults to INNER_JOIN, unlike the parent-only form.
            _join_type = ObjectJoinEnum.INNER_JOIN;
        }

        public CJoinItem(Type parent_type, Type child_type, ObjectJoinEnum join_type) {
            if (parent_type == null) {
                throw new ArgumentNullException("parent_type");
            }

            if (child_type == null) {
                throw new ArgumentNullException("child_type");
            }
            _parent_type = parent_type;
            _child_type = child_type;
            _join_type = join_type;
        }
        #endregion

        public Type ParentType {
            get { return _parent_type; }
            set { _parent_type = value; }
        }

        public Type ChildType {
            get { return _child_type; }
            set { _child_type = value; }
        }

        public ObjectJoinEnum JoinType {
            get { return _join_type; }
            set { _join_type = value; }
        }
    } //end class CJoinItem

    public class CJoins : List<CJoinItem> {
        /// <summary>
        /// Both overloads throw ArgumentNullException through the constructors when either type is
        /// null. CJoins has no parent-only Add of its own.
        /// </summary>
        public void Add(Type parent_type, Type child_type) {
            base.Add(new CJoinItem(parent_type, child_type));
        }

        public void Add(Type parent_type, Type child_type, ObjectJoinEnum join_type) {
            base.Add(new CJoinItem(parent_type, child_type, join_type));
        }
    } //end class CJoins
} //end namespace
