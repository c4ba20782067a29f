/*
 * CSelectFields subtype with no added members, kept as its own type.
 */
namespace Alnovo.DB.DataLib {
    public class CExcludedFields: CSelectFields {
        public CExcludedFields() {
        }
    }
}
