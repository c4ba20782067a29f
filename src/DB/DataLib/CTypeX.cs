/*
 * Declares metadata contracts. They cover a field's name, DbType, length, precision and scale, a
 * hook called with CMetaInfo after metadata loads, a record's version with who deleted it and
 * when, and a loader for data exchange setup.
 */
using System;
using System.Data;

using Alnovo.DB.DataLib;

namespace Alnovo.DB.DataLib {
    public interface IField {

        string FieldName { get; set; }
        DbType DataType { get; set; }
        int MaxLength { get; set; }
        int Precision { get; set; }
        int Scale { get; set; }
        bool IsDataTypeSpecified { get; }

        void ChangeDataType(DbType data_type);
    }

    public interface IAfterLoadMetaInfo {

        void AfterLoadMetaInfo(CMetaInfo mi);
    }

    public interface IBackupRecord {

        int version { get; set; }

        string deleted_by { get; set; }

        DateTime deleted_on { get; set; }
    }

    public interface IDataExchange {

        CDataExchangeList LoadDataExchangeSetup();
    }
}
