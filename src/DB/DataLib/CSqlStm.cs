using System;
using System.Data;
using System.Reflection;
using System.Text;

using Alnovo.Common;

namespace Alnovo.DB.DataLib
{
	/// <summary>
	/// This class provide the method to use CSql object to return an instance of 
	/// SQL DML statement, e.g. SELECT, UPDATE, DELETE or INSERT statement, and other utilities function
	/// to help SQL SQL DML statement generation.
	/// </summary>
	public class CSqlStm : IDisposable
	{
		private StringBuilder _sbSql = null;
		private StringBuilder _sbValues = null;

    private void InitSql()
    {
      this.InitSql(100, 100);
    }

		/// <summary>
		/// Initialize the StringBuilder object for the SQL statement.
		/// </summary>
    private void InitSql(int sql_buffer_size, int value_buffer_size)
    {
      if (this._sbSql == null)
        this._sbSql = new StringBuilder( sql_buffer_size);
      else
        this._sbSql.Remove(0, this._sbSql.Length);

      if (this._sbValues == null)
        this._sbValues = new StringBuilder(value_buffer_size);
      else
        this._sbValues.Remove(0, this._sbValues.Length);
    }

		/// <summary>
		/// The implementation of IDisposable.Dispose()
		/// </summary>
		public void Dispose() 
		{ 
			if(this._sbSql!=null)
			{
				this._sbSql.Remove(0, this._sbSql.Length);
				this._sbSql = null;
			}
			if(this._sbValues!=null)
			{
				this._sbValues.Remove(0, this._sbValues.Length);
				this._sbValues = null;
			}
		} 

		/// <summary>
		/// Format the comparison condition in SQL script.
		/// </summary>
		/// <param name="where_item">Item containing the comparison condition and value(s)</param>
		/// <param name="add_tb_alias">It determines whether to append the table alias to the where item's field name</param>
		/// <returns>SQL script of the where item with the comparison operation and value(s).</returns>
		public string FmtCondition(CWhereFieldItem where_item, bool add_tb_alias)
		{
			return this.DoFmtCondition(where_item, true, add_tb_alias);
		}


		/// <summary>
		/// Format the comparison condition in SQL script.
		/// </summary>
		/// <param name="where_item">Item containing the comparison condition and value(s)</param>
		/// <param name="include_bit">Whether to include the bit operator, e.g. && or OR between two comparison condition, e.g. a=2 && b > 3.
		/// If not include = false, there should be a difference between CSqlStm.SqlToWhere() and CSqlStm.FmtCondition()</param>
		/// <param name="add_tb_alias">It determines whether to append the table alias to the where item's field name</param>
		/// <returns>SQL script of the where item with the comparison operation and value(s).</returns>
		public string FmtCondition(CWhereFieldItem where_item, bool include_bit, bool add_tb_alias)
		{
			return this.DoFmtCondition(where_item, include_bit, add_tb_alias);

		}
		private string DoFmtCondition(CWhereFieldItem where_item, bool include_bit, bool add_tb_alias)
		{
			string strRetVal = string.Empty;
			string strBit = string.Empty;

			if(include_bit)
			{
				strBit = CSqlStm.GetBit_Opt(where_item.Bit_operator);
			}
			if(!where_item.AppendTabelAlias)
			{
				// False if AppendTabelAlias is false (optimizing judgements)
				add_tb_alias = false;
			}

			string op = CSqlStm.GetOperator(where_item.Operator);

			string strFieldName = where_item.FieldName;
			string strValue = where_item.Value;
            
			if(where_item.SubQuery!=null)
			{
				if(where_item.SubQuery.Sql!=null && where_item.SubQuery.Sql.Length>0)
				{
					strValue = where_item.SubQuery.Sql;
				}
				else
				{
					CSqlStm sqlStmAux = new CSqlStm();
					CSql csqlForSubQuery = sqlStmAux.GenSelectSql(where_item.SubQuery);
					if(csqlForSubQuery!=null && csqlForSubQuery.Sql.Length>0)
					{
						strValue = csqlForSubQuery.Sql;
					}
				}

				// The conditional operator is not IN or NOT IN, e.g. = ANY
				if(where_item.Operator!=SqlStmOperatorEnum.IN && where_item.Operator!=SqlStmOperatorEnum.NOT_IN)
				{
					strValue = "(" + strValue + ")";
				}
			}

			if(where_item.ParentType!=null && String.IsNullOrEmpty(where_item.Alias)==false && add_tb_alias==true )
			{
                CMetaInfo mi = CMetaInfoRegistry.MetaInfos[where_item.ParentType];
			
				if(mi != null)
				{
					strFieldName = FormatSelectFieldWithSummaryFunction(where_item.SummaryFunction, 
																		where_item.FieldName, mi.TableAlias, string.Empty);
				}
			}
			else
			{
				strFieldName = FormatSelectFieldWithSummaryFunction(where_item.SummaryFunction, where_item.FieldName, string.Empty);
			}

			switch(where_item.Operator)
			{
				case SqlStmOperatorEnum.EQUAL:
				case SqlStmOperatorEnum.NOT_EQUAL:
				case SqlStmOperatorEnum.GREATER_THAN:
				case SqlStmOperatorEnum.GREATER_EQUAL:
				case SqlStmOperatorEnum.LESS_THAN:
				case SqlStmOperatorEnum.LESS_EQUAL:
					strRetVal = 
						string.Format("{0} {1} {2} {3}", strBit, strFieldName, op, strValue);
					break;
				case SqlStmOperatorEnum.LIKE:
				case SqlStmOperatorEnum.NOT_LIKE:
					strRetVal = 
                        string.Format("{0} {1} {2} {3}", strBit, strFieldName, op, strValue);
					break;
				case SqlStmOperatorEnum.EXISTS:
					strRetVal =
                        string.Format("{0} {1} {2}", strBit, op, strValue);
					break;
				case SqlStmOperatorEnum.IN:
				case SqlStmOperatorEnum.NOT_IN:
					strRetVal =
                        string.Format("{0} {1} {2} ({3})", strBit, strFieldName, op, strValue);
					break;
				case SqlStmOperatorEnum.BETWEEN:
					strRetVal =
                        string.Format("{0} {1} {2} {3} AND {4}", strBit, strFieldName, op, where_item.Start_Value, where_item.End_Value);
					break;
				case SqlStmOperatorEnum.IS:
				case SqlStmOperatorEnum.IS_NOT:
					strRetVal =
                        string.Format("{0} {1} {2} NULL", strBit, strFieldName, op);
					break;
			}

			return strRetVal;
		}
		
		/// <summary>
		/// Format the WHERE clause statements from SqlWhere.
		/// CSqlWhere collection may contain: string item, CSqlWhereFieldItem items..., Any of these can be
		/// format to the WHERE part of a SQL statement.
		/// </summary>
		/// <param name="where">The collection of WHERE statements</param>
		/// <returns>The SQL script of the where statements</returns>
		public string FmtWhereClause(CWhereFields where)
		{
			return this.DoFmtWhereClause(where, false, true);
		}

		/// <summary>
		/// Format the WHERE clause statements from SqlWhere.
		/// CSqlWhere collection may contain: string item, CSqlWhereFieldItem items..., Any of these can be
		/// format to the WHERE part of a SQL statement.
		/// </summary>
		/// <param name="where">The collection of WHERE statements</param>
		/// <param name="add_tb_alias">It determines whether to append the table alias to the where item's field name</param>
		/// <returns>The SQL script of the where statements</returns>
		public string FmtWhereClause(CWhereFields where, bool add_tb_alias)
		{
			return this.DoFmtWhereClause(where, add_tb_alias, true);
		}

