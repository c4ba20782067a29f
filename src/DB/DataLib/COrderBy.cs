/*
 * Builds an ordered list of sort keys for a query. Each key is a field name with an optional
 * owning type and a direction that defaults to ascending. The constructors and Add overloads wrap
 * their input in COrderByItem objects and append them in argument order.
 */
using System;
using System.Collections.Generic;

namespace Alnovo.DB.DataLib {
    /// <summary>
    /// Derives from List&lt;COrderByItem&gt;, so plain List methods such as Insert or Remove also
    /// work on the keys.
    /// </summary>
    public class COrderBy : List<COrderByItem> {
        #region Constructor

        public COrderBy() : base() { }

        public COrderBy(string sField_name) {
            this.Add(sField_name);
        }

        public COrderBy(string[] field_name) {
            this.Add(field_name);
        }

        public COrderBy(string sField_name, SortingDirectionEnum sort) {
            this.Add(sField_name, sort);
        }

        public COrderBy(string[] field_name, SortingDirectionEnum[] sort) {
            this.Add(field_name, sort);
        }
        #endregion 

        #region Add

        public void Add(string sField_name) {
            COrderByItem obi = new COrderByItem(sField_name);
            base.Add(obi);
        }

        public void Add(Type parent_type, string sField_name) {
            COrderByItem obi = new COrderByItem(parent_type, sField_name);
            base.Add(obi);
        }

        /// <summary>
        /// Every name gets the same parent_type; an empty array adds nothing.
        /// </summary>
        public void Add(Type parent_type, string[] sField_name) {
            for (int i = 0; i < sField_name.Length; i++) {
                COrderByItem obi = new COrderByItem(parent_type, sField_name[i]);
                base.Add(obi);
            }
        }

        public void Add(string[] field_name) {
            for (int i = 0; i < field_name.Length; i++) {
                COrderByItem obi = new COrderByItem(field_name[i]);
                base.Add(obi);
            }
        }

        public void Add(string sField_name, SortingDirectionEnum sort) {
            COrderByItem obi = new COrderByItem(sField_name, sort);
            base.Add(obi);
        }

        /// <summary>
        /// Names and directions pair by index, so sort needs at least as many entries as
        /// field_name. A shorter sort array throws IndexOutOfRangeException after the earlier items
        /// have already been added.
        /// </summary>
        public void Add(string[] field_name, SortingDirectionEnum[] sort) {
            for (int i = 0; i < field_name.Length; i++) {
                COrderByItem obi = new COrderByItem(field_name[i], sort[i]);
                base.Add(obi);
            }
        }
        #endregion 
    }

    /// <summary>
    /// One sort key. ParentType stays null unless a constructor or the setter gives it.
    /// </summary>
    [Serializable]
    public class COrderByItem {
        #region Constructor
        public COrderByItem() : base() { }

        public COrderByItem(Type parent_type) 
            : this() 
        { 
            _parent_type = parent_type;
        }

        public COrderByItem(Type parent_type, string sField_name) 
            : this() 
        { 
            _parent_type = parent_type;
            _sField_name = sField_name;
        }

        public COrderByItem(string sField_name) 
            : this() 
        { 
            _sField_name = sField_name; 
        }

        public COrderByItem(string sField_name, SortingDirectionEnum eSort_by) 
            : this() 
        { 
            _sField_name = sField_name; 
            _eSort_by = eSort_by; 
        }

        public COrderByItem(Type parent_type, string sField_name, SortingDirectionEnum eSort_by) 
            : this() 
        { 
            _parent_type = parent_type;
            _sField_name = sField_name; 
            _eSort_by = eSort_by; 
        }
        #endregion

        #region Members

        private string _sField_name;
        private Type _parent_type;
        /// <summary>
        /// The field initializer runs for every constructor, so overloads that take no direction
        /// sort ascending.
        /// </summary>
        private SortingDirectionEnum _eSort_by = SortingDirectionEnum.ASC;

        #region Name
        public string FieldName {
            get { return _sField_name; }
            set { _sField_name = value; }
        }
        #endregion

        #region SortBy

        public SortingDirectionEnum SortBy {
            get { return _eSort_by; }
            set { _eSort_by = value; }
        }
        #endregion
        #region ParentType

        public Type ParentType {
            get { return _parent_type; }
            set { _parent_type = value; }
        }
        #endregion

        #endregion
    }
}
