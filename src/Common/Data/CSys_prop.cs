/*
 * Stores string-valued properties in table tb_sys_prop, identified by group, upper-cased name,
 * org_id and co_id, with typed access on top. GetDataList builds the query through WhereFields and
 * defaults the group to SYSTEM. GetExactList then keeps rows whose org_id and co_id match exactly,
 * and Save, Exists and GetPropValue<T> read through it. Save inserts or updates, while
 * SetPropValue<T> and GetPropValue<T> convert values to and from text, pairing FmtToSysDate with
 * FromSysDate2 for DateTime. LoadMetaInfo registers the adapter's column map, and
 * CreateTb_sys_prop creates the table when it is missing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

using Alnovo.DB.DataLib;


namespace Alnovo.Common.Data
{
    public class CSys_prop : ILoadMetaInfo
    {
        /// <summary>
        /// Group used whenever a caller gives none, both when querying in GetDataList and when
        /// storing in Save.
        /// </summary>
        public const string PROP_GROUP_SYSTEM = "SYSTEM";
        public const string PROP_GROUP_USER = "USER";

        /// <summary>
        /// Member names double as column names: GetDataList passes them to WhereFields, and Save
        /// passes them to CopyTo as the fields to keep.
        /// </summary>
        public enum CSys_propEnum
        {
            sys_prop_id
        ,   org_id
        ,   co_id
        ,   prop_group
        ,   prop_name
        ,   prop_value
        ,   modified_on
        ,   modified_by
        ,   created_on
        ,   created_by
        ,	timestamp
        ,	row_guid
        }


        /// <summary>
        /// Filters for GetDataList and the filter Delete; ToString is written to the error log when
        /// a query fails.
        /// </summary>
        public class CQueryParam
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
        /// Each property maps to the column of the same name registered in LoadMetaInfo.
        /// </summary>
        public long sys_prop_id { get; set; }
        public long co_id { get; set; }
        public string prop_group { get; set; }
        public string prop_name { get; set; }
        public string prop_value { get; set; }
        public DateTime modified_on { get; set; }
        public string modified_by { get; set; }
        public DateTime created_on { get; set; }
        public string created_by { get; set; }
        public Guid row_guid { get; set; }
        public long org_id { get; set; }
        

        /// <summary>
        /// Built only on the first call and cached per type in CMetaInfoRegistry. sys_prop_id is
        /// the key, and field sizes follow the create statement, with created_by at 50 characters
        /// rather than 255.
        /// </summary>
        public CMetaInfo LoadMetaInfo()
        {
            if (Alnovo.DB.DataLib.CMetaInfoRegistry.MetaInfos.Exists(typeof(CSys_prop)) )
            {
                return CMetaInfoRegistry.MetaInfos[typeof(CSys_prop)];
            }

            CMetaInfo m = new CMetaInfo(typeof(CSys_prop), "tb_sys_prop", new CObjectFactory<CSys_prop>());
            m.TableAlias    = "";

            m.PrimaryKey.Add("sys_prop_id");

            m.Fields.Add("sys_prop_id", DbType.Int64, 0, 0, 0);
            m.Fields.Add("org_id", DbType.Int64, 0, 0, 0);
            m.Fields.Add("co_id", DbType.Int64, 0, 0, 0);
            m.Fields.Add("prop_group", DbType.String, 255);
            m.Fields.Add("prop_name", DbType.String, 255);
            // No length is given for prop_value, matching the NVARCHAR(MAX) column.
            m.Fields.Add("prop_value", DbType.String);
        
            m.Fields.Add("modified_on", DbType.DateTime);
            m.Fields.Add("modified_by", DbType.String, 255);
            m.Fields.Add("created_on", DbType.DateTime);
            m.Fields.Add("created_by", DbType.String, 50);
            m.Fields.Add("row_guid", DbType.Guid);

            m.Triggers.Add( CMetaInfoRegistry.Triggers["__std_before_insert_trigger"] );
            m.Triggers.Add( CMetaInfoRegistry.Triggers["__std_before_update_trigger"] );

            Alnovo.DB.DataLib.CMetaInfoRegistry.MetaInfos.Add(m);
            return m;
        }



        /// <summary>
        /// Conditions go through WhereFields on a CSql tied to o. The group falls back to SYSTEM
        /// and the name is upper-cased, so a query for "theme" with no group looks for THEME in
        /// SYSTEM; ids are added only when IsNotEmpty accepts them. A failure logs param with the
        /// exception and returns null.
        /// </summary>
        public static List<CSys_prop> GetDataList( CAdapter ad, CQueryParam param )
        {
            List<CSys_prop> list = null;
            try
            {
                CSys_prop o = new CSys_prop();

                CSql sql = new CSql();
                sql.ParentObject = o;

                // When param as a whole counts as empty, no condition is added and the whole table
                // is selected.
                if ( param.IsNotEmpty() )
                {
                    // determine the system prop group to use
                    if (param.prop_group.IsNotEmpty())
                        sql.WhereFields.Add(CSys_propEnum.prop_group.ToString(), param.prop_group);
                    else
                        sql.WhereFields.Add(CSys_propEnum.prop_group.ToString(), PROP_GROUP_SYSTEM);
                        

                    if (param.prop_name.IsNotEmpty())
                        sql.WhereFields.Add(CSys_propEnum.prop_name.ToString(), param.prop_name.ToUpper());

                    if (param.org_id.IsNotEmpty())
                        sql.WhereFields.Add(CSys_propEnum.org_id.ToString(), param.org_id);

                    if (param.co_id.IsNotEmpty())
                        sql.WhereFields.Add(CSys_propEnum.co_id.ToString(), param.co_id);
                }

                list = (List<CSys_prop>)ad.Select(o, sql);
            }
            catch (Exception e)
            {
                string nt_details = string.Empty;
                if (param.IsNotNull())
                {
                    nt_details = param.ToString();
                }
                nt_details += CLog.FmtException(e);
                CLogEx.AppendError( nt_details );
                return null;
            }
            return list;
        }



        /// <summary>
        /// Returns the rows of GetDataList whose org_id and co_id equal those of param, zero
        /// included.
        /// </summary>
        private static List<CSys_prop> GetExactList( CAdapter ad, CQueryParam param )
        {
            List<CSys_prop> list = CSys_prop.GetDataList( ad, param );
            if ( list != null )
            {
                list.RemoveAll( x => x.org_id != param.org_id || x.co_id != param.co_id );
            }
            return list;
        }



        /// <summary>
        /// Returns the first row's value from GetDataList, without the exact id filter of
        /// GetExactList, or null when nothing matched or the query failed; with no order by, the
        /// database decides which matching row comes first.
        /// </summary>
        public static string GetValue( CAdapter ad, CQueryParam param )
        { 
            List<CSys_prop> list = CSys_prop.GetDataList( ad, param );
            if ( list.IsNotEmpty() )
            {
                return list[0].prop_value;
            }
            return null;
        }




        /// <summary>
        /// this is to updae the value of the system property that belongs to system
        /// prop_group = SYSTEM
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="ad"></param>
        /// <returns></returns>
        public static int Save(CSys_prop obj, CAdapter ad)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj parameter cannot be null");
            }
 
            int rowsAffected = 0;

            try
            {
                // Example: name "currency" with no group and zero ids is matched as CURRENCY in
                // SYSTEM; with no exact row obj is inserted, otherwise the found row takes obj's
                // values and is updated.
                CSys_prop.CQueryParam p = new CSys_prop.CQueryParam();
                p.org_id = obj.org_id;
                p.co_id = obj.co_id;

                if (obj.prop_group.IsNotEmpty())
                    p.prop_group = obj.prop_group;
                else
                    p.prop_group = PROP_GROUP_SYSTEM;

                obj.prop_name = obj.prop_name.ToUpper();
                p.prop_name = obj.prop_name;

                // GetExactList makes sure a row with a different org_id or co_id is not taken as
                // this one.
                List<CSys_prop > l = CSys_prop.GetExactList(ad, p);
                if (l.IsEmpty() )
                {
                    // determine if prop_group is supplied
                    if (obj.prop_group.IsEmpty())
                    {
                        obj.prop_group = PROP_GROUP_SYSTEM;
                    }
                    else
                    {
                        obj.prop_group = obj.prop_group.ToUpper();
                    }
                    rowsAffected = ad.Insert(obj);
                }
                else
                {
                    // The found row keeps its key, creation fields and row_guid; the rest comes
                    // from obj through CopyTo.
                    String[] exceptions = { CSys_propEnum.sys_prop_id.ToString(), CSys_propEnum.created_by.ToString(), CSys_propEnum.created_on.ToString(), CSys_propEnum.row_guid.ToString() };
                    obj.CopyTo(l[0], exceptions);
                    
                    // determine if prop_group is supplied
                    if (l[0].prop_group.IsEmpty())
                    {
                        l[0].prop_group = PROP_GROUP_SYSTEM;
                    }
                    else
                    {
                        l[0].prop_group = l[0].prop_group.ToUpper();
                    }

                    rowsAffected = ad.Update(l[0]);
                }
            }
            catch (Exception sqle)
            {
                CLogEx.AppendError( sqle );
            }


            // 0 means a row was written; 1 covers both no row and a logged exception.
            if (rowsAffected > 0)
                return 0;
            else
                return 1;
        }




        /// <summary>
        /// Writes to group SYSTEM with org_id and co_id zero, the row GetPropValue&lt;T&gt; reads.
        /// </summary>
        public static int Save( CAdapter ad, String prop_name, String prop_value )
        {
            CSys_prop p1 = new CSys_prop();
            p1.prop_name = prop_name;
            p1.prop_value = prop_value;
            return Save(p1, ad);
        }





        public static bool CanDelete(CSys_prop obj, CAdapter ad)
        {
            int count = 0;
            if (count > 0)
                return false;
            return true;
        }




        /// <summary>
        /// Deletes through the adapter; returns 0 when a row was removed, and 1 when none was or an
        /// error was logged.
        /// </summary>
        public static int Delete(CSys_prop obj, CAdapter ad)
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
        /// delete all sys_prop belongs to the prop_group
        /// </summary>
        /// <param name="ad"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static int Delete(CAdapter ad, CQueryParam param)
        {
            if (param == null)
            {
                throw new ArgumentNullException("obj parameter cannot be null");
            }

            int rowsAffected = 0;

            try
            {
                // Conditions are built from whichever filters are set; unlike GetDataList, there
                // is no SYSTEM default for the group and no upper-casing of the name.
                StringBuilder from = new StringBuilder(20);
                from.AppendToWhereIfNotEmpty(param.org_id, "org_id");
                from.AppendToWhereIfNotEmpty(param.co_id, "co_id");
                from.AppendToWhereIfNotEmpty(param.prop_group, "prop_group");
                from.AppendToWhereIfNotEmpty(param.prop_name, "prop_name");
                from.AppendWHERE_clause();


                CSql sql = new CSql(ad);
                sql.Sql = "delete from tb_sys_prop " + from.ToString();
                rowsAffected = sql.ExecSql();
            }
            catch (Exception sqle)
            {
                CLogEx.AppendError( sqle );
            }

            if (rowsAffected > 0)
                return 0;
            else
                return 1;
        }



        /// <summary>
        /// There is no false path: true is returned once both NotAllowEmpty calls have been made.
        /// </summary>
        public static bool Validate(CSys_prop obj, CAdapter ad)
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
        /// Same probe-then-create pattern as the binary table: if a one-row select succeeds, the
        /// table exists. The NOT NULL columns, row_guid among them, must have values on every
        /// insert.
        /// </summary>
        public static bool CreateTb_sys_prop(CAdapter ad)
        {
            CSql sql = new CSql(ad);

            try
            {
                sql.Sql = "select top 1 * from tb_sys_prop";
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
CREATE TABLE tb_sys_prop (
	sys_prop_id BIGINT NOT NULL,
	org_id BIGINT NOT NULL,
	co_id BIGINT NOT NULL,
	prop_group NVARCHAR(255) NOT NULL,
	prop_name NVARCHAR(255) NOT NULL,
	prop_value NVARCHAR(MAX) NULL,
	modified_on DATETIME NULL,
	modified_by NVARCHAR(255) NULL,
	created_on DATETIME NULL,
	created_by NVARCHAR(50) NULL,
	row_guid UNIQUEIDENTIFIER NOT NULL
);";
                int i = sql.ExecSql();


                sql.Sql = "ALTER TABLE tb_sys_prop ADD CONSTRAINT PK_tb_sys_prop PRIMARY KEY (sys_prop_id);";
                i = sql.ExecSql();


                sql.Sql = "CREATE INDEX IX_tb_sys_prop_2 ON tb_sys_prop (co_id,prop_name);";
                i = sql.ExecSql();

                return true;
            }
            catch
            { 
                return false;
            }
        }





        /// <summary>
        /// this function will convert the value to the required data type.
        /// e.g. DateTime 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ad"></param>
        /// <param name="prop_name"></param>
        /// <param name="default_prop_value"></param>
        /// <returns></returns>
        public static T GetPropValue<T>(CAdapter ad, String prop_name, T default_prop_value)
        {
            try
            {
                // Only the name is set, so GetDataList adds the SYSTEM group and GetExactList
                // keeps rows with org_id and co_id zero. Example: GetPropValue(ad, "page_size",
                // 20) reads PAGE_SIZE; a stored "50" becomes 50, and a missing row or empty value
                // gives 20.
                CQueryParam p = new CQueryParam();
                p.prop_name = prop_name;

                List<CSys_prop> l = CSys_prop.GetExactList(ad, p);
                string value = l.IsNotEmpty() ? l[0].prop_value : null;
                if (value.IsEmpty())
                {
                    return default_prop_value;
                }

                if (typeof(T) == typeof(DateTime))
                {
                    // The cast goes through object because a DateTime cannot be cast directly to
                    // an unconstrained T.
                    return (T)(object)value.FromSysDate2();
                }

                return (T)CFuncs.ToSafeValue(typeof(T), value);
            }
            catch (Exception e)
            {
                // Any failure, in the query or in the conversion, is logged with the name and
                // falls back to the default.
                string nt_details = prop_name.ToStr() + " => error: " + e.Message;
                CLogEx.AppendError( nt_details );
                return default_prop_value; // use the default.
            }
        }



        /// <summary>
        /// this function will convert object to String.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ad"></param>
        /// <param name="prop_name"></param>
        /// <param name="default_prop_value"></param>
        /// <param name="prop_value"></param>
        public static void SetPropValue<T>(CAdapter ad, String prop_name, T default_prop_value, object prop_value)
        {
            // An empty prop_value is replaced by the default, so the default is what gets stored.
            if (prop_value.IsEmpty())
            {
                prop_value = default_prop_value;
            }

            if (typeof(T) == typeof(DateTime))
            {
                // DateTime values are written with FmtToSysDate, the format that FromSysDate2 in
                // GetPropValue<T> reads back.
                prop_value = prop_value.ToDate().FmtToSysDate();
            }

            try
            {
                // Saved with no group and zero ids, so the row lands in SYSTEM, where
                // GetPropValue<T> looks. Save's result is dropped and exceptions are only logged.
                CSys_prop p1 = new CSys_prop();
                p1.prop_name = prop_name;
                p1.prop_value = prop_value.ToStr();

                CSys_prop.Save(p1, ad);
            }
            catch (Exception e)
            {
                CLogEx.AppendError(e);
            }
        }





        /// <summary>
        /// Uses the same key as Save, including upper-casing obj.prop_name in place, so the
        /// caller's object is changed; returns true when a row with exactly these ids, group and
        /// name exists.
        /// </summary>
        public static bool Exists(CAdapter ad, CSys_prop obj)
        {
            CSys_prop.CQueryParam p = new CSys_prop.CQueryParam();
            p.org_id = obj.org_id;
            p.co_id = obj.co_id;

            if (obj.prop_group.IsNotEmpty())
            {
                p.prop_group = obj.prop_group;
            }
            else
            {
                p.prop_group = PROP_GROUP_SYSTEM;
            }
            
            obj.prop_name = obj.prop_name.ToUpper();
            p.prop_name = obj.prop_name;

            List<CSys_prop> l = CSys_prop.GetExactList(ad, p);

            return l.IsNotEmpty();
        }
    }
}
