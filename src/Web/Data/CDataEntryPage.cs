/*
 * Base page for data entry forms that wires a CDataEntryController into the ASP.NET page life
 * cycle. During init, a derived page configures the controller through OnInitSettings before the
 * controller's InitSettings runs. During load, the page first checks create, update or delete
 * permission through whichever page access controller is set, then loads data. Redirects requested
 * by the controller become Response.Redirect calls on this page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Drawing.Imaging;

using Alnovo;
using Alnovo.ComponentModel;
using Alnovo.DB;
using Alnovo.DB.DataLib;
using Alnovo.Common;
using Alnovo.Process;
using Alnovo.Web;

namespace Alnovo.Web.Data
{
	public class CDataEntryPage : CPageBase
	{
		#region _data_entry
		CDataEntryController _data_entry;
		public CDataEntryPage()
			:base()
		{
			// Created in the constructor so it exists before OnInit passes it to OnInitSettings.
			_data_entry = new CDataEntryController(this);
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
		#endregion

		#region OnLoad
		protected override void OnLoad(EventArgs e)
		{
			#region Security
			// Permission checks run only when the row id comes from the query string or version 2
			// checking is chosen. They run before base.OnLoad and before any data is loaded.
			if (_data_entry.RefreshDataMethod == CDataEntryController.RefreshDataEnum.GetRowGuidFromQueryString ||
				_data_entry.Security.SecurityChecking == CDataEntryController.CSecurity.SecurityCheckingEnum.V2)
			{
				Guid id = CFuncs.QueryStringToGuid("id");
				// The first controller takes precedence; the V2 controller, which is given
				// ModuleGuid instead of ModuleId, is used only when the first is null. With
				// neither set, no check is made.
				if (_data_entry.Security.PageAccessController != null)
				{
					switch (_data_entry.DataEntryType)
					{
						case CDataEntryController.DataEntryEnum.SaveDataEntry:	
							//save data entry
							//id = System.guid.Empty // add new
							//id <> system.guid.empty // edit

							//security control
							if (id == System.Guid.Empty)
							{
								_data_entry.Security.PageAccessController.CreateNewData(_data_entry.Security.ModuleId, _data_entry.Security.ModulePrefix, _data_entry.Security.MainPageUrl);
							}
							else
							{
								_data_entry.Security.PageAccessController.UpdateData(_data_entry.Security.ModuleId, _data_entry.Security.ModulePrefix, _data_entry.Security.MainPageUrl);
							}
							break;
						
						case CDataEntryController.DataEntryEnum.DeleteDataEntry:
							//security control
							_data_entry.Security.PageAccessController.DeleteData(_data_entry.Security.ModuleId, _data_entry.Security.ModulePrefix, _data_entry.Security.MainPageUrl);
							break;
					}
				}
				else if (_data_entry.Security.PageAccessControllerV2 != null)
				{
					switch (_data_entry.DataEntryType)
					{
						case CDataEntryController.DataEntryEnum.SaveDataEntry:	
							//save data entry
							//id = System.guid.Empty // add new
							//id <> system.guid.empty // edit

							//security control
							if (id == System.Guid.Empty)
							{
								_data_entry.Security.PageAccessControllerV2.CreateNewData(_data_entry.Security.ModuleGuid, _data_entry.Security.ModulePrefix, _data_entry.Security.MainPageUrl);
							}
							else
							{
								_data_entry.Security.PageAccessControllerV2.UpdateData(_data_entry.Security.ModuleGuid, _data_entry.Security.ModulePrefix, _data_entry.Security.MainPageUrl);
							}
							break;

						case CDataEntryController.DataEntryEnum.DeleteDataEntry:
							//security control
							_data_entry.Security.PageAccessControllerV2.DeleteData(_data_entry.Security.ModuleGuid, _data_entry.Security.ModulePrefix, _data_entry.Security.MainPageUrl);
							break;
					}
				}
			}
			#endregion

			base.OnLoad(e);

			// Clears any message on the first request; on postback the current message stays.
			if (!IsPostBack)
				_data_entry.Messages.ShowMessage(string.Empty);			

			RefreshData();
		}
		/// <summary>
		/// Loads on every first request, but on postbacks only when AlwaysRefreshData is set.
		/// </summary>
		public virtual void RefreshData()
		{
			bool refresh = _data_entry.AlwaysRefreshData;

			if (!IsPostBack)
				refresh = true;

			if (refresh)
				_data_entry.RefreshData();
		}
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// The override runs first so its settings are in place when InitSettings runs.
			OnInitSettings(_data_entry);
			_data_entry.InitSettings();
		}
		#endregion

		#region OnInitSettings
		//Override this member
		public virtual void OnInitSettings(CDataEntryController data_entry)
		{ 
		}
		#endregion
	}
}
