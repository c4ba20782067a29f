/*
 * Plain list of IIndex entries, adding nothing beyond List<T>.
 */
using System.Collections.Generic;

namespace Alnovo.DB.DataLib
{
    public class CIndexList : List<IIndex> {
        public CIndexList() {
        }

    }
}
