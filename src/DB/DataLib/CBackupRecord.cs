using System;

namespace Alnovo.DB.DataLib {
    /// <summary>
    /// This is default backup record. This object when fill with values before performing a save operation, it updates the certain information to Audit Log.
    /// </summary>
    public class CBackupRecord: IParentObject, IBackupRecord {
        /// <summary>
        /// An audit record for version and deletion details. The parent object is left null unless
        /// it is given.
        /// </summary>
        public CBackupRecord() {
        }

        /// <summary>
        /// Keeps the object this backup record belongs to.
        /// </summary>
        public CBackupRecord(object obj) {
            _parent_obj = obj;
        }

        private int _version;
        public int version {
            get { return _version; }
            set { _version = value; }
        }

        private string _deleted_by;
        public string deleted_by {
            get { return _deleted_by; }
            set { _deleted_by = value; }
        }

        private DateTime _deleted_on;
        public DateTime deleted_on {
            get { return _deleted_on; }
            set { _deleted_on = value; }
        }

        private object _parent_obj = null;
        public object ParentObject {
            get { return _parent_obj; }
            set { _parent_obj = value; }
        }
    }
}
