/*
 * Reads database metadata (object lists, column lists, schemas, indexes and index columns) from an
 * open connection and reshapes it into DataTable or DataView results. Each lookup picks its
 * strategy from the connection's runtime type: OleDb schema rowsets, ODBC or SqlClient GetSchema,
 * information_schema queries for SQL Server CE, or a GetSchema method found by reflection for any
 * other provider. Column lists are normalized into the shape built by GetTableDefintionStructure,
 * with FmtDataType and the type-translation helpers turning provider type details into text such
 * as "nvarchar(50)". Such tables can be passed to GenCreateTableSql to produce a CREATE TABLE
 * script, optionally using Access type names from a static lookup that is filled on first use.
 * Most metadata lookups catch every exception and return null, so callers must check for null.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Reflection;
using System.Collections.Specialized;
using System.Data.OleDb;
using Alnovo.Common;
namespace Alnovo.DB
{
	/// <summary>
	/// Frequently used database query functions writen as static methods.
	/// </summary>
	public sealed class CDbSchema
	{
		///<summary>
		///Const values for supported data provider
		///</summary>
		public static class CDataProviderConst
		{
			///<summary>Namespace for Microsoft SQL provider</summary>
			public const string mssql ="System.Data.SqlClient.SqlConnection" ;
			///<summary>Namespace for Microsoft Access provider</summary>
			public const string ado   ="System.Data.OleDb.OleDbConnection" ;
			///<summary>Namespace for ODBC provider</summary>
			public const string odbc  ="System.Data.Odbc.OdbcConnection" ;
			///<summary>Namespace for Firebird provider</summary>
			public const string firebird  ="FirebirdSql.Data.Firebird.FbConnection" ;
		}

		/// <summary>
		/// Constant values of column name in a schema system_data.datatable. 
		/// </summary>
		public static class CSchemaConst
		{
			/// <summary>
			/// Length of column
			/// </summary>
			public const string character_maximum_length    = "character_maximum_length";
			/// <summary>
			/// Column name
			/// </summary>
			public const string column_name          = "column_name";
			/// <summary>
			/// Data type of column
			/// </summary>
			public const string data_type            = "data_type";
			/// <summary>
			/// Is null or not
			/// </summary>
			public const string is_nullable          = "is_nullable";
			/// <summary>
			/// Column keys for numeric precision, numeric scale and the default expression,
			/// matching the lowercase names read from SqlClient column schema rows in GetFldList.
			/// </summary>
			public const string numeric_precision    = "numeric_precision";
			public const string numeric_scale        = "numeric_scale";
			public const string column_default       = "column_default";
			/// <summary>
			/// Keys of the object list. GetObjListDefintionStructure upper-cases these when it
			/// creates its columns, and rows are still written with the lowercase keys.
			/// </summary>
			public const string table_type           = "table_type";
			public const string table_name           = "table_name";
			public const string table_schema         = "table_schema";
			public const string table_catalog        = "table_catalog";
			public const string schema_name          = "schema_name";

			/// <summary>
			/// Keys used for index results; is_included_column is the flag GetIndex tests to split
			/// key columns from INCLUDE columns.
			/// </summary>
			public const string index_name           = "index_name";
			public const string index_keys           = "index_keys";
			public const string index_description    = "index_description";
			/// <summary>
			/// The value is "is_pk", the same column name that GetTableDefintionStructure and
			/// GetIndexDefintionStructure add.
			/// </summary>
			public const string is_primary_key       = "is_pk";
			public const string is_included_column   = "is_included_column";

			/// <summary>
			/// These names match the columns of the sp_help constraint result set that GetFldList
			/// searches for primary-key information.
			/// </summary>
			public const string constraint_type      = "constraint_type";
			public const string constraint_name      = "constraint_name";
			public const string constraint_keys      = "constraint_keys";
		}

		/// <summary>
		/// Lookup of SQL data types translated to Access data types.
		/// </summary>
		public static System.Collections.Specialized.NameValueCollection _access_sql_data_type_dictionary = null;

		#region public function

		/// <summary>
		/// Get all tables & views in a database. The
		/// returned DataView object will be sorted by
		/// table_type and table_name.
		/// </summary>
		/// <param name="cn">SqlConnection type database connection object.</param>
		/// <returns>The DataView object.</returns>
		public static DataView GetObjList(DbConnection cn)
		{
			// An empty type means no type filter. The IDbConnection overload turns the empty
			// string into null.
			return GetObjList((IDbConnection)cn, string.Empty);
		}

		/// <summary>
		/// Get all tables & views in a database. The
		/// returned DataView object will be sorted by
		/// table_type and table_name.
		/// </summary>
		/// <param name="cn">SqlConnection type database connection object.</param>
		/// <returns>The DataView object.</returns>
		public static DataView GetObjList(IDbConnection cn)
		{
			// Delegates with no type filter.
			return GetObjList(cn, string.Empty);
		}


		/// <summary>
		/// Get all tables & views in a database. The
		/// returned DataView object will be sorted by
		/// table_type and table_name.
		/// </summary>
		/// <param name="cn">SqlConnection type database connection object.</param>
		/// <param name="sObj_type">Only return for this object type</param>
		/// <returns>The DataView object.</returns>
		public static DataView GetObjList(DbConnection cn, string sObj_type)
		{
			// The cast makes the call bind to the IDbConnection overload. Without it the call
			// would bind back to this same method and recurse.
			return GetObjList((IDbConnection)cn, sObj_type);
		}

		/// <summary>
		/// Get all tables & views in a database. The
		/// returned DataView object will be sorted by
		/// table_type and table_name.
		/// </summary>
		/// <param name="cn">SqlConnection type database connection object.</param>
		/// <param name="sObj_type">Only return for this object type</param>
		/// <returns>The DataView object.</returns>
		public static DataView GetObjList(IDbConnection cn, string sObj_type)
		{
			// Any exception, including one from a null connection or a provider rejecting a
			// restriction, is caught at the end and turns into a null result.
			try
			{
				DataView tb_object_list = null;
				DataTable tb_data = null;
				string sCatalog = null;
				// The connection's current database becomes the catalog restriction. An empty name
				// leaves it null, so no catalog filter is applied.
				if(CFuncs.IsEmpty(cn.Database)==false)
				{
					sCatalog = cn.Database;
				}
				// A null restriction slot means no filter, so an empty type string is mapped to
				// null to return objects of every type.
				if(sObj_type == string.Empty)
					sObj_type = null;
				// Known providers are tested by type first. Only a connection that matches none of
				// them reaches the reflection fallback at the end.
				if(cn is OleDbConnection)
				{
					// OleDb Tables restrictions are catalog, schema, table name and type. The
					// object type is passed in the type slot, as it is for SqlClient below.
					object [] arrRestrictions = new object [4]{sCatalog,null,null,sObj_type};
					tb_data = ((OleDbConnection)cn).GetOleDbSchemaTable(OleDbSchemaGuid.Tables, arrRestrictions);
				}
				else if(cn is System.Data.Odbc.OdbcConnection)
				{
					// The ODBC path passes no restrictions, so the catalog and type filter are
					// ignored and the provider's raw Tables rows are returned.
					tb_data=((System.Data.Odbc.OdbcConnection)cn).GetSchema("Tables");
				}
				else if(cn is SqlConnection)
				{
					// The four SqlClient Tables restrictions are catalog, owner (schema), table
					// name and table type.
					string [] arrRestrictions = new string [4]{sCatalog,null,null,sObj_type};
					tb_data = ((SqlConnection)cn).GetSchema("Tables",arrRestrictions);
					// Stored procedures are read with the same restriction array and added to the
					// same table. This lets one list show procedures next to tables and views.
					DataTable tb_procs = ((SqlConnection)cn).GetSchema(SqlClientMetaDataCollectionNames.Procedures,arrRestrictions);
					if(null!=tb_procs && tb_procs.Rows.Count>0)
					{
						foreach(System.Data.DataRow dr_proc in tb_procs.Rows)
						{
							// skip the sys's stored procedures
							if(CFuncs.ToStr(dr_proc["specific_name"]).ToLower().StartsWith("dt_"))
								continue;
							// Procedure columns are mapped onto the table-list columns.
							// routine_type fills table_type, so procedures sort into their own
							// group by that value.
							System.Data.DataRow dr = tb_data.NewRow();
							dr["table_catalog"]  = dr_proc["specific_catalog"];
							dr["table_schema"]   = dr_proc["specific_schema"];
							dr["table_name"]     = dr_proc["routine_name"];
							dr["table_type"]     = dr_proc["routine_type"];
							tb_data.Rows.Add(dr); 
						} 
					}	
					
				}
				else if(cn.GetType().ToString()=="System.Data.SqlServerCe.SqlCeConnection")
				{
					// Only name and type are read. Catalog and schema are filled with empty
					// strings below.
					string sSql = "select table_name, table_type from information_schema.tables order by table_name";
					DataTable dt = CDbFuncs.GetTable(cn, sSql);
					// This table's columns are upper-case. Writing "table_name" still works
					// because DataColumnCollection falls back to a case-insensitive match when no
					// exact one exists.
					tb_data = GetObjListDefintionStructure();
					foreach(DataRow dr in dt.Rows)
					{
						DataRow drNew = tb_data.NewRow();
						drNew["table_catalog"] = string.Empty;
						drNew["table_schema"]  = string.Empty;
						drNew["table_name"] = dr["table_name"];
						drNew["table_type"] = dr["table_type"];
						tb_data.Rows.Add(drNew);
					}
				}
				else
				{
					// Fallback for other providers: scan the public methods for a GetSchema that
					// takes one argument, and call it with the collection name "tables".
					MethodInfo [] arrMI = cn.GetType().GetMethods();
					foreach(MethodInfo mi in arrMI)
					{
						if(CFuncs.IsEqual(mi.Name, "GetSchema"))
						{
							// Only the one-parameter overload is used. The loop stops at the first
							// one that returns a table.
							if(mi.GetParameters().Length==1)
							{
								object [] vals = new object [1]{"tables"};   // the schema for sqlite is "tables"
								object return_value = mi.Invoke(cn, vals);
								if(return_value != null)
								{
									tb_data  = (DataTable)return_value;
									// Some providers' Tables rows have no table_type. The column
									// is added and set to "TABLE" because the view built at the
									// end sorts on table_type, and that sort would fail without
									// the column.
									if(CFuncsExtension.IsFalse(CDbFuncs.IsFieldExist(tb_data, "table_type")))
									{
										tb_data.Columns.Add("table_type", typeof(string));
										foreach(DataRow dr in tb_data.Rows)
											dr["table_type"] = "TABLE";
									}
									// Views are fetched by a second call. Any failure here is
									// logged and swallowed, so the table rows found so far are
									// still returned.
									try
									{
										/*
										  added for FireBird provider which seperates 
										  views from tables when call cn.GetSchema();
										  the metadatacollectionname "views" is supported by 
										  FirebirdSql.Data.Firebird.FbConnection.
										*/
										DataRow dr, drNew;
										object [] vals_views = new object [1]{"views"};
										return_value = mi.Invoke(cn, vals_views);
										DataTable tb_views = return_value as DataTable;
										// If the provider returns no DataTable for "views",
										// reading Rows.Count throws. The catch below logs that
										// exception.
										for(int i = 0; i < tb_views.Rows.Count; i++)
										{
											dr = tb_views.Rows[i];
											drNew = tb_data.NewRow();
											drNew["table_name"] = dr["table_name"];

											// Each copy is guarded on both sides because the
											// target's columns come from the provider's Tables
											// collection and the source's from its Views
											// collection. Either side may lack a field.
											if(CDbFuncs.IsFieldExist(drNew, "table_catalog")
												&& CDbFuncs.IsFieldExist(dr, "table_catalog"))
											{
												drNew["table_catalog"] = dr["table_catalog"];
											}
											if(CDbFuncs.IsFieldExist(drNew, "table_schema")
												&& CDbFuncs.IsFieldExist(dr, "table_schema"))
											{
												drNew["table_schema"] = dr["table_schema"];
											}
											if(CDbFuncs.IsFieldExist(drNew, "table_definition")
												&& CDbFuncs.IsFieldExist(dr, "view_definition"))
											{
												drNew["table_definition"] = dr["view_definition"];
											}
											// table_id and table_rootpage are filled with 0 where
											// the Tables result has them, giving view rows a value
											// in those columns.
											if(CDbFuncs.IsFieldExist(drNew, "table_id"))
												drNew["table_id"] = 0;
											if(CDbFuncs.IsFieldExist(drNew, "table_rootpage"))
												drNew["table_rootpage"] = 0;

											drNew["table_type"] = "VIEW";
											tb_data.Rows.Add(drNew);
										}
									}
									catch(Exception ex)
									{
										CLogEx.AppendError(ex);
									}

									// Stops after the first one-parameter GetSchema that returned
									// a table. An overload returning null lets the scan continue.
									break;
								}
							}
						}
					}
				}
				// If no branch produced a table, the method returns null rather than an empty
				// view.
				if(tb_data != null)
				{
					tb_object_list           = new DataView(tb_data);
					// Rows are grouped by type and then by name. For example, every "BASE TABLE"
					// row sorts ahead of every "VIEW" row.
					tb_object_list.Sort      = "table_type, table_name";
				}
				return tb_object_list; 
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Get the field/column list of a table/view.
		/// </summary>
		/// <param name="cn">SqlConnection type database connection object.</param>
		/// <param name="obj_name">Table or view name</param>
		/// <returns>The DataTable object contains the field list.</returns>
		public static DataTable GetFldList(DbConnection cn, string obj_name)
		{
			// A null schema means no schema restriction.
			return GetFldList(cn, obj_name, null);
		}

		/// <summary>
		/// Get the field/column list of a table/view.
		/// </summary>
		/// <param name="cn">SqlConnection type database connection object.</param>
		/// <param name="obj_name">Table or view name</param>
		/// <param name="schema_name">Name of schema. (DBO, ...)</param>
		/// <returns>The DataTable object contains the field list.</returns>
		public static DataTable GetFldList(DbConnection cn, string obj_name, string schema_name)
		{
			// The cast selects the IDbConnection overload; without it this call would resolve to
			// itself.
			return GetFldList((IDbConnection)cn,obj_name,schema_name);
		}

		/// <summary>
		/// Get the field/column list of a table/view.
		/// </summary>
		/// <param name="cn">SqlConnection type database connection object.</param>
		/// <param name="obj_name">Table or view name</param>
		/// <param name="schema_name">Name of schema. (DBO, ...)</param>
		/// <returns>The DataTable object contains the field list.</returns>
		public static DataTable GetFldList(IDbConnection cn, string obj_name, string schema_name)
		{
			string pk_name=string.Empty;
			// The primary-key constraint name is collected into a local and discarded.
			return GetFldList(cn,obj_name,schema_name, ref pk_name);
		}

		/// <summary>
		/// Get the field/column list of a table/view.
		/// </summary>
		/// <param name="cn">SqlConnection type database connection object.</param>
		/// <param name="obj_name">Table or view name</param>
		/// <param name="schema_name">Name of schema. (DBO, ...)</param>
		/// <param name="pk_idx_name">The constraint name of primary key</param>
		/// <returns>The DataTable object contains the field list.</returns>
		public static DataTable GetFldList(IDbConnection cn, string obj_name, string schema_name, ref string pk_idx_name)
		{
			// Any exception makes the method return null instead of a partial column list.
			try
			{
				DataTable tb_columns = null;
				string sCatalog=null;
				if(CFuncs.IsEmpty(cn.Database)==false)
				{
					sCatalog = cn.Database;
				}
				if(cn is OleDbConnection)
				{
					// An empty schema is turned into null so that it does not restrict the OleDb
					// lookup.
					if(CFuncs.IsEmpty(schema_name))
						schema_name = null;
					// OleDb Columns restrictions are catalog, schema, table name and column name.
					// The last slot is null to return every column.
					object [] arrRestrictions = new object [4]{sCatalog,schema_name, obj_name, null};
					DataTable tb_schema = ((OleDbConnection)cn).GetOleDbSchemaTable(OleDbSchemaGuid.Columns, arrRestrictions);
					if(tb_schema != null)
					{
						tb_columns = GetTableDefintionStructure(); 
						DataRow drSource, drNew;
						int len;
						string data_type;
						for(int i = 0; i < tb_schema.Rows.Count; i++)
						{
							drSource = tb_schema.Rows[i];
							drNew = tb_columns.NewRow();
							drNew["column_name"] = drSource["column_name"];
							len = CFuncs.ToInt(drSource["character_maximum_length"]);
							// The OleDb data_type field holds a numeric OleDbType code. It is cast
							// to the enum and translated to a type name, and the length lets a
							// character type with length 0 become "memo".
							OleDbType oledb_type = (OleDbType)CFuncs.ToInt(drSource["data_type"]);
							data_type = TranslateOleDbTypeToDbType(oledb_type, len);

							// Precision and scale are passed as 0. For example, VarWChar with
							// length 50 gives "varchar", which is then formatted as "varchar(50)".
							data_type = FmtDataType(data_type, len, 0, 0);
							drNew["data_type"] = data_type;
							// The OleDb path fills only name, type and nullability. is_pk and
							// column_default stay DBNull.
							drNew["is_nullable"] = CFuncs.ToBool(drSource["is_nullable"]);
							tb_columns.Rows.Add(drNew);
						}
					}
				}
				else if(cn is System.Data.Odbc.OdbcConnection)
				{
					// The ODBC path returns the provider's raw Columns table, not the normalized
					// shape. The schema argument is not used here.
					string [] arrRestrictions = new string [4]{sCatalog,null, obj_name, null};
					tb_columns=((System.Data.Odbc.OdbcConnection)cn).GetSchema("Columns",arrRestrictions);
				}
				else if(cn is SqlConnection)
				{
					// SqlClient Columns restrictions are catalog, owner, table name and column
					// name.
					string [] arrRestrictions = new string [4]{sCatalog,schema_name, obj_name, null};
					DataTable tb_schema = ((SqlConnection)cn).GetSchema("Columns",arrRestrictions);
					DataView dv_columns = new DataView(tb_schema);
					// Sorting by ordinal_position keeps the columns in table-definition order,
					// whatever order the provider returned.
					dv_columns.Sort = "ordinal_position";
					tb_columns = GetTableDefintionStructure(); 
					DataRow dr;
					DataRowView drv;
					string data_type;
					int len, prec, scale;
					for(int i = 0; i < dv_columns.Count; i++)
					{
						drv = dv_columns[i];
						// For example, nvarchar with a length of -1 (SqlClient's value for max)
						// gives "nvarchar(max)", and decimal with 18 and 2 gives "decimal(18,2)".
						len = CFuncs.ToInt(drv["character_maximum_length"]);
						prec= CFuncs.ToInt(drv["numeric_precision"]);
						scale=CFuncs.ToInt(drv["numeric_scale"]);
						data_type = FmtDataType(CFuncs.ToStr(drv["data_type"]),
							len, prec, scale); 
						dr = tb_columns.NewRow();
						dr["column_name"] = drv["column_name"];
						dr["data_type"]   = data_type;
						dr["is_nullable"] = CFuncs.ToBool(drv["is_nullable"]);
						// The default expression is stored as text, so a column with no default
						// gets whatever ToStr returns for DBNull.
						dr["column_default"] = CFuncs.ToStr(drv["column_default"]);
						tb_columns.Rows.Add(dr);
					}

					// index keys are not supplied by cn.GetSchema(), 
					// so we use sp_help to obtain more info
					string sCmd = "exec sp_help " + CDbFuncs.SqlStr(obj_name);
					DataSet tb_sp_result;
					using(IDbCommand cmd = cn.CreateCommand())
					{
						cmd.CommandText = sCmd;
						cmd.CommandType = CommandType.Text;
						tb_sp_result = new DataSet();
						CDbFuncs.FillTable(cmd, tb_sp_result);
					}
					// Primary-key marking runs only when sp_help returned more than five result
					// sets. Otherwise every is_pk value stays DBNull and pk_idx_name is left
					// unchanged.
					if(null!=tb_sp_result && tb_sp_result.Tables.Count>5)
					{
						bool bIsPK =false;
						DataTable tb_index = null;
						DataRow dr_index;
						// find the result table with the constraint info
						for(int i = 0; i < tb_sp_result.Tables.Count; i++)
						{
							// The search stops at the first result set whose first row has a
							// constraint_keys field. If none has one, bIsPK stays false and
							// nothing is marked.
							tb_index = tb_sp_result.Tables[i];
							if(tb_index!=null && tb_index.Rows.Count>0)
							{
								dr_index = tb_index.Rows[0];
								if(CDbFuncs.IsFieldExist(dr_index,"constraint_keys"))
								{
									bIsPK= true;
									break;
								}
							}
						}
						if(bIsPK && tb_index!=null && tb_index.Rows.Count>0)
						{
							// mark primary key columns
							for(int i = 0; i < tb_index.Rows.Count; i++)
							{
								dr_index = tb_index.Rows[i];
								// Only rows whose constraint_type contains "primary key" in any
								// letter case are used. If several match, pk_idx_name ends with
								// the last one's name.
								if(CFuncs.ToStr(dr_index["constraint_type"]).ToLower().IndexOf("primary key")>=0)
								{
									pk_idx_name=CFuncs.ToStr(dr_index["constraint_name"]);
									// constraint_keys is a comma-separated list. For example,
									// "OrderId, LineNo" is split and trimmed into "OrderId" and
									// "LineNo", and each name is looked up in the column list.
									string[] keys = CFuncs.ToStr(dr_index["constraint_keys"]).Split(',');
									for(int j = 0 ; j < keys.Length; j++)
									{
										DataRow [] rows = tb_columns.Select("column_name="+CDbFuncs.SqlStr(keys[j].Trim()));
										if(rows==null||rows.Length==0)
											continue;
										// Key names with no matching column are skipped. Only the
										// first matching row is marked.
										rows[0]["is_pk"]= true;
									}		
								}
							}
						}
					}	
				}
				else 
				{
					// Fallback for other providers: the method first queries
					// information_schema.columns, and if that throws it probes the object with a
					// SELECT.
					string sSql;	
					DataRow dr;
					// get column list
					IDbCommand cmd = cn.CreateCommand();
					try
					{
					cmd.CommandType = CommandType.Text;
					DataTable tb_schema = new DataTable();					
					// Only the table name filters this query. Columns of same-named tables in
					// other schemas are returned together.
					sSql = string.Format(@"
select 
	table_name, column_name, ordinal_position, is_nullable, data_type, character_maximum_length, numeric_precision, numeric_scale 
from information_schema.columns
where table_name = {0}
", CDbFuncs.SqlStr(obj_name));
							
					cmd.CommandText = sSql;
					// The empty catch means any failure of the information_schema query or its
					// processing moves on to the SELECT probe below.
					try
					{
						DataTable tb;						
						CDbFuncs.FillTable(cmd, tb_schema, -1, out tb, true);
						DataView dv_columns = new DataView(tb_schema);	
						dv_columns.Sort = "ordinal_position";

						tb_columns = GetTableDefintionStructure(); 
						DataRowView drv;
						string data_type;
						int len, prec, scale;
						for(int i = 0; i < dv_columns.Count; i++)
						{
							drv = dv_columns[i];
							len = CFuncs.ToInt(drv["character_maximum_length"]);
							prec= CFuncs.ToInt(drv["numeric_precision"]);
							scale=CFuncs.ToInt(drv["numeric_scale"]);
							data_type = FmtDataType(CFuncs.ToStr(drv["data_type"]),
								len, prec, scale);

							dr = tb_columns.NewRow();
							dr["column_name"] = drv["column_name"];
							dr["data_type"]   = data_type;
							dr["is_nullable"] = CFuncs.ToBool(drv["is_nullable"]);
							tb_columns.Rows.Add(dr);
						}
						// A successful query returns here even when it found no rows, so an empty
						// list is returned and the probe is not run.
						return tb_columns;
					}
					catch {}

					// The object name is inserted as given, so any quoting it needs must already
					// be part of obj_name.
					sSql = "SELECT * FROM " + obj_name;
					cmd.CommandText = sSql;

					// get column list
					DataTable dt_columns = tb_schema;
					CDbFuncs.FillTable(cmd, dt_columns, 0);
					
					tb_columns = GetTableDefintionStructure(); 
					for(int i = 0; i < dt_columns.Columns.Count; i++)
					{
						dr = tb_columns.NewRow();
						dr["column_name"]  = dt_columns.Columns[i].ColumnName.ToString();
						// Without catalog details, the type comes from the column's .NET type
						// through ComposeDataType, and nullability comes from AllowDBNull.
						dr["data_type"]    = ComposeDataType(cn, dt_columns.Columns[i]);
						dr["is_nullable"]  = dt_columns.Columns[i].AllowDBNull;
						tb_columns.Rows.Add(dr);
					}
					}
					finally
					{
						if(cmd!=null)
							cmd.Dispose();
					}
					
				}
				return tb_columns;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Get the schema list of a datase.
		/// </summary>
		/// <param name="cn">SqlConnection type database connection object.</param>
		/// <returns>The DataTable object contains the schema list.</returns>
		public static DataTable GetSchema(DbConnection cn)
		{
			return GetSchema((IDbConnection)cn);
		}

		/// <summary>
		/// Get the schema list of a datase.
		/// </summary>
		/// <param name="cn">SqlConnection type database connection object.</param>
		/// <returns>The DataTable object contains the schema list.</returns>
		public static DataTable GetSchema(IDbConnection cn)
		{
			// Any exception results in null.
			try
			{
				DataTable tb_schemata = null;
				if(cn is OleDbConnection)
				{
					// OleDb's Schemata rowset is read without restrictions, so every schema the
					// provider reports is returned.
					tb_schemata = ((OleDbConnection)cn).GetOleDbSchemaTable(OleDbSchemaGuid.Schemata,null);	
				}
				else if(cn is SqlConnection)
				{
					// SqlClient is not queried. The result is a single fixed "dbo" row.
					tb_schemata = new DataTable();
					tb_schemata.Columns.Add("schema_name");
					DataRow dr = tb_schemata.NewRow();
					dr["schema_name"] = "dbo";
					tb_schemata.Rows.Add(dr);
				}
				else 
				{
					// Other providers also get exactly one row, with an empty schema name, so
					// callers always have one entry to use.
					tb_schemata = new DataTable();
					tb_schemata.Columns.Add("schema_name");
					DataRow dr = tb_schemata.NewRow();
					dr["schema_name"] = string.Empty;
					tb_schemata.Rows.Add(dr);
				}
				return tb_schemata;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Get the Index list of a table.
		/// </summary>
		/// <param name="cn">SqlConnection type database connection object.</param>
		/// <param name="obj_name">Table or view name</param>
		/// <returns>The DataTable object contains the Index list.</returns>
		public static DataTable GetIndex(DbConnection cn, string obj_name)
		{
			return GetIndex((IDbConnection)cn, obj_name);
		}

		/// <summary>
		/// Get the Index list of a table.
		/// </summary>
		/// <param name="cn">SqlConnection type database connection object.</param>
		/// <param name="obj_name">Table or view name</param>
		/// <returns>The DataTable object contains the Index list.</returns>
		public static DataTable GetIndex(IDbConnection cn, string obj_name)
		{
			// Passing true makes the SqlClient path fill a column_name list for each index.
			return GetIndex(cn, obj_name,true);
		}
		/// <summary>
		/// Get the Index list of a table.
		/// </summary>
		/// <param name="cn">SqlConnection type database connection object.</param>
		/// <param name="obj_name">Table or view name</param>
		/// <param name="bShow_index_column">true or false</param>
		/// <returns>The DataTable object contains the Index list.</returns>
		public static DataTable GetIndex(IDbConnection cn, string obj_name, bool bShow_index_column)
		{
			// The schema is never set, so no schema restriction is applied in any branch.
			string schema_name = null;
			string sCatalog=null;
			// This lookup runs outside the try block, so a null connection throws to the caller
			// instead of returning null.
			if(CFuncs.IsEmpty(cn.Database)==false)
			{
				sCatalog = cn.Database;
			}
			try
			{
				DataTable tb_index_info = null;
				if(cn is OleDbConnection)
				{
					// OleDb Indexes restrictions are catalog, schema, index name, type and table
					// name. The table name therefore goes in the fifth slot.
					object [] arrRestrictions = new object [5]{sCatalog, schema_name,null,null,obj_name};
					tb_index_info = ((OleDbConnection)cn).GetOleDbSchemaTable(OleDbSchemaGuid.Indexes,arrRestrictions);
				}
				else if(cn is System.Data.Odbc.OdbcConnection)
				{
					// ODBC returns the raw Indexes rows, without the column_name list that the
					// other paths add.
					string [] arrRestrictions = new string [4]{sCatalog,null, obj_name, null};
					tb_index_info=((System.Data.Odbc.OdbcConnection)cn).GetSchema("Indexes",arrRestrictions);
				}
				else if(cn is SqlConnection)
				{
					string [] arrRestrictions = new string [4]{sCatalog,schema_name, obj_name, null};
					// SqlClient Indexes restrictions are catalog, owner, table name and index
					// name.
					tb_index_info=((SqlConnection)cn).GetSchema("Indexes",arrRestrictions);
					// get index column name
					if(tb_index_info!=null &bShow_index_column)
					{
						tb_index_info.Columns.Add("column_name", typeof(string));
						string sValue;
						DataTable tb_index_column;					
						DataRow dr;
						for(int i = 0; i < tb_index_info.Rows.Count; i++)
						{
							dr = tb_index_info.Rows[i];
							tb_index_column = GetIndexColumn(cn, obj_name, CFuncs.ToStr(dr["index_name"]));
							if(tb_index_column!=null)
							{
								sValue = string.Empty;
								string include_column_value = string.Empty;
								for(int j = 0; j < tb_index_column.Rows.Count; j++)
								{
									/*
									   added for SQL Server 2005
									   there is new feature in 2005, "include column"
									   we must take "include column" bool field into result
									*/
									if(CDbFuncs.IsFieldExist(tb_index_column.Rows[0],CSchemaConst.is_included_column))
									{
										if(CFuncs.ToBool(tb_index_column.Rows[j][CSchemaConst.is_included_column]))
										{
											if(include_column_value.Length>0)
												include_column_value+=",";
											include_column_value+=CFuncs.ToStr(tb_index_column.Rows[j]["column_name"]);
										}
										else
										{
											if(sValue.Length>0)
												sValue +=  ",";
											sValue+=CFuncs.ToStr(tb_index_column.Rows[j]["column_name"]);
										}
									}
									else
									{
										// On the fallback path a comma comes before every column
										// after the first.
										if(j>0)
										sValue +=  ",";
										sValue+=CFuncs.ToStr(tb_index_column.Rows[j]["column_name"]);
									}
								}
								if(!CFuncs.IsEmpty(include_column_value))
								{
									// For example, key columns "a,b" with included column "c" give
									// "(a,b) INCLUDE (c)". Without included columns the result is
									// "(a,b)".
									sValue="("+sValue+") INCLUDE ("+include_column_value+")";
								}
								else
									sValue="("+sValue+")";//for sql server
								tb_index_info.Rows[i]["column_name"]= sValue;
							}
						}
					}
				}
				else if(cn.GetType().ToString()=="System.Data.SqlServerCe.SqlCeConnection")
				{
					// Ordering by index name and then position keeps each index's columns
					// together, which the grouping loop below depends on.
					string sSql = string.Format(@"
select 
	index_name, primary_key, column_name, ordinal_position
from 
    information_schema.indexes

where
    table_name = {0}

order by 
	index_name,
	ordinal_position
", CDbFuncs.SqlStr(obj_name));

					DataTable tb_data = CDbFuncs.GetTable(cn, sSql);
					tb_index_info = GetIndexDefintionStructure();
					DataRow dr_target = null;
					string sIndex_name = string.Empty;
					bool bIsAdd = false;
					string sKey_column = string.Empty;
					foreach(DataRow dr in tb_data.Rows)
					{
						// A new index name closes the previous list with ")" and starts a new row.
						// For example, rows (IX1,a), (IX1,b), (PK1,id) give IX1 "(a,b)" and PK1
						// "(id)".
						if(sIndex_name != CFuncs.ToStr(dr["index_name"]))
						{
							if(sKey_column.Length>0)
							{
								dr_target["column_name"] = sKey_column + ")";
							}

							sIndex_name = CFuncs.ToStr(dr["index_name"]);
							dr_target = tb_index_info.NewRow();
							dr_target["index_name"] = sIndex_name;
							// is_pk is taken from the first row of each index group.
							dr_target["is_pk"]      = CFuncs.ToBool(dr["primary_key"]);
							sKey_column = string.Empty;
							bIsAdd = true;
						}
						if(sKey_column.Length>0)
						{
							sKey_column += ",";
						}
						else
						{
							// The first column of a group opens the list with "(" instead of a
							// comma.
							sKey_column = "(";
						}
						sKey_column += CFuncs.ToStr(dr["column_name"]);
						
						// Each row is added once, right after its first column. Later column_name
						// updates change the row that is already in the table.
						if(bIsAdd)
						{
							tb_index_info.Rows.Add(dr_target);
							bIsAdd = false;
						}
					}
					// Closes the last group, which the loop never reaches a name change for. An
					// empty result leaves sKey_column empty, and nothing is written.
					if(sKey_column.Length>0)
					{
						dr_target["column_name"] = sKey_column + ")";
					}

				}
				else
				{
					// Fallback for other providers: a two-parameter GetSchema found by reflection
					// is called for "Indexes", restricted by table name only.
					string[] arrRestrictions = new string [4]{null,null, obj_name, null};
					MethodInfo [] arrMI = cn.GetType().GetMethods();
					foreach(MethodInfo mi in arrMI)
					{
						if(CFuncs.IsEqual(mi.Name, "GetSchema"))
						{
							if(mi.GetParameters().Length==2)
							{
								object [] vals = new object [2]{"Indexes", arrRestrictions};
								object return_value = mi.Invoke(cn, vals);
								if(return_value != null)
								{
									tb_index_info  = (DataTable)return_value;
									tb_index_info.Columns.Add("column_name", typeof(string));
									string sValue;
									DataTable tb_index_column;					
									DataRow dr;
									for(int i = 0; i < tb_index_info.Rows.Count; i++)
									{
										dr = tb_index_info.Rows[i];
										tb_index_column = GetIndexColumn(cn, obj_name, CFuncs.ToStr(dr["index_name"]));
										if(tb_index_column!=null)
										{
											sValue = string.Empty;
											for(int j = 0; j < tb_index_column.Rows.Count; j++)
											{
												if(j>0)
													sValue +=  ",";
												sValue+=CFuncs.ToStr(tb_index_column.Rows[j]["column_name"]);
											}
											// Column names are joined with commas but not wrapped
											// in parentheses, unlike the SqlClient and CE paths.
											// For example, "a,b".
											tb_index_info.Rows[i]["column_name"]= sValue;
										}
									}
									
								}
								// The scan ends at the first two-parameter GetSchema, even when
								// that call returned null.
								break;
							}
						}
					}
				}
				return tb_index_info;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Get Index column info
		/// </summary>
		/// <param name="cn"></param>
		/// <param name="sObj_name">Table name</param>
		/// <param name="idx_name">Index name</param>
		/// <returns></returns>
		public static DataTable GetIndexColumn(System.Data.IDbConnection cn, string sObj_name, string idx_name)
		{
			string schema_name = null;
			string sCatalog=null;
			if(CFuncs.IsEmpty(cn.Database)==false)
			{
				sCatalog = cn.Database;
			}
			try
			{
				DataTable tb_index_info = null;
				if(cn is OleDbConnection)
				{
				}
				else if(cn is System.Data.Odbc.OdbcConnection)
				{
				}
				else if(cn is SqlConnection)
				{
					string [] arrRestrictions;
					// Joins the sys catalog views to list the index's columns in key order. System
					// ('S') and internal ('IT') object types and indexes with no name are left
					// out.
					string sCmd=@"
select 
  o.name as [table_name], i.name as [index_name], c2.name as [column_name]
, c.is_included_column

from sys.indexes i
join sys.objects o on i.object_id = o.object_id
join sys.index_columns c on c.object_id = i.object_id and c.index_id = i.index_id
join sys.columns c2 on c2.object_id = i.object_id and  c2.column_id = c.column_id

where o.type not in ('s',  'it')
and i.name is not null

and o.name="+CDbFuncs.SqlStr(sObj_name) +@"
and i.name="+CDbFuncs.SqlStr(idx_name) +@" order by index_column_id";

					// If the sys-view query throws, the IndexColumns schema collection is used
					// instead. Its rows do not carry is_included_column.
					try
					{
						tb_index_info = CDbFuncs.GetTable(cn, sCmd);
					}
					catch
					{
						// IndexColumns restrictions are catalog, owner, table name and index name.
						arrRestrictions = new string [4]{sCatalog,schema_name, sObj_name, idx_name};
						tb_index_info = ((SqlConnection)cn).GetSchema(SqlClientMetaDataCollectionNames.IndexColumns,arrRestrictions);
					}
				}
				else 
				{
					// Fallback for other providers: a two-parameter GetSchema found by reflection
					// is called for "IndexColumns", restricted by table and index name.
					string[] arrRestrictions = new string [4]{null,null, sObj_name, idx_name};
					MethodInfo [] arrMI = cn.GetType().GetMethods();
					foreach(MethodInfo mi in arrMI)
					{
						if(CFuncs.IsEqual(mi.Name, "GetSchema"))
						{
							if(mi.GetParameters().Length==2)
							{
								object [] vals = new object [2]{"IndexColumns", arrRestrictions};
								object return_value = mi.Invoke(cn, vals);
								if(return_value != null)
								{
									tb_index_info  = (DataTable)return_value;
								}
								// The scan ends at the first two-parameter GetSchema, whatever it
								// returned.
								break;
							}
						}
					}
				}
				return tb_index_info;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Verify if connection string is good to database connection class.
		/// </summary>
		/// <param name="cn">SqlConnection type database connection object.</param>
		/// <param name="sConnection_string">Connection string</param>
		public static void ValidateConnectionString(DbConnection cn, string sConnection_string)
		{
			// The cast selects the IDbConnection overload instead of this one.
			ValidateConnectionString((IDbConnection)cn,sConnection_string);
		}

		/// <summary>
		/// Verify if connection string is good to database connection class.
		/// </summary>
		/// <param name="cn">SqlConnection type database connection object.</param>
		/// <param name="sConnection_string">Connection string</param>
		public static void ValidateConnectionString(IDbConnection cn, string sConnection_string)
		{
			// Unless a branch below rewrites it, the string is assigned unchanged.
			string not_provider_connection_string = sConnection_string;
			if(cn is System.Data.Odbc.OdbcConnection)
			{
				// An ODBC string that names the MSDASQL provider is reduced to its data source.
				// For example, "Provider=MSDASQL;Data Source=MyDsn;User Id=u" gives "Data
				// Source=MyDsn", then "MyDsn", and finally "dsn=MyDsn".
				if(sConnection_string.ToUpper().IndexOf("PROVIDER=MSDASQL")>=0)
				{
					// If the string has no "DATA SOURCE", IndexOf returns -1 and Substring throws
					// ArgumentOutOfRangeException to the caller.
					int i = sConnection_string.ToUpper().IndexOf("DATA SOURCE");
					not_provider_connection_string = sConnection_string.Substring(i);
					i = not_provider_connection_string.IndexOf(";");
					if(i > 0)
						not_provider_connection_string = not_provider_connection_string.Substring(0, i);
					string [] arr_item = not_provider_connection_string.Split('=');
					// The value is kept only when splitting on '=' gives exactly two parts.
					// Otherwise the whole fragment follows "dsn=".
					if(arr_item.Length == 2)
						not_provider_connection_string = arr_item[1];
					not_provider_connection_string = "dsn=" + not_provider_connection_string;
				}
				else if(sConnection_string.ToUpper().IndexOf("DRIVER=")>=0)
				{
					// A driver-style ODBC string is assigned as given.
					not_provider_connection_string=sConnection_string;
				}
				cn.ConnectionString = not_provider_connection_string;
			}
			else if((cn is SqlConnection||sConnection_string.ToUpper().Contains("PROVIDER"))&& !(cn is OleDbConnection))
			{
				string[] arr_items = System.Text.RegularExpressions.Regex.Split(sConnection_string, @";");	
				not_provider_connection_string = string.Empty;
				for(int i = 0; i < arr_items.Length; i++)
				{
					if(arr_items[i].ToUpper().IndexOf("PROVIDER") == -1)
					{
						// Each kept segment is prefixed with ";". For example,
						// "Provider=SQLOLEDB;Server=s;Database=d" becomes ";Server=s;Database=d".
						not_provider_connection_string = not_provider_connection_string + ";" + arr_items[i];
					}
				}
				cn.ConnectionString = not_provider_connection_string;
			}
			else
			{
				// OleDb connections keep the provider keyword.
				cn.ConnectionString = not_provider_connection_string;
			}
		}

		/// <summary>
		/// Compose data type from system type
		/// </summary>
		/// <param name="cn"></param>
		/// <param name="col"></param>
		/// <returns></returns>
		public static string ComposeDataType(IDbConnection cn, DataColumn col)
		{
			string data_type = string.Empty;
			System.Type type = col.DataType;
			if(type == typeof(string))
			{
				// A MaxLength of -1 (unlimited) or above 60000 gives MEMO. Otherwise the length is
				// used, for example 50 gives "VARCHAR(50)".
				if(col.MaxLength == -1 || col.MaxLength > 60000)
				{
					data_type = "MEMO";
				}
				else
				{
					data_type = string.Format("VARCHAR({0})", col.MaxLength);
				}
			}
			else if (type == typeof(DateTime))
			{
				data_type = "DATETIME";
			}
			else if (type == typeof(Guid))
			{
				// A Guid is stored as 36-character text, the length of its hyphenated string form.
				data_type = "VARCHAR(36)";
			}
			else if (type == typeof(bool))
			{
				// Booleans map to INT.
				data_type = "INT";
			}
			else if (type == typeof(Int16) || type == typeof(UInt16) || type == typeof(ushort) || type == typeof(Byte))
			{
				data_type = "SMALLINT";
			}
			else if (type == typeof(Int32) || type == typeof(UInt32) || type == typeof(Int64) || type == typeof(ulong) || type == typeof(uint))
			{
				data_type = "INT";
			}
			else if (type == typeof(float) || type == typeof(decimal) || type == typeof(double))
			{
				data_type = "FLOAT";
			}
			else if (type == typeof(Byte[]))
			{
				// The binary type depends on the provider's type name. Firebird is matched by its
				// full type name, and MySQL by any type name containing "MySql".
				string sProvider_type = cn.GetType().ToString();
				if(CFuncs.IsEqual(sProvider_type, CDataProviderConst.firebird))
				{
					data_type = "BLOB";
				}
				else if(sProvider_type.IndexOf("MySql")>=0)
				{
					data_type = "LONGBLOB";
				}
				else
				{
					data_type = "IMAGE";
				}
			}
			else
			{
				// Unmapped types give text naming the .NET type, for example
				// "(Unknown:System.TimeSpan)".
				data_type="(Unknown:" + type.ToString() + ")";
			}
			return data_type;
		}

		/// <summary>
		/// Get the distinct object types of an object list
		/// </summary>
		/// <returns></returns>
		public static DataView GetObjType(DataTable tb_object_list)
		{
			// Collects each distinct table_type in first-seen order. StringCollection.Contains
			// compares case-sensitively, so "VIEW" and "view" stay separate.
			System.Collections.Specialized.StringCollection arr_names = new System.Collections.Specialized.StringCollection();
			string obj_type;
			for(int i = 0; i < tb_object_list.Rows.Count; i++)
			{
				obj_type = CFuncs.ToStr(tb_object_list.Rows[i]["table_type"]);
				if(!arr_names.Contains(obj_type))
					arr_names.Add(obj_type);
			}
			DataTable tb = new DataTable();
			tb.Columns.Add("table_type", typeof(string));
			for(int i = 0; i < arr_names.Count; i++)
			{
				DataRow dr = tb.NewRow();
				dr["table_type"] = arr_names[i];
				tb.Rows.Add(dr);			
			}
			DataView dv = new DataView(tb);
			// The returned view is sorted alphabetically by type.
			dv.Sort = "table_type";
			return dv;
		}

		/// <summary>
		/// Get suitable table defintion structure
		/// </summary>
		/// <returns></returns>
		public static DataTable GetTableDefintionStructure()
		{
			// This is the normalized column-list shape used by GetFldList,
			// GetTableSchemaFromDataTable and FormatSchemaTable. is_pk and column_default stay
			// DBNull unless a caller fills them.
			DataTable tb = new DataTable();
			tb.Columns.Add("column_name", typeof(string));
			tb.Columns.Add("data_type", typeof(string));
			tb.Columns.Add("is_nullable", typeof(bool));
			tb.Columns.Add("is_pk", typeof(bool));
			tb.Columns.Add("column_default", typeof(string));
			return tb;
		}

		/// <summary>
		/// Get suitable objects list defintion structure
		/// </summary>
		/// <returns></returns>
		public static DataTable GetObjListDefintionStructure()
		{
			DataTable tb = new DataTable();
			// Column names are upper-case here. Row access by lowercase key still resolves through
			// DataColumnCollection's case-insensitive fallback.
			tb.Columns.Add(CSchemaConst.table_type.ToUpper(), typeof(string));
			tb.Columns.Add(CSchemaConst.table_name.ToUpper(), typeof(string));
			tb.Columns.Add(CSchemaConst.table_schema.ToUpper(), typeof(string));
			tb.Columns.Add(CSchemaConst.table_catalog.ToUpper(), typeof(string));

			return tb;
		}

		/// <summary>
		/// Get suitable index list defintion structure
		/// </summary>
		/// <returns></returns>
		public static DataTable GetIndexDefintionStructure()
		{
			// Index result shape for the SQL Server CE path: index name, a parenthesized column
			// list and a primary-key flag.
			DataTable tb = new DataTable();
			tb.Columns.AddRange(new DataColumn [] {
				new DataColumn(CSchemaConst.index_name, typeof(string)),
				new DataColumn(CSchemaConst.column_name, typeof(string)),
				new DataColumn("is_pk", typeof(bool)),
			});
			return tb;
		}

		/// <summary>
		/// Get table structure from a data table, which doesn't have exactly definition.
		/// Since there is no exactly information, data_type col will be filled by .NET's data type.
		/// </summary>
		/// <param name="tb"></param>
		/// <returns></returns>
		public static DataTable GetTableSchemaFromDataTable(DataTable tb)
		{
			DataTable tb_schema = GetTableDefintionStructure();
			System.Data.DataRow dr;
			foreach(DataColumn col in tb.Columns)
			{
				dr = tb_schema.NewRow();

				dr[CSchemaConst.column_name] = col.ColumnName;
				// The type is the .NET type's full name, for example "System.Int32", not a
				// database type.
				dr[CSchemaConst.data_type] = col.DataType.ToString();
				dr[CSchemaConst.is_nullable] = col.AllowDBNull;

				tb_schema.Rows.Add(dr);
			}
			return tb_schema;
		}

		/// <summary>
		/// Combining two tables generated by calling IDataReader.GetSchemaTable() and regular system schema table method (use sp_help, GetSchema() or GetOleDbSchemaTable() to get schema information.
		/// Since the information can be obtained by different method maybe different, so if combining the information is missing might be supplemented from one another.
		/// </summary>
		/// <param name="tb_data">The DatTable is the result for calling regular query method</param>
		/// <param name="tb_schema_from_query">The DatTable is result for calling DataReader.GetSchemaTable() method</param>
		/// <param name="tb_schema_result">The DatTable to be returned</param>
		public static void FormatSchemaTable(DataTable tb_data, DataTable tb_schema_from_query, ref DataTable tb_schema_result)
		{
			string sDataType;
			int len, prec, scale;
			bool bIsDataTypeUnknown=false;

			// The result is rebuilt from tb_data's columns, replacing whatever tb_schema_result
			// held. A character_maximum_length column is added for sizes.
			tb_schema_result = GetTableSchemaFromDataTable(tb_data);
			tb_schema_result.Columns.Add(CSchemaConst.character_maximum_length, typeof(int));

			for(int i = 0; i < tb_schema_from_query.Rows.Count; i++)
			{
				// GetSchemaTable names this field "ColumnName". The lowercase-c key still finds it
				// through the case-insensitive column lookup.
				string col_name = CFuncs.ToStr(tb_schema_from_query.Rows[i]["columnName"]);
				DataRow [] rows = tb_schema_result.Select("column_name=" + CDbFuncs.SqlStr(col_name));

				// Schema rows whose column is not in tb_data are skipped, and those result rows
				// keep the .NET type name.
				if(rows.Length > 0)
				{
					rows[0][CSchemaConst.character_maximum_length] = CFuncs.ToInt(tb_schema_from_query.Rows[i]["ColumnSize"]);
					len = CFuncs.ToInt(tb_schema_from_query.Rows[i]["ColumnSize"]);
					prec= CFuncs.ToInt(tb_schema_from_query.Rows[i]["NumericPrecision"]);
					scale=CFuncs.ToInt(tb_schema_from_query.Rows[i]["NumericScale"]);
					// DataTypeName is preferred. When it is missing, ProviderType is treated as an
					// OleDbType code and translated. With neither field the type becomes an empty
					// string.
					if(CDbFuncs.IsFieldExist(tb_schema_from_query.Rows[i], "DataTypeName"))
					{
						sDataType = CFuncs.ToStr(tb_schema_from_query.Rows[i]["DataTypeName"]);
					}
					else if(CDbFuncs.IsFieldExist(tb_schema_from_query.Rows[i], "ProviderType"))
					{
						int iDataType = CFuncs.ToInt(tb_schema_from_query.Rows[i]["ProviderType"]);
						sDataType = TranslateOleDbTypeToDbType((OleDbType) iDataType, len);
					}
					else
					{
						sDataType = string.Empty;
					}

					// Any column typed "(unknown)" causes a CREATE TABLE script for the whole
					// result to be logged after the loop.
					if(sDataType == "(unknown)")
						bIsDataTypeUnknown = true;

					// For example, "nvarchar" with size 100 gives "nvarchar(100)", replacing the
					// .NET type name.
					rows[0][CSchemaConst.data_type] = FmtDataType(sDataType, len, prec, scale);
				}

			}
			if(bIsDataTypeUnknown)
			{
				string sSql = CDbSchema.GenCreateTableSql("[unknown table]", tb_schema_result);
				CLog.LogMsgToTextFile("SQL: " + sSql);
			}

		}

		/// <summary>
		/// Generate a CREATE TABLE sql statement according to table schema.				 
		/// </summary>
		/// <param name="sObj_name">Table name</param>
		/// <param name="tb_schema">Schema DataTable</param>
		/// <returns></returns>
		public static string GenCreateTableSql(string sObj_name, DataTable tb_schema )
		{
			// Generates standard type names, without Access translation.
			return GenCreateTableSql(sObj_name, tb_schema, false);
		}

		/// <summary>
		/// Generate a CREATE TABLE sql statement according to table schema.												 
		/// </summary>
		/// <param name="sObj_name">Table name</param>
		/// <param name="tb_schema">Schema DataTable</param>
		/// <param name="bTranslate_to_access_db">Translate for Access</param>
		/// <returns></returns>
		public static string GenCreateTableSql(string sObj_name, DataTable tb_schema, bool bTranslate_to_access_db)
		{
			// The result has the form "CREATE TABLE name (" then one tab-indented line per column,
			// commas between columns, and ");" at the end, all with CRLF line breaks.
			StringBuilder sFields = new StringBuilder(200);
			sFields.Append("CREATE TABLE ");
			sFields.Append(sObj_name).Append(" (").Append("\r\n");
			DataRow dr;
			string sColumn_name, sColumn_data_type;
			int len, prec, scale;
						
			for(int j = 0; j < tb_schema.Rows.Count; j++)
			{
				dr = tb_schema.Rows[j];

				sColumn_name = string.Empty;
				// Rows can come from the normalized shape (column_name, data_type, is_nullable) or
				// from GetSchemaTable (ColumnName, DataTypeName, AllowDBNull).
				if(CDbFuncs.IsFieldExist(dr, "column_name"))
				{
					sColumn_name = CFuncs.ToStr(dr["column_name"]);
				}
				else if(CDbFuncs.IsFieldExist(dr, "ColumnName"))
				{
					sColumn_name = CFuncs.ToStr(dr["ColumnName"]);
				}
				if(bTranslate_to_access_db)
				{
					// In Access mode every column name is wrapped in square brackets.
					sColumn_name = "[" + sColumn_name + "]";
				}
				if(CFuncs.IsEmpty(sColumn_name))
				{
					throw new Exception("Failed to generate CREATE TABLE sql statement because can't find the field name column (supported field name column is 'column_name' and 'ColumnName').");
				}
				sFields.Append("\t").Append(sColumn_name);

				// A data_type value is assumed to be already formatted and is upper-cased as it
				// is. For example, "nvarchar(max)" becomes "NVARCHAR(MAX)".
				if(CDbFuncs.IsFieldExist(dr, "data_type"))
				{
					sFields.Append(" ").Append(CFuncs.ToStr(dr["data_type"]).ToUpper());
				}
				else if(CDbFuncs.IsFieldExist(dr, "DataTypeName"))
				{
					sColumn_data_type = CFuncs.ToStr(dr["DataTypeName"]);
					len=0;
					if(CDbFuncs.IsFieldExist(dr, "ColumnSize"))
					{
						len= CFuncs.ToInt(dr["ColumnSize"]);
					}
					if(IsCharDataType(sColumn_data_type))
					{
						if(bTranslate_to_access_db)
						{
							sColumn_data_type = TranslateToAccessDataType(sColumn_data_type);
							// In Access mode, character columns longer than 255 become memo with
							// no length. For example, nvarchar 300 gives "memo", while nvarchar
							// 100 gives "varchar(100)".
							if(len > 255)
							{
								sColumn_data_type = "memo";
								len = 0;
							}
						}
						// A length of 0 or less leaves the type without parentheses.
						if(len > 0)
						{
							sFields.Append(" ").AppendFormat("{0}({1})", sColumn_data_type, len);
						}
						else
						{
							sFields.AppendFormat(" {0}", sColumn_data_type);
						}
					}
					else if(IsNumericDataType(sColumn_data_type))
					{
						prec = 0;
						scale= 0;
						if(CDbFuncs.IsFieldExist(dr, "NumericPrecision"))
						{
							prec= CFuncs.ToInt(dr["NumericPrecision"]);
						}
						if(CDbFuncs.IsFieldExist(dr, "NumericScale"))
						{
							scale= CFuncs.ToInt(dr["NumericScale"]);
						}

						if(bTranslate_to_access_db)
						{
							sColumn_data_type = TranslateToAccessDataType(sColumn_data_type);
						}
						sFields.Append(" ").AppendFormat("{0}({1},{2})", sColumn_data_type, prec, scale);
					}
					else
					{
						if(bTranslate_to_access_db)
						{
							sColumn_data_type = TranslateToAccessDataType(sColumn_data_type);
						}
						// Any other type, such as decimal or int, is written with no size suffix.
						sFields.Append(" ").AppendFormat("{0}", sColumn_data_type);
					}
				}

				// NULL or NOT NULL is added only when the row has a nullability field. Otherwise
				// the column line ends after its type.
				if(CDbFuncs.IsFieldExist(dr, "is_nullable"))
				{
					if(CFuncs.ToBool(dr["is_nullable"]))
					{
						sFields.Append(" NULL"); 
					}
					else
					{
						sFields.Append(" NOT NULL"); 
					}
				}
				else if(CDbFuncs.IsFieldExist(dr, "AllowDBNull"))
				{
					if(CFuncs.ToBool(dr["AllowDBNull"]))
					{
						sFields.Append(" NULL"); 
					}
					else
					{
						sFields.Append(" NOT NULL"); 
					}
				}

				// A comma follows every column except the last, so the statement stays valid for
				// any column count.
				if(j != tb_schema.Rows.Count - 1)
				{
					sFields.Append(",").Append("\r\n");
				}
				else
				{
					sFields.Append("\r\n");
				}
			}
			sFields.Append(");").Append("\r\n");
			
			return sFields.ToString();

		}

		/// <summary>
		/// Translate
		/// </summary>
		/// <param name="sql_data_type"></param>
		/// <returns></returns>
		public static string TranslateToAccessDataType(string sql_data_type)
		{
			// The lookup is filled on the first call and reused for all later calls.
			if(_access_sql_data_type_dictionary == null)
			{
				_access_sql_data_type_dictionary = new System.Collections.Specialized.NameValueCollection();
				_access_sql_data_type_dictionary["nvarchar"] = "varchar";
				_access_sql_data_type_dictionary["ntext"] = "memo";
				_access_sql_data_type_dictionary["text"] = "memo";
				_access_sql_data_type_dictionary["bigint"] = "long";
				_access_sql_data_type_dictionary["int"] = "long";
				_access_sql_data_type_dictionary["integer"] = "long";
				_access_sql_data_type_dictionary["short"] = "long";
				_access_sql_data_type_dictionary["uniqueidentifier"] = "varchar(50)";
				_access_sql_data_type_dictionary["timestamp"] = "memo";
			}
			string v = string.Empty;
			try
			{
				// Keys are lowercase. If the name is not in the lookup, the indexer returns null
				// and the input is returned unchanged: "int" gives "long", and "datetime" stays
				// "datetime".
				v = _access_sql_data_type_dictionary[sql_data_type.ToLower()];
			}
			catch
			{}
			if(CFuncs.IsEmpty(v))
			{
				v = sql_data_type;
			}
			return v;
		}
		#endregion

		/// <summary>
		/// Format datatype for getting table structure defintion
		/// </summary>
		/// <param name="data_type"></param>
		/// <param name="max_len"></param>
		/// <param name="precision"></param>
		/// <param name="scale"></param>
		/// <returns></returns>
		public static string FmtDataType(string data_type, int max_len, int precision, int scale)
		{
			string v;
			// Character types take their length, for example varchar 50 gives "varchar(50)". A
			// negative length, as SqlClient reports for max, gives "varchar(max)".
			if(CFuncs.IsEqual(data_type, "varchar") || CFuncs.IsEqual(data_type, "nvarchar") || CFuncs.IsEqual(data_type, "char") || CFuncs.IsEqual(data_type, "nchar"))
			{
				if(max_len < 0)
					v = string.Format("{0}(max)", data_type);
				else
					v = string.Format("{0}({1})", data_type, max_len);
			}
			else if(CFuncs.IsEqual(data_type, "float"))
			{
				// float takes only a precision, for example float with 53 gives "float(53)".
				if(precision > 0)
					v = string.Format("{0}({1})", data_type, precision);
				else
					v = data_type;
			}
			else if(CFuncs.IsEqual(data_type, "numeric") || CFuncs.IsEqual(data_type, "decimal"))
			{
				// Precision and scale are always written for these types, for example numeric
				// with 18 and 2 gives "numeric(18,2)".
				v = string.Format("{0}({1},{2})", data_type, precision, scale);
			}
			else
			{
				// Any other type name is returned as given, for example "int".
				v = data_type;
			}
			return v;
		}

		/// <summary>
		/// IsMemo
		/// </summary>
		/// <param name="db_data_type"></param>
		/// <returns></returns>
		public static bool IsMemoDataType(string db_data_type)
		{
			string[] arr_sql_data_type = new string [] {
				"text", "ntext", "memo"
			};

			// Comparison is case-insensitive and on the whole name, so "TEXT" matches and
			// "text(10)" does not.
			for(int i = 0; i < arr_sql_data_type.Length; i++)
			{
				if(string.Compare(arr_sql_data_type[i], db_data_type, true) == 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// IsChar
		/// </summary>
		/// <param name="db_data_type"></param>
		/// <returns></returns>
		public static bool IsCharDataType(string db_data_type)
		{
			string[] arr_sql_data_type = new string [] {
														   "varchar", "nvarchar", "char", "nchar"
													   };

			// GenCreateTableSql uses this test to choose length handling, and the OleDb
			// translation uses it to turn zero-length types into memo.
			for(int i = 0; i < arr_sql_data_type.Length; i++)
			{
				if(string.Compare(arr_sql_data_type[i], db_data_type, true) == 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// IsCurrency
		/// </summary>
		/// <param name="db_data_type"></param>
		/// <returns></returns>
		public static bool IsCurrencyDataType(string db_data_type)
		{
			string[] arr_sql_data_type = new string [] {
														   "currency", "money"
													   };

			// Only "currency" and "money" match, in any letter case.
			for(int i = 0; i < arr_sql_data_type.Length; i++)
			{
				if(string.Compare(arr_sql_data_type[i], db_data_type, true) == 0)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// IsInteger
		/// </summary>
		/// <param name="db_data_type"></param>
		/// <returns></returns>
		public static bool IsIntegerDataType(string db_data_type)
		{
			string[] arr_sql_data_type = new string [] {
														   "int", "smallint", "long", "bigint"
													   };

			// Only these four exact names count, so "integer" or "tinyint" return false.
			for(int i = 0; i < arr_sql_data_type.Length; i++)
			{
				if(string.Compare(arr_sql_data_type[i], db_data_type, true) == 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// IsNumeric
		/// </summary>
		/// <param name="db_data_type"></param>
		/// <returns></returns>
		public static bool IsNumericDataType(string db_data_type)
		{
			string[] arr_sql_data_type = new string [] {
														   "numeric"
													   };

			// Only "numeric" matches. "decimal" is not a numeric type here, so GenCreateTableSql
			// writes it without precision or scale.
			for(int i = 0; i < arr_sql_data_type.Length; i++)
			{
				if(string.Compare(arr_sql_data_type[i], db_data_type, true) == 0)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// IsFloatPoint
		/// </summary>
		/// <param name="db_data_type"></param>
		/// <returns></returns>
		public static bool IsFloatPointDataType(string db_data_type)
		{
			string[] arr_sql_data_type = new string [] {
														   "float", "decimal", "double"
													   };

			// Matches "float", "decimal" or "double" in any letter case.
			for(int i = 0; i < arr_sql_data_type.Length; i++)
			{
				if(string.Compare(arr_sql_data_type[i], db_data_type, true) == 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// GetDotNetDataType
		/// </summary>
		/// <param name="db_data_type"></param>
		/// <returns></returns>
		public static string GetDotNetDataType(string db_data_type)
		{
			// Returns the C# type name rather than the DbType text.
			return GetDotNetDataType(db_data_type, false);
		}

		/// <summary>
		/// GetDotNetDataType
		/// </summary>
		/// <param name="db_data_type"></param>
		/// <param name="get_meta_info_type">True to return type for MetaType</param>
		/// <returns></returns>
		public static string GetDotNetDataType(string db_data_type, bool get_meta_info_type)
		{
			string[,] arrDataType = new string [,] {
				{"varchar", "string", "DbType.String"},
				{"nvarchar", "string", "DbType.String"},
				{"char", "string", "DbType.String"},
				{"nchar", "string", "DbType.String"},
				{"text", "string", "DbType.String"},
				{"ntext", "string", "DbType.String"},
				{"memo", "string", "DbType.String"},
				{"string", "string", "DbType.String"},

				{"datetime", "DateTime", "DbType.DateTime"},
				{"date", "DateTime", "DbType.DateTime"},
				{"timestamp", "Byte[]", "DbType.Binary"},
				{"time", "DateTime", "DbType.DateTime"},

				{"decimal", "decimal", "DbType.Decimal"},
				{"float", "decimal", "DbType.Decimal"},
				{"money", "decimal", "DbType.Decimal"},
				{"currency", "decimal", "DbType.Decimal"},

				{"numeric", "decimal", "DbType.Decimal"},

				{"double", "double", "DbType.Double"},
				
				{"smallint", "int", "DbType.Int32"},
				{"int", "int", "DbType.Int32"},
				{"bigint", "long", "DbType.Int64"},
				{"bit", "int", "DbType.Int32"},

				{"longblob", "byte[]", "DbType.Binary"},
				{"blob", "byte[]", "DbType.Binary"},
				{"image", "byte[]", "DbType.Binary"},
				{"timestamp", "byte[]", "DbType.Binary"},
				{"byte[]", "byte[]", "DbType.Binary"},
				{"varbinary", "byte[]", "DbType.Binary"},

				{"uniqueidentifier", "Guid", "DbType.Guid"},
				{"guid", "Guid", "DbType.Guid"}
			};

			string sDataType = string.Empty;

			// Rows are matched by prefix in table order, and the first match wins. For example,
			// "varchar(50)" matches "varchar", and "timestamp" is matched before "time", so it
			// gives Byte[]. A name matching no row gives an empty string.
			db_data_type = db_data_type.ToLower();
			for(int i = 0, j = arrDataType.GetUpperBound(0); i <= j; i++)
			{
				if(db_data_type.IndexOf(arrDataType[i, 0]) == 0)
				{
					// The third column holds DbType member names as text, for example
					// "DbType.String".
					if(get_meta_info_type)
					{
						sDataType = arrDataType[i, 2];
					}
					else
					{
						sDataType = arrDataType[i, 1];
					}
					break;
				}
			}
			return sDataType;
		}

		/// <summary>
		/// TranslateOleDbTypeToDbType
		/// </summary>
		/// <param name="ole_db_type"></param>
		/// <returns></returns>
		public static string TranslateOleDbTypeToDbType(OleDbType ole_db_type)
		{
			string sDotNetDataTypeName = string.Empty;
			// Maps an OleDb type to a database type name. For example, VarWChar gives "varchar",
			// and Decimal and Numeric give "double". Values not listed give "(unknown)".
			switch (ole_db_type)
			{
				case OleDbType.BSTR :
					sDotNetDataTypeName = "varchar";
					break;
				case OleDbType.BigInt :
					sDotNetDataTypeName = "long";
					break;
				case OleDbType.Binary :
					sDotNetDataTypeName = "image";
					break;
				case OleDbType.Boolean :
					sDotNetDataTypeName = "boolean";
					break;
				case OleDbType.Char :
					sDotNetDataTypeName = "char";
					break;
				case OleDbType.Currency :
					sDotNetDataTypeName = "currency";
					break;
				case OleDbType.DBDate :
					sDotNetDataTypeName = "datetime";
					break;
				case OleDbType.DBTime :
					sDotNetDataTypeName = "datetime";
					break;
				case OleDbType.DBTimeStamp :
					sDotNetDataTypeName = "datetime";
					break;
				case OleDbType.Date :
					sDotNetDataTypeName = "datetime";
					break;
				case OleDbType.Decimal :
					sDotNetDataTypeName = "double";
					break;
				case OleDbType.Double :
					sDotNetDataTypeName = "double";
					break;
				case OleDbType.Empty :
					sDotNetDataTypeName = "empty";
					break;
				case OleDbType.Error :
					sDotNetDataTypeName = "error";
					break;
				case OleDbType.Filetime :
					sDotNetDataTypeName = "Filetime";
					break;
				case OleDbType.Guid :
					sDotNetDataTypeName = "guid";
					break;
				case OleDbType.IDispatch :
					sDotNetDataTypeName = "IDispatch";
					break;
				case OleDbType.IUnknown :
					sDotNetDataTypeName = "IUnknown";
					break;
				case OleDbType.Integer :
					sDotNetDataTypeName = "int";
					break;
				case OleDbType.LongVarBinary :
					sDotNetDataTypeName = "image";
					break;
				case OleDbType.LongVarChar :
					sDotNetDataTypeName = "memo";
					break;
				case OleDbType.LongVarWChar :
					sDotNetDataTypeName = "memo";
					break;
				case OleDbType.Numeric :
					sDotNetDataTypeName = "double";
					break;
				case OleDbType.PropVariant :
					sDotNetDataTypeName = "image";
					break;
				case OleDbType.Single :
					sDotNetDataTypeName = "single";
					break;
				case OleDbType.SmallInt :
					sDotNetDataTypeName = "int";
					break;
				case OleDbType.TinyInt :
					sDotNetDataTypeName = "int";
					break;
				case OleDbType.UnsignedBigInt :
					sDotNetDataTypeName = "long";
					break;
				case OleDbType.UnsignedInt :
					sDotNetDataTypeName = "long";
					break;
				case OleDbType.UnsignedSmallInt :
					sDotNetDataTypeName = "int";
					break;
				case OleDbType.UnsignedTinyInt :
					sDotNetDataTypeName = "int";
					break;
				case OleDbType.VarBinary :
					sDotNetDataTypeName = "image";
					break;
				case OleDbType.VarChar :
					sDotNetDataTypeName = "varchar";
					break;
				case OleDbType.VarNumeric :
					sDotNetDataTypeName = "double";
					break;
				case OleDbType.VarWChar :
					sDotNetDataTypeName = "varchar";
					break;
				// Variant leaves the initial empty string.
				case OleDbType.Variant :
					break;
				case OleDbType.WChar :
					sDotNetDataTypeName = "varchar";
					break;
				default:
					sDotNetDataTypeName = "(unknown)";
					break;
			}
			return sDotNetDataTypeName;
		}

		/// <summary>
		/// TranslateOleDbTypeToDbType
		/// </summary>
		/// <param name="ole_db_type"></param>
		/// <returns></returns>
		public static string TranslateOleDbTypeToDbType(OleDbType ole_db_type, int iMax_len)
		{
			string sDotNetDataTypeName = string.Empty;
			// Uses the same mapping as the one-argument overload, and adds logging for unlisted
			// types and the memo rule below.
			switch (ole_db_type)
			{
				case OleDbType.BSTR :
					sDotNetDataTypeName = "varchar";
					break;
				case OleDbType.BigInt :
					sDotNetDataTypeName = "long";
					break;
				case OleDbType.Binary :
					sDotNetDataTypeName = "image";
					break;
				case OleDbType.Boolean :
					sDotNetDataTypeName = "boolean";
					break;
				case OleDbType.Char :
					sDotNetDataTypeName = "char";
					break;
				case OleDbType.Currency :
					sDotNetDataTypeName = "currency";
					break;
				case OleDbType.DBDate :
					sDotNetDataTypeName = "datetime";
					break;
				case OleDbType.DBTime :
					sDotNetDataTypeName = "datetime";
					break;
				case OleDbType.DBTimeStamp :
					sDotNetDataTypeName = "datetime";
					break;
				case OleDbType.Date :
					sDotNetDataTypeName = "datetime";
					break;
				case OleDbType.Decimal :
					sDotNetDataTypeName = "double";
					break;
				case OleDbType.Double :
					sDotNetDataTypeName = "double";
					break;
				case OleDbType.Empty :
					sDotNetDataTypeName = "empty";
					break;
				case OleDbType.Error :
					sDotNetDataTypeName = "error";
					break;
				case OleDbType.Filetime :
					sDotNetDataTypeName = "Filetime";
					break;
				case OleDbType.Guid :
					sDotNetDataTypeName = "guid";
					break;
				case OleDbType.IDispatch :
					sDotNetDataTypeName = "IDispatch";
					break;
				case OleDbType.IUnknown :
					sDotNetDataTypeName = "IUnknown";
					break;
				case OleDbType.Integer :
					sDotNetDataTypeName = "int";
					break;
				case OleDbType.LongVarBinary :
					sDotNetDataTypeName = "image";
					break;
				case OleDbType.LongVarChar :
					sDotNetDataTypeName = "memo";
					break;
				case OleDbType.LongVarWChar :
					sDotNetDataTypeName = "memo";
					break;
				case OleDbType.Numeric :
					sDotNetDataTypeName = "double";
					break;
				case OleDbType.PropVariant :
					sDotNetDataTypeName = "image";
					break;
				case OleDbType.Single :
					sDotNetDataTypeName = "single";
					break;
				case OleDbType.SmallInt :
					sDotNetDataTypeName = "int";
					break;
				case OleDbType.TinyInt :
					sDotNetDataTypeName = "int";
					break;
				case OleDbType.UnsignedBigInt :
					sDotNetDataTypeName = "long";
					break;
				case OleDbType.UnsignedInt :
					sDotNetDataTypeName = "long";
					break;
				case OleDbType.UnsignedSmallInt :
					sDotNetDataTypeName = "int";
					break;
				case OleDbType.UnsignedTinyInt :
					sDotNetDataTypeName = "int";
					break;
				case OleDbType.VarBinary :
					sDotNetDataTypeName = "image";
					break;
				case OleDbType.VarChar :
					sDotNetDataTypeName = "varchar";
					break;
				case OleDbType.VarNumeric :
					sDotNetDataTypeName = "double";
					break;
				case OleDbType.VarWChar :
					sDotNetDataTypeName = "varchar";
					break;
				case OleDbType.Variant :
					break;
				case OleDbType.WChar :
					sDotNetDataTypeName = "varchar";
					break;
				default:
					sDotNetDataTypeName = "(unknown)";
					// The unlisted type's enum name is logged so it can be seen later.
					string sOleDbType = ole_db_type.ToString();
					CLog.LogMsgToTextFile("Unknown data type: " + sOleDbType);
					break;
			}
			// A character result with a maximum length of 0 becomes "memo". For example, WChar
			// with length 0 gives "memo", and with length 40 gives "varchar".
			if(IsCharDataType(sDotNetDataTypeName))
			{
				if(iMax_len == 0)
				{
					sDotNetDataTypeName = "memo";
				}
			}
			return sDotNetDataTypeName;
		}

		/// <summary>
		/// TranslateDotNetTypeToDbType
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		public static DbType TranslateDotNetTypeToDbType(Type t)
		{
			DbType iDbType = DbType.String;
			// int, short and long all map to Int64, DateTime to DateTime, and float and decimal to
			// Double. Any other type, including string, falls to the DbType.String default.
			if(t == typeof(int) || t == typeof(int) || t == typeof(short) || t == typeof(short) || t == typeof(long) || t == typeof(long))
			{
				iDbType = DbType.Int64;
			}
			else if(t == typeof(System.DateTime))
			{
				iDbType = DbType.DateTime;
			}
			else if(t == typeof(float) || t == typeof(decimal))
			{
				iDbType = DbType.Double;
			}
			return iDbType;
		}

		/// <summary>
		/// TranslateDotNetTypeToOleDbType
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		public static OleDbType TranslateDotNetTypeToOleDbType(Type t)
		{
			// Uses the same grouping as TranslateDotNetTypeToDbType, but returns OleDbType:
			// BigInt, DBTimeStamp or Double, and VarWChar for everything else.
			OleDbType iDbType = OleDbType.VarWChar;
			if(t == typeof(int) || t == typeof(int) || t == typeof(short) || t == typeof(short) || t == typeof(long) || t == typeof(long))
			{
				iDbType = OleDbType.BigInt;
			}
			else if(t == typeof(System.DateTime))
			{
				iDbType = OleDbType.DBTimeStamp;
			}
			else if(t == typeof(float) || t == typeof(decimal))
			{
				iDbType = OleDbType.Double;
			}
			return iDbType;
		}

	}
}