		/// <summary>
		/// Format the WHERE clause statements from SqlWhere.
		/// CSqlWhere collection may contain: string item, CSqlWhereFieldItem items..., Any of these can be
		/// format to the WHERE part of a SQL statement.
		/// </summary>
		/// <param name="where">The collection of WHERE statements</param>
		/// <param name="add_tb_alias">It determines whether to append the table alias to the where item's field name</param>
		/// <param name="add_WHERE_clause">Whether to add the 'WHERE' clause string to this function's return value, i.e. to make it
		/// under some special situation.</param>
		/// <returns>The SQL script of the where statements</returns>
		public string FmtWhereClause(CWhereFields where, bool add_tb_alias, bool add_WHERE_clause)
		{
			return this.DoFmtWhereClause(where, add_tb_alias, add_WHERE_clause);
		}

		private string DoFmtWhereClause(CWhereFields where, bool add_tb_alias, bool add_WHERE_clause)
		{
			StringBuilder sbSql = new StringBuilder(500);
			string strRetVal = string.Empty;

			if(add_WHERE_clause)
			{
				sbSql.Append(" WHERE ");
			}
			for(int i=0; i<where.Count; i++)
			{
				if(i==0)
				{
					sbSql.Append(this.FmtCondition(where[i], false, add_tb_alias));
				}
				else
				{
					sbSql.AppendLine(" " + this.FmtCondition(where[i], add_tb_alias));
				}
			}
			strRetVal = sbSql.ToString();
			return strRetVal;
		}

		/// <summary>
		/// Format WHERE clause with the specified primary keys, e.g. 
		/// If the object has its primary key like this: iid, acct_no, ..., other
		/// then the returned WHERE clause would be like this: WHERE iid = xx AND acct_no = xxx
		/// </summary>
		/// <param name="obj">The business object from which the primary key values are retrieved.</param>
		/// <param name="mi">List of primary keys</param>
		/// <returns>WHERE clause formed by primary key list. Or empty string if nothing is formed.</returns>
		public string FmtWhereClauseByPrimaryKey(object obj, CMetaInfo mi)
		{
			object objValue;
			string strValue;
			CPropertyDictionary pd = mi.GetPropertyDictionary();
			StringBuilder sbSql = new StringBuilder(50);

			IField field;
			for(int i=0; i<mi.PrimaryKey.Count; i++)
			{
				field = mi.PrimaryKey[i];
				objValue = pd[field.FieldName].GetValue(obj, null);
				strValue = CAdapterFuncs.FmtValueForSqlStatement(objValue);
				sbSql.Append(field.FieldName).Append("=").Append(strValue);
				if(i<mi.PrimaryKey.Count-1)
				{
					sbSql.Append(" AND ");
				}
			}

			if(sbSql.Length>0)
			{
				sbSql.Insert(0, " WHERE ");
			}
			return sbSql.ToString();
		}

		public static string GetBit_Opt(SqlStmBitOperatorEnum bit_opt)
		{
			string retVal;

			switch(bit_opt)
			{
				case SqlStmBitOperatorEnum.AND:
					retVal = "AND";
					break;
				case SqlStmBitOperatorEnum.OR:
					retVal = "OR";
					break;
				default:
					retVal = "AND";
					break;
			}
			return retVal;
		}

		/// <summary>
		/// Translate the SQL comparison operator enum to string form
		/// </summary>
		/// <param name="opt">Enumeration of the comparison operator</param>
		/// <returns>The string form of the comparison operator enum</returns>
		public static string GetOperator(SqlStmOperatorEnum opt)
		{
			string retVal;

			switch(opt)
			{
				case SqlStmOperatorEnum.EQUAL:
					retVal = "=";
					break;
				case SqlStmOperatorEnum.LIKE:
					retVal = "LIKE";
					break;
				case SqlStmOperatorEnum.NOT_EQUAL:
					retVal = "<>";
					break;
				case SqlStmOperatorEnum.GREATER_THAN:
					retVal = ">";
					break;
				case SqlStmOperatorEnum.GREATER_EQUAL:
					retVal = ">=";
					break;
				case SqlStmOperatorEnum.LESS_THAN:
					retVal = "<";
					break;
				case SqlStmOperatorEnum.LESS_EQUAL:
					retVal = "<=";
					break;
				case SqlStmOperatorEnum.IN:
					retVal = "IN";
					break;
				case SqlStmOperatorEnum.NOT_IN:
					retVal = "NOT IN";
					break;
				case SqlStmOperatorEnum.BETWEEN:
					retVal = "BETWEEN";
					break;
				case SqlStmOperatorEnum.IS:
					retVal = "IS";
					break;
				case SqlStmOperatorEnum.IS_NOT:
					retVal = "IS NOT";
					break;
				case SqlStmOperatorEnum.NOT_LIKE:
					retVal = "NOT LIKE";
					break;
				case SqlStmOperatorEnum.EXISTS:
					retVal = "EXISTS";
					break;
				default:
					retVal = "=";
					break;
			}
			return retVal;
		}

		/// <summary>
		/// It tells how to format the value in the SQL script that contains a certain operation.
		/// </summary>
		/// <param name="opt">The SQL script operator enum</param>
		/// <returns>Value format for the SQL script</returns>
		public static string GetSqlStmFmt_ByOperator(SqlStmOperatorEnum opt)
		{
			string retVal = "=";

			switch(opt)
			{
				case SqlStmOperatorEnum.EQUAL:
					retVal = "=";
					break;
				case SqlStmOperatorEnum.LIKE:
					break;
				case SqlStmOperatorEnum.NOT_EQUAL:
					break;
				case SqlStmOperatorEnum.GREATER_THAN:
					break;
				case SqlStmOperatorEnum.GREATER_EQUAL:
					break;
				case SqlStmOperatorEnum.LESS_THAN:
					break;
				case SqlStmOperatorEnum.LESS_EQUAL:
					break;
				case SqlStmOperatorEnum.IN:
					break;
				case SqlStmOperatorEnum.NOT_IN:
					break;
				case SqlStmOperatorEnum.BETWEEN:
					retVal = "BETWEEN";
					break;
				case SqlStmOperatorEnum.IS:
					retVal = "IS";
					break;
				case SqlStmOperatorEnum.IS_NOT:
					retVal = "IS NOT";
					break;
				case SqlStmOperatorEnum.NOT_LIKE:
					retVal = "NOT LIKE";
					break;
				case SqlStmOperatorEnum.EXISTS:
					retVal = "EXISTS";
					break;
				default:
					retVal = "=";
					break;
			}
			return retVal;
		}

		/// <summary>
		/// Check if the given type can be included in SQL script when such type of value
		/// is involved in the SQL script generation.
		/// Raw binary data for example, is not supposed to be included in the SQL script. Patching raw
		/// binary data for SQL insert/update should use the ADO.NET's DataParameter mechanism.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static bool ShouldIncludeInSqlScript(Type type)
		{
			bool bRetVal = (type != typeof(Byte[]));
			return bRetVal;
		}

		/// <summary>
		/// Check if the given type is a binary type
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static bool IsBlobField(Type type)
		{
			bool bRetVal = (type == typeof(byte[]));
			return bRetVal;
		}

		/// <summary>
		/// Return the last SQL statement that was generated.
		/// </summary>
		public string LastGeneratedSql
		{
			get
			{
				if(this._sbSql!=null)
				{
					return this._sbSql.ToString();
				}
				else
					return String.Empty;
			}
		}

		/// <summary>
		/// Generate a SQL statement for deleting purpose based on the business object given.
		/// </summary>
		/// <param name="obj"></param>
		public CSql GenDeleteSql(object obj)
		{
			return this.DoGenDeleteSql(obj, null, true);
		}
	
		/// <summary>
		/// Generate a SQL statement for deleting purpose based on the business object given.
		/// </summary>
		/// <param name="obj">The business object from which a SQL statement is generated</param>
		/// <param name="delete_by_primary_key">It is set to true to include the WHERE clause with primary key fields.</param>
		public CSql GenDeleteSql(object obj, bool delete_by_primary_key)
		{
			return this.DoGenDeleteSql(obj, null, delete_by_primary_key);
		}

