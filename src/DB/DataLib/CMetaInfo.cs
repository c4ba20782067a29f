using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Alnovo.Common;
using System.Data;

namespace Alnovo.DB.DataLib
{
    /// <summary>
    /// Meta Information
    /// 
    /// !Important   This MetaInfo class represents most meta data about one table.  With MetaInfo, you could
    /// generate INSERT/DELETE/UPDATE/SELECT statement without having actual record. It is an important
    /// class for adapter to be able to work with different types of object.
    /// </summary>
    [Serializable]
    public class CMetaInfo: IDisposable {
        private Type _obj_type = null;
        private CPrimaryKey _primary_key = null;
        private CFieldList _field_list = null;
        private CIndexList _index_list = null;

        /// <summary>
        /// this property stores the table alias. This property can be used to generate SQL statement
        /// that contains table alias on query statement.
        /// </summary>
        private string _sTb_alias = string.Empty;

        /// <summary>
        /// This property is to allow user to set a custom table name explicitly.  A meta info class normally generate a table name, which is
        /// equal to the class' name. For example, if the class name is Person, the default meta mapping to a table name tb_Person.
        /// </summary>
        private string _sTb_name = null;

        private CDataExchangeList _data_exchange_list = null;

        [NonSerialized()]
        private CTriggerList _trigger_list = null;

        [NonSerialized()]
        //cache property dictionary
        CPropertyDictionary _prop_dict = null;

        [NonSerialized()]
        private IObjectFactory _obj_factory = null;

        /// <summary>
        /// This variable is used to determine if the meta info object can be auto-created by the adapter.
        /// If it is automatically created by the library, the table name keeps the full class name
        /// after the table prefix.
        /// </summary>
        int _is_auto_create_meta_info = -1;

        public CMetaInfo() {
        }

        public CMetaInfo(Type obj_type) {
            Init(obj_type, null, null, null, null, null);
        }

        public CMetaInfo(Type obj_type, string tb_name) {
            Init(obj_type, tb_name, null, null, null, null);
        }

        public CMetaInfo(Type obj_type, string tb_name, IObjectFactory obj_factory) {
            Init(obj_type, tb_name, null, null, null, obj_factory);
        }

        /// <summary>
        /// The primary key is required here. Null or an empty key throws.
        /// </summary>
        public CMetaInfo(Type obj_type, string tb_name, CPrimaryKey pk) {
            if (obj_type == null) {
                throw new ArgumentNullException("obj_type");
            }

            if (pk == null || pk.Count == 0) {
                throw new ArgumentNullException("pk");
            }

            _obj_type = obj_type;
            _primary_key = pk;
            Init(obj_type, tb_name, pk, null, null, null);
        }

        public CMetaInfo(Type obj_type, CPrimaryKey pk) {
            if (obj_type == null) {
                throw new ArgumentNullException("obj_type");
            }

            if (pk == null || pk.Count == 0) {
                throw new ArgumentNullException("pk");
            }

            _obj_type = obj_type;
            _primary_key = pk;
            Init(obj_type, null, pk, null, null, null);
        }

        /// <summary>
        /// These overloads need a non-empty field list and trigger list. A null or empty list
        /// throws ArgumentNullException and not ArgumentException.
        /// </summary>
        public CMetaInfo(Type obj_type, CFieldList field_list, CTriggerList trigger_list) {
            if (obj_type == null) {
                throw new ArgumentNullException("obj_type");
            }

            if (field_list == null || field_list.Count == 0) {
                throw new ArgumentNullException("field_list");
            }

            if (trigger_list == null || trigger_list.Count == 0) {
                throw new ArgumentNullException("trigger_list");
            }

            Init(obj_type, null, null, field_list, trigger_list, null);
        }

        public CMetaInfo(Type obj_type, string tb_name, CFieldList field_list, CTriggerList trigger_list) {
            if (obj_type == null) {
                throw new ArgumentNullException("obj_type");
            }

            if (field_list == null || field_list.Count == 0) {
                throw new ArgumentNullException("field_list");
            }

            if (trigger_list == null || trigger_list.Count == 0) {
                throw new ArgumentNullException("trigger_list");
            }

            Init(obj_type, tb_name, null, field_list, trigger_list, null);
        }

        public CMetaInfo(Type obj_type, CPrimaryKey pk, CFieldList field_list, CTriggerList trigger_list) {
            if (obj_type == null) {
                throw new ArgumentNullException("obj_type");
            }

            if (pk == null || pk.Count == 0) {
                throw new ArgumentNullException("pk");
            }

            if (field_list == null || field_list.Count == 0) {
                throw new ArgumentNullException("field_list");
            }

            if (trigger_list == null || trigger_list.Count == 0) {
                throw new ArgumentNullException("trigger_list");
            }

            Init(obj_type, null, pk, field_list, trigger_list, null);
        }

