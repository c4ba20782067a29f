/*
 * Declares a settable connection property typed as the IDbConnection interface instead of
 * DbConnection.
 */
using System.Data;


namespace Alnovo.Common
{
    public interface ISharedDb3
    {
        IDbConnection DbConn { get; set; }
    }
}
