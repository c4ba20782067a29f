/*
 * Declares a settable DbConnection property, the abstract ADO.NET base connection class.
 */
using System.Data.Common;

namespace Alnovo.Common
{
    public interface ISharedDb2
    {
        DbConnection DbConn { get; set; }
    }
}
