/*
 * Returns a list's first element, or null when the list is null or empty.
 */
using System.Collections.Generic;

namespace Alnovo.Generic
{
    public class ListHelper<T> where T : class
    {
        public static T GetFirstItem( IList<T> l )
        {
            if( l == null || l.Count == 0 ) return null;
            return l[0];
        }
    }
}
