/*
 * Fetches a single value from one table through CDbFuncs.GetFieldValue, either a field value or a
 * count, max, min, sum or average. The base class holds the connection, transaction, table, field,
 * condition and aggregate; each subclass only sets these in its constructors, and GetValue sends
 * them in one call. Every constructor assigns HostClass first, which fills the connection and
 * transaction and, for ITableName hosts, the table name; an explicit table name assigned
 * afterwards replaces it. CDbIsUnique2 builds a condition for rows sharing a value but not the
 * primary key, and reports uniqueness when their count is zero.
 */
using System;
using System.Data.Common;
using System.Text;
using Alnovo.Common;

namespace Alnovo.DB
{
    public class CDbGetFieldValueBase2 : CGetValue
    {
        protected object _obHost_cls = null;
        /// <summary>
        /// Only the obsolete DbConn property reads or writes this; GetValue queries through _obDb,
        /// so a connection set here is not used by the query.
        /// </summary>
        protected ISharedDb2 _DbConn = null;
        protected ISharedDbTrans2 _DbTrans = null;
        protected string _sFld_name = string.Empty;
        protected string _sTb_name = string.Empty;
        /// <summary>
        /// Raw condition text handed to CDbFuncs.GetFieldValue unchanged; this class adds no
        /// quoting or escaping.
        /// </summary>
        protected string _sWhere = string.Empty;
        /// <summary>
        /// Defaults to a plain field fetch; the subclasses other than CDbGetFieldValue2 replace it
        /// in every constructor.
        /// </summary>
        protected CDbFuncs.SQLAggregateFuncEnum _agg_func = CDbFuncs.SQLAggregateFuncEnum.agg_GetFieldValue;
        /// <summary>
        /// Connection and transaction actually passed by GetValue; filled by the HostClass setter
        /// or by DbConnObject and DbTransObject, whichever ran last.
        /// </summary>
        protected DbConnection _obDb = null;
        protected DbTransaction _obTx = null;

        [Obsolete("31-10-08-KMT-Please use DbConnObject property")]
        public ISharedDb2 DbConn
        {
            get { return this._DbConn; }
            set { this._DbConn = value; }
        }

        [Obsolete("31-10-08-KMT-Please use DbTransObject property")]
        public ISharedDbTrans2 DbTrans
        {
            get { return this._DbTrans; }
            set { this._DbTrans = value; }
        }

        public DbConnection DbConnObject
        {
            get { return this._obDb; }
            set { this._obDb = value; }
        }

        public DbTransaction DbTransObject
        {
            get { return this._obTx; }
            set { this._obTx = value; }
        }

        public string FieldName
        {
            get { return this._sFld_name; }
            set { this._sFld_name = value; }
        }

        public string TableName
        {
            get { return this._sTb_name; }
            set { this._sTb_name = value; }
        }

        public string Where
        {
            get { return this._sWhere; }
            set { this._sWhere = value; }
        }

        /// <summary>
        /// The setter checks in order: null, then ISharedDb2, then ISharedDbTrans2, throwing on the
        /// first that fails. A host implementing ISharedDb2 but not ISharedDbTrans2 has already
        /// replaced _obDb when the exception is thrown, while _obTx and _obHost_cls keep their old
        /// values.
        /// </summary>
        public object HostClass
        {
            get { return this._obHost_cls; }
            set
            {
                if (value == null)
                {
                    throw new Exception("host_cls object instance cannot be null");
                }
                if (value is ISharedDb2)
                {
                    this._obDb = ((ISharedDb2)value).DbConn;
                }
                else
                {
                    throw new Exception("The host_cls object instance did not implment Alnovo.Common.ISharedDbConn or ISharedDbConn2 interface");
                }
                if (value is ISharedDbTrans2)
                {
                    this._obTx = ((ISharedDbTrans2)value).DbTrans;
                }
                else
                {
                    throw new Exception("The host_cls object instance did not implment Alnovo.Common.ISharedDbTrans or ISharedDbTrans2 interface");
                }
                this._obHost_cls = value;
                // A host without ITableName leaves the current table name in place, so the caller
                // must supply one before GetValue.
                if (value is ITableName)
                {
                    this._sTb_name = ((ITableName)value).TableName;
                }
            }
        }

        public CDbFuncs.SQLAggregateFuncEnum AggFunc
        {
            get { return this._agg_func; }
            set { this._agg_func = value; }
        }