        public CMetaInfo(Type obj_type, string tb_name, CPrimaryKey pk, CFieldList field_list, CTriggerList trigger_list) {
            if (obj_type == null) {
                throw new ArgumentNullException("obj_type");
            }

            if (pk == null || pk.Count == 0) {
                throw new ArgumentNullException("pk");
            }

            if (field_list == null || field_list.Count == 0) {
                throw new ArgumentNullException("field_list");
            }

            if (trigger_list == null || trigger_list.Count == 0) {
                throw new ArgumentNullException("trigger_list");
            }

            Init(obj_type, tb_name, pk, field_list, trigger_list, null);
        }

        /// <summary>
        /// Every optional argument may be null. The matching properties create empty collections on
        /// first read.
        /// </summary>
        private void Init(Type obj_type, string tb_name, CPrimaryKey pk, CFieldList field_list, CTriggerList trigger_list, IObjectFactory obj_factory) {
            if (obj_type == null) {
                throw new ArgumentNullException("obj_type");
            }

            _obj_type = obj_type;
            _sTb_name = tb_name;
            _obj_type = obj_type;
            _field_list = field_list;
            _trigger_list = trigger_list;
            _primary_key = pk;
            _obj_factory = obj_factory;
        }

        /// <summary>
        /// Return meta info name
        /// </summary>
        public string Name {
            // Returns the full type name, including the namespace.
            get { return _obj_type.ToString(); }
        }

        /// <summary>
        /// Return object type associated with this meta info
        /// </summary>
        public Type ObjectType {
            get { return _obj_type; }
        }

        /// <summary>
        /// Return trigger list
        /// </summary>
        public CTriggerList Triggers {
            get {
                if (_trigger_list == null) {
                    _trigger_list = new CTriggerList();
                }

                return _trigger_list;
            }
        }
        
        /// <summary>
        /// Generate table name based on class name for the object
        /// </summary>
        /// <returns></returns>
        public string ComposeTableName() {
            return ComposeTableName(false);
        }

        /// <summary>
        /// Generate table name based on class name for the object.
        /// If "include table alias" parameter is set to true, it would return the table name and the table alias separated by space.
        /// </summary>
        /// <param name="bInclude_table_alias"></param>
        /// <returns></returns>
        public string ComposeTableName(bool bInclude_table_alias) {
            if (!String.IsNullOrEmpty(_sTb_name)) {
                if (bInclude_table_alias) {
                    return _sTb_name + " " + _sTb_alias;
                }
                else {
                    return _sTb_name;
                }
            }
            else {
                string s = _obj_type.Name;
                string sTb_name;
                //remove the CLASS alias when creating the table name
                if (s.Substring(0, 1) == "C" && !IsAutoCreateMetaInfo) {
                    sTb_name = CAdapterFuncs.TableNamePrefix + s.Substring(1);
                }
                else {
                    sTb_name = CAdapterFuncs.TableNamePrefix + s;
                }

                if (bInclude_table_alias) {
                    sTb_name = sTb_name + " " + _sTb_alias;
                }

                return sTb_name;
            }
        }

        /// <summary>
        /// Return array of properties
        /// </summary>
        /// <returns></returns>
        public PropertyInfo[] GetProperties() {
            PropertyInfo[] arr = _obj_type.GetProperties();
            List<PropertyInfo> list = new List<PropertyInfo>();
            object[] attr_list;

            foreach (PropertyInfo p in arr) {
                bool b = false;

                attr_list = p.GetCustomAttributes(typeof(ThisIsNotTableField), true);

                if (!CFuncs.IsEmpty(attr_list)) {
                    b = true;
                }

                if (!b) list.Add(p);                
            }

            arr = list.ToArray();
            return arr;
        }

        /// <summary>
        /// Get property dictionary
        /// </summary>
        /// <returns></returns>
        public CPropertyDictionary GetPropertyDictionary() {
            if (_prop_dict == null) {
                _prop_dict = new CPropertyDictionary(GetProperties());
            }

            return _prop_dict;
        }

        /// <summary>
        /// Get primary key
        /// </summary>
        public CPrimaryKey PrimaryKey {
            get {
                if (_primary_key == null) {
                    _primary_key = new CPrimaryKey();
                }

                return _primary_key;
            }
        }
        
