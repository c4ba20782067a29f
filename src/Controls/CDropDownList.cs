using System;
using System.ComponentModel;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Alnovo.Controls
{
	/// <summary>
	/// DropdownList is populated from datasource, if there is datasource.
	/// </summary>
	[ToolboxItem(false)]
	public class CDropDownList : System.Web.UI.WebControls.DropDownList
	{
		/// <summary>
		/// Adds a DropDownList that falls back to manual binding when the normal data binding
		/// throws.
		/// </summary>
		private bool _bAppendItemZero = true;

		public CDropDownList()
		{}

		public bool AppendItemZero
		{
			get { return _bAppendItemZero; }
			set { _bAppendItemZero = value; }
		}
		
		/// <summary>
		/// ArgumentOutOfRangeException is caught here: the list is rebuilt with "-- Select --"
		/// (value "0") first, then rows from the data source.
		/// </summary>
		protected override void OnDataBinding(EventArgs e)
		{	
			try
			{
				base.OnDataBinding(e);
			}
			catch (System.ArgumentOutOfRangeException)
			{
				// exception due to having existing items on dropdownlist

				// force Items to be empty here
				this.ClearSelection();
				this.Items.Clear();

				// always add "--select--" as first item
				ListItem itX = new ListItem("-- Select --","0");
				itX.Selected = true;
				this.Items.Insert(0, itX);
				
				// find datasource control
				System.Web.UI.Control ctlDataSource = null;

				if  (this.DataSourceID.Trim() != string.Empty)
				{	// datasourceid is set

					// find base web page
					System.Web.UI.Control ctlParent = this.Parent;

					// The search walks up through the parents, because the data source may sit in
					// an outer naming container.
					ctlDataSource = ctlParent.FindControl(this.DataSourceID);
					while ( ctlDataSource == null && ctlParent != null )
					{
						ctlParent = ctlParent.Parent;
						if (ctlParent == null)
						{
							break;
						}
						ctlDataSource = ctlParent.FindControl(this.DataSourceID);
					}
				
					if (ctlDataSource == null)
						throw new Exception("DataSourceID is invalid");
					
				}

				// Rows are cast to DataRowView, so the ObjectDataSource must return a DataView or
				// DataTable.
				if(ctlDataSource is System.Web.UI.WebControls.ObjectDataSource)
				{
					System.Web.UI.WebControls.ObjectDataSource ods = (ObjectDataSource)ctlDataSource;
					System.Collections.IEnumerator user_recs = ods.Select().GetEnumerator();
				
					while(user_recs.MoveNext() == true)
					{
						System.Data.DataRowView rec = (System.Data.DataRowView) user_recs.Current;
						
						itX = new ListItem(rec[this.DataTextField].ToString(), rec[this.DataValueField].ToString());
						this.Items.Add(itX);
					}
				}
				else
				{
					// datasource
					// by passing data rows directly
					if (this.DataSource != null)
					{
						// Only DataTable sources are handled; any other DataSource type leaves
						// just the "-- Select --" item.
						if (this.DataSource is System.Data.DataTable)
						{
							System.Data.DataTable dt = (System.Data.DataTable)this.DataSource;
						
							int n = 1;
						
							for (int i = 0; i < dt.Rows.Count; i++)
							{
								itX = new ListItem(dt.Rows[i][this.DataTextField].ToString(), dt.Rows[i][this.DataValueField].ToString());
								// Inserting at n, which starts at 1, keeps data rows in order
								// after the blank item.
								this.Items.Insert(n, itX);
								n++;
							}
						}
						
					}// end-if
				} // end-else
			} // end-catch
		} // end-sub


	}
}
