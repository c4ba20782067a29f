/*
 * Declares a readable and writable table name string for implementers.
 */
namespace Alnovo.Common
{
    public interface ITableName
    {
        string TableName { get; set; }
    }
}