        /// <summary>
        /// Falls back to the explicit table name. With no explicit name and no alias this can
        /// return null or empty.
        /// </summary>
        public string TableAlias {
            get {
                if (CFuncs.IsEmpty(_sTb_alias)) {
                    return _sTb_name;
                }
                else {
                    return _sTb_alias;
                }
            }
            set { _sTb_alias = value; }
        }

        /// <summary>
        /// Return a string that places a table alias in front of a field name
        /// </summary>
        /// <param name="sField_name"></param>
        /// <returns></returns>
        public string InsertTableAlias(string sField_name) {
            if (String.IsNullOrEmpty(_sTb_alias)) {
                return ComposeTableName() + "." + sField_name;
            }
            else {
                return _sTb_alias + "." + sField_name;
            } 
        }

        /// <summary>
        /// Get field list
        /// </summary>
        public CFieldList Fields {
            get {
                if (_field_list == null) {
                    _field_list = new CFieldList();
                }

                return _field_list;
            }
        }

        public CIndexList IndexList {
            get {
                if (_index_list == null) {
                    _index_list = new CIndexList();
                }

                return _index_list;
            }
        }

        /// <summary>
        /// Clears and releases the collections. Afterwards, Name, ComposeTableName and CopyData
        /// fail because the type is null.
        /// </summary>
        public void Dispose() {
            if (_field_list != null) {
                _field_list.Clear();
                _field_list = null;
            }

            if (_trigger_list != null) {
                _trigger_list.Clear();
                _trigger_list = null;
            }

            if (_primary_key != null) {
                _primary_key.Clear();
                _primary_key = null;
            }

            if (_index_list != null) {
                _index_list.Clear();
                _index_list = null;
            }

            if (_prop_dict != null) {
                _prop_dict.Clear();
                _prop_dict = null;
            }

            if (_data_exchange_list != null) {
                _data_exchange_list.Clear();
                _data_exchange_list = null;
            }

            _obj_type = null;
            _obj_factory = null;
        }

        public string TableName {
            get { return ComposeTableName(); }
        }

        /// <summary>
        /// Allow user to set the table name explicitly.
        /// </summary>
        /// <param name="tb_name"></param>
        public void ChangeTableName(string tb_name) {
            _sTb_name = tb_name;
            // The debug line shows this class's type and not the mapped object type.
            System.Diagnostics.Debug.WriteLine(String.Format("changing table name for meta info: '{0}' -> table name: '{1}'", this.GetType().ToString(), tb_name));
        }

        public bool HasBlobFields() {
            return CAdapterFuncs.HasBlobFields(this);
        }

        /// <summary>
        /// Create generic list
        /// </summary>
        /// <returns></returns>
        public IList CreateList() {
            IList list = null;

            if (_obj_factory != null) {
                try {
                    list = (IList)_obj_factory.CreateList();
                }
                catch {
                    //nothing needs to be done here
                }
            }
            else {
                // When there is no factory, a List of the mapped object type is created.
                Type list_type = typeof(List<>).MakeGenericType(ObjectType);
                list = (IList)Activator.CreateInstance(list_type);
            }

            //fall back to a list of objects when no list could be created
            if (list == null) {
                list = new List<object>();
            }

            return list;
        }

        /// <summary>
        /// Create meta info that is associated with this object
        /// </summary>
        /// <returns></returns>
        public object CreateObject() {
            object obj = null;

            if (_obj_factory != null) {
                try {
                    obj = _obj_factory.CreateObject();
                }
                catch {
                    //nothing needs to be done here
                }
            }

            if (obj == null) {
                obj = Activator.CreateInstance(_obj_type);
            }

            return obj;
        }

        public IObjectFactory ObjectFactory {
            get { return _obj_factory; }
        }

