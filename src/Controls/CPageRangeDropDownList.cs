/*
 * Drop-down of record ranges such as "1-20", built from a record count and PageSize, whose
 * selected range yields a starting record number.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Alnovo.Common;
using static Alnovo.Common.CDbFuncs;


namespace Alnovo.Controls
{
	/// <summary>
	/// Summary description for CPageRangeDropDownList.
	/// </summary>
	public class CPageRangeDropDownList : CDropDownList2
	{
		public CPageRangeDropDownList()
		{
			this.PageSize= 20;
		}

		public void RefreshData_pg_idx(int rec_count)
		{
			this.Items.Clear();

			int start_posn= 1;
			int round= 0;
			
			// With 45 records and PageSize 20 the items are "1-20", "21-40" and "41-45"; a count
			// of 0 or less leaves the list empty.
			while( rec_count > 0)
			{
				round++;
				if( rec_count > this.PageSize)
				{
                    this.Items.Add( "{0}-{1}".FormatString(start_posn, this.PageSize*round) );
					start_posn += this.PageSize;
					rec_count -= this.PageSize;
				}
				else
				{
                    this.Items.Add( "{0}-{1}".FormatString(start_posn, start_posn+rec_count-1) );
					rec_count -= this.PageSize;
				}
			}
		}

		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		public int PageSize
		{
			get;
			set;
		}

		public int GetSelectedStartIndex()
		{
			// No selection and the first range both start at record 1; otherwise the number before
			// the dash is parsed, so "21-40" gives 21.
			if( this.SelectedIndex <= 0)
			{
				return 1; // first item
			}
			
			string s = this.Text;
			string[] ss= s.Split('-');
			if( ss.Length > 0)
			{
				return ss[0].ToInt();
			}
			else
			{
				return 1;
			}
		}
	}
}