        /// <summary>
        /// Only the table name is validated here; an empty field name or condition is passed to
        /// CDbFuncs.GetFieldValue as is. The result comes back as an unconverted object.
        /// </summary>
        public override object GetValue()
        {
            if (CFuncs.IsEmpty(this._sTb_name))
            {
                throw new Exception("TableName cannot be blank.");
            }
            object o = CDbFuncs.GetFieldValue(this._obDb, this._obTx, this._agg_func, this._sFld_name, this._sTb_name, this._sWhere);
            return o;
        }
    }

    /// <summary>
    /// Keeps the default aggregate, so GetValue fetches the named field's value rather than an
    /// aggregate.
    /// </summary>
    public class CDbGetFieldValue2 : CDbGetFieldValueBase2
    {
        public CDbGetFieldValue2(object host_cls)
        {
            this.HostClass = host_cls;
        }

        /// <summary>
        /// The ITableName check runs before HostClass because this overload takes no table name;
        /// without it the table would stay blank and GetValue would throw later.
        /// </summary>
        public CDbGetFieldValue2(object host_cls, string sFld_name, string sWhere)
        {
            if (!(host_cls is ITableName))
            {
                throw new Exception("The host_cls object instance did not implment Alnovo.Common.TableName interface");
            }
            this.HostClass = host_cls;
            this._sFld_name = sFld_name;
            this._sWhere = sWhere;
        }

        public CDbGetFieldValue2(object host_cls, string sFld_name, string sTb_name, string sWhere)
        {
            this.HostClass = host_cls;
            this._sFld_name = sFld_name;
            // The table name is set after HostClass so it overrides any name the host supplied.
            this._sTb_name = sTb_name;
            this._sWhere = sWhere;
        }
    }

    /// <summary>
    /// Counts rows: every constructor sets the count aggregate with "*" as the field, so callers
    /// give only the table and condition.
    /// </summary>
    public class CDbGetCount2 : CDbGetFieldValueBase2
    {
        public CDbGetCount2(object host_cls)
        {
            this.HostClass = host_cls;
            this._agg_func = CDbFuncs.SQLAggregateFuncEnum.agg_Count;
            this._sFld_name = "*";
        }

        /// <summary>
        /// Needs an ITableName host because here the table comes only from the host.
        /// </summary>
        public CDbGetCount2(object host_cls, string sWhere)
        {
            if (!(host_cls is ITableName))
            {
                throw new Exception("The host_cls object instance did not implment Alnovo.Common.TableName interface");
            }
            this.HostClass = host_cls;
            this._sWhere = sWhere;
            this._agg_func = CDbFuncs.SQLAggregateFuncEnum.agg_Count;
            this._sFld_name = "*";
        }

        public CDbGetCount2(object host_cls, string sTb_name, string sWhere)
        {
            this.HostClass = host_cls;
            this._sTb_name = sTb_name;
            this._sWhere = sWhere;
            this._sFld_name = "*";
            this._agg_func = CDbFuncs.SQLAggregateFuncEnum.agg_Count;
        }
    }

    public class CDbGetMax2 : CDbGetFieldValueBase2
    {
        /// <summary>
        /// This overload leaves FieldName empty, so the caller must set FieldName, and Where if
        /// needed, before GetValue.
        /// </summary>
        public CDbGetMax2(object host_cls)
        {
            this.HostClass = host_cls;
            this._agg_func = CDbFuncs.SQLAggregateFuncEnum.agg_Max;
        }

        public CDbGetMax2(object host_cls, string sFld_name, string sWhere)
        {
            if (!(host_cls is ITableName))
            {
                throw new Exception("The host_cls object instance did not implment Alnovo.Common.TableName interface");
            }
            this.HostClass = host_cls;
            this._sFld_name = sFld_name;
            this._sWhere = sWhere;
            this._agg_func = CDbFuncs.SQLAggregateFuncEnum.agg_Max;
        }

        public CDbGetMax2(object host_cls, string sFld_name, string sTb_name, string sWhere)
        {
            this.HostClass = host_cls;
            this._sFld_name = sFld_name;
            this._sTb_name = sTb_name;
            this._sWhere = sWhere;
            this._agg_func = CDbFuncs.SQLAggregateFuncEnum.agg_Max;
        }
    }

    public class CDbGetMin2 : CDbGetFieldValueBase2
    {
        /// <summary>
        /// As with the other single-argument overloads, FieldName starts empty and must be set
        /// before GetValue.
        /// </summary>
        public CDbGetMin2(object host_cls)
        {
            this.HostClass = host_cls;
            this._agg_func = CDbFuncs.SQLAggregateFuncEnum.agg_Min;
        }

