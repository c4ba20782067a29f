/*
 * Serializable description of one table column: its name, DbType, maximum length, precision and
 * scale. A flag records whether the type was set on purpose. The flag is needed because an
 * unassigned DbType looks the same as a chosen one. CFieldList passes false when a field is added
 * by name only, and ChangeDataType sets the flag to true. Every value is stored as given, with no
 * validation.
 */
using System;
using System.Xml.Serialization;
using System.Data;
using Alnovo.Common;

namespace Alnovo.DB.DataLib
{
    [Serializable]
    public class CField : IField
    {
        protected string _field_name;
        protected DbType _data_type;
        protected int _max_length;
        protected int _precision;
        protected int _scale;
        /// <summary>
        /// Only the constructors, DoInit and ChangeDataType write this flag. It has no setter, so
        /// assigning DataType directly leaves it unchanged.
        /// </summary>
        protected bool _is_data_type_specified;

        #region Constructor
        /// <summary>
        /// The parameterless constructor leaves the flag false and the type at DbType's default.
        /// </summary>
        public CField()
        {
        }

        public CField(string field_name, DbType data_type, int max_length, int precision, int scale)
        {
            // The five-argument form always marks the type as specified.
            DoInit(field_name, data_type, max_length, precision, scale, true);
        }

        public CField(string field_name, DbType data_type, int max_length, int precision, int scale, bool is_data_type_specified)
        {
            DoInit(field_name, data_type, max_length, precision, scale, is_data_type_specified);
        }

        /// <summary>
        /// Public, so an existing instance can be reset in place. It overwrites every value, the
        /// flag included.
        /// </summary>
        public void DoInit(string field_name, DbType data_type, int max_length, int precision, int scale, bool is_data_type_specified)
        {
            _data_type = data_type;
            _field_name = field_name;
            _max_length = max_length;
            _precision = precision;
            _scale = scale;
            _is_data_type_specified = is_data_type_specified;
        }
        #endregion //end constructor

        public string FieldName
        {
            get { return _field_name; }
            set { _field_name = value; }
        }
        public DbType DataType
        {
            get { return _data_type; }
            set { _data_type = value; }
        }
        public int MaxLength
        {
            get { return _max_length; }
            set { _max_length = value; }
        }
        public int Precision
        {
            get { return _precision; }
            set { _precision = value; }
        }
        public int Scale
        {
            get { return _scale; }
            set { _scale = value; }
        }
        
        /// <summary>
        /// Check whether the field data type has been specified or not.
        /// DbType.AnsiString is the default value, so there is no telling if the field has any data type explicitly assigned to it.
        /// Under such condition, this property is required.
        /// </summary>
        public bool IsDataTypeSpecified
        {
            get { return _is_data_type_specified; }
        }

        /// <summary>
        /// Unlike the DataType setter, this also marks the type as specified.
        /// </summary>
        public void ChangeDataType(DbType data_type) {
            _data_type = data_type;
            _is_data_type_specified = true;
        }
    }
}
