/*
 * Holds the parts of one SQL query for a CAdapter to run: select fields, where fields, joins,
 * grouping, having, ordering, unions and excluded fields, or a ready SQL string or DbCommand
 * instead. Each part is created lazily on first read, so callers can add to it without null
 * checks. Setting Sql to a non-empty value or assigning CommandObject turns off
 * RegenerateSqlStatement, and Clear turns it back on. ExecSql, GetTable and GetFieldValue hand
 * this object to an adapter, creating and remembering one when none was supplied. Dispose releases
 * only that self-created adapter, plus the command unless ManualDisposeCommandObject is set.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using Alnovo.Common;
using System.Data.Common;

namespace Alnovo.DB.DataLib
{
    [Serializable]
    public class CSql : ICloneable, IDisposable
    {
        private string _sSql;
        private COrderBy _order_by;
        private CWhereFields _where;
        private CSelectFields _select_fields;
        private CJoins _joins;
        private CHaving _having;
        private CGroupBy _group_by;
        private CExcludedFields _excluded_fields;
        private string _name;
        /// <summary>
        /// Starts true, is switched off once a literal SQL string or a command is supplied, and is
        /// set back to true by Clear.
        /// </summary>
        private bool _bRegen_sql_statement = true;
        private object _parent_object = null;
        private CUnionList _unions = null;
        private DbCommand _cmd = null;

        /// <summary>
        /// Used alternatively when CSql is being used here without a CAdapter
        /// </summary>
        private CAdapter _adapter = null;

        /// <summary>
        /// True only when this instance created _adapter itself in ExecSql, GetTable or
        /// GetFieldValue; Dispose checks it so an adapter passed to the constructor is not disposed
        /// here.
        /// </summary>
        private Boolean _init_local_ad = false;



        public CSql()
        {
            // A fresh GUID gives each unnamed instance a distinct Name, which Clone carries over
            // to the copy.
            _name = Guid.NewGuid().ToString();
        }

        public CSql(string name)
        {
            // Both null and empty names are rejected with ArgumentNullException.
            if (String.IsNullOrEmpty(name))
                throw new ArgumentNullException("'name' parameter cannot be null/empty.");

            _name = name;
        }

        public string Sql
        {
            get { return _sSql; }
            set
            {
                _sSql = value;
                // Only a non-empty string switches regeneration off; assigning null or an empty
                // value leaves the flag as it was.
                if (!CFuncs.IsEmpty(value))
                    RegenerateSqlStatement = false;
            }
        }

        // Creates and initializes a new CSql instance and assigns the given object
        // to the ParentObject property.
        public static CSql InitWithParentObject(object parentObject)
        {
            CSql sSql = new CSql();
            sSql.ParentObject = parentObject;

            return sSql;
        }

        public object ParentObject
        {
            get { return _parent_object; }
            set
            {
                // A System.Type is refused so the parent is always an instance; null is not a Type
                // and is accepted, which Clear relies on.
                bool bIsType = (value is Type);

                if (bIsType)
                {
                    throw new ArgumentException(
                        "ParentObject value must a new object instance of the business object.");
                }
                else
                {
                    _parent_object = value;
                }
            }
        }

        public COrderBy OrderBy
        {
            get
            {
                // Lazy creation means this getter never returns null; assigning null just makes
                // the next read create an empty COrderBy. The other part properties below follow
                // the same pattern.
                if (_order_by == null)
                {
                    _order_by = new COrderBy();
                }
                return _order_by;
            }
            set
            {
                _order_by = value;
            }
        }

        public CSelectFields SelectFields
        {
            get
            {
                if (_select_fields == null)
                {
                    _select_fields = new CSelectFields();
                }
                return _select_fields;
            }
            set
            {
                _select_fields = value;
            }
        }

        public CWhereFields WhereFields
        {
            get
            {
                if (_where == null)
                {
                    _where = new CWhereFields();
                }
                return _where;
            }
            set
            {
                _where = value;
            }
        }

        public CJoins Joins
        {
            get
            {
                if (_joins == null)
                {
                    _joins = new CJoins();
                }
                return _joins;
            }
            set
            {
                _joins = value;
            }
        }

        public CHaving Having
        {
            get
            {
                if (_having == null)
                {
                    _having = new CHaving();
                }
                return _having;
            }
            set
            {
                _having = value;
            }
        }

        public CGroupBy GroupBy
        {
            get
            {
                if (_group_by == null)
                {
                    _group_by = new CGroupBy();
                }
                return _group_by;
            }
            set
            {
                _group_by = value;
            }
        }

        public CUnionList Union
        {
            get
            {
                if (_unions == null)
                {
                    _unions = new CUnionList();
                }
                return _unions;
            }
            set
            {
                _unions = value;
            }
        }

        /// <summary>
        /// Read-only: the collection can be filled or cleared but not replaced.
        /// </summary>
        public CExcludedFields ExcludedFields
        {
            get
            {
                if (_excluded_fields == null)
                {
                    _excluded_fields = new CExcludedFields();
                }
                return _excluded_fields;
            }
        }

        public string Name
        {
            get { return _name; }
        }

        public bool RegenerateSqlStatement
        {
            get { return _bRegen_sql_statement; }
            set { _bRegen_sql_statement = value; }
        }

        public DbCommand CommandObject
        {
            get
            {
                return _cmd;
            }
            set
            {
                _cmd = value;
                // Supplying a prepared command means the statement is not rebuilt from the parts.
                RegenerateSqlStatement = false;
            }
        }

        #region ICloneable Members

        public object Clone()
        {
            // The copy keeps the same Name and receives every part collection through AddRange;
            // Sql, ParentObject, RegenerateSqlStatement, the command and the adapter are not
            // copied, so the clone starts with regeneration on.
            CSql cloned_sql = new CSql(this._name);

            cloned_sql.ExcludedFields.AddRange(this.ExcludedFields);
            cloned_sql.SelectFields.AddRange(this.SelectFields);
            cloned_sql.Joins.AddRange(this.Joins);
            cloned_sql.GroupBy.AddRange(this.GroupBy);
            cloned_sql.Having.AddRange(this.Having);
            cloned_sql.OrderBy.AddRange(this.OrderBy);
            cloned_sql.Union.AddRange(this.Union);
            cloned_sql.WhereFields.AddRange(this.WhereFields);

            return cloned_sql;
        }

        #endregion

        public void Clear()
        {
            // Resets to the state of a new instance except for Name, the adapter and the command;
            // parts that were never read stay null rather than being created just to be cleared.
            _bRegen_sql_statement = true;
            _sSql = String.Empty;
            ParentObject = null;

            if (_group_by != null) { _group_by.Clear(); }
            if (_having != null) { _having.Clear(); }
            if (_joins != null) { _joins.Clear(); }
            if (_order_by != null) { _order_by.Clear(); }
            if (_select_fields != null) { _select_fields.Clear(); }
            if (_unions != null) { _unions.Clear(); }
            if (_where != null) { _where.Clear(); }
            if (_excluded_fields != null) { _excluded_fields.Clear(); }
        }

        public CSql(CAdapter ad)
        {
            _name = Guid.NewGuid().ToString();
            _adapter = ad;
            // The adapter belongs to the caller, so Dispose leaves it alone.
            _init_local_ad = false;
        }

        public int ExecSql()
        {
            CAdapter ad = _adapter;

            // The adapter made here is kept in _adapter, so later calls on this instance reuse it
            // until Dispose releases it.
            if (ad == null)
            {
                ad = new CAdapter();
                _adapter = ad;
                _init_local_ad = true;
            }

            // The row count comes from CAdapter.ExecSql, which receives this whole object.
            int iRecsAffected = ExecSql(ad);

            return iRecsAffected;
        }

        public int ExecSql(CAdapter ad)
        {
            // Passing an adapter directly neither stores it nor marks it for disposal.
            return ad.ExecSql(this);
        }

        public DataTable GetTable()
        {
            // If _adapter is null, create a new one

            CAdapter ad = _adapter;

            // Same lazy adapter creation as in ExecSql.
            if (ad == null)
            {
                ad = new CAdapter();
                _adapter = ad;
                _init_local_ad = true;
            }

            DataTable data_table = GetTable(ad);

            return data_table;
        }

        public DataTable GetTable(CAdapter ad)
        {
            return ad.GetTable(this);
        }


        public object GetFieldValue()
        {
            // If _adapter is null, create a new one

            CAdapter ad = _adapter;

            if (ad == null)
            {
                ad = new CAdapter();
                _adapter = ad;
                _init_local_ad = true;
            }

            // Returns whatever CAdapter.GetFieldValue yields for this query, as an untyped object.
            object objINOUT_data_obj = GetFieldValue(ad);

            return objINOUT_data_obj;
        }

        public object GetFieldValue(CAdapter ad)
        {
            return ad.GetFieldValue(this);
        }

        /// <summary>
        /// When true, Dispose leaves _cmd alive so the code that owns the command can dispose it.
        /// </summary>
        public bool ManualDisposeCommandObject { get; set; }

        public void Dispose()
        {
            // Only a self-created adapter is disposed; _adapter is then set to null, so a later
            // ExecSql, GetTable or GetFieldValue would create a new one.
            if (_init_local_ad)
            {
                if (_adapter != null)
                {
                    _adapter.Dispose();
                    _adapter = null;
                }
            }

            if (_cmd != null && !ManualDisposeCommandObject)
            {
                _cmd.Dispose();
                _cmd = null;
            }

            // Clear runs last, so a disposed instance is left empty with regeneration back on.
            Clear();
        }
    }
}
