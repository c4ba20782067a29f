/*
 * Describes the columns a query selects. Each CSelectFieldItem carries a field name, an optional
 * owning type and alias, and a summary function that defaults to NONE. CSelectFields collects them
 * in order, with shortcut Add overloads and a case-insensitive name check.
 */
using System;
using System.Collections.Generic;

using Alnovo.Common;

using DataTypeEnum = System.Data.DbType;

namespace Alnovo.DB.DataLib {
    /// <summary>
    /// Values that no constructor sets stay null, or NONE for the summary function, until assigned
    /// through the setters.
    /// </summary>
    [Serializable]
    public class CSelectFieldItem {
        #region Constructor

        public CSelectFieldItem(string field_name) {
            _field_name = field_name;
        }

        public CSelectFieldItem(Type parent_type, string field_name) {
            _parent_type = parent_type;
            _field_name = field_name;
        }

        public CSelectFieldItem(string field_name, string alias) {
            _field_name = field_name;
            _alias = alias;
        }

        public CSelectFieldItem(Type parent_type, string field_name, string alias) {
            _parent_type = parent_type;
            _field_name = field_name;
            _alias = alias;
        }

        public CSelectFieldItem(Type parent_type, string field_name, SummaryFunctionEnum summary) {
            _parent_type = parent_type;
            _field_name = field_name;
            _summary_function = summary;
        }

        public CSelectFieldItem(Type parent_type, string field_name, string alias,
            SummaryFunctionEnum summary) {

            _parent_type = parent_type;
            _field_name = field_name; 
            _alias = alias;
            _summary_function = summary;
        }
        #endregion

        #region Member

        private Type _parent_type;
        private string _field_name;
        private string _alias;
        private SummaryFunctionEnum _summary_function = SummaryFunctionEnum.NONE;

        #endregion

        #region Property

        #region ColNme

        public string FieldName {
            get {
                return _field_name;
            }
            set {
                _field_name = value;
            }
        }
        #endregion

        #region alias

        public string Alias {
            get {
                return _alias;
            }
            set {
                _alias = value;
            }
        }
        #endregion
        /// <summary>
        /// The type of object where this field should find
        /// </summary>
        public Type ParentType {
            get {
                return _parent_type;
            }
            set {
                _parent_type = value;
            }
        }

        public SummaryFunctionEnum SummaryFunction {
            get {
                return _summary_function;
            }
            set {
                _summary_function = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Derives from List&lt;CSelectFieldItem&gt;, so items can also be added or removed with the
    /// base List methods.
    /// </summary>
    public class CSelectFields : List<CSelectFieldItem> {
        public CSelectFields() : base() { }
        /// <summary>
        /// Adds one item per name in array order, each without an owning type or alias.
        /// </summary>
        public CSelectFields(string[] sFields) {
            foreach (string unit in sFields) {
                base.Add(new CSelectFieldItem(unit));
            }
        }

        public void Add(string sField_name) {
            base.Add(new CSelectFieldItem(sField_name));
        }

        public void Add(Type obj_type, string sField_name) {
            base.Add(new CSelectFieldItem(obj_type, sField_name));
        }

        /// <summary>
        /// sTb_alias becomes the item's Alias through the (Type, string, string) constructor; no
        /// summary function is set.
        /// </summary>
        public void Add(Type obj_type, string sField_name, string sTb_alias) {
            base.Add(new CSelectFieldItem(obj_type, sField_name, sTb_alias));
        }

        public bool Contains(string sField_name) {
            // Compares FieldName ignoring case and ignoring ParentType, so "id" matches an "ID"
            // item added for any type; two null names compare equal.
            CSelectFieldItem finder = this.Find(p => string.Compare(p.FieldName, sField_name, true) == 0);
            return finder != null;
        }
    }
}
