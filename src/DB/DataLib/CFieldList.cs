/*
 * List of IField column descriptions. Its Add overloads build CField entries, and lookup by name
 * ignores case. Adding by name alone stores DbType.String with the specified flag false; any
 * overload that takes a type sets the flag true. Duplicate names are not rejected, so lookups
 * return the first match in insertion order.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Alnovo.DB.DataLib
{
    public class CFieldList : List<IField>
    {
        public void Add(string field_name) {
            DoAdd(field_name, DbType.String, 0, 0, 0, false);
        }
        
        public void Add(string field_name, DbType data_type) {
            DoAdd(field_name, data_type, 0, 0, 0, true);
        }

        public void Add(string field_name, DbType data_type, int max_length) {
            DoAdd(field_name, data_type, max_length, 0, 0, true);
        }

        public void Add(string field_name, DbType data_type, int max_length, int precision, int scale) {
            DoAdd(field_name, data_type, max_length, precision, scale, true);
        }

        /// <summary>
        /// Protected, and returns the created CField; the public Add overloads discard it.
        /// </summary>
        protected CField DoAdd(string field_name, DbType data_type, int max_length, int precision, int scale, bool bIs_data_type_specified) {
            CField fld = new CField(field_name, data_type, max_length, precision, scale, bIs_data_type_specified);
            base.Add(fld);
            return fld;
        }

        /// <summary>
        /// Returns null rather than throwing when no field matches. The comparison ignores case, so
        /// ID and Id find the same field.
        /// </summary>
        public IField this[string field_name] {
            get {
                int i;
                IField fld = Find(delegate(IField p) {
                    i = String.Compare(p.FieldName, field_name, true);
                    return i == 0;
                });

                return fld;
            }
        }

        /// <summary>
        /// Runs the same search as the indexer, returning the match through t and whether one was
        /// found.
        /// </summary>
        public bool TryLocate(string field_name, out IField t) {
            int i;
            t = Find(delegate(IField p) {
                i = String.Compare(p.FieldName, field_name, true);
                return i == 0;
            });          

            return (t != null);
        }

    } //end class CFieldList
}
