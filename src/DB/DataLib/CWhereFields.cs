/*
 * Builds WHERE conditions as a list of CWhereFieldItem entries, each holding a field name, an
 * optional parent type, an operator, a bit operator and a value already turned into SQL text.
 * Typed Add overloads default to EQUAL joined by AND and funnel into DoAdd, which formats the
 * value. The object overload picks a typed overload by runtime type. Array overloads either join
 * all values into one IN list or add one item per value. AddBetween stores a formatted range, and
 * AddSubQuery stores a nested CSql in place of a value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Alnovo.Common;

namespace Alnovo.DB.DataLib
{
	/// <summary>
	/// A collection class of CWhereFieldItem objects.
	/// </summary>
	/// <remarks>Alnovointernal subject to change.</remarks>
	public class CWhereFields : List<CWhereFieldItem>
	{

		public CWhereFields()
		{
		}

		#region Add - Single
		/// <summary>
		/// Every single-value Add ends here, so an item always receives its value as text. For IN
		/// and NOT IN the value is passed through ToStr without formatting, because DoAddCollection
		/// has already formatted each element and joined them with commas. A plain string given
		/// with IN is therefore used exactly as supplied and must already be SQL-ready.
		/// </summary>
		private void DoAdd(Type parent_type, string sField, object value, SqlStmOperatorEnum eOperator, SqlStmBitOperatorEnum eBitOperator, bool bInclude_time_value)
		{
			//convert value to a string using DB formatting.
			string str = "";

			if(eOperator == SqlStmOperatorEnum.IN || eOperator == SqlStmOperatorEnum.NOT_IN)
			{
				str = CFuncs.ToStr(value);
			}
			else
			{
				// The include-time flag goes straight to the formatter; only the DateTime
				// overloads let the caller set it, and every other path passes true.
				str = CAdapterFuncs.FmtValueForSqlStatement(value, bInclude_time_value);
			}
			this.Add(new CWhereFieldItem(parent_type, sField, str, eOperator, eBitOperator));
		}
		/// <summary>
		/// Shortest form: no parent type, EQUAL, joined by AND.
		/// </summary>
		public void Add(string sField, string value)
		{
			this.DoAdd(null, sField, value, SqlStmOperatorEnum.EQUAL, SqlStmBitOperatorEnum.AND, true);
		}
		public void Add(Type parent_type, string sField, string value)
		{
			this.DoAdd(parent_type, sField, value, SqlStmOperatorEnum.EQUAL, SqlStmBitOperatorEnum.AND, true);
		}
		public void Add(Type parent_type, string sField, string value, SqlStmOperatorEnum eOperator, SqlStmBitOperatorEnum eBitOperator)
		{
			this.DoAdd(parent_type, sField, value, eOperator, eBitOperator, true);
		}

		/// <summary>
		/// Each value type has the same three forms: defaults with and without a parent type, and
		/// one taking explicit operators. All of them pass true for the include-time flag.
		/// </summary>
		public void Add(string sField, int value)
		{
			this.DoAdd(null, sField, value, SqlStmOperatorEnum.EQUAL, SqlStmBitOperatorEnum.AND, true);
		}
		public void Add(Type parent_type, string sField, int value)
		{
			this.DoAdd(parent_type, sField, value, SqlStmOperatorEnum.EQUAL, SqlStmBitOperatorEnum.AND, true);
		}
		public void Add(Type parent_type, string sField, int value, SqlStmOperatorEnum eOperator, SqlStmBitOperatorEnum eBitOperator)
		{
			this.DoAdd(parent_type, sField, value, eOperator, eBitOperator, true);
		}

		public void Add(string sField, long value)
		{
			this.DoAdd(null, sField, value, SqlStmOperatorEnum.EQUAL, SqlStmBitOperatorEnum.AND, true);
		}
		public void Add(Type parent_type, string sField, long value)
		{
			this.DoAdd(parent_type, sField, value, SqlStmOperatorEnum.EQUAL, SqlStmBitOperatorEnum.AND, true);
		}
		public void Add(Type parent_type, string sField, long value, SqlStmOperatorEnum eOperator, SqlStmBitOperatorEnum eBitOperator)
		{
			this.DoAdd(parent_type, sField, value, eOperator, eBitOperator, true);
		}

		public void Add(string sField, decimal value)
		{
			this.DoAdd(null, sField, value, SqlStmOperatorEnum.EQUAL, SqlStmBitOperatorEnum.AND, true);
		}
		public void Add(Type parent_type, string sField, decimal value)
		{
			this.DoAdd(parent_type, sField, value, SqlStmOperatorEnum.EQUAL, SqlStmBitOperatorEnum.AND, true);
		}
		public void Add(Type parent_type, string sField, decimal value, SqlStmOperatorEnum eOperator, SqlStmBitOperatorEnum eBitOperator)
		{
			this.DoAdd(parent_type, sField, value, eOperator, eBitOperator, true);
		}

		public void Add(string sField, double value)
		{
			this.DoAdd(null, sField, value, SqlStmOperatorEnum.EQUAL, SqlStmBitOperatorEnum.AND, true);
		}
		public void Add(Type parent_type, string sField, double value)
		{
			this.DoAdd(parent_type, sField, value, SqlStmOperatorEnum.EQUAL, SqlStmBitOperatorEnum.AND, true);
		}
		public void Add(Type parent_type, string sField, double value, SqlStmOperatorEnum eOperator, SqlStmBitOperatorEnum eBitOperator)
		{
			this.DoAdd(parent_type, sField, value, eOperator, eBitOperator, true);
		}

		public void Add(string sField, DateTime value)
		{
			this.DoAdd(null, sField, value, SqlStmOperatorEnum.EQUAL, SqlStmBitOperatorEnum.AND, true);
		}
		public void Add(Type parent_type, string sField, DateTime value)
		{
			this.DoAdd(parent_type, sField, value, SqlStmOperatorEnum.EQUAL, SqlStmBitOperatorEnum.AND, true);
		}
		/// <summary>
		/// The only overloads besides the last DateTime one that let a caller pass false for the
		/// formatter's include-time flag.
		/// </summary>
		public void Add(Type parent_type, string sField, DateTime value, bool bInclude_time_value)
		{
			this.DoAdd(parent_type, sField, value, SqlStmOperatorEnum.EQUAL, SqlStmBitOperatorEnum.AND, bInclude_time_value);
		}
		public void Add(Type parent_type, string sField, DateTime value, SqlStmOperatorEnum eOperator, SqlStmBitOperatorEnum eBitOperator)
		{
			this.DoAdd(parent_type, sField, value, eOperator, eBitOperator, true);
		}
		public void Add(Type parent_type, string sField, DateTime value, SqlStmOperatorEnum eOperator, SqlStmBitOperatorEnum eBitOperator, bool bInclude_time_value)
		{
			this.DoAdd(parent_type, sField, value, eOperator, eBitOperator, bInclude_time_value);
		}

		public void Add(string sField, Guid value)
		{
			this.DoAdd(null, sField, value, SqlStmOperatorEnum.EQUAL, SqlStmBitOperatorEnum.AND, true);
		}
		public void Add(Type parent_type, string sField, Guid value)
		{
			this.DoAdd(parent_type, sField, value, SqlStmOperatorEnum.EQUAL, SqlStmBitOperatorEnum.AND, true);
		}
		public void Add(Type parent_type, string sField, Guid value, SqlStmOperatorEnum eOperator, SqlStmBitOperatorEnum eBitOperator)
		{
			this.DoAdd(parent_type, sField, value, eOperator, eBitOperator, true);
		}


		/// <summary>
		/// Goes to the object overload with no parent type.
		/// </summary>
		public void Add(string sField, object value)
		{
			this.Add(null, sField, value);
		}

		/// <summary>
		/// Dispatch is by exact runtime type, and null goes down the string branch through ToStr.
		/// Only string, DateTime, Int64, Decimal, Double, Guid and Int32 are accepted.
		/// </summary>
		public void Add(Type parent_type, string sField, object value)
		{
			if (value == null || value.GetType()==typeof(System.String))
			{
				this.Add(parent_type, sField, CFuncs.ToStr(value));
			}
			else if (value.GetType() == typeof(System.DateTime))
			{
				this.Add(parent_type, sField, CFuncs.ToDate(value));
			}
			else if (value.GetType() == typeof(System.Int64))
			{
				this.Add(parent_type, sField, CFuncs.ToLong(value));
			}
			else if (value.GetType() == typeof(System.Decimal))
			{
				// Decimal is converted through ToDbl before choosing an overload, so which typed
				// Add runs depends on that helper's return type.
				this.Add(parent_type, sField, CFuncs.ToDbl(value));
			}
			else if (value.GetType() == typeof(System.Double))
			{
				this.Add(parent_type, sField, CFuncs.ToDouble(value));
			}
			else if (value.GetType() == typeof(System.Guid))
			{
				this.Add(parent_type, sField, CFuncs.ToGuid(value));
			}
			else if (value.GetType() == typeof(System.Int32))
			{
				this.Add(parent_type, sField, CFuncs.ToInt(value));
			}
			else
			{
				// Any other boxed type, such as bool, short or float, throws ArgumentException
				// naming the type.
				throw new System.ArgumentException("Unsupported value type: " + value.GetType().ToString());
			}
		}
		#endregion //Add - Single

		#region Add - Collection
		/// <summary>
		/// For IN and NOT IN, all elements are formatted and comma-joined into one item. For
		/// example, three ints become one item whose text is their three formatted values separated
		/// by two commas, and an empty array gives one item with empty text. For any other
		/// operator, each element becomes its own item with the same operator and bit operator.
		/// </summary>
		private void DoAddCollection(Type parent_type, string sField, System.Collections.IEnumerator enumerator, SqlStmOperatorEnum eOperator, SqlStmBitOperatorEnum eBitOperator)
		{
			if (eOperator == SqlStmOperatorEnum.IN || eOperator == SqlStmOperatorEnum.NOT_IN)
			{
				System.Text.StringBuilder s = new System.Text.StringBuilder(200);
				while (enumerator.MoveNext())
				{
					// The comma is added before every element except the first, so the list has no
					// trailing separator.
					if (s.Length != 0)
						s.Append(",");
					s.Append(CAdapterFuncs.FmtValueForSqlStatement(enumerator.Current));
				}

				// DoAdd leaves this joined text unformatted for IN and NOT IN, so the elements are
				// not formatted twice.
				this.DoAdd(parent_type, sField, s.ToString(), eOperator, eBitOperator, true);
			}
			else
			{
				while (enumerator.MoveNext())
				{
					// Each element is formatted in DoAdd with the include-time flag set to true.
					this.DoAdd(parent_type, sField, enumerator.Current, eOperator, eBitOperator, true);
				}
			}
		}

		/// <summary>
		/// The array overloads differ only in element type. A null array fails at GetEnumerator
		/// before anything is added.
		/// </summary>
		public void Add(Type parent_type, string sField, string[] values, SqlStmOperatorEnum eOperator, SqlStmBitOperatorEnum eBitOperator)
		{
			this.DoAddCollection(parent_type, sField, values.GetEnumerator(), eOperator, eBitOperator);
		}

		public void Add(Type parent_type, string sField, int[] values, SqlStmOperatorEnum eOperator, SqlStmBitOperatorEnum eBitOperator)
		{
			this.DoAddCollection(parent_type, sField, values.GetEnumerator(), eOperator, eBitOperator);
		}

		public void Add(Type parent_type, string sField, long[] values, SqlStmOperatorEnum eOperator, SqlStmBitOperatorEnum eBitOperator)
		{
			this.DoAddCollection(parent_type, sField, values.GetEnumerator(), eOperator, eBitOperator);
		}

		public void Add(Type parent_type, string sField, decimal[] values, SqlStmOperatorEnum eOperator, SqlStmBitOperatorEnum eBitOperator)
		{
			this.DoAddCollection(parent_type, sField, values.GetEnumerator(), eOperator, eBitOperator);
		}

		public void Add(Type parent_type, string sField, double[] values, SqlStmOperatorEnum eOperator, SqlStmBitOperatorEnum eBitOperator)
		{
			this.DoAddCollection(parent_type, sField, values.GetEnumerator(), eOperator, eBitOperator);
		}

		public void Add(Type parent_type, string sField, DateTime[] values, SqlStmOperatorEnum eOperator, SqlStmBitOperatorEnum eBitOperator)
		{
			this.DoAddCollection(parent_type, sField, values.GetEnumerator(), eOperator, eBitOperator);
		}

		public void Add(Type parent_type, string sField, Guid[] values, SqlStmOperatorEnum eOperator, SqlStmBitOperatorEnum eBitOperator)
		{
			this.DoAddCollection(parent_type, sField, values.GetEnumerator(), eOperator, eBitOperator);
		}
		#endregion  //Add - Collection

		#region AddBetween
		/// <summary>
		/// Both ends are formatted with the same include-time flag and stored in one item through
		/// the two-value constructor, which takes no operator argument.
		/// </summary>
		private void DoAddBetween(Type parent_type, string sField, object start_value, object end_value, SqlStmBitOperatorEnum eBitOperator, bool bInclude_time_value)
		{
			this.Add(new CWhereFieldItem(parent_type, sField, 
				CAdapterFuncs.FmtValueForSqlStatement(start_value, bInclude_time_value), 
				CAdapterFuncs.FmtValueForSqlStatement(end_value, bInclude_time_value),
				eBitOperator));
		}

		public void AddBetween(Type parent_type, string sField, string start_value, string end_value, SqlStmBitOperatorEnum eBitOperator)
		{
			this.DoAddBetween(parent_type, sField, start_value, end_value, eBitOperator, true);
		}

		public void AddBetween(Type parent_type, string sField, int start_value, int end_value, SqlStmBitOperatorEnum eBitOperator)
		{
			this.DoAddBetween(parent_type, sField, start_value, end_value, eBitOperator, true);
		}

		public void AddBetween(Type parent_type, string sField, long start_value, long end_value, SqlStmBitOperatorEnum eBitOperator)
		{
			this.DoAddBetween(parent_type, sField, start_value, end_value, eBitOperator, true);
		}

		public void AddBetween(Type parent_type, string sField, decimal start_value, decimal end_value, SqlStmBitOperatorEnum eBitOperator)
		{
			this.DoAddBetween(parent_type, sField, start_value, end_value, eBitOperator, true);
		}

		public void AddBetween(Type parent_type, string sField, double start_value, double end_value, SqlStmBitOperatorEnum eBitOperator)
		{
			this.DoAddBetween(parent_type, sField, start_value, end_value, eBitOperator, true);
		}

		public void AddBetween(Type parent_type, string sField, DateTime start_value, DateTime end_value, SqlStmBitOperatorEnum eBitOperator)
		{
			this.DoAddBetween(parent_type, sField, start_value, end_value, eBitOperator, true);
		}

		/// <summary>
		/// The only range form that lets a date range be formatted with the include-time flag set
		/// to false.
		/// </summary>
		public void AddBetween(Type parent_type, string sField, DateTime start_value, DateTime end_value, SqlStmBitOperatorEnum eBitOperator, bool bInclude_time_value)
		{
			this.DoAddBetween(parent_type, sField, start_value, end_value, eBitOperator, bInclude_time_value);
		}

		public void AddBetweenCustom(Type parent_type, string sField, string start_value, string end_value, SqlStmBitOperatorEnum eBitOperator)
		{
			// Start and end are stored as given, without formatting, so the caller must supply
			// SQL-ready text. The extra false argument is one the formatted path does not pass.
			this.Add(new CWhereFieldItem(parent_type, sField, start_value, end_value, eBitOperator, false));
		}
		#endregion

		public void AddSubQuery(Type parent_type, string sField, string sql_sub_query, SqlStmOperatorEnum sOperator, SqlStmBitOperatorEnum sBitOperator)
		{
			// The raw SQL text is wrapped in a new CSql so both AddSubQuery forms store the same
			// kind of value.
			CSql obj = new CSql();
			obj.Sql = sql_sub_query;
			// The item is built through the parameterless constructor and properties, so no value
			// text is set; the subquery takes its place.
			CWhereFieldItem objItem = new CWhereFieldItem();
			objItem.ParentType = parent_type;
			objItem.FieldName = sField;
			objItem.Operator = sOperator;
			objItem.Bit_operator = sBitOperator;
			objItem.SubQuery = obj;

			this.Add(objItem);
		}

		public void AddSubQuery(Type parent_type, string sField, CSql sub_query, SqlStmOperatorEnum sOperator, SqlStmBitOperatorEnum sBitOperator)
		{
			CWhereFieldItem objItem = new CWhereFieldItem();
			objItem.ParentType = parent_type;
			objItem.FieldName = sField;
			objItem.Operator = sOperator;
			objItem.Bit_operator = sBitOperator;
			// The given CSql instance is assigned as is, with no text conversion.
			objItem.SubQuery = sub_query;

			this.Add(objItem);
		}
	}

}