        /// <summary>
        /// Estimate record size based on the data type and size of each field.
        /// Fields with varying length use their max length, or 200 when no max length is set.
        /// </summary>
        /// <returns></returns>
        public int EstimateRecordSize() {
            object[,] data_type_size = 
                { 
                    {DbType.Binary, 0}, 
                    {DbType.Boolean, 1}, 
                    {DbType.Currency, 8}, 
                    {DbType.Date, 4}, 
                    {DbType.DateTime, 4},
                    {DbType.DateTime2, 4},
                    {DbType.DateTimeOffset, 4},
                    {DbType.Decimal, 8}, 
                    {DbType.Double, 8}, 
                    {DbType.Guid, 0x24}, 
                    {DbType.Int16, 4}, 
                    {DbType.Int32, 4}, 
                    {DbType.Int64, 8}, 
                    {DbType.Object, 0}, 
                    {DbType.Single, 8}, 
                    {DbType.String, 0}, 
                    {DbType.StringFixedLength, 0}, 
                    {DbType.Time, 4}, 
                    {DbType.UInt16, 4}, 
                    {DbType.UInt32, 4},
                    {DbType.UInt64, 8},
                    {DbType.VarNumeric, 8},
                    {DbType.Xml, 0}
                };

            int total = 0;
            int l;

            foreach (IField f in Fields) {
                for (int i = 0; i <= data_type_size.GetUpperBound(0); i++) {
                    if (f.DataType == (DbType)data_type_size[i, 0]) {
                        l = CFuncs.ToInt(data_type_size[i, 1]);

                        //fields that require verying length, i.e. strings
                        //the length associated with field type should be zero
                        //for these kinds of fields
                        if (l == 0) {
                            if (f.MaxLength > 0) {
                                l = f.MaxLength;
                            }
                            else {
                                //this has to be a default value
                                l = 200;
                            }
                        }

                        total += l;
                    }
                }
            }

            return total;
        }

        /// <summary>
        /// retrieve data exchange setup, so that CopyData can work properly
        /// </summary>
        public CDataExchangeList DataExchangeList {
            get { return _data_exchange_list; }
        }
        
        /// <summary>
        /// Load data exchange list from implemented interface during object initialization
        /// </summary>
        public void LoadDataExchangeSetup() {
            IDataExchange d = CreateObject() as IDataExchange;

            if (d != null && _data_exchange_list == null) {
                _data_exchange_list = d.LoadDataExchangeSetup();

                // Uses the fields of the meta info, so they must be set up before this runs.
                if (_data_exchange_list.ExchangeAllFields) {
                    _data_exchange_list.Clear();
                    CDataExchangeField e;

                    foreach (IField f in _field_list) {
                        e = new CDataExchangeField(f.FieldName);
                        _data_exchange_list.Add(e);
                    }
                }
            }
        }

        /// <summary>
        /// Copy specific data between source object to destination object.
        /// This method is created because cloning an object using binary serializer to disk is slow,
        /// but easy to do. The reflection copy is a lot faster when implemented correctly on derived
        /// classes.
        /// 
        /// CopyData method requires the object to implement IDataExchange interface to set up the data exchange list.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        public void CopyData(object source, object destination) {
            LoadDataExchangeSetup();
            CopyData(source, destination, _data_exchange_list);
        }

        /// <summary>
        /// Copy specific data between source object to destination object.
        /// This method is created because cloning an object using binary serializer to disk is slow,
        /// but easy to do. The reflection copy is a lot faster when implemented correctly on derived
        /// classes.
        /// 
        /// CopyData method requires user to set up the data exchange list directly.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="data_ex_list"></param>
        public void CopyData(object source, object destination, CDataExchangeList data_ex_list) {
            if (source == null) {
                throw new ArgumentNullException("source parameter cannot be null");
            }

            if (source.GetType() != _obj_type) {
                throw new ArgumentException("source type is different from the ObjectType type");
            }

            if (destination == null) {
                throw new ArgumentNullException("destination parameter cannot be null");
            }

            if (destination.GetType() != _obj_type) {
                throw new ArgumentException("destination type is different from the ObjectType type");
            }

            // An empty or null list is rejected.
            if (CFuncs.IsEmpty(data_ex_list)) {
                throw new ArgumentNullException("data_ex_list parameter cannot be null or zero item");
            }

            CPropertyDictionary props = GetPropertyDictionary();
            object o;

            foreach (CDataExchangeField f in data_ex_list) {
                o = props[f.FieldName].GetValue(source, null);
                CFuncs.Class_SetPropValue(destination, props[f.FieldName], o);
            }
        }

        public bool IsAutoCreateMetaInfo {
            get {
                if (_is_auto_create_meta_info != 1) {
                    return false;
                }
                else {
                    return true;
                }
            }
        }

        /// <summary>
        /// This function is called by adapter when it auto-build a meta info object for adapter to use.
        /// Adapter will call this method when user creates a meta info object on the fly.  A non-auto-created meta
        /// info drops the leading 'C' of the class' name when mapping the table name.  With auto-created meta info,
        /// the full class' name follows the table prefix.
        /// </summary>
        public void MarkAutoCreateMetaInfo(bool is_auto_create) {
            _is_auto_create_meta_info = CFuncs.BoolToInt(is_auto_create);
        }
    } //end class CMetaInfo
} //end namespace