		/// <summary>
		/// Generate a SQL statement for deleting purpose based on the business object given.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="obj_sql"></param>
		public CSql GenDeleteSql(object obj, CSql obj_sql)
		{
			return this.DoGenDeleteSql(obj, obj_sql, true);
		}

		/// <summary>
		/// Generate a SQL statement for deleting purpose based on the business object given.
		/// </summary>
		/// <param name="obj">The business object from which a SQL statement is generated</param>
		/// <param name="obj_sql"></param>
		/// <param name="delete_by_primary_key">It is set to true to include the WHERE clause with primary key fields.</param>
		public CSql GenDeleteSql(object obj, CSql obj_sql, bool delete_by_primary_key)
		{
			return this.DoGenDeleteSql(obj, obj_sql, delete_by_primary_key);
		}

		private CSql DoGenDeleteSql(object obj, CSql obj_sql, bool delete_by_primary_key)
		{
			if(obj!=null && obj is System.Type)
			{
				throw new System.ArgumentNullException("'obj' cannot be Type class. It should be an instance of business object.");
			}
            CMetaInfo mi = CMetaInfoRegistry.MetaInfos[obj.GetType()];
			CPropertyDictionary pd = mi.GetPropertyDictionary();

            this.InitSql();

            string sqlWhere;
            // 2006/08/26 - Defect - It didn't consider the WHERE clause specified in obj_sql
            //				!!! Fixed !!!
            if (obj_sql != null && obj_sql.WhereFields.Count > 0)
            {
                sqlWhere = this.FmtWhereClause(obj_sql.WhereFields);
                this._sbSql.AppendFormat("DELETE FROM {0} {1}", mi.ComposeTableName(), sqlWhere);
            }
			else
			{
				this._sbSql.AppendFormat("DELETE FROM ");
				this._sbSql.Append( mi.ComposeTableName());
				if(delete_by_primary_key)
				{
					if(mi.PrimaryKey.Count>0)
					{
						sqlWhere = this.FmtWhereClauseByPrimaryKey(obj, mi);
						this._sbSql.Append(sqlWhere);
					}
				}
			}
			if(obj_sql==null)
				obj_sql = new CSql();

			obj_sql.Sql = this._sbSql.ToString();
			return obj_sql;
			
		}

		/// <summary>
		/// Generate a SQL statement for deleting purpose based on the business object given.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="obj_delete_sql"></param>
		/// <param name="delete_by_primary_key">It determines whether the WHERE clause will be generated by the primary key fields if no where fields specified in the obj_delete_sql.</param>
		public CDeleteSql GenDeleteSql(object obj, CDeleteSql obj_delete_sql, bool delete_by_primary_key)
		{
			if(obj!=null && obj is System.Type)
			{
				throw new System.ArgumentNullException("'obj' cannot be Type class. It should be an instance of business object.");
			}
            CMetaInfo mi = CMetaInfoRegistry.MetaInfos[obj.GetType()];
			CPropertyDictionary pd = mi.GetPropertyDictionary();

            this.InitSql();

            string sqlWhere;
            // 2006/08/26 - Defect - It didn't consider the WHERE clause specified in obj_sql
            //				!!! Fixed !!!
            if (obj_delete_sql != null && obj_delete_sql.WhereFields.Count > 0)
            {
                sqlWhere = this.FmtWhereClause(obj_delete_sql.WhereFields);
                this._sbSql.AppendFormat("DELETE FROM {0} {1}", mi.ComposeTableName(), sqlWhere);
            }
            else
            {
                this._sbSql.AppendFormat("DELETE FROM ");
                this._sbSql.Append(mi.ComposeTableName());
                if (delete_by_primary_key)
                {
                    if (mi.PrimaryKey.Count > 0)
                    {
                        sqlWhere = this.FmtWhereClauseByPrimaryKey(obj, mi);
                        this._sbSql.Append(sqlWhere);
                    }
                }
            }
			if(obj_delete_sql==null)
				obj_delete_sql = new CDeleteSql();

			obj_delete_sql.Sql = this._sbSql.ToString();
			return obj_delete_sql;
		}

		/// <summary>
		/// Generate a SQL statement for inserting purpose based on the business object given.
		/// </summary>
		/// <param name="obj"></param>
		public CSql GenInsertSql(object obj)
		{
			return this.DoGenInsertSql(obj, null);
		}

		/// <summary>
		/// Generate a SQL statement for inserting purpose based on the business object given.
		/// </summary>
		/// <param name="obj">The business object from which a SQL statement is generated</param>
		/// <param name="obj_sql"></param>
		public CSql GenInsertSql(object obj, CSql obj_sql)
		{
			return this.DoGenInsertSql(obj, obj_sql);
		}

		private CSql DoGenInsertSql(object obj, CSql obj_sql)
		{
			if(obj!=null && obj is System.Type)
			{
				throw new System.ArgumentNullException("'obj' cannot be Type class. It should be an instance of business object.");
			}
            CMetaInfo mi = CMetaInfoRegistry.MetaInfos[obj.GetType()];

            this.InitSql();

            this._sbSql.AppendFormat("INSERT INTO {0} (", mi.ComposeTableName());
            bool bAppendValueSparator = false;

            // Select fields can be specified by the SELECT clause in obj_sql.
            if (obj_sql != null && obj_sql.SelectFields.Count > 0)
            {
                CPropertyDictionary pd = mi.GetPropertyDictionary();
                PropertyInfo pi;
                for (int i = 0; i < obj_sql.SelectFields.Count; i++)
                {
                    pi = pd[obj_sql.SelectFields[i].FieldName];
                    if (CSqlStm.ShouldIncludeInSqlScript(pi.PropertyType))
                    {

                        this.DoGenInsertSql(obj, pi, ref this._sbSql, ref this._sbValues, ref bAppendValueSparator);
                    }
                }
            }
            else
            {
                PropertyInfo[] pis = mi.GetProperties();
                for (int i = 0; i < pis.Length; i++)
                {
                    if (obj_sql != null && obj_sql.ExcludedFields.Count > 0 && obj_sql.ExcludedFields.Contains(pis[i].Name))
                        continue;

                    if (CSqlStm.ShouldIncludeInSqlScript(pis[i].PropertyType))
                    {
                        this.DoGenInsertSql(obj, pis[i], ref this._sbSql, ref this._sbValues, ref bAppendValueSparator);
                    }
                }
            }

			this._sbSql.AppendFormat(") VALUES ({0})", this._sbValues.ToString());
			if(obj_sql==null)
				obj_sql = new CSql();

			obj_sql.Sql = this._sbSql.ToString();
			return obj_sql;
		}

		// 'append_value_separator' will be true if a value item has been appended to the 'sbSql'. It will help to investigate whether a separator
		// needs to be appended to the end of the value item.
		private void DoGenInsertSql(object obj, PropertyInfo pi, ref StringBuilder sbSql, ref StringBuilder sbValues, ref bool append_value_separator)
		{
			if(pi.CanRead && pi.CanWrite)
			{
				string strPropVal;
				strPropVal = CAdapterFuncs.FmtValueForSqlStatement( pi.GetValue(obj, null));
				if( append_value_separator == true )
				{
					sbSql.Append("," + CAdapterFuncs.FmtFieldName(pi.Name) );
					sbValues.Append("," + strPropVal);
				}
				else
				{
					sbSql.Append( CAdapterFuncs.FmtFieldName(pi.Name));
					sbValues.Append(strPropVal);
				}
				append_value_separator = true;
			}
		}

		/// <summary>
		/// Generate a SQL statement for inserting purpose based on the business object given.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="obj_insert_sql"></param>
		public CInsertSql GenInsertSql(CInsertSql obj_insert_sql)
		{
			return this.GenInsertSql(obj_insert_sql.ParentObject, obj_insert_sql);
		}

