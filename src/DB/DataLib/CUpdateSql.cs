/*
 * Holds the SET fields and WHERE conditions for an update statement; each collection is created on
 * first read, so callers can add to it without a null check.
 */
using Alnovo.Common;

namespace Alnovo.DB.DataLib
{
	/// <summary>
	/// A specification class to build an Update Sql statement
	/// </summary>
	public class CUpdateSql : CSqlBase
	{
		protected CWhereFields _where;
		protected CSelectFields _select_fields;

		public CSelectFields SetFields
		{
			get { if (this._select_fields == null) this._select_fields = new CSelectFields(); return this._select_fields; }
			set { this._select_fields = value; }
		}

		public virtual CWhereFields WhereFields
		{
			get { if (this._where == null) this._where = new CWhereFields(); return this._where; }
			set { this._where = value; }
		}

	}
}
