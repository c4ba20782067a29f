using System.Collections.Generic;

namespace Alnovo.DB.DataLib
{
	/// <summary>
	/// A collection class of CUnion objects.
	/// </summary>
	public class CUnionList : List<CUnion>
	{
	}
}
