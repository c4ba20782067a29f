/*
 * Reduced form of the query holder that keeps only a name, a literal SQL string, a parent object,
 * the regenerate flag and excluded fields, with protected fields for subclasses. Unlike CSql,
 * setting Sql here leaves RegenerateSqlStatement untouched, and Clone copies only the name and
 * excluded fields.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data.SqlClient;
using Alnovo.Common;
using System.Data.Common;

namespace Alnovo.DB.DataLib
{
    [Serializable]
    public class CSqlBase : ICloneable
    {
        protected string _sSql;
        protected CExcludedFields _excluded_fields;
        protected string _name;
        /// <summary>
        /// Starts true and changes only through RegenerateSqlStatement, since the Sql setter here
        /// does not touch it.
        /// </summary>
        protected bool _bRegen_sql_statement = true;
        protected object _parent_object = null;

        public CSqlBase()
        {
            // Unnamed instances get a GUID so their names differ.
            _name = Guid.NewGuid().ToString();
        }

        public CSqlBase(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("'name' parameter cannot be null/empty.");
            }                
            else
            {
                _name = name;
            }
                
        }

        public string Sql
        {
            get { return _sSql; }
            set
            {
                _sSql = value;
            }
        }


        public object ParentObject
        {
            get { return _parent_object; }
            set
            {
                // Type objects are refused, so only an instance or null is stored.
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


        #region ICloneable Members

        public object Clone()
        {
            // The copy gets the same Name and the excluded fields via AddRange; Sql, ParentObject
            // and RegenerateSqlStatement keep their defaults.
            CSqlBase cloned_sql = new CSqlBase(this._name);

            cloned_sql.ExcludedFields.AddRange(this.ExcludedFields);

            return cloned_sql;
        }

        #endregion
    }
}
