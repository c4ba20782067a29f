/*
 * Holds a primary key's fields through its CFieldList base, together with a settable key name.
 */
namespace Alnovo.DB.DataLib {
    public class CPrimaryKey : CFieldList {

        #region Name

        public string Name {
            get {
                return _pk_name;
            }
            set {
                _pk_name = value;
            }
        }
        private string _pk_name;

        #endregion
    }
}
