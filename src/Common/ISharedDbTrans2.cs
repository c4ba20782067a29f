/*
 * Declares a settable DbTransaction property, the abstract ADO.NET transaction base class.
 */
using System.Data.Common;

namespace Alnovo.Common
{
    public interface ISharedDbTrans2
    {
        DbTransaction DbTrans { get; set; }
    }
}
