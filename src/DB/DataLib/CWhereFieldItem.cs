/*
 * Holds one column condition of a where clause: field name, comparison operator, joining operator,
 * optional summary function, a single value or BETWEEN bounds, and an optional subquery. Every
 * constructor except the empty one goes through Init, which stores the arguments and looks up the
 * table alias in CMetaInfoRegistry by parent type. Setting ParentType later repeats that lookup.
 * The BETWEEN constructors leave Value null and keep the bounds in Start_Value and End_Value.
 */
using System;

namespace Alnovo.DB.DataLib
{
	/// <summary>
	/// CWhereFieldItem is abstraction of a raw SQL where clause for a column without the table reference.
	/// </summary>
	[Serializable]
	public class CWhereFieldItem
	{
		private Type _parent_type;
		private string _sField_name;
		private string _value;
		private string _start_value;
		private string _end_value;
		/// <summary>
		/// Filled from the parent type's meta info; stays null when no parent type is given or no
		/// meta info is found, unless set through Alias.
		/// </summary>
		private string _alias;
		/// <summary>
		/// EQUAL and AND here are the defaults that constructors without those arguments pass on to
		/// Init.
		/// </summary>
		private SqlStmOperatorEnum _operator = SqlStmOperatorEnum.EQUAL;
		private SqlStmBitOperatorEnum _bit_operator = SqlStmBitOperatorEnum.AND;
		private SummaryFunctionEnum _summary_function = SummaryFunctionEnum.NONE;
		private bool _bAppend_tb_alias = true;  // By default, include table alias in SQL
		private CSql _sub_query = null; // In the query we can include a subquery for doing some complex selection

		public CWhereFieldItem()
		{
		}

		public CWhereFieldItem(Type parent_type, string sField_name)
		{
			// Field initializers run before this body, so this passes EQUAL and AND with a null
			// Value.
			this.Init(parent_type, sField_name, null, this._operator, this._bit_operator, SummaryFunctionEnum.NONE);
		}

		public CWhereFieldItem(Type parent_type, string sField_name, string sStart_value, string sEnd_Value, SqlStmBitOperatorEnum eBit_operator)
		{
			// Init resets the bounds to nothing, so they are assigned only after it returns.
			this.Init(parent_type, sField_name, null, SqlStmOperatorEnum.BETWEEN, eBit_operator, SummaryFunctionEnum.NONE);
			this._start_value = sStart_value;
			this._end_value = sEnd_Value;
		}

		public CWhereFieldItem(Type parent_type, string sField_name, string sStart_value, string sEnd_Value, SqlStmBitOperatorEnum eBit_operator, bool bAppend_tb_alias)
		{
			this.Init(parent_type, sField_name, null, SqlStmOperatorEnum.BETWEEN, eBit_operator, SummaryFunctionEnum.NONE);
			this._bit_operator = eBit_operator;
			this._start_value = sStart_value;
			this._end_value = sEnd_Value;
			this._bAppend_tb_alias = bAppend_tb_alias;
		}

		/// <summary>
		/// The joining operator falls back to the AND default.
		/// </summary>
		public CWhereFieldItem(Type parent_type, string sField_name, string value, SqlStmOperatorEnum eOperator)
		{
			this.Init(parent_type, sField_name, value, eOperator, this._bit_operator, SummaryFunctionEnum.NONE);
		}

		public CWhereFieldItem(Type parent_type, string sField_name, string value, SqlStmOperatorEnum eOperator, SqlStmBitOperatorEnum eBit_operator)
		{
			this.Init(parent_type, sField_name, value, eOperator, eBit_operator, SummaryFunctionEnum.NONE);
		}

		public CWhereFieldItem(Type parent_type, string sField_name, string value, SqlStmOperatorEnum eOperator, SqlStmBitOperatorEnum eBit_operator, SummaryFunctionEnum summary_func)
		{
			this.Init(parent_type, sField_name, value, eOperator, eBit_operator, summary_func);
		}

		/// <summary>
		/// Leaves _bAppend_tb_alias and _sub_query at their defaults of true and null; only the
		/// constructor taking bAppend_tb_alias changes the first.
		/// </summary>
		private void Init(Type parent_type, string sField_name, string value, SqlStmOperatorEnum eOperator, SqlStmBitOperatorEnum eBit_operator, SummaryFunctionEnum summary_func)
		{
			this._parent_type = parent_type;	
			this._sField_name = sField_name;
			this._value = value;
			this._bit_operator = eBit_operator;
			this._operator = eOperator;
			this._summary_function = summary_func;
			this.SetTableAlias();
		}

		/// <summary>
		/// Leaves the current alias in place when the parent type is null or the registry yields
		/// null, so an earlier alias is not cleared.
		/// </summary>
		private void SetTableAlias()
		{
			if(_parent_type == null)
			{
				return;
			}
			CMetaInfo minfo = CMetaInfoRegistry.MetaInfos[this._parent_type];
			if(minfo != null)
			{
				this._alias = minfo.TableAlias;
			}
		}

		public Type ParentType
		{
			get
			{
				return this._parent_type;
			}
			// Re-runs the alias lookup, overwriting any alias set by hand when meta info is found;
			// assigning null keeps the old alias.
			set
			{
				this._parent_type = value;
				this.SetTableAlias();
			}
		}

		public string FieldName
		{
			get
			{
				return this._sField_name;
			}
			set
			{
				this._sField_name = value;
			}
		}

		public string Value
		{
			get
			{
				return this._value;
			}
			set
			{
				this._value = value;
			}
		}

		public string Start_Value
		{
			get
			{
				return this._start_value;
			}
			set
			{
				this._start_value = value;
			}
		}

		public string End_Value
		{
			get
			{
				return this._end_value;
			}
			set
			{
				this._end_value = value;
			}
		}

		public SqlStmOperatorEnum Operator
		{
			get
			{
				return this._operator;
			}
			set
			{
				this._operator = value;
			}
		}

		public SqlStmBitOperatorEnum Bit_operator
		{
			get
			{
				return this._bit_operator;
			}
			set
			{
				this._bit_operator = value;
			}
		}

		/// <summary>
		/// A value set here is replaced the next time ParentType is assigned a type that has meta
		/// info.
		/// </summary>
		public string Alias{
			get
			{
				return this._alias;
			}
			set
			{
				this._alias = value;
			}
		}

		public SummaryFunctionEnum SummaryFunction
		{
			get
			{
				return this._summary_function;
			}
			set
			{
				this._summary_function = value;
			}
		}

		/// <summary>
		/// Defaults to true; the six-argument BETWEEN constructor or this setter can turn it off.
		/// </summary>
		public bool AppendTabelAlias
		{
			get
			{
				return this._bAppend_tb_alias;
			}
			set
			{
				this._bAppend_tb_alias = value;
			}
		}

		/// <summary>
		///  SubQuery to be included in the select statment.
		/// </summary>
		public CSql SubQuery
		{
			get
			{
				return this._sub_query;
			}
			set
			{
				this._sub_query = value;
			}
		}
	}
}
