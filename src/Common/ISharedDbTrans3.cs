/*
 * Declares a settable transaction property typed as the IDbTransaction interface rather than
 * DbTransaction.
 */
using System.Data;

namespace Alnovo.Common
{
    public interface ISharedDbTrans3
    {
        IDbTransaction DbTrans { get; set; }
    }
}
