/*
 * Stores and reads named binary values in table tb_sys_prop_bin, where Save treats name, group,
 * org_id and co_id as the key of a row. Reads build a select through GetSql and GetDataList, after
 * which Save and GetPropValue keep only rows whose org_id and co_id match exactly. Save inserts or
 * updates after normalising the name and group, and LoadMetaInfo registers the column map the
 * adapter uses for Insert, Update and Delete. CreateTb_sys_prop_bin creates the table, key and
 * index when the table is missing. GetDataList, Save, both Deletes and the table creator catch
 * database errors, log them and report failure through their return value instead of throwing.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using Alnovo.DB.DataLib;

namespace Alnovo.Common.Data
{
	/// <summary>
	/// Members are spelled exactly as the column names, because Save turns them into strings with
	/// ToString to name the fields CopyTo must leave alone.
	/// </summary>
	public enum CSys_Prop_BinEnum
	{
		sys_prop_bin_id
	,	prop_group
	,	prop_name
	,	prop_value
	,	org_id
	,	co_id
	,	created_on
	,	created_by
	,	modified_on
	,	modified_by
	}


	[System.ComponentModel.DataObject]
	public class CSys_Prop_Bin : Alnovo.DB.Interface.IRecordGuid, ILoadMetaInfo
	{

        /// <summary>
        /// Filters for GetSql and the filter Delete; each value is offered to
        /// AppendToWhereIfNotEmpty, which decides whether it becomes a condition, and ToString
        /// feeds the error log of GetDataList.
        /// </summary>
        public class CQueryParam : CQueryParamBase
	    {
            public long         org_id         { get; set; }
            public long         co_id          { get; set; }
            public string       prop_group     { get; set; }
            public string       prop_name      { get; set; }


            public override string ToString()
            {
                return CDbFuncsExtension.FormatString(
                    "org_id={0},co_id={1},prop_group={2},prop_name={3}"
                    , org_id
                    , co_id
                    , prop_group
                    , prop_name
                );
            }
	    }


		/// <summary>
		/// Each property below only wraps one of these fields; the attribute hides the fields from
		/// the debugger's variable view so just the properties show.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private Guid _sys_prop_bin_id;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private String _prop_group;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private String _prop_name;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private Byte[] _prop_value;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private Int64 _org_id;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private Int64 _co_id;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private DateTime _created_on;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private String _created_by;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private DateTime _modified_on;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private String _modified_by;



		/// <summary>
		/// DebuggerHidden on the accessors makes the debugger step over them instead of into them.
		/// </summary>
		public Guid sys_prop_bin_id
		{
			[System.Diagnostics.DebuggerHidden]
			get { return _sys_prop_bin_id; }
			[System.Diagnostics.DebuggerHidden]
			set { _sys_prop_bin_id = value; }
		}

		public String prop_group
		{
			[System.Diagnostics.DebuggerHidden]
			get { return _prop_group; }
			[System.Diagnostics.DebuggerHidden]
			set { _prop_group = value; }
		}

		public String prop_name
		{
			[System.Diagnostics.DebuggerHidden]
			get { return _prop_name; }
			[System.Diagnostics.DebuggerHidden]
			set { _prop_name = value; }
		}

		/// <summary>
		/// The setter keeps the caller's array reference, so a caller that changes the array after
		/// assigning it changes what this object holds.
		/// </summary>
		public Byte[] prop_value
		{
			[System.Diagnostics.DebuggerHidden]
			get { return _prop_value; }
			[System.Diagnostics.DebuggerHidden]
			set { _prop_value = value; }
		}

		public Int64 org_id
		{
			[System.Diagnostics.DebuggerHidden]
			get { return _org_id; }
			[System.Diagnostics.DebuggerHidden]
			set { _org_id = value; }
		}

		public Int64 co_id
		{
			[System.Diagnostics.DebuggerHidden]
			get { return _co_id; }
			[System.Diagnostics.DebuggerHidden]
			set { _co_id = value; }
		}

		public DateTime created_on
		{
			[System.Diagnostics.DebuggerHidden]
			get { return _created_on; }
			[System.Diagnostics.DebuggerHidden]
			set { _created_on = value; }
		}

		public String created_by
		{
			[System.Diagnostics.DebuggerHidden]
			get { return _created_by; }
			[System.Diagnostics.DebuggerHidden]
			set { _created_by = value; }
		}

		public DateTime modified_on
		{
			[System.Diagnostics.DebuggerHidden]
			get { return _modified_on; }
			[System.Diagnostics.DebuggerHidden]
			set { _modified_on = value; }
		}

		public String modified_by
		{
			[System.Diagnostics.DebuggerHidden]
			get { return _modified_by; }
			[System.Diagnostics.DebuggerHidden]
			set { _modified_by = value; }
		}

	    /// <summary>
	    /// Each of the four filters is offered to AppendToWhereIfNotEmpty, then AppendWHERE_clause
	    /// turns the collected conditions into the clause placed at {0}. The name is used as given,
	    /// so a caller that wants the upper-case names Save stores must upper-case it first, as
	    /// Save and GetPropValue do.
	    /// </summary>
	    public static string GetSql( CSys_Prop_Bin.CQueryParam p )
        {
            StringBuilder from = new StringBuilder(50);
            from.AppendToWhereIfNotEmpty(p.org_id, "org_id");
            from.AppendToWhereIfNotEmpty(p.co_id, "co_id");
            from.AppendToWhereIfNotEmpty(p.prop_group, "prop_group");
            from.AppendToWhereIfNotEmpty(p.prop_name, "prop_name");
            from.AppendWHERE_clause();
            
            String sql = CDbFuncsExtension.FormatString(@"
select * 
from tb_sys_prop_bin
{0}
", from);
	        return sql;
        }


		public static List<CSys_Prop_Bin> GetDataList( CAdapter ad, CQueryParam p )
        {
			List<CSys_Prop_Bin> list = null;
			try
			{
				CSys_Prop_Bin o = new CSys_Prop_Bin();
				CSql sql = new CSql();
                sql.RegenerateSqlStatement = false;
                sql.Sql = GetSql(p);
				list = (List<CSys_Prop_Bin>)ad.Select(o, sql);
			}
			catch (Exception e)
			{
                // On failure the filters are logged together with the exception and null is
                // returned, so callers must test for null before using the list.
                string nt_details = string.Empty;
                if (p.IsNotNull())
                {
                    nt_details = p.ToString(); 
                }

                nt_details += CLog.FmtException(e);
                CLogEx.AppendError( nt_details );
				return null;
			}
			return list;
		}



		/// <summary>
		/// Insert-or-update keyed on org_id, co_id, group and name. Example: a new object with name
		/// "logo", an empty group and both ids zero is looked up as LOGO in group SYSTEM; with no
		/// row it is inserted with group SYSTEM, and a second Save of the same name finds that row
		/// and updates it. Returns 0 when a row was written and 1 otherwise, including after a
		/// logged exception.
		/// </summary>
		public static int Save(CSys_Prop_Bin obj, CAdapter ad)
        {
			if (obj == null)
			{
				throw new ArgumentNullException("obj parameter cannot be null");
			}

			int rowsAffected = 0;

            try
            {
                CSys_Prop_Bin.CQueryParam p = new CSys_Prop_Bin.CQueryParam();
                p.org_id = obj.org_id;
                p.co_id = obj.co_id;

                // The lookup uses SYSTEM when no group is given, which is the group the insert
                // branch stores in that case.
                if (obj.prop_group.IsNotEmpty())
                    p.prop_group = obj.prop_group;
                else
                    p.prop_group = CSys_prop.PROP_GROUP_SYSTEM;
                // The name is upper-cased on obj itself, so the caller's object is changed and
                // this method stores names in upper case.
                obj.prop_name = obj.prop_name.ToUpper();
                p.prop_name = obj.prop_name;

                List<CSys_Prop_Bin> l = CSys_Prop_Bin.GetDataList(ad, p);
                // GetSql leaves zero ids out, so rows of other organisations are dropped here.
                if (l != null) l.RemoveAll(x => x.org_id != p.org_id || x.co_id != p.co_id);
                // With no exact match obj itself is inserted, after its group has been defaulted
                // or upper-cased.
                if (l.IsEmpty() )
                {
                    // determine if prop_group is supplied
                    if (obj.prop_group.IsEmpty())
                    {
                        obj.prop_group = CSys_prop.PROP_GROUP_SYSTEM;
                    }
                    else
                    {
                        obj.prop_group = obj.prop_group.ToUpper();
                    }
                    rowsAffected = ad.Insert(obj);
                }
                else
                {
                    // The found row keeps its own key and creation fields; its other values come
                    // from obj through CopyTo, including prop_value and the modified fields.
                    String[] exceptions = { CSys_Prop_BinEnum.sys_prop_bin_id.ToString(), CSys_Prop_BinEnum.created_by.ToString(), CSys_Prop_BinEnum.created_on.ToString() };
                    obj.CopyTo(l[0], exceptions);

                    // determine if prop_group is supplied
                    if (l[0].prop_group.IsEmpty())
                    {
                        l[0].prop_group = CSys_prop.PROP_GROUP_SYSTEM;
                    }
                    else
                    {
                        l[0].prop_group = l[0].prop_group.ToUpper();
                    }

                    // Updating l[0] rather than obj keeps the existing sys_prop_bin_id, so the row
                    // is changed in place.
                    rowsAffected = ad.Update(l[0]);
                }
            }
            catch (Exception e)
            {
                CLogEx.AppendError(e);
            }

			if (rowsAffected > 0)
				return 0;
			else
				return 1;
		}

        /// <summary>
        /// Saves under the given name with an empty group and zero ids, so the row lands in group
        /// SYSTEM with org_id and co_id zero, which is the row GetPropValue reads.
        /// </summary>
        public static int Save( CAdapter ad, String prop_name, byte[] prop_value )
        {
            CSys_Prop_Bin o = new CSys_Prop_Bin();
            o.prop_name = prop_name;
            o.prop_value = prop_value;

            return CSys_Prop_Bin.Save(o, ad);
        }

		public static bool CanDelete(CSys_Prop_Bin obj, CAdapter ad)
		{
			return true;
		}

		/// <summary>
		/// Hands obj to the adapter's Delete; an exception is logged and leaves rowsAffected at 0,
		/// and the count is turned into the result by CFuncResult.FromRowsAffected.
		/// </summary>
		public static int Delete(CSys_Prop_Bin obj, CAdapter ad)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj parameter cannot be null");
			}

			int rowsAffected = 0;

			try
			{
				rowsAffected = ad.Delete(obj);
			}
			catch (Exception e)
			{
				CLogEx.AppendError(e);
			}
			return CFuncResult.FromRowsAffected( rowsAffected );
		}




        /// <summary>
        /// Deletes every row matching the filters, which are built the same way as in GetSql; the
        /// name is not upper-cased here, so it has to match the stored form. Returns 0 when at
        /// least one row was removed, and 1 when none was or an error was logged.
        /// </summary>
        public static int Delete(CAdapter ad, CQueryParam param)
        {
            if (param == null)
            {
                throw new ArgumentNullException("obj parameter cannot be null");
            }

            int rowsAffected = 0;

            try
            {
                StringBuilder from = new StringBuilder(20);
                from.AppendToWhereIfNotEmpty(param.org_id, "org_id");
                from.AppendToWhereIfNotEmpty(param.co_id, "co_id");
                from.AppendToWhereIfNotEmpty(param.prop_group, "prop_group");
                from.AppendToWhereIfNotEmpty(param.prop_name, "prop_name");
                from.AppendWHERE_clause();

                CSql sql = new CSql(ad);
                sql.Sql = "delete from tb_sys_prop_bin " + from.ToString();
                rowsAffected = sql.ExecSql();
            }
            catch (Exception sqle)
            {
                CLogEx.AppendError(sqle);
            }

            if (rowsAffected > 0)
                return 0;
            else
                return 1;
        }




		/// <summary>
		/// There is no false path: the method returns true once both NotAllowEmpty calls have been
		/// made.
		/// </summary>
		public static bool Validate(CSys_Prop_Bin obj, CAdapter ad)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj parameter cannot be null");
			}

			obj.prop_group.NotAllowEmpty("prop_group cannot be blank");
			obj.prop_name.NotAllowEmpty("prop_name cannot be blank");
			

			return true;
		}


        /// <summary>
        /// Fetches one row by primary key through CQuery, with sys_prop_bin_id as the only where
        /// field.
        /// </summary>
        public static CSys_Prop_Bin GetData(CAdapter ad, Guid id)
        {
            CQuery<CSys_Prop_Bin> q = new CQuery<CSys_Prop_Bin>();

            CSys_Prop_Bin o = q.GetData(ad, delegate(CSql sql)
            {
                sql.WhereFields.Add("sys_prop_bin_id", id);
            }
            );

            return o;
        }



        /// <summary>
        /// A select of one row probes for the table; if it runs, the table exists and true is
        /// returned at once. Otherwise the table is created, followed by its primary key on
        /// sys_prop_bin_id and an index on prop_name and co_id, and a failure in any of these steps
        /// returns false.
        /// </summary>
        public static bool CreateTb_sys_prop_bin(CAdapter ad)
        {
            CSql sql = new CSql(ad);

            try
            {
                // top 1 is SQL Server syntax, as are uniqueidentifier and varbinary(max) in the
                // create statement below.
                sql.Sql = "select top 1 * from tb_sys_prop_bin";
                // The using disposes the table; the probe depends only on whether an exception is
                // thrown.
                using (DataTable t = sql.GetTable())
                {
                    return true;
                }
            }
            catch
            { 
                // ignore
            }


            try
            {
                sql.Sql = @"
create table tb_sys_prop_bin (
	sys_prop_bin_id uniqueidentifier not null
		
	, prop_group nvarchar(255)
	, prop_name nvarchar(255)		
	, prop_value varbinary(max)		
		
	, org_id bigint
	, co_id bigint
		
	, created_on datetime
	, created_by nvarchar(255)
	, modified_on datetime
	, modified_by nvarchar(255)
);";
                int i = sql.ExecSql();

                sql.Sql = "ALTER TABLE tb_sys_prop_bin ADD CONSTRAINT PK_tb_sys_prop_bin PRIMARY KEY (sys_prop_bin_id);";
                i = sql.ExecSql();

                sql.Sql = "CREATE INDEX IX_tb_sys_prop_bin_2 ON tb_sys_prop_bin (prop_name,co_id);";
                i = sql.ExecSql();

                return true;
            }
            catch
            { 
                return false;
            }
        }

		#region IRecordGuid Members

		/// <summary>
		/// Exposes the key through IRecordGuid. The attribute keeps this alias from being treated
		/// as a column, since it reads and writes the same field as sys_prop_bin_id.
		/// </summary>
		[Alnovo.DB.ThisIsNotTableField]
		public Guid _record_unique_id
		{
			get { return this._sys_prop_bin_id; }
			set { this._sys_prop_bin_id = value; }
		}

        /// <summary>
        /// Returns the value of the first row from GetDataList, or null when nothing matched or the
        /// query failed. Unlike GetPropValue, it applies no exact org_id/co_id filter and does not
        /// upper-case the name, and with no order by, the database decides which row comes first.
        /// </summary>
        public static byte[] GetValue(CAdapter ad, CQueryParam param)
        {
            List<CSys_Prop_Bin> list = CSys_Prop_Bin.GetDataList(ad, param);
            if (list.IsNotEmpty())
            {
                return list[0].prop_value;
            }
            return null;
        }

        /// <summary>
        /// Reads the row of that name, upper cased as Save stores it, with org_id and co_id zero.
        /// </summary>
        public static byte[] GetPropValue(CAdapter ad, String prop_name)
        {
            CQueryParam p = new CQueryParam();
            p.prop_name = prop_name.ToUpper();

            List<CSys_Prop_Bin> list = CSys_Prop_Bin.GetDataList(ad, p);
            if (list != null) list.RemoveAll(x => x.org_id != 0 || x.co_id != 0);
            if (list.IsNotEmpty())
            {
                return list[0].prop_value;
            }
            return null;
        }

        /// <summary>
        /// Writes the same row as the three-argument Save, with an empty group and zero ids, so
        /// group SYSTEM. Save's 0/1 result is not passed back, and exceptions are only logged.
        /// </summary>
        public static void SetPropValue(CAdapter ad, String prop_name, byte[] prop_value)
        {
            try
            {
                CSys_Prop_Bin p = new CSys_Prop_Bin();
                p.prop_name = prop_name;
                p.prop_value = prop_value;

                CSys_Prop_Bin.Save(p, ad);
            }
            catch (Exception e)
            {
                CLogEx.AppendError(e);
            }
        }

        /// <summary>
        /// Round trip through Save, GetPropValue and the filter Delete, reading and writing the
        /// image bytes with local files.
        /// </summary>
        public static void testProp()
        {
            using (CAdapter ad = new CAdapter())
            {
                // save image
                CSys_Prop_Bin p = new CSys_Prop_Bin();
                p.prop_name = "an image";
                p.prop_value = CFuncs.FileToBytes(@"d:\temp2\temp\co relocation.jpg");
                CSys_Prop_Bin.Save(p, ad);

                //retrieve
                byte[] image = CSys_Prop_Bin.GetPropValue(ad, "an image");
                CFuncs.BytesToFile(image, @"d:\temp2\temp\co relocation2.jpg");

                // delete image
                CSys_Prop_Bin.Delete(ad, new CQueryParam() { prop_name = "an image" });
            }

        }

		#endregion

        /// <summary>
        /// Builds the column map on the first call and caches it in CMetaInfoRegistry; later calls
        /// return the cached instance. Field types and lengths follow the create statement, and the
        /// standard before-insert and before-update triggers are attached from the registry.
        /// </summary>
        public DB.DataLib.CMetaInfo LoadMetaInfo()
        {
            if ( CMetaInfoRegistry.MetaInfos.Exists(typeof(CSys_Prop_Bin)) )
            {
                return CMetaInfoRegistry.MetaInfos[typeof(CSys_Prop_Bin)];
            }

            CMetaInfo m = new CMetaInfo(typeof(CSys_Prop_Bin), "tb_sys_prop_bin", new CObjectFactory<CSys_Prop_Bin>());
            m.TableAlias    = "";

            m.PrimaryKey.Add("sys_prop_bin_id");

            m.Fields.Add("sys_prop_bin_id", DbType.Guid );
            m.Fields.Add("prop_group", DbType.String, 255 );
            m.Fields.Add("prop_name", DbType.String, 255 );
            m.Fields.Add("prop_value", DbType.Binary);
            m.Fields.Add("org_id", DbType.Int64, 0,0,0);
            m.Fields.Add("co_id", DbType.Int64, 0,0,0);
            m.Fields.Add("created_on", DbType.DateTime);
            m.Fields.Add("created_by", DbType.String, 255 );
            m.Fields.Add("modified_on", DbType.DateTime);
            m.Fields.Add("modified_by", DbType.String, 255 );

            m.Triggers.Add( CMetaInfoRegistry.Triggers["__std_before_insert_trigger"] );
			m.Triggers.Add( CMetaInfoRegistry.Triggers["__std_before_update_trigger"] );
            
            Alnovo.DB.DataLib.CMetaInfoRegistry.MetaInfos.Add(m);
            return m;
        }
	}
}
