/*
 * A serializable list of property names to copy between objects of one type. When
 * ExchangeAllFields is true (it is false by default), the meta info's loader replaces the entries
 * with every field in its field list.
 */
using System;
using System.Collections.Generic;
using Alnovo.Common;

namespace Alnovo.DB.DataLib {
    [Serializable]
    public class CDataExchangeField { 
        private string _field;

        public CDataExchangeField(string field_name) {
            _field = field_name;
        }

        public string FieldName {
            get { return _field; }
            set { _field = value; }
        }
    }

    [Serializable]
    public class CDataExchangeList : List<CDataExchangeField> {
        private bool _exchange_all_fields = false;

        public bool ExchangeAllFields {
            get { return _exchange_all_fields; }
            set { _exchange_all_fields = value; }
        }
    }
}
