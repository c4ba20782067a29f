/*
 * User control form of the data entry page. It owns a CDataEntryController marked as a child
 * control, follows the same init order and load-time refresh, and lets a parent save through it
 * with a shared adapter. It makes no permission checks of its own.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Alnovo;
using Alnovo.DB;
using Alnovo.DB.DataLib;
using Alnovo.ComponentModel;
using Alnovo.Common;
using Alnovo.Web;

namespace Alnovo.Web.Data
{
	public class CDataEntryUserControl : UserControl, IDataEntryController
	{
		#region DataEntryController
		private CDataEntryController _data_entry;

		//user control loaded from another data entry / user control (not the hosted page)
		private object _parent_biz_object = null;

		public CDataEntryUserControl()
            : base()
        {
            _data_entry = new CDataEntryController(this);
			// Marked as a child from the start; the IsChildControl property can still change this.
			_data_entry.IsChildControl = true;

			_data_entry.OnRedirectPage += new CDataEntryController.OnRedirectPageHandler(_data_entry_OnRedirectPage);			
		}

		void _data_entry_OnRedirectPage(string url)
		{
			Response.Redirect(url);
		}

		public CDataEntryController DataEntry
		{
			get { return _data_entry; }
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			RefreshData();
		}

		/// <summary>
		/// Same rule as the page: always loads on the first request, and on postback only with
		/// AlwaysRefreshData.
		/// </summary>
		public void RefreshData()
		{
			bool refresh = _data_entry.AlwaysRefreshData;

			if (!IsPostBack)
				refresh = true;

			if (refresh)
				_data_entry.RefreshData();
		}

		/// <summary>
		/// Keeps the parent object so GetParentBusinessObject can return it, then saves with the
		/// caller's adapter.
		/// </summary>
		public bool SaveData(object parent_biz_object, CAdapter ad)
		{
			_parent_biz_object = parent_biz_object;
			bool ok = _data_entry.SaveData(parent_biz_object, ad);
			return ok;
		}

		[System.ComponentModel.Browsable(false)]
		public bool ShouldSaveData
		{
			get
			{
				return _data_entry.ShouldSaveData;
			}
			set
			{
				_data_entry.ShouldSaveData = value;
			}
		}

		[System.ComponentModel.Browsable(false)]
		public bool IsChildControl
		{
			get
			{
				return _data_entry.IsChildControl;
			}
			set
			{
				_data_entry.IsChildControl = value;
			}
		}

		public CDataEntryController DataEntryController
		{
			get
			{
				return _data_entry;
			}
		}

		public object GetParentBusinessObject
		{
			get
			{
				return _parent_biz_object;
			}
		}

		#endregion

		#region OnInit
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			
			OnInitSettings(_data_entry);
			_data_entry.InitSettings();
		}
		#endregion

		#region OnInitSettings
		virtual public void OnInitSettings(CDataEntryController data_entry)
		{
		}
		#endregion
	}
}
