using System;

namespace Alnovo.DB.DataLib
{
	/// <summary>
	/// Represents the Index information.
	/// </summary>
	[Serializable()]
	public class CIndex : IIndex
	{
		private COrderBy _order_by;
		/// <summary>
		/// Overwritten by the constructor, so Name can still be null if null was passed.
		/// </summary>
		private string _name = string.Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="CIndex"/> class.
		/// </summary>
		/// <param name="index_name">The name of the index.</param>
		/// <param name="index_definition">Fields defintions.</param>
		public CIndex( string index_name, COrderBy index_definition )
		{
			_name = index_name;
			_order_by = index_definition;
		}

		/// <summary>
		/// Gets the name of the index.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get{ return _name; }
		}

	
		/// <summary>
		/// Gets the fields collection.
		/// </summary>
		/// <value>The fields.</value>
		public COrderBy Fields 
		{
			get
			{
				// Lazily creates an empty COrderBy when the constructor got null, so Fields never
				// returns null and callers can add fields to the returned instance, which is then
				// kept.
				if( _order_by == null )
				{
					_order_by = new COrderBy();
				}
				return _order_by;
			}
		}
	}
}
