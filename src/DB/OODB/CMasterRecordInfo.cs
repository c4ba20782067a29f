/*
 * Serializable header values for a record file: the position and size of the last record info
 * entry, the size of the first one, and the master record size. All except the version are plain
 * settable values.
 */
using System;
using Alnovo.Common;

namespace Alnovo.DB.OODB
{
    [Serializable]
    public class CMasterRecordInfo
    {
        /// <summary>
        /// Being a constant, FileVersion always returns 1 and cannot be set.
        /// </summary>
        private const int _version = 1;

        private long _last_rec_info_pos = 0;
        private int _first_record_info_size = 0;
        private int _last_record_info_size = 0;
        private int _master_record_size = 0;

        public CMasterRecordInfo() { }

        public int FileVersion { get { return _version; } }
        public int MasterRecordInfoSize { get { return _master_record_size; } set { _master_record_size = value; } }
        public Int64 LastRecordInfoPosition { get { return _last_rec_info_pos; } set { _last_rec_info_pos = value; } }
        public int LastRecordInfoSize { get { return _last_record_info_size; } set { _last_record_info_size = value; } }
        public int FirstRecordInfoSize { get { return _first_record_info_size; } set { _first_record_info_size = value; } }
    }
}