		/// <summary>
		/// Generate a SQL statement for inserting purpose based on the business object given.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="obj_insert_sql"></param>
		public CInsertSql GenInsertSql(object obj, CInsertSql obj_insert_sql)
		{
			if(obj!=null && obj is System.Type)
			{
				throw new System.ArgumentNullException("'obj' cannot be Type class. It should be an instance of business object.");
			}

			CSelectFields arrFields = obj_insert_sql.InsertFields;
			CExcludedFields arrExcludedFields = obj_insert_sql.ExcludedFields;
            CMetaInfo mi = CMetaInfoRegistry.MetaInfos[obj.GetType()];

            this.InitSql();

			bool bAppendValueSparator = false;
			this._sbSql.AppendFormat("INSERT INTO {0} (", mi.ComposeTableName());
			if(arrFields!=null && arrFields.Count>0)
			{
				CPropertyDictionary pd = mi.GetPropertyDictionary();
				PropertyInfo pi;
				for(int i=0; i<arrFields.Count; i++)
				{
					pi = pd[arrFields[i].FieldName];
					if(CSqlStm.ShouldIncludeInSqlScript(pi.PropertyType))
					{
						this.DoGenInsertSql(obj, pi, ref this._sbSql, ref this._sbValues, ref bAppendValueSparator);
					}
				}
			}
			else
			{
				PropertyInfo[] pis = mi.GetProperties();
				for(int i=0; i<pis.Length; i++)
				{
					if(arrExcludedFields!=null && arrExcludedFields.Count>0 && arrExcludedFields.Contains(pis[i].Name))
						continue;

					if(CSqlStm.ShouldIncludeInSqlScript(pis[i].PropertyType))
					{
						this.DoGenInsertSql(obj, pis[i], ref this._sbSql, ref this._sbValues, ref bAppendValueSparator);
					}
				}
			}

			this._sbSql.AppendFormat(") VALUES ({0})", this._sbValues.ToString());
			if(obj_insert_sql==null)
				obj_insert_sql = new CInsertSql();

			obj_insert_sql.Sql = this._sbSql.ToString();
			return obj_insert_sql;
		}

		/// <summary>
		/// Generate an insert statement from a CBackupRecord which data is from the business object"
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="obj_insert_sql"></param>
		/// <returns></returns>
		public CInsertSql GenInsertSql(CBackupRecord obj_backup, CInsertSql obj_insert_sql)
		{
			if(obj_backup.ParentObject!=null && obj_backup.ParentObject is System.Type)
			{
				throw new System.ArgumentNullException("'obj_backup.ParentObject' cannot be Type class. It should be an instance of business object.");
			}

			object[] attrs;
            CMetaInfo mi = CMetaInfoRegistry.MetaInfos[obj_backup.ParentObject.GetType()];

            this.InitSql();

            bool bAppendValueSparator = false;
            this._sbSql.AppendFormat("INSERT INTO {0}{1} (", mi.ComposeTableName(), CAdapterFuncs.AuditTableNamePostfix);
			PropertyInfo[] pis = mi.GetProperties();
			for(int i=0; i<pis.Length; i++)
			{
				attrs = pis[i].GetCustomAttributes(typeof(ThisIsNotTableField), true);
				if(!CFuncs.IsEmpty((System.Collections.IList)attrs))
					continue;
				
				this.DoGenInsertSql(obj_backup.ParentObject, pis[i], ref this._sbSql, ref this._sbValues, ref bAppendValueSparator);
			}

			pis = obj_backup.GetType().GetProperties();
			for(int i=0; i<pis.Length; i++)
			{
				attrs = pis[i].GetCustomAttributes(typeof(ThisIsNotTableField), true);
				if(!CFuncs.IsEmpty((System.Collections.IList)attrs))
					continue;
				
				if( CFuncs.IsEqual(pis[i].Name, "parentobject") )
					continue;

				bAppendValueSparator = true;// there is always at least the "ParentObject", so this is true.
				this.DoGenInsertSql(obj_backup, pis[i], ref this._sbSql, ref this._sbValues, ref bAppendValueSparator);
			}

			this._sbSql.AppendFormat(") VALUES ({0})", this._sbValues.ToString());
			if(obj_insert_sql==null)
				obj_insert_sql = new CInsertSql();

			obj_insert_sql.Sql = this._sbSql.ToString();
			return obj_insert_sql;
        }

        #region Generating INSERT SQLs for commands runned in C# for DB adaptions. (appended after 2009/01/01)

        /// <summary>
        /// Generate a INSERT sql template for the given DataTable, where the field names will be replaced by
        /// the records' values(provided by method GenInsertSqlForDataRow()) in the DataRow.
        /// </summary>
        /// <param name="tb_name">Table name of the DataTable</param>
        /// <param name="tb">The original data table which is used to generate the INSERT sql template</param>
        /// <returns>StringBuilder that contains the template of the INSERT sql statement for the given DataTables' structure</returns>
        public StringBuilder GenInsertSqlTemplate(string tb_name, DataTable tb)
        {
            return this.GenInsertSqlTemplate(tb_name, tb, string.Empty, string.Empty);
        }

        /// <summary>
        /// Generate a INSERT sql template for the given DataTable, where the field names will be replaced by
        /// the records' values(provided by method GenInsertSqlForDataRow()) in the DataRow.
        /// For each field name, the 'field_name_prefix' and 'field_name_postfix' will be appended in the front and the end.
        /// </summary>
        /// <param name="tb_name">Table name of the DataTable</param>
        /// <param name="tb">The original data table which is used to generate the INSERT sql template</param>
        /// <param name="field_name_prefix">Prefix appended to each field name in the generated template; e.g. '['</param>
        /// <param name="field_name_postfix">Postfix appended to each field name in the generated template; e.g. ']'</param>
        /// <returns>StringBuilder that contains the template of the INSERT sql statement for the given DataTables' structure</returns>
        public StringBuilder GenInsertSqlTemplate(string tb_name, DataTable tb, string field_name_prefix, string field_name_postfix)
        {
            if (tb == null)
            {
                throw new ArgumentNullException("tb cannot be null");
            }

            var sb = new StringBuilder();
            var sbFields = new StringBuilder();
            var sbFieldNames = new StringBuilder();

            foreach (DataColumn col in tb.Columns)
            {
                if (CFuncs.IsEqual(col.ColumnName, "timestamp"))
                {
                    continue;
                }

                if (sbFields.Length > 0)
                    sbFields.Append(",");

                sbFields.Append(field_name_prefix).Append(col.ColumnName).Append(field_name_postfix);

                if (sbFieldNames.Length > 0)
                    sbFieldNames.Append(",");

                sbFieldNames.AppendFormat("<{0}>", col.ColumnName);
            }

            sb.AppendFormat("INSERT INTO {0}({1}) VALUES ({2});", tb_name, sbFields.ToString(), sbFieldNames.ToString());
            
            return sb;
        }

