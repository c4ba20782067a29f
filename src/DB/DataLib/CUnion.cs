using Alnovo.Common;

namespace Alnovo.DB.DataLib
{
	/// <summary>
	/// A class for holding a query and its union operator for the union query.
	/// </summary>
	public class CUnion
	{
		private CSql _obj_sql;
		/// <summary>
		/// When no operator is given, queries are combined with UNION ALL.
		/// </summary>
		private UnionEnum _eUnion = UnionEnum.UNION_ALL;

		/// <summary>
		/// Initializes a new instance of the CUnion class.
		/// </summary>
		public CUnion() {}

		/// <summary>
		/// Initializes a new instance of the CUnion class with the input CSql.
		/// </summary>
		/// <param name="obj_sql">CSql object</param>
		public CUnion(CSql obj_sql)
		{
			this._obj_sql = obj_sql;
		}

		/// <summary>
		/// Initializes a new instance of the CUnion class with the input parameters.
		/// </summary>
		/// <param name="obj_sql">CSql object</param>
		/// <param name="eUnion">Union operator: UNION or UNION ALL</param>
		public CUnion(CSql obj_sql, UnionEnum eUnion)
		{
			this._obj_sql = obj_sql;
			this._eUnion = eUnion;
		}



		/// <summary>
		/// Gets/Sets CSql object.
		/// </summary>
		public CSql Sql
		{
			get { return this._obj_sql; }
			set { this._obj_sql = value;  }
		}

		/// <summary>
		/// Gets/Sets the union operator.
		/// </summary>
		public UnionEnum Union
		{
			get { return this._eUnion; }
			set { this._eUnion = value; }
		}
	}
}
