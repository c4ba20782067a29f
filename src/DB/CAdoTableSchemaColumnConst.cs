/*
 * Holds, as string constants, the names of schema-table columns that describe a database column:
 * name, data type, size, key and auto-increment flags, precision, scale and nullability.
 */
namespace Alnovo.DB
{
    public class CAdoTableSchemaColumnConst
    {
        public const string COLUMN_NAME = "columnName";
        public const string DATA_TYPE = "DataType";
        public const string DATA_TYPE_NAME = "DataTypeName";
        public const string COLUMN_SIZE = "ColumnSize";
        public const string IS_KEY_COLUMN = "IsKeyColumn";
        public const string IS_AUTO_INCREMENT = "IsAutoIncrement";
        public const string NUMERIC_PRECISION = "NumericPrecision";
        public const string NUMERIC_SCALE = "NumericScale";
        public const string ALLOW_DB_NULL = "AllowDBNull";
    }
}