        /// <summary>
        /// Replace all the field names by the actual values of the given DataRow object, which belongs to the same DataTable
        /// provided to the GenInsertSqlTemplate().
        /// </summary>
        /// <param name="sbSql_template">StringBuilder that contains the sql template.</param>
        /// <param name="row">DataRow object that provides the source data to replace the field names.</param>
        /// <returns>INSERT statement for the valued data together with the fixed template.</returns>
        public string GenInsertSqlForDataRow(StringBuilder sbSql_template, DataRow row)
        {
            if (sbSql_template == null)
            {
                throw new System.ArgumentNullException("sbSql_template cannot be null");
            }
            if (row == null)
            {
                throw new System.ArgumentNullException("row cannot be null");
            }
            if (row.Table == null)
            {
                throw new System.ArgumentNullException("row.Table cannot be null");
            }

            var sb = new StringBuilder(sbSql_template.ToString());

            string strColumnName;
            string strVal;
            object oVal;
            foreach (DataColumn col in row.Table.Columns)
            {
                if (CFuncs.IsEqual(col.ColumnName, "timestamp"))
                {
                    // MS SQL support timestamp data type which is a CSqlVarBinary.
                    // It is to support lock mechanism, where timestamp data type can not be specified in value.
                    continue;
                }
                else
                    strColumnName = string.Format("<{0}>", col.ColumnName);
                
                oVal = row[col.ColumnName];
                if (oVal is DBNull)
                    strVal = "NULL";
                else if (col.DataType == typeof(byte[]))
                {
                    // The value of this column is a bit string which should be converted to a ASCII string
                    // and then SqlStr().
                    strVal = CDbFuncs.SqlStr(Encoding.ASCII.GetString((byte[])oVal));
                }
                else
                    strVal = CAdapterFuncs.FmtValueForSqlStatement(row[col.ColumnName]);
                
                sb.Replace(strColumnName, strVal);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Generate the INSERT statements for the given DataTable.
        /// </summary>
        /// <param name="tb_name">Table name of the DataTable</param>
        /// <param name="tb">The source DataTable from which the INSERT statements are generated.</param>
        /// <param name="field_name_prefix">Prefix of the field name which will be appended to all field names in the generated sql statements.</param>
        /// <param name="field_name_postfix">Postfix of the field name which will be appended to all field names in the generated sql statements.</param>
        /// <returns></returns>
        public string GenInsertSqlForDataTable(string tb_name, DataTable tb, string field_name_prefix, string field_name_postfix)
        {
            StringBuilder tb_sql = this.GenInsertSqlTemplate(tb_name, tb, field_name_prefix, field_name_postfix);
            var sb = new StringBuilder(tb.Columns.Count * 20 * tb.Rows.Count);
            string row_sql;
            foreach (DataRow row in tb.Rows)
            {
                row_sql = this.GenInsertSqlForDataRow(tb_sql, row);
                sb.Append(row_sql).Append("\r\n");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Fill the command parameters with the data in the specified row, from which a parameter name and a value will match.
        /// </summary>
        /// <param name="cmd">ADO.NET command object, the parameters of which are not filled with values</param>
        /// <param name="row">The row in the data table, the field of which will be matching to the parameter in the given command</param>
        /// <param name="bTranslate_value_to_access_db_compatible">It will translate the row's value to be access database compatible if True specified.</param>
        public void FillCmdWithDataRow(IDbCommand cmd, DataRow row, bool bTranslate_value_to_access_db_compatible)
        {
            if (cmd == null)
            {
                throw new System.ArgumentNullException("cmd cannot be null");
            }
            if (row == null)
            {
                throw new System.ArgumentNullException("row cannot be null");
            }
            if (row.Table == null)
            {
                throw new System.ArgumentNullException("row.Table cannot be null");
            }

            object oVal;
            IDbDataParameter param;
            foreach (DataColumn col in row.Table.Columns)
            {
                oVal = row[col.ColumnName];
                if (bTranslate_value_to_access_db_compatible)
                {
                    if (!(oVal is DBNull))
                    {
                        if (oVal.GetType() == typeof(Guid))
                        {
                            oVal = CFuncs.ToStr(CFuncs.ToGuid(oVal));
                        }
                        else if (oVal.GetType() == typeof(byte[]))
                        {
                            // The value of this column is a bit string which should be converted to a ASCII string
                            oVal = System.Text.Encoding.ASCII.GetString((byte[])oVal);
                        }
                    }
                }

                // get the data parameter
                param = (IDbDataParameter)cmd.Parameters[col.ColumnName];
                
                // set the value
                param.Value = oVal;
            }
        }

        #endregion

		/// <summary>
		/// Generate a SQL statement for selecting purpose based on the CSql, where all the
		///		SELECT ... FROM...
		///		WHERE ...
		///		ORDER BY ...
		/// are specified in a CSql object.
		/// It is useful to generate such a SQL statement when there is no business object or when 
		/// you don't want a business object to specify how to generate a specialized(DB) SQL statement,
		/// e.g. you don't want to delegate the SQL generation works to a business object.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="obj_sql"></param>
		public CSql GenSelectSql(CSql obj_sql)
		{
			return this.GenSelectSql(null, obj_sql);
		}

		/// <summary>
		/// Generate a SQL statement for selecting purpose based on the business object and obj_sql given.
		/// </summary>
		/// <param name="obj">The business object from which a SQL statement is generated</param>
		/// <param name="obj_sql"></param>
		public CSql GenSelectSql(object obj, CSql obj_sql)
		{
			if(obj!=null && obj is System.Type)
			{
				throw new System.ArgumentNullException("'obj' cannot be Type class. It should be an instance of business object.");
			}

			if(obj_sql==null)
			{
				// Apply the default setting if the target_csql is not given

                this.InitSql();

				this.DoGenSelectSql_SELECT(obj, null, null, ref this._sbSql, null);
				this.DoGenSelectSql_FROM(obj, null, ref this._sbSql, obj_sql);
				obj_sql = new CSql();
				obj_sql.Sql = this._sbSql.ToString();
			}
			else
			{
                int sql_capacity = obj_sql.SelectFields.Count * 10 + obj_sql.Joins.Count * 10 + obj_sql.WhereFields.Count * 20;
                this.InitSql(sql_capacity, 0);

				this.DoGenSelectSql_SELECT(obj, obj_sql.SelectFields, obj_sql.ExcludedFields, ref this._sbSql, obj_sql);
				this.DoGenSelectSql_FROM(obj, obj_sql.Joins, ref this._sbSql, obj_sql);
				this.DoGenSelectSql_WHERE(obj, obj_sql.WhereFields, ref this._sbSql);
				if(obj_sql.Union.Count>0)
				{
					StringBuilder sbSqlOrg = new StringBuilder(this._sbSql.ToString());
					for(int i=0; i<obj_sql.Union.Count; i++)
					{
						CFuncs.EmptyStringBuilder(this._sbSql);
						this.GenSelectSql(obj, obj_sql.Union[i].Sql);
						sbSqlOrg.Append("\n ").Append(obj_sql.Union[i].Union.ToString().Replace("_", " ")).Append(" \n").Append(obj_sql.Union[i].Sql.Sql);
					}
					CFuncs.EmptyStringBuilder(this._sbSql); 
					this._sbSql.Append(sbSqlOrg.ToString());
				}
				this.DoGenSelectSql_GROUP_BY(obj, obj_sql.GroupBy, ref this._sbSql);
				this.DoGenSelectSql_HAVING(obj, obj_sql.Having, ref this._sbSql);
				this.DoGenSelectSql_ORDER_BY(obj, obj_sql.OrderBy, ref this._sbSql, obj_sql);

				obj_sql.Sql = this._sbSql.ToString();
			}

			return obj_sql;
		}

		// SELECT clause:
		//		If only CSql is specified, e.g. CSql csql = new CSql()
		//		And the define field should be specified with SELECT clause:
		//			csql.SelectDefine("acct_id");
		//			csql.SelectDefine("..."); <repeated times>
		//		And no further statement is needed, then CSql should contain the full SELECT statement.
		private void DoGenSelectSql_SELECT(object obj, CSelectFields selectFields, 
			CExcludedFields excluded_fields, ref StringBuilder sbSql, CSql obj_sql)
		{
			PropertyInfo[] mis;
            CMetaInfo mi = null;
			string field;
            bool shouldAddComma = false;

			sbSql.Append("SELECT ");
            if (selectFields == null || (selectFields.Count == 0 && obj != null))
            {
                // field does not exist: the corresponding values should be got from the object
                // obj is not null
                mi = CMetaInfoRegistry.MetaInfos[obj.GetType()];
                mis = mi.GetProperties();
                for (int i = 0; i < mis.Length; i++)
                {
                    if (excluded_fields != null && excluded_fields.Count > 0 && excluded_fields.Contains(mis[i].Name))
                        continue;

                    if (mis[i].CanRead == false || mis[i].CanWrite == false)
                        continue;

                    field = mi.InsertTableAlias(CAdapterFuncs.FmtFieldName(mis[i].Name));// Format proper SQL easily resolved by the adapter, e.g. MS_SQL's [fieldName]
                    if (shouldAddComma == false)
                    {
                        sbSql.Append(field);
                        shouldAddComma = true;
                    }
                    else
                    {
                        sbSql.Append("," + field);
                    }
                }
            }
            else if (selectFields.Count > 0)
            {
                for (int i = 0; i < selectFields.Count; i++)
                {
                    CSelectFieldItem sfItem = selectFields[i];

                    if (shouldAddComma)
                        sbSql.Append(',');

                    if (sfItem.ParentType == null)
                    {
                        field = this.FormatSelectFieldWithSummaryFunction(sfItem.SummaryFunction, sfItem.FieldName, sfItem.Alias);
                    }
                    else
                    {
                        if (mi == null || mi.ObjectType != sfItem.ParentType)
                        {
                            mi = CMetaInfoRegistry.MetaInfos[sfItem.ParentType];
                            sbSql.Append("\n");
                        }
                        field = this.FormatSelectFieldWithSummaryFunction(sfItem.SummaryFunction, sfItem.FieldName, mi.TableAlias, sfItem.Alias);
                    }
                    sbSql.Append(field);

                    shouldAddComma = true;
                }
            }
            else
            {
                // All the fields should be retrieved from the table.
                // The insertion of a table alias is necessary for some complex (i.e.
                // having join operator) object, which contains several same named fields
                if (obj_sql != null)
                {
                    if (mi == null)
                    {
                        if (obj != null)
                        {
                            mi = CMetaInfoRegistry.MetaInfos[obj.GetType()];
                        }
                        else if (obj_sql.ParentObject != null)
                        {
                            mi = CMetaInfoRegistry.MetaInfos[obj_sql.ParentObject.GetType()];
                        }
                    }

                    if (mi != null && CFuncs.IsEmpty(mi.TableAlias) == false)
                    {
                        sbSql.Append(mi.TableAlias).Append(".");
                    }
                }

                sbSql.Append("*");
            }
		}


		private string FormatSelectFieldWithSummaryFunction(SummaryFunctionEnum summary_func, 
															string field_name, 
															string field_alias)
		{
			return FormatSelectFieldWithSummaryFunction(summary_func, field_name, string.Empty, field_alias);
		}

		private string FormatSelectFieldWithSummaryFunction(SummaryFunctionEnum summary_func, 
															string field_name, string tb_alias,
															string field_alias)
		{
            string strRetVal;

			if(!String.IsNullOrEmpty(tb_alias))
			{
				if(summary_func==SummaryFunctionEnum.NONE || field_name!="*")
				{
					field_name = tb_alias + "." + field_name;
				}
			}

			switch(summary_func)
			{
				case SummaryFunctionEnum.AVG:
					strRetVal = string.Format("AVG({0})", field_name);
					break;
				case SummaryFunctionEnum.COUNT:
					strRetVal = string.Format("COUNT({0})", field_name);
					break;
				case SummaryFunctionEnum.MAX:
					strRetVal = string.Format("MAX({0})", field_name);
					break;
				case SummaryFunctionEnum.MIN:
					strRetVal = string.Format("MIN({0})", field_name);
					break;
				case SummaryFunctionEnum.SUM:
					strRetVal = string.Format("SUM({0})", field_name);
					break;
				default:
					strRetVal = field_name;
					break;
			}

			if(!String.IsNullOrEmpty(field_alias))
			{
				strRetVal = strRetVal + " AS " + field_alias;
			}

			return strRetVal;
		}

		// FROM clause:
		//		If FROM clause is empty, the obj given will generate the FROM clause accordingly.
		//		If FROM clause is NOT empty, the obj given is ignored. If obj == null, then obj_sql can not be null and
		//						its obj_sql.ParentObject can not be null either.
		//		Because in whatever way, the FROM clause should have a part of the first table.
		private void DoGenSelectSql_FROM(object obj, CJoins joins, ref StringBuilder sbSql, CSql obj_sql)
		{
			if(obj==null)
			{
				if(joins==null && obj_sql==null)
				{
					throw new System.ArgumentNullException("You should pass in at least one of the obj, joins or obj_sql parameters.");
				}
				if(joins==null && obj_sql!=null && obj_sql.ParentObject==null)
				{
					throw new System.ArgumentNullException("You should specify either obj or obj_sql.ParentObject.");
				}
				if(joins!=null && joins.Count==0 && obj_sql!=null && obj_sql.ParentObject==null)
				{
					throw new System.ArgumentNullException("You should specify either obj or obj_sql.ParentObject.");
				}
			}

			object joinItem;
            CMetaInfo miParent = null;
            CMetaInfo miChild = null;

			sbSql.Append("\n FROM ");

			if(joins==null || joins.Count==0)
			{
				// If no join specified, but there is an object or a parent object given, we need to
				// construct the join list by our own operation.
				// if no join specified and no parent object specified, then do nothing
				if(obj!=null ||
					obj==null && joins==null && obj_sql!=null && obj_sql.ParentObject!=null ||
					obj==null && joins!=null && joins.Count==0 && obj_sql!=null && obj_sql.ParentObject!=null)
				{
					// Only add the first iterm as a root parent in the FROM part
					if(obj==null)
					{
						obj = obj_sql.ParentObject;
					}
					{
                        miParent = CMetaInfoRegistry.MetaInfos[obj.GetType()];
						sbSql.Append(miParent.ComposeTableName());
						if(!String.IsNullOrEmpty(miParent.TableAlias))
						{
							sbSql.Append(" ").Append(miParent.TableAlias);
						}
						sbSql.Append(" \n");
					}
				}
			}

			if(joins!=null)
			{
				for(int i=0; i<joins.Count; i++)
				{
					joinItem = joins[i];
					if(miParent==null || miParent.ObjectType != joins[i].ParentType)
					{
                        miParent = CMetaInfoRegistry.MetaInfos[joins[i].ParentType];
					}
					if(joins[i].ParentType!=null && joins[i].ChildType==null)
					{
						sbSql.Append(miParent.ComposeTableName(true));
					}
					else if(joins[i].ParentType!=null && joins[i].ChildType!=null)
					{
						if(miChild==null || miChild.ObjectType != joins[i].ChildType)
						{
                            miChild = CMetaInfoRegistry.MetaInfos[joins[i].ChildType];
						}

                        CObjectRelationship r = CMetaInfoRegistry.Relationships.GetRelationship(joins[i].ParentType, joins[i].ChildType, true);

						if(i==0)
						{
							sbSql.Append(miParent.ComposeTableName(true)).Append("\n");
						}
						sbSql.Append(" ").Append(CAdapterFuncs.TranslateJoinType(joins[i].JoinType)).Append(" ");
						sbSql.Append(miChild.ComposeTableName(true));
						if(!(joins[i].JoinType == ObjectJoinEnum.MERGE))
						{
							sbSql.Append(" ON ").Append(r.GenRelationshipForSql(joins[i].JoinType)).Append("\n");
						}
					}
					else
					{
						throw new CInvalidObjectRelationshipException(joins[i].ChildType);
					}
				}
			}
		}

		private void DoGenSelectSql_WHERE(object obj, CWhereFields where_fields, ref StringBuilder  sbSql)
		{
			if(where_fields!=null && where_fields.Count > 0)
			{
				string strWhereFmt;

				if(obj!=null)
				{
					// If the parent type for the where item is not given, then the business object will be used to identify the parent type in 
					// formatting the where part.
					Type tb = obj.GetType();
                    for (int i = 0; i < where_fields.Count; i++)
                    {
                        if (where_fields[i].ParentType == null)
                        {
                            where_fields[i].ParentType = tb;
                        }
                    }
				}
				strWhereFmt = this.FmtWhereClause(where_fields, true);
				sbSql.Append(strWhereFmt);
			}
		}

		private void DoGenSelectSql_ORDER_BY(object obj, COrderBy order_by, ref StringBuilder  sbSql, CSql obj_sql)
		{
			int i;
            if (order_by != null && order_by.Count > 0)
            {
                sbSql.Append("\n ORDER BY ");

                string orderField;
                CMetaInfo mi = null;
                if (obj != null)
                {
                    mi = CMetaInfoRegistry.MetaInfos[obj.GetType()];
                }
                else if (obj_sql != null && obj_sql.ParentObject != null)
                {
                    mi = CMetaInfoRegistry.MetaInfos[obj_sql.ParentObject.GetType()];
                }

                for (i = 0; i < order_by.Count; i++)
                {
                    if (order_by[i].ParentType != null)
                    {
                        mi = CMetaInfoRegistry.MetaInfos[order_by[i].ParentType];
                    }
                    if (mi != null)
                    {
                        orderField = mi.InsertTableAlias(CAdapterFuncs.FmtFieldName(order_by[i].FieldName));
                        if (i == 0)
                        {
                            sbSql.Append(orderField);
                        }
                        else
                        {
                            sbSql.Append(",").Append(orderField);
                        }
                        if (order_by[i].SortBy == SortingDirectionEnum.DESC)
                        {
                            sbSql.Append(" ").Append(order_by[i].SortBy.ToString());
                        }
                    }
                }
            }
		}

		private void DoGenSelectSql_GROUP_BY(object obj, CGroupBy group_by, ref StringBuilder  sbSql)
		{
            if (group_by == null || group_by.Count == 0)
            {
                return;
            }
			
			sbSql.Append("\n GROUP BY ");
            CMetaInfo mi;
            CSelectFieldItem field_item;
            for (int i = 0; i < group_by.Count; i++)
            {
                string field;
                field_item = group_by[i];
                if (field_item.ParentType != null)
                {
                    mi = CMetaInfoRegistry.MetaInfos[field_item.ParentType];
                    field = this.FormatSelectFieldWithSummaryFunction(field_item.SummaryFunction, field_item.FieldName, mi.TableAlias, field_item.Alias);
                }
                else
                {
                    field = this.FormatSelectFieldWithSummaryFunction(field_item.SummaryFunction, field_item.FieldName, field_item.Alias);
                }

                sbSql.Append(field);
                if (i != group_by.Count - 1)
                {
                    sbSql.Append(",");
                }
            }
		}

		private void DoGenSelectSql_HAVING(object obj, CHaving having, ref StringBuilder sbSql)
		{
            if (having == null || having.Count == 0)
            {
                return;
            }

            sbSql.Append("\n HAVING ");
            string having_str = this.FmtWhereClause(having, true, false);
            sbSql.Append(having_str);
		}

		/// <summary>
		/// Generate a SQL statement for updating purpose based on the business object given.
		/// </summary>
		/// <param name="obj"></param>
		public CSql GenUpdateSql(object obj)
		{
			return this.DoGenUpdateSql(obj, null, true);
		}

		/// <summary>
		/// Generate a SQL statement for updating purpose based on the business object given.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="update_by_primary_key">It is set to true to include the WHERE clause with primary key fields.</param>
		public CSql GenUpdateSql(object obj, bool update_by_primary_key)
		{
			return this.DoGenUpdateSql(obj, null, update_by_primary_key);
		}

		/// <summary>
		/// Generate a SQL statement for updating purpose based on the business object given.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="obj_sql"></param>
		public CSql GenUpdateSql(object obj, CSql obj_sql)
		{
			return this.DoGenUpdateSql(obj, obj_sql, true);
		}

		/// <summary>
		/// Generate a SQL statement for updating purpose based on the business object given.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="obj_sql"></param>
		/// <param name="update_by_primary_key">It is set to true to include the WHERE clause with primary key fields.</param>
		public CSql GenUpdateSql(object obj, CSql obj_sql, bool update_by_primary_key)
		{
			return this.DoGenUpdateSql(obj, obj_sql, update_by_primary_key);
		}

		private CSql DoGenUpdateSql(object obj, CSql obj_sql, bool update_by_primary_key)
		{
			if(obj!=null && obj is System.Type)
			{
				throw new System.ArgumentNullException("'obj' cannot be Type class. It should be an instance of business object.");
			}
            CMetaInfo mi = CMetaInfoRegistry.MetaInfos[obj.GetType()];
			string sqlWhere;
			CPropertyDictionary pd = mi.GetPropertyDictionary();
			bool bAppendValueSparator = false;

            this.InitSql();

            this._sbSql.AppendFormat("UPDATE {0} SET ", mi.ComposeTableName(false));

            // Select fields can be specified by the SELECT clause in obj_sql.
            if (obj_sql != null && obj_sql.SelectFields.Count > 0)
            {
                CPropertyDictionary pd2 = mi.GetPropertyDictionary();
                PropertyInfo pi;
                for (int i = 0; i < obj_sql.SelectFields.Count; i++)
                {
                    pi = pd2[obj_sql.SelectFields[i].FieldName];
                    if (CSqlStm.ShouldIncludeInSqlScript(pi.PropertyType))
                    {
                        this.DoGenUpdateSql_FieldValuePair(obj, pi, ref this._sbSql, ref bAppendValueSparator);
                    }
                }
            }
            else
            {
                PropertyInfo[] pis = mi.GetProperties();
                for (int i = 0; i < pis.Length; i++)
                {
                    if (obj_sql != null && obj_sql.ExcludedFields.Count > 0 && obj_sql.ExcludedFields.Contains(pis[i].Name))
                        continue;

                    if (CSqlStm.ShouldIncludeInSqlScript(pis[i].PropertyType))
                    {
                        this.DoGenUpdateSql_FieldValuePair(obj, pis[i], ref this._sbSql, ref bAppendValueSparator);
                    }
                }

                // Remove the last comma
                if (this._sbSql[this._sbSql.Length - 1] == ',')
                {
                    this._sbSql.Remove(this._sbSql.Length - 1, 1);
                }
            }

			// 2006/08/26 - Defect - It didn't consider the WHERE clause specified in obj_sql
			//				!!! Fixed !!!
			if(obj_sql!=null && obj_sql.WhereFields.Count > 0)
			{
				sqlWhere = this.FmtWhereClause(obj_sql.WhereFields);
				this._sbSql.Append(" ").Append( sqlWhere );
			}
			else if(update_by_primary_key)
			{
				if(mi.PrimaryKey.Count>0)
				{
					sqlWhere = this.FmtWhereClauseByPrimaryKey(obj, mi);
					this._sbSql.Append( sqlWhere);
				}
			}

			// One update field must exists to make sense of UPDATE
			if(obj_sql==null)
				obj_sql = new CSql();

			obj_sql.Sql = this._sbSql.ToString();
			return obj_sql;
		}

		private void DoGenUpdateSql_FieldValuePair(object obj, PropertyInfo pi, ref StringBuilder sbSql, ref bool append_value_separator)
		{
			if(pi.CanRead && pi.CanWrite)
			{
				//For example
				//	UPDATE acct_day_trade SET cnt_stk_id=123,buy_sell_amt=121.232 WHERE id=12
				string strValue, strFieldName;
				strValue = CAdapterFuncs.FmtValueForSqlStatement( pi.GetValue(obj, null));
				strFieldName = CAdapterFuncs.FmtFieldName(pi.Name);
                if (append_value_separator == true)
					sbSql.Append(",");
				sbSql.Append(strFieldName).Append("=").Append(strValue);
				append_value_separator = true;
			}
		}

        private void DoGenUpdateSql_FieldValuePair_Blob(object obj, PropertyInfo pi, ref StringBuilder sbSql, 
            bool append_value_separator, string cmd_param_placeholder)
		{
			if(pi.CanRead && pi.CanWrite)
			{
                //For example
                //  MS_SQL: UPDATE acct_day_trade SET cnt_bnm_data=@ WHERE id=12
                //	MS_ACCESS: UPDATE acct_day_trade SET cnt_bnm_data=?
				string strFieldName = CAdapterFuncs.FmtFieldName(pi.Name);
                
                string strParamPlaceholder = cmd_param_placeholder;
                if (cmd_param_placeholder == "@")
                {
                    // For MS_SQL, we want to display the more meaningful message, i.e. @field_name
                    // while for others, we simply use the placeholder, e.g. ? for Access
                    strParamPlaceholder = strParamPlaceholder + strFieldName;
                }
                sbSql.Append(strFieldName).Append("=").Append(strParamPlaceholder);
                
                if (append_value_separator == true)
					sbSql.Append(",");
			}
		}

        /// <summary>
        /// This method is used for update the database based on a remote message.
        /// It will not generate a search part of SQL, where a search object is provided.
        /// </summary>
        /// <param name="obj">The business object from which a SQL statement is generated</param>
        /// <param name="obj_sql">A CUpdateSql object that has properties to specify which fields to search for, which fields are not included in the update field scoep and the where clause.</param>
        /// <param name="update_by_primary_key">It determines whether the WHERE clause will be generated by the primary key fields if no where fields specified in the obj_update_sql.</param>
        /// <returns></returns>
        public CUpdateSql GenUpdateSql(object obj, CUpdateSql obj_sql, bool update_by_primary_key)
		{
            if (obj != null && obj is System.Type)
            {
                throw new System.ArgumentNullException("'obj' cannot be Type class. It should be an instance of business object.");
            }
            CMetaInfo mi = CMetaInfoRegistry.MetaInfos[obj.GetType()];
            string sqlWhere;
            CPropertyDictionary pd = mi.GetPropertyDictionary();
            bool bAppendValueSparator = false;

            this.InitSql();

            this._sbSql.AppendFormat("UPDATE {0} SET ", mi.ComposeTableName(false));

            if (obj_sql != null && obj_sql.SetFields.Count > 0)
            {
                CPropertyDictionary pd2 = mi.GetPropertyDictionary();
                PropertyInfo pi;
                for (int i = 0; i < obj_sql.SetFields.Count; i++)
                {
                    if (obj_sql.SetFields[i].ParentType == null)
                    {
                        if (bAppendValueSparator)
                        {
                            this._sbSql.Append(",");
                        }
                        this._sbSql.Append(obj_sql.SetFields[i].FieldName);
                        bAppendValueSparator = true;
                    }
                    else
                    {
                        pi = pd2[obj_sql.SetFields[i].FieldName];
                        if (CSqlStm.ShouldIncludeInSqlScript(pi.PropertyType))
                        {
                            this.DoGenUpdateSql_FieldValuePair(obj, pi, ref this._sbSql, ref bAppendValueSparator);
                        }
                    }
                }
            }
            else
            {
                PropertyInfo[] pis = mi.GetProperties();
                for (int i = 0; i < pis.Length; i++)
                {
                    if (obj_sql != null && obj_sql.ExcludedFields.Count > 0 && obj_sql.ExcludedFields.Contains(pis[i].Name))
                        continue;

                    if (CSqlStm.ShouldIncludeInSqlScript(pis[i].PropertyType))
                    {
                        this.DoGenUpdateSql_FieldValuePair(obj, pis[i], ref this._sbSql, ref bAppendValueSparator);
                    }
                }

                // Remove the last comma
                if (this._sbSql[this._sbSql.Length - 1] == ',')
                {
                    this._sbSql.Remove(this._sbSql.Length - 1, 1);
                }
            }

            // 2006/08/26 - Defect - It didn't consider the WHERE clause specified in obj_sql
            //				!!! Fixed !!!
            if (obj_sql != null && obj_sql.WhereFields.Count > 0)
            {
                sqlWhere = this.FmtWhereClause(obj_sql.WhereFields);
                this._sbSql.Append(" ").Append(sqlWhere);
            }
            else if (update_by_primary_key)
            {
                if (mi.PrimaryKey.Count > 0)
                {
                    sqlWhere = this.FmtWhereClauseByPrimaryKey(obj, mi);
                    this._sbSql.Append(sqlWhere);
                }
            }

            // One update field must exists to make sense of UPDATE
            if (obj_sql == null)
                obj_sql = new CUpdateSql();

            obj_sql.Sql = this._sbSql.ToString();
            return obj_sql;
		}

        /// <summary>
        /// Generate a SQL statement for updating purpose based on the business object given.
        /// This method should be used only on updating binary fields, because it will generate '?' as param place holder
        /// instead of the sql value for the current fields.
        /// </summary> 
        /// <param name="obj"></param>
        public CSql GenUpdateSqlForBlobFields(object obj, CSql obj_sql, bool update_by_primary_key, string param_placeholder_symbol)
        {
            if (obj != null && obj is System.Type)
            {
                throw new System.ArgumentNullException("'obj' cannot be Type class. It should be an instance of business object.");
            }
            CMetaInfo mi = CMetaInfoRegistry.MetaInfos[obj.GetType()];
            string sqlWhere;
            CPropertyDictionary pd = mi.GetPropertyDictionary();

            this.InitSql();

            this._sbSql.AppendFormat("UPDATE {0} SET ", mi.ComposeTableName(false));

            if (obj_sql != null && obj_sql.SelectFields.Count > 0 && obj_sql.WhereFields.Count > 0)
            {
                CPropertyDictionary pd2 = mi.GetPropertyDictionary();
                PropertyInfo pi;
                for (int i = 0; i < obj_sql.SelectFields.Count; i++)
                {
                    pi = pd2[obj_sql.SelectFields[i].FieldName];

                    if (CSqlStm.IsBlobField(pi.PropertyType))
                    {
                        this.DoGenUpdateSql_FieldValuePair_Blob(obj, pi, ref this._sbSql, (i != obj_sql.SelectFields.Count - 1), param_placeholder_symbol);
                    }
                }
            }
            else
            {
                PropertyInfo[] pis = mi.GetProperties();
                for (int i = 0; i < pis.Length; i++)
                {
                    if (obj_sql != null && obj_sql.ExcludedFields.Count > 0 && obj_sql.ExcludedFields.Contains(pis[i].Name))
                        continue;

                    if (CSqlStm.IsBlobField(pis[i].PropertyType))
                    {
                        this.DoGenUpdateSql_FieldValuePair_Blob(obj, pis[i], ref this._sbSql, (i != pis.Length - 1), param_placeholder_symbol);
                    }
                }

                // Remove the last comma
                if (this._sbSql[this._sbSql.Length - 1] == ',')
                {
                    this._sbSql.Remove(this._sbSql.Length - 1, 1);
                }
            }

            if (obj_sql != null && obj_sql.WhereFields.Count > 0)
            {
                sqlWhere = this.FmtWhereClause(obj_sql.WhereFields);
                this._sbSql.Append(" ").Append(sqlWhere);
            }
            else if (update_by_primary_key)
            {
                if (mi.PrimaryKey.Count > 0)
                {
                    sqlWhere = this.FmtWhereClauseByPrimaryKey(obj, mi);
                    this._sbSql.Append(sqlWhere);
                }
            }

            // One update field must exists to make sense of UPDATE
            if (obj_sql == null)
                obj_sql = new CSql();

            obj_sql.Sql = this._sbSql.ToString();
            return obj_sql;
        }
	}
}
