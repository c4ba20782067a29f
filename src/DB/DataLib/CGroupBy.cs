/*
 * CSelectFields subtype with no added members, kept as a distinct type.
 */
using Alnovo.Common;

namespace Alnovo.DB.DataLib
{
    public class CGroupBy : CSelectFields
    {
        public CGroupBy()
        {
        }
    }
}
