/*
 * Holds the known parent-child relationships and finds one by its pair of types, optionally in
 * either direction. Each lookup also asks a new instance of the parent type for the relationships
 * it declares, and merges any new ones into the list.
 */
using System;
using System.Collections.Generic;

using Alnovo.Common;

namespace Alnovo.DB.DataLib {
    public class CObjectRelationshipAlreadyExistException : Exception
    {
        public CObjectRelationshipAlreadyExistException(string obj_name)
            : base("The relationship already exist in the registry: " + obj_name)
        { }
    }

    public class CObjectRelationshipList : List<CObjectRelationship>
    {

        #region Contains

        public bool ContainsKey(Type parent_type, Type child_type) {
            return ContainsKey(parent_type, child_type, false);
        }

        /// <summary>
        /// bChk_both_direction also accepts a relationship registered the other way round, with the
        /// child as parent.
        /// </summary>
        public bool ContainsKey(Type parent_type, Type child_type, bool bChk_both_direction) {
            CObjectRelationship ofr = DoGetRelationship(parent_type, child_type, bChk_both_direction);
            return ofr != null;
        }

        #endregion

        #region Get

        public CObjectRelationship GetRelationship(Type parent_type, Type child_type) {
            return DoGetRelationship(parent_type, child_type, false);
        }

        public CObjectRelationship GetRelationship(Type parent_type, Type child_type,
            bool bChk_both_direction) {

            return DoGetRelationship(parent_type, child_type, bChk_both_direction);
        }

        private CObjectRelationship DoGetRelationship(Type parent_type, Type child_type,
            bool bChk_both_direction) {

            // The exact direction is tried first; the reverse pair is tried only when that misses
            // and the flag is set.
            CObjectRelationship rst =  Find(p => p.ParentType == parent_type &&
                    p.ChildType == child_type);

            if (rst == null & bChk_both_direction) {
                rst = Find(p => p.ParentType == child_type && p.ChildType == parent_type);
            }

            // Any failure in this block is swallowed, including a parent type without a
            // parameterless constructor, and the result found so far is returned.
            try {
                // Runs on every lookup, even after a hit; relationships already in the list are
                // not added again.
                var obj = Activator.CreateInstance(parent_type);
                if (obj is ILoadObjectRelationship) {
                    var li = obj as ILoadObjectRelationship;
                    CObjectRelationshipList ofl = li.LoadObjectRelationship();
                    // A pair already in the list is kept, and the loaded duplicate is not added. A
                    // loaded entry matching the requested pair still becomes the result, replacing
                    // the object found in the list above.
                    foreach (var r in ofl) {
                        if (!Exists(p => p.ParentType == r.ParentType && p.ChildType == r.ChildType)) {
                            Add(r);
                        }

                        if (r.ParentType == parent_type && r.ChildType == child_type) {
                            rst = r;
                        } else if (bChk_both_direction) {
                            if (r.ParentType == child_type && r.ChildType == parent_type) {
                                rst = r;
                            }
                        }
                    }
                }
            } catch {
            }

            return rst;
        }

        #endregion

        #region this[] : indexer

        /// <summary>
        /// Looks up one direction only, like GetRelationship without the flag.
        /// </summary>
        public CObjectRelationship this[Type parent_type, Type child_type] {
            get {
                CObjectRelationship r = GetRelationship(parent_type, child_type);
                return r;
            }
        }

        #endregion
    }
}
