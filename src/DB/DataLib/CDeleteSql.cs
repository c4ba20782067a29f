/*
 * Delete statement description built on CSqlBase. The WhereFields getter creates an empty
 * condition list whenever the field is null, so the getter never returns null.
 */
using Alnovo.Common;

namespace Alnovo.DB.DataLib {
    public class CDeleteSql : CSqlBase {
        protected CWhereFields _where;

        public CDeleteSql() {
        }
        
        public virtual CWhereFields WhereFields {
            get {
                if (_where == null) {
                    _where = new CWhereFields();
                }

                return _where;
            }
            set { _where = value; }
        }
    } //end class CDeleteSql
} //end namespace
