/*
 * A CFieldList subtype that adds no members of its own.
 */
using System.Xml.Serialization;
using Alnovo.Common;

namespace Alnovo.DB.DataLib {
    public class CDataDictionary: CFieldList {
        public CDataDictionary() {
        }
    }
}