        public CDbGetMin2(object host_cls, string sFld_name, string sWhere)
        {
            if (!(host_cls is ITableName))
            {
                throw new Exception("The host_cls object instance did not implment Alnovo.Common.TableName interface");
            }
            this.HostClass = host_cls;
            this._sFld_name = sFld_name;
            this._sWhere = sWhere;
            this._agg_func = CDbFuncs.SQLAggregateFuncEnum.agg_Min;
        }

        public CDbGetMin2(object host_cls, string sFld_name, string sTb_name, string sWhere)
        {
            this.HostClass = host_cls;
            this._sFld_name = sFld_name;
            this._sTb_name = sTb_name;
            this._sWhere = sWhere;
            this._agg_func = CDbFuncs.SQLAggregateFuncEnum.agg_Min;
        }
    }

    /// <summary>
    /// Same three constructor forms as CDbGetMax2, differing only in the aggregate chosen.
    /// </summary>
    public class CDbGetSum2 : CDbGetFieldValueBase2
    {
        public CDbGetSum2(object host_cls)
        {
            this.HostClass = host_cls;
            this._agg_func = CDbFuncs.SQLAggregateFuncEnum.agg_Sum;
        }

        public CDbGetSum2(object host_cls, string sFld_name, string sWhere)
        {
            if (!(host_cls is ITableName))
            {
                throw new Exception("The host_cls object instance did not implment Alnovo.Common.TableName interface");
            }
            this.HostClass = host_cls;
            this._sFld_name = sFld_name;
            this._sWhere = sWhere;
            this._agg_func = CDbFuncs.SQLAggregateFuncEnum.agg_Sum;
        }

        public CDbGetSum2(object host_cls, string sFld_name, string sTb_name, string sWhere)
        {
            this.HostClass = host_cls;
            this._sFld_name = sFld_name;
            this._sTb_name = sTb_name;
            this._sWhere = sWhere;
            this._agg_func = CDbFuncs.SQLAggregateFuncEnum.agg_Sum;
        }
    }

    /// <summary>
    /// Same three constructor forms again, with the average aggregate.
    /// </summary>
    public class CDbGetAverage2 : CDbGetFieldValueBase2
    {
        public CDbGetAverage2(object host_cls)
        {
            this.HostClass = host_cls;
            this._agg_func = CDbFuncs.SQLAggregateFuncEnum.agg_Average;
        }

        public CDbGetAverage2(object host_cls, string sFld_name, string sWhere)
        {
            if (!(host_cls is ITableName))
            {
                throw new Exception("The host_cls object instance did not implment Alnovo.Common.TableName interface");
            }
            this.HostClass = host_cls;
            this._sFld_name = sFld_name;
            this._sWhere = sWhere;
            this._agg_func = CDbFuncs.SQLAggregateFuncEnum.agg_Average;
        }

        public CDbGetAverage2(object host_cls, string sFld_name, string sTb_name, string sWhere)
        {
            this.HostClass = host_cls;
            this._sFld_name = sFld_name;
            this._sTb_name = sTb_name;
            this._sWhere = sWhere;
            this._agg_func = CDbFuncs.SQLAggregateFuncEnum.agg_Average;
        }
    }

    /// <summary>
    /// Counts rows whose unique field or fields hold the given values but whose primary key
    /// differs, and reports uniqueness when that count is zero. The condition is built once in the
    /// constructor, so it reflects only the arguments passed there; the single-argument form leaves
    /// Where for the caller to set.
    /// </summary>
    public class CDbIsUnique2 : CDbGetFieldValueBase2
    {
        /// <summary>
        /// Filled only by the single-field constructors and read by FmtWhere_simple; the array
        /// constructors leave them empty.
        /// </summary>
        protected string _sUnique_fld = string.Empty;
        protected string _sUnique_fld_value = string.Empty;
        protected string _sPk_fld = string.Empty;
        protected string _sPk_fld_value = string.Empty;

        public CDbIsUnique2(object host_cls)
        {
            this.HostClass = host_cls;
            this._agg_func = CDbFuncs.SQLAggregateFuncEnum.agg_Count;
            this._sFld_name = "*";
        }

        public CDbIsUnique2(object host_cls, string sUnique_fld, string sUnique_fld_value, string sPk_fld, string sPk_fld_value)
        {
            if (!(host_cls is ITableName))
            {
                throw new Exception("The host_cls object instance did not implment Alnovo.Common.TableName interface");
            }
            this.HostClass = host_cls;
            this._agg_func = CDbFuncs.SQLAggregateFuncEnum.agg_Count;
            // The primary key column is the counted field.
            this._sFld_name = sPk_fld;
            this._sPk_fld = sPk_fld;
            this._sPk_fld_value = sPk_fld_value;
            this._sUnique_fld = sUnique_fld;
            this._sUnique_fld_value = sUnique_fld_value;
            // Built after the four fields above are set, since FmtWhere_simple reads them.
            this._sWhere = this.FmtWhere_simple();
        }

