/*
 * Insert statement description built on CSqlBase. InsertFields is not created on demand and stays
 * null until it is assigned.
 */
using Alnovo.Common;

namespace Alnovo.DB.DataLib
{
    public class CInsertSql : CSqlBase
    {
        protected CSelectFields _select_fields;

        #region Constructor
        public CInsertSql() {
        }
        #endregion

        public CSelectFields InsertFields
        {
            get { return _select_fields; }
            set { _select_fields = value; }
        }
    }
}