        public CDbIsUnique2(object host_cls, string sTb_name, string sUnique_fld, string sUnique_fld_value, string sPk_fld, string sPk_fld_value)
        {
            this.HostClass = host_cls;
            this._sTb_name = sTb_name;
            this._agg_func = CDbFuncs.SQLAggregateFuncEnum.agg_Count;
            this._sFld_name = sPk_fld;
            this._sPk_fld = sPk_fld;
            this._sPk_fld_value = sPk_fld_value;
            this._sUnique_fld = sUnique_fld;
            this._sUnique_fld_value = sUnique_fld_value;
            this._sWhere = this.FmtWhere_simple();
        }

        /// <summary>
        /// Array forms pass the arguments straight to FmtWhere_complex without storing them, and
        /// take the table from the host only.
        /// </summary>
        public CDbIsUnique2(object host_cls, string[] sUnique_fld, string[] sUnique_fld_value, string sPk_fld, string sPk_fld_value)
        {
            if (!(host_cls is ITableName))
            {
                throw new Exception("The host_cls object instance did not implment Alnovo.Common.TableName interface");
            }
            this.HostClass = host_cls;
            this._agg_func = CDbFuncs.SQLAggregateFuncEnum.agg_Count;
            this._sFld_name = sPk_fld;
            this._sWhere = this.FmtWhere_complex(sUnique_fld, sUnique_fld_value, sPk_fld, sPk_fld_value, string.Empty, string.Empty);
        }

        /// <summary>
        /// Adds a container field equality, limiting the uniqueness check to rows in one container.
        /// </summary>
        public CDbIsUnique2(object host_cls, string[] sUnique_fld, string[] sUnique_fld_value, string sPk_fld, string sPk_fld_value, string sContainer_fld, string sContainer_value)
        {
            if (!(host_cls is ITableName))
            {
                throw new Exception("The host_cls object instance did not implment Alnovo.Common.TableName interface");
            }
            this.HostClass = host_cls;
            this._agg_func = CDbFuncs.SQLAggregateFuncEnum.agg_Count;
            this._sFld_name = sPk_fld;
            this._sWhere = this.FmtWhere_complex(sUnique_fld, sUnique_fld_value, sPk_fld, sPk_fld_value, sContainer_fld, sContainer_value);
        }

        /// <summary>
        /// Values are inserted verbatim, so string literals must arrive already quoted. Example:
        /// code, 'A1', row_id, 5 gives code='A1' AND row_id&lt;&gt;5.
        /// </summary>
        public string FmtWhere_simple()
        {
            string s = string.Format("{0}={1} AND {2}<>{3}", this._sUnique_fld, this._sUnique_fld_value, this._sPk_fld, this._sPk_fld_value);
            return s;
        }

        /// <summary>
        /// Pairs names and values by index, so the value array needs at least as many elements as
        /// the field array or indexing throws. Example: fields {a, b}, values {1, 2}, key id, 7,
        /// container grp, 3 gives a=1 AND b=2 AND id&lt;&gt;7 AND grp=3.
        /// </summary>
        protected string FmtWhere_complex(string[] sUnique_fld, string[] sUnique_fld_value, string sPk_fld, string sPk_fld_value, string sContainer_fld, string sContainer_value)
        {
            StringBuilder sb = new StringBuilder(100);
            for (int i = 0; i < sUnique_fld.Length; i++)
            {
                if (sb.Length > 0)
                {
                    sb.Append(" AND ");
                }
                sb.AppendFormat("{0}={1}", sUnique_fld[i], sUnique_fld_value[i]);
            }
            sb.AppendFormat(" AND {0}<>{1}", sPk_fld, sPk_fld_value);
            // The container clause is appended only when CFuncs.IsEmpty reports the container
            // field as not empty; its value is not checked.
            if (!CFuncs.IsEmpty(sContainer_fld))
            {
                sb.AppendFormat(" AND {0}={1}", sContainer_fld, sContainer_value);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Runs the count query through the inherited GetValueToInt; a count of 0 means no other
        /// row holds these values, so the value is unique.
        /// </summary>
        public bool IsUnique()
        {
            int i = this.GetValueToInt();
            return i == 0;
        }
    }
}
