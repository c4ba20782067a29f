/*
 * Binds a business object to page controls by matching each control ID to a property name,
 * ignoring case, and loads, saves and deletes it through the IDataEntry methods it implements.
 * RefreshData obtains the object via QueryData and copies its values into controls; SaveData
 * copies them back, validates and saves inside one CAdapter transaction, then saves nested
 * IDataEntryController controls found during that walk on the same adapter. BusinessObject or
 * BusinessObjectType must be set, or supplied by QueryData, before saving. InitSettings wires
 * buttons and the message label once the control tree exists; results reach the page through that
 * label, OnRedirectPage and events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net.Mail;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.WebControls.Expressions;
using System.Reflection;
using System.Diagnostics;

using Alnovo.Common;
using Alnovo.Controls;
using Alnovo.DB.DataLib;
using Alnovo.Security;
using Alnovo.ComponentModel;

namespace Alnovo.Web.Data
{
	/// <summary>
	/// Auto save/delete/refresh data to/from business info and user interface controls, popup messages.
	/// The key of the control must be same with the name of business object.
	/// </summary>
	[ToolboxItem(false)]
    public class CDataEntryController: Control, IDataEntryController
    {
        /// <summary>
        /// IDs searched for by InitSettings through the Find methods when no button or label was
        /// assigned in code; a match needs a control of the expected type whose ID CFuncs.IsEqual
        /// reports equal to one of these.
        /// </summary>
        public const string DELETE_BUTTON_ID = "delete";
        public const string SAVE_BUTTON_ID = "save";
        public const string CANCEL_BUTTON_ID = "cancel";
        public const string MESSAGE_LABEL_ID = "lbl_msg";
        
		
		/// <summary>
		/// The object being edited; assign it through the BusinessObject property so that _pis and
		/// _business_object_type are filled along with it.
		/// </summary>
		protected object _business_object = null;
		protected Type _business_object_type = null;
		/// <summary>
		/// Cached properties of the first type seen. GetPropertyInfo searches only this array, so
		/// while it is null no control binds to anything.
		/// </summary>
		protected PropertyInfo[] _pis = null;

        protected CDataEntryController.CMessages _messages = new CMessages();
        protected CDataEntryController.CSecurity _security = new CSecurity();
		protected Control _parent_ctl = null;		
		/// <summary>
		/// Set by the inner SaveData overload. When a parent controller saves its children it
		/// passes its own object here, and every data-exchange event hands it on as
		/// parent_biz_object.
		/// </summary>
		private object _parent_biz_object = null;
        /// <summary>
        /// Passed unchanged as the last argument to every IDataEntry call: ValidateData, SaveData,
        /// RefreshData, CanDelete and DeleteData.
        /// </summary>
        private object _data_entry_parameter = null;

        private CSaveSettings _save_settings = null;
        private CDeleteSettings _delete_settings = null;
        private CCancelSettings _cancel_btn_setting = null;
                
        /// <summary>
        /// When false, the inner SaveData still copies screen values into the object but skips
        /// validation, saving and child controllers, and returns true.
        /// </summary>
        private bool _should_save_data = true;
        /// <summary>
        /// Marks a controller that is saved through a parent. Such a controller shows no success
        /// message and does no redirect, and it rethrows errors so that the parent's transaction
        /// handling sees them.
        /// </summary>
        private bool _is_child_control = false;
        /// <summary>
        /// Set when the inner SaveData has already raised OnFailedToSave, so the outer SaveData
        /// does not raise it a second time for the same failure.
        /// </summary>
        private bool _failed_to_save_raised = false;

        /// <summary>
        /// Filled by DoSaveData with the nested controllers found while walking the controls, and
        /// used by SaveCustomControls in the same save. It is cleared at the start of each inner
        /// save, so children from an earlier save never carry over.
        /// </summary>
        private List<IDataEntryController> _custom_controls = new List<IDataEntryController>();

        /// <summary>
        /// Decides in InitSettings whether the save button or the delete button is looked up.
        /// NoAction wires neither, but the cancel button and the message label are still wired.
        /// </summary>
        private DataEntryEnum _data_entry_type = DataEntryEnum.SaveDataEntry;
        private CValueFormatSettings _value_fmt_settings = null;
        private bool _always_refresh_data = false;

        public event OnRedirectPageHandler OnRedirectPage = null;        
		public event OnDataExchangeHandler OnBeforeSave = null;
		public event OnDataExchangeHandler OnAfterSave = null;
        public event OnDataExchangeHandler OnAfterSaveCompleted = null;
        public event OnDataExchangeHandler OnBeforeValidateByBizObject = null;
        public event OnDataExchangeHandler OnAfterValidateByBizObject = null;        
        public event OnDataExchangeHandler OnFailedToSave = null;
        public event OnDataExchangeWithExceptionHandler OnFailedToSaveWithException = null;
        public event OnSaveButtonClickHandler OnSaveButtonClick = null;
        public event OnDeleteButtonClickHandler OnDeleteButtonClick = null;

        public event OnRefreshDataHandler OnRefreshData = null;    
        public event OnDataExchangeHandler OnAfterRefreshData = null;

        public event OnDataExchangeHandler OnAfterSaveDataFromScreen = null;
        public event OnBeforeCancelClickHandler OnBeforeCancelClick = null;
        public event EventHandler OnDisablingSaveButton = null;
        public event OnDataExchangeHandler OnAfterDelete = null;
        public event OnDataExchangeHandler OnBeforeDelete = null;
        
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parent"></param>
		public CDataEntryController(Control parent)
		{			
			// The parent is the root of every control walk: refresh, save, button search and
			// max-length setting all start at its Controls collection.
			_parent_ctl = parent;
            // Each settings object keeps a reference to this controller, so its button's Click
            // handler can call back into SaveData, DeleteData or Redirect.
            _save_settings = new CSaveSettings(this);
            _delete_settings = new CDeleteSettings(this);
            _cancel_btn_setting = new CCancelSettings(this);
		}

        public void RefreshData()
        {
            // Each step fails on its own. An error while loading the object is logged, and the
            // controls are still filled from whatever object is current. A failed query therefore
            // leaves the previous object's values on screen, or changes nothing when no object is
            // held.
            try
            {
                using (var ad = new CAdapter())
                {
                    try
                    {
                        QueryData(ad);
                    }
                    catch (Exception ex)
                    {
                        CLogEx.AppendError(ex);
                    }

                    // A null BusinessObject is allowed here; DoRefreshData then skips every
                    // control.
                    DoRefreshData(_parent_ctl.Controls);                    

                    if (OnAfterRefreshData != null)
                    {
                        try
                        {
                            // Handlers get the adapter while it is still open inside the using
                            // block, so they can run further queries on the same connection.
                            OnAfterRefreshData(this.BusinessObject, _parent_biz_object, ad);
                        }
                        catch (Exception ex)
                        {
                            CLogEx.AppendError(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CLogEx.AppendError(ex);
            }
        }

        /// <summary>
        /// Chooses how QueryData obtains the object: by asking an OnRefreshData handler, by loading
        /// the row whose Guid comes from the "id" query-string value, or not at all.
        /// </summary>
        public enum RefreshDataEnum
        {
            RaiseOnRefreshDataEvent     =0,
            GetRowGuidFromQueryString   =1,
            DoNotRefresh                =2
        }

        private RefreshDataEnum _refresh_data_method = RefreshDataEnum.RaiseOnRefreshDataEvent;

        /// <summary>
        /// Defaults to RaiseOnRefreshDataEvent. QueryData reads it on every refresh, save-time load
        /// and delete.
        /// </summary>
        public CDataEntryController.RefreshDataEnum RefreshDataMethod
        {
            get
            {
                return _refresh_data_method;
            }
            set
            {
                _refresh_data_method = value;
            }
        }

        /// <summary>
		/// Detect the data should be or (not) be saved by method SaveData
		/// </summary>
		/// <remarks>Default value is true</remarks>
		[Browsable(false),DefaultValue(true)]
		public bool ShouldSaveData
		{
			set
			{
				_should_save_data = value;
			}
			get
			{
				return _should_save_data;
			}
		}

        /// <summary>
        /// Save data from UI to BL
        /// </summary>
        /// <returns>true if successful, otherwise return false</returns>
        public bool SaveData()
        {
            // Shows the success message, or redirects, after a save that succeeds.
            return SaveData(true);
        }

		/// <summary>
		/// Save data from UI to BL
		/// </summary>
		/// <returns>true if successful, otherwise return false</returns>
		public bool SaveData(bool show_msg_after_save)
		{
			bool res = false;
            
            // Clears earlier text first, so the IsEmptyMessage check further down sees only
            // messages set during this save.
            Messages.ShowMessage(string.Empty);

            using (CAdapter ad = new CAdapter())
            {
                // The object is loaded only when none is held. Values already put into
                // BusinessObject by code are kept, and only the screen values overwrite them.
                if (this.BusinessObject == null) // check
                {
                    QueryData(ad);
                };

                try
                {
                    // Everything from here on, child controllers included, runs in one transaction
                    // on this adapter. It is committed only when the whole chain returns true.
                    ad.BeginTrans();

                    res = SaveData(null, ad);

                    if (res)
                    {
                        // Commit comes before the message and the redirect, so the data is stored
                        // even when the redirect handler ends the response.
                        ad.Commit();

                        // Children saved through a parent leave all user feedback to the parent's
                        // own outer SaveData.
                        if (IsChildControl == false) // if is parent control?
                        {
                            if (show_msg_after_save)
                            {
                                // With no redirect URL the user stays on the page. The save button
                                // is disabled or hidden as configured, the success text is shown,
                                // and OnDisablingSaveButton lets the page disable more controls.
                                if (CFuncs.IsEmpty(SaveSettings.RedirectUrl))
                                {
                                    if (SaveSettings.DisableButtonAfterSaved)
                                    {                                        
                                        SaveSettings.EnabledButton(false);
                                    }

                                    if (SaveSettings.HideAfterSaved)
                                    {                                        
                                        SaveSettings.HideButton(true);
                                    }

                                    Messages.ShowMessage(Messages.SuccessfulSavedMessage);

                                    if (this.OnDisablingSaveButton != null)
                                    {
                                        OnDisablingSaveButton(null, EventArgs.Empty);
                                    }
                                }
                                else // if need redirect?
                                {
                                    // Redirect only raises OnRedirectPage. With no handler nothing
                                    // navigates, and no success message appears either.
                                    Redirect(SaveSettings.RedirectUrl);
                                }
                            }
                        }

                        // Raised after the commit for child and parent controllers alike, whatever
                        // value show_msg_after_save has.
                        if (OnAfterSaveCompleted != null)
                        {
                            OnAfterSaveCompleted(_business_object, _parent_biz_object, ad);
                        }
                    }
                    else
                    {
                        ad.Rollback();

                        // An empty label means nothing explained the failure, so the generic text
                        // is shown; otherwise the message already set is kept and listeners are
                        // told unless the inner save already told them.
                        if (Messages.IsEmptyMessage())
                        {
                            Messages.ShowMessage(Messages.FailedToSaveMessage);
                        }
                        else
                        {
                            if (OnFailedToSave != null && _failed_to_save_raised == false)
                            {
                                OnFailedToSave(_business_object, _parent_biz_object, ad);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A ThreadAbortException, such as the one raised when a redirect ends the
                    // response, gets no rollback and no message here. The runtime raises it again
                    // when this catch block ends.
                    if( (ex is System.Threading.ThreadAbortException ) )
                    {
                    }
                    else
                    {
                        ad.Rollback();
                        // Validation failures are shown to the user but not logged.
                        if ((ex is CValidationException) == false)
                        {
                            CLogEx.AppendError(ex);
                        }

                        // Replaces any message already on the label with the generic failure text.
                        Messages.ShowMessage(Messages.FailedToSaveMessage);

                        // A handler that takes the exception wins. OnFailedToSave is raised only
                        // when no such handler exists, so at most one of the two runs.
                        if (OnFailedToSaveWithException != null)
                        {
                            OnFailedToSaveWithException(_business_object, _parent_biz_object, ad, ex);
                        }
                        else if (OnFailedToSave != null)
                        {
                            OnFailedToSave(_business_object, _parent_biz_object, ad);
                        }
                    }
                }
            }

			return res;
		}

		/// <summary>
		/// Save data from UI to BL
		/// </summary>
		/// <param name="parent_biz_object">Pass the parent Business Object</param>
		/// <param name="ad">CAdapter</param>
		public bool SaveData(object parent_biz_object, CAdapter ad)
		{
            // Sets the starting state for this save: no children collected yet and no failure
            // event raised.
            _custom_controls.Clear();
            _failed_to_save_raised = false;
			_parent_biz_object = parent_biz_object;

            // Control values are copied into the object before anything else. This call throws
            // when BusinessObjectType is null, and because it sits outside the try, that exception
            // goes straight to the caller.
            SaveDataFromScreen(_parent_ctl.Controls, ad);

            if (ShouldSaveData == false)
            {
                return true;
            }

			bool res = false;
            // The cast sits outside the try, so an object that does not implement IDataEntry
            // raises InvalidCastException directly to the caller.
            IDataEntry idata = (IDataEntry)_business_object;

			try
			{
                if (this.OnBeforeValidateByBizObject != null)
                {
                    OnBeforeValidateByBizObject(_business_object, _parent_biz_object, ad);
                }

				
                // The order is fixed: OnBeforeValidateByBizObject, then ValidateData,
                // OnAfterValidateByBizObject, OnBeforeSave and finally the object's own SaveData.
                // If a handler or ValidateData throws CValidationException, the chain stops before
                // anything is written.
                bool b = idata.ValidateData(_business_object, ad, _data_entry_parameter);

                if (this.OnAfterValidateByBizObject != null)
                {
                    OnAfterValidateByBizObject(_business_object, _parent_biz_object, ad);
                }                

                if (OnBeforeSave != null)
                {
                    OnBeforeSave(_business_object, _parent_biz_object, ad);
                }

				// A return code of 0 means success. Any other value leaves res false without
				// setting a message, so the outer SaveData shows the generic failure text when the
				// label is empty.
				int rc = idata.SaveData(_business_object, ad, _data_entry_parameter);
                if (rc == 0)
                {
                    // Children save only after the parent has saved, and they get the parent
                    // object and the same adapter. They therefore join its transaction and can use
                    // keys it has just written.
                    rc = SaveCustomControls(_business_object, ad);                    

                    if (rc == 0)
                    {
                        if (OnAfterSave != null)
                        {
                            OnAfterSave(_business_object, _parent_biz_object, ad);
                        }

                        res = true;
                    }
                }

			} 
			catch(CValidationException ex)
			{
                // A child that should not show its own errors passes the validation exception up.
                // The parent's SaveCustomControls call sits inside the parent's try, so the parent
                // shows the error on its own label.
                if (IsChildControl == true && this.ShowErrorMessageInChild.IsFalse() == true) //if is child, and if should not show msg in child
                {
                    throw;
                }

                // ShowException maps the text through OnGetExceptionMsg when a handler is
                // attached.
                Messages.ShowException(ex.Message);                

                if (OnFailedToSave != null)
                {
                    OnFailedToSave(_business_object, _parent_biz_object, ad);
                    _failed_to_save_raised = true;
                }
			}
			catch(Exception ex)
			{
                // An InvalidCastException thrown inside the try is passed on untouched, with no
                // log entry and no message.
                if (ex is System.InvalidCastException)
                {
                    throw;
                }

                if (ex is System.Threading.ThreadAbortException)
                {
                }
                else
                {
                    if ((ex is CValidationException) == false)
                    {
                        CLogEx.AppendError(ex);
                    }

                    // A child rethrows after logging so that the parent's handler reports the
                    // error once. The same exception is then logged again by the parent's catch.
                    if (IsChildControl)
                    {
                        throw;
                    }

                    Messages.ShowException(ex.Message);

                    if (OnFailedToSave != null)
                    {
                        OnFailedToSave(_business_object, _parent_biz_object, ad);
                        _failed_to_save_raised = true;
                    }
                }
			}			

			return res;
		}


        private void QueryData(CAdapter ad)
        {
            // With RaiseOnRefreshDataEvent and no handler, the current object stays. With a
            // handler, whatever it leaves in args.BusinessObject replaces the current object; a
            // null replaces it too and clears _pis.
            if (this._refresh_data_method == RefreshDataEnum.RaiseOnRefreshDataEvent)
            {
                if (this.OnRefreshData != null)
                {
                    CRefreshDataEventArgs args = new CRefreshDataEventArgs(ad);

                    OnRefreshData(args);

                    this.BusinessObject = args.BusinessObject;
                }
            }
            else if (this._refresh_data_method == RefreshDataEnum.GetRowGuidFromQueryString)
            {
                // When the Guid returned by CFuncs.QueryStringToGuid is empty, nothing is loaded
                // and the current object stays.
                Guid row_guid = CFuncs.QueryStringToGuid("id");
                if (row_guid != Guid.Empty)
                {
                    if (this.BusinessObjectType == null)
                    {
                        throw new Exception("BusinessObjectType property cannot be null");
                    }

                    // The new instance exists only to call RefreshData; the object that call
                    // returns becomes BusinessObject.
                    object obj = Activator.CreateInstance(this.BusinessObjectType);
                    IDataEntry idata = (IDataEntry)obj;
                    this.BusinessObject = idata.RefreshData(row_guid, ad, _data_entry_parameter);
                }
            }
        }
		
        /// <summary>
        /// Descends only into HtmlForm, MasterPage, ContentPlaceHolder, Panel and the first child
        /// of an UpdatePanel. Controls inside any other container, such as a user control, are not
        /// bound.
        /// </summary>
        private void DoRefreshData(ControlCollection coll)
        {
            foreach (Control ctl in coll)
            {
                if (ctl is HtmlForm)
                {
                    DoRefreshData(((HtmlForm)ctl).Controls);
                    continue;
                }
                else if (ctl is MasterPage)
                {
                    MasterPage master = (MasterPage)ctl;
                    DoRefreshData(master.Controls);
                    continue;
                }
                else if (ctl is ContentPlaceHolder)
                {
                    ContentPlaceHolder place_holder = (ContentPlaceHolder)ctl;
                    DoRefreshData(place_holder.Controls);
                    continue;
                }
                else if (ctl is Panel)
                {
                    Panel panel = (Panel)ctl;
                    DoRefreshData(panel.Controls);
                    continue;
                }
                else if (ctl is UpdatePanel)
                {
                    UpdatePanel updpanel = (UpdatePanel)ctl;
                    // An UpdatePanel with no children falls through and is treated like any other
                    // control.
                    if (updpanel.Controls.Count > 0)
                    {
                        DoRefreshData(updpanel.Controls[0].Controls);
                        continue;
                    }
                }                

                // Only controls that have an ID can match a property.
                if (CFuncs.IsEmpty(ctl.ID)) //is empty?
                {
                    continue;
                }

                PropertyInfo pi = this.GetPropertyInfo(ctl.ID);
                if (pi == null)
                {
                    continue;
                }

                if (pi.CanRead == false)
                {
                    continue;
                }

                // Checked for each control, so when there is no object every control is skipped
                // and keeps its current content.
                if (_business_object == null)
                {
                    continue;
                }

                object val = pi.GetValue(_business_object, null);
                // A null property value leaves the control's content as it is rather than clearing
                // it.
                if (val == null)
                {
                    continue;
                }

                // The branches are tried in order and the first type match wins. A control that is
                // of several of these types takes the earliest branch.
                if (ctl is CNumericBox)
                {
                    ((CNumericBox)ctl).Value = val.ToDbl();
                }
                else if (ctl is CDatePicker)
                {
                    // A date that IsNotEmpty rejects is not written, so the picker keeps its
                    // previous value.
                    DateTime dat = val.ToDate();
                    if (dat.IsNotEmpty())
                    {
                        ((CDatePicker)ctl).Value = dat;
                    }
                }
                else if (ctl is CTimePicker)
                {
                    DateTime dat = val.ToDate();
                    if (dat.IsNotEmpty())
                    {
                        ((CTimePicker)ctl).Value = dat;
                    }
                }
                else if (ctl is TextBox)
                {
                    string fmt;
                    // Formats are looked up by the exact property name, and the dictionary
                    // compares keys with case. A control with ID "name" bound to property "Name"
                    // therefore needs the key "Name".
                    if (this.ValueFormatSettings.TryGetValue(pi.Name, out fmt))
                    {
                        (ctl as TextBox).Text = CFuncs.Format(CFuncs.ToSafeValue(pi.PropertyType, val), fmt);//v1.5.0.140 add format support
                    }
                    else
                    {
                        (ctl as TextBox).Text = val.ToStr();
                    }
                }
                else if (ctl is Label)
                {
                    string fmt;
                    if (this.ValueFormatSettings.TryGetValue(pi.Name, out fmt))
                    {
                        (ctl as Label).Text = CFuncs.Format(CFuncs.ToSafeValue(pi.PropertyType, val), fmt);//v1.5.0.140 add format support
                    }
                    else
                    {
                        (ctl as Label).Text = CFuncs.ToStr(val);
                    }
                }
                else if (ctl is CheckBox)
                {
                    (ctl as CheckBox).Checked = CFuncs.ToBool(val);
                }
                else if (ctl is DropDownList)
                {
                    // Setting SelectedValue to a value that is not among the items throws. The
                    // exception is swallowed and the current selection stays.
                    try
                    {
                        (ctl as DropDownList).SelectedValue = CFuncs.ToStr(val);
                    }
                    catch
                    {

                    }
                }
                else if (ctl is CheckBoxList)
                {
                    // The stored string is a ';'-separated list, the same form DoSaveData writes.
                    // For "A;C", items A and C are selected; item B keeps its earlier state,
                    // because nothing here clears a selection.
                    string str = CFuncs.ToStr(val);
                    var arr = CFuncs.StrToArray(str, ";");
                    var chkbox_lst = ctl as CheckBoxList;
                    foreach (ListItem item in chkbox_lst.Items)
                    {
                        // string.CompareTo is culture-aware and case-sensitive, so a stored "a"
                        // does not select an item whose value is "A".
                        str = Array.Find(arr, p => p.CompareTo(item.Value) == 0);
                        if (str != null)
                        {
                            item.Selected = true;
                        }
                    }
                }
                else if (ctl is RadioButtonList)
                {
                    try
                    {
                        (ctl as RadioButtonList).SelectedValue = CFuncs.ToStr(val);
                    }
                    catch
                    {

                    }
                }
                else if (ctl is Image)
                {
                    (ctl as Image).ImageUrl = CFuncs.ToStr(val);
                }
                else if (ctl is HiddenField)
                {
                    (ctl as HiddenField).Value = CFuncs.ToStr(val);
                }
            }
        }

		/// <summary>
		/// Save data from UI to Business Object
		/// </summary>
		private void SaveDataFromScreen(ControlCollection coll, CAdapter ad)
		{
			// The type is needed. It can be set directly, or it is taken from the first
			// BusinessObject assigned.
			if (_business_object_type == null)
			{
				throw new Exception("BusinessObjectType property must be set before calling the SaveData() method");
			}

			if (this.BusinessObject == null)
			{
				// Assigning through the property setter also caches the type's properties, so the
				// walk that follows can bind controls.
				this.BusinessObject = Activator.CreateInstance(_business_object_type);
			}			

			DoSaveData(coll);            

            if (OnAfterSaveDataFromScreen != null)
            {
                OnAfterSaveDataFromScreen(_business_object, _parent_biz_object, ad);
            }
		}

		/// <summary>
		/// Walks the same containers as DoRefreshData, but first checks each control for
		/// IDataEntryController so that nested controllers are collected for SaveCustomControls.
		/// </summary>
		private void DoSaveData(ControlCollection coll)
		{			
			foreach (Control ctl in coll)
			{
                if (ctl is HtmlForm)
                {
                    DoSaveData(((HtmlForm)ctl).Controls);
                    continue;
                }
                else
                {
                    // A nested controller is recorded but not descended into. It still goes on to
                    // the ID match below, like any other control.
                    if (ctl is IDataEntryController)
                    {
                        _custom_controls.Add((IDataEntryController)ctl);
                    }
                    else
                    {
                        if (ctl is MasterPage)
                        {
                            MasterPage master = (MasterPage)ctl;
                            DoSaveData(master.Controls);
                            continue;
                        }
                        else if (ctl is ContentPlaceHolder)
                        {
                            ContentPlaceHolder place_holder = (ContentPlaceHolder)ctl;
                            DoSaveData(place_holder.Controls);
                            continue;
                        }
                        else if (ctl is Panel)
                        {
                            Panel panel = (Panel)ctl;
                            DoSaveData(panel.Controls);
                            continue;
                        }
                        else if (ctl is UpdatePanel)
                        {
                            UpdatePanel updpanel = (UpdatePanel)ctl;
                            if (updpanel.Controls.Count > 0)
                            {
                                DoSaveData(updpanel.Controls[0].Controls);
                                continue;
                            }
                        }
                    }
                }

                // A control with no ID matches no property, because string.Compare never finds a
                // null ID equal to a property name.
                PropertyInfo pi = GetPropertyInfo(ctl.ID);					
				if (pi == null) //is not exist in business object's property?
				{	
					continue;	// skip loop, continue next
				}

                if (pi.CanWrite == false) //can be write the value? 
                {						
                    continue;	// skip loop, continue next
                }

				// Controls that match none of the branches below, Label and Image among them,
				// leave obj null. That null still goes through ToSafeValue and is written into the
				// property.
				object obj = null;
				if(ctl is CNumericBox)
				{					
					obj = ((CNumericBox)ctl).Value;					
				}
                else if (ctl is CDatePicker)
                {
                    obj = ((CDatePicker)ctl).Value;
                }
                else if (ctl is CTimePicker)
                {
                    obj = ((CTimePicker)ctl).Value;
                }
                else if (ctl is TextBox)
                {
                    obj = ((TextBox)ctl).Text;
                }
                else if (ctl is CheckBox)
                {
                    obj = ((CheckBox)ctl).Checked;
                }
                else if (ctl is DropDownList)
                {
                    obj = ((DropDownList)ctl).SelectedValue;
                }
                else if (ctl is CheckBoxList)
                {
                    // Joins the values of the selected items with ';', in item order. Selecting
                    // items A and C gives "A;C"; selecting none gives an empty string.
                    string str = string.Empty;
                    CheckBoxList chkbox_lst = ctl as CheckBoxList;
                    foreach (ListItem item in chkbox_lst.Items)
                    {
                        if (item.Selected == true)
                        {
                            if (str.Length > 0)
                            {
                                str += ";";
                            }
                            str += item.Value;
                        }
                    }
                    obj = str;                    
                }
                else if (ctl is RadioButtonList)
                {
                    obj = ((RadioButtonList)ctl).SelectedValue;
                }
                else if (ctl is FileUpload)
                {
                    // Only the uploaded file's name is stored; the file content is not read here.
                    obj = ((FileUpload)ctl).FileName;
                }
                else if (ctl is HiddenField)
                {
                    obj = ((HiddenField)ctl).Value;
                }                

				// CFuncs.ToSafeValue converts the raw control value to the property's type before
				// SetValue writes it.
				obj = CFuncs.ToSafeValue(pi.PropertyType, obj);

                try
                {
                    pi.SetValue(_business_object, obj, null);
                }
                catch
                {
                    // The property name is logged, then the exception goes on to the caller, where
                    // SaveData's handlers roll back and report it.
                    string err_msg = "failed to set the value into the property: "
                        + pi.Name + " " + CFuncs.WhoCalledMe();
                    System.Diagnostics.Debug.WriteLine(err_msg);
                    CLogEx.AppendError(err_msg);
                    throw;
                }
			}
		}

        /// <summary>
        /// Returns 0 when every child saved or there are none, and 1 at the first child whose
        /// SaveData returns false; the children after it are not attempted. A child that throws
        /// instead sends its exception to the calling SaveData's catch.
        /// </summary>
        private int SaveCustomControls(object biz_object, CAdapter ad)
        {
            if (_custom_controls == null || _custom_controls.Count == 0)
            {
                return 0;
            }

            foreach (IDataEntryController ctl in _custom_controls)
            {
                // Children that opt out of saving are skipped and count as success.
                if (ctl.ShouldSaveData == false)
                {
                    continue;
                }

                if (ctl.SaveData(_business_object, ad) == false)
                {
                    return 1;
                }
            }

            return 0;
        }

        public CSaveSettings SaveSettings
        {
            get
            {
                return _save_settings;
            }
        }
				
		/// <summary>
		/// Save data from UI to BL
		/// </summary>
		public object SaveDataToBusinessObject()
		{
            // Fills the object from the screen without validating or saving. The adapter opens no
            // transaction; it is only passed to OnAfterSaveDataFromScreen handlers.
            using (CAdapter ad = new CAdapter())
            {
                SaveDataFromScreen(_parent_ctl.Controls, ad);

                return _business_object;
            }
		}

        public CDeleteSettings DeleteSettings
        {
            get
            {
                return _delete_settings;
            }
        }

		/// <summary>
		/// Delete data by primary key
		/// </summary>
		public bool DeleteData()
		{
			bool res=false;

            using (CAdapter ad = new CAdapter())
            {
                try
                {
                    // Unlike SaveData, delete always reloads the object first, so it works on the
                    // stored record. With DoNotRefresh the current object is kept.
                    QueryData(ad);

                    ad.BeginTrans();

                    res = DeleteData(ad);

                    if (res)
                    {
                        ad.Commit();

                        // Only a top-level controller reports. With no redirect URL, the delete
                        // button is disabled and the success text is shown; otherwise
                        // OnRedirectPage is raised.
                        if (IsChildControl == false) // if is parent control?
                        {	
                            if (CFuncs.IsEmpty(DeleteSettings.RedirectUrl))
                            {
                                DeleteSettings.EnabledButton(false);
                                Messages.ShowMessage(Messages.SuccessfulDeletedMessage);
                            }
                            else
                            {
                                Redirect(DeleteSettings.RedirectUrl);	
                            }
                        }
                    }
                    else
                    {
                        // The inner overload has already put a failure message on the label, or an
                        // exception text when it caught one.
                        ad.Rollback();						
                    }
                }
                catch (Exception ex)
                {
                    // An InvalidCastException leaves without a Rollback call or a message; the
                    // using block still disposes the adapter.
                    if (ex is System.InvalidCastException)
                    {
                        throw;
                    }

                    if (ex is System.Threading.ThreadAbortException)
                    {

                    }
                    else
                    {
                        CLogEx.AppendError(ex);
                        ad.Rollback();
                        Messages.ShowMessage(Messages.FailedToDeleteMessage);
                    }
                }
            }

			return res;
		}
		
		public bool DeleteData(CAdapter ad)
		{
            _custom_controls.Clear();
			bool res = false;
            // As on the save path, the cast sits outside the try, so a failed cast reaches the
            // outer DeleteData.
            IDataEntry idata = (IDataEntry)_business_object;

			try
			{
                // When the object refuses the delete, the code "err_record_in_used" is thrown. The
                // catch below shows it through ShowException as "Record is in used".
                if (idata.CanDelete(_business_object, ad, _data_entry_parameter) == false)
                {
                    throw new Exception("err_record_in_used");
                }

                if (OnBeforeDelete != null)
                {
                    OnBeforeDelete(_business_object, _parent_biz_object, ad);
                }

				
                int rc = idata.DeleteData(_business_object, ad, _data_entry_parameter);

                // Any return code other than 0 leaves res false and shows the generic delete
                // failure text.
                bool show_fail_msg = true;

                if (rc == 0)
                {
                    res = true;
                    show_fail_msg = false;

                    if (OnAfterDelete != null)
                    {
                        OnAfterDelete(_business_object, _parent_biz_object, ad);
                    }
                }

                if (show_fail_msg)
                {
                    Messages.ShowMessage(Messages.FailedToDeleteMessage);
                }
			}			
			catch(Exception ex)
			{
                if (ex is System.Threading.ThreadAbortException)
                {
                }
                else
                {
                    CLogEx.AppendError(ex);

                    // A child rethrows after logging so that its parent reports the error.
                    if (IsChildControl)
                    {
                        throw;
                    }

                    Messages.ShowException(ex.Message);
                }
			}

			return res;
		}

		/// <summary>
		/// Business Object
		/// </summary>
		[Browsable(false)]		
		public object BusinessObject
		{
			get
			{
				return _business_object;
			}
			// For example, assigning an Order object while _pis is null caches Order's properties
			// and, if no type was set, makes Order the type. Assigning another type later changes
			// neither cache. Assigning null clears only _pis, which the next non-null assignment
			// refills from that object.
			set
			{
				_business_object = value;
				if (_business_object != null)
				{
					//fech all properties from business object
					if (_pis == null)
					{
						_pis = _business_object.GetType().GetProperties();
					}

					if (_business_object_type== null)
					{
						_business_object_type = value.GetType();
					}
				}
                else
                {
                    _pis = null;
                }
			}
		}	

        /// <summary>
        /// Business Object
        /// </summary>
        [Browsable(false)]
        public Type BusinessObjectType
        {
            get { return _business_object_type; }
            set 
            { 
                _business_object_type = value;
                // Properties are cached only when none are, so a cache built from an earlier
                // object is kept.
                if (_pis == null && _business_object_type != null)
                {
                    _pis = _business_object_type.GetProperties();
                }
            }
        }

		/// <summary>
		/// Child Control
		/// </summary>
		[Browsable(false)]
		public bool IsChildControl
		{
			get
			{
				return _is_child_control;
			}
			set
			{
				_is_child_control = value;
			}
		}

		/// <summary>
		/// Does a linear search over _pis with a case-insensitive name comparison, and the first
		/// match wins. For example, a TextBox with ID "customername" binds to the property
		/// CustomerName. Returns null when no properties are cached.
		/// </summary>
		private PropertyInfo GetPropertyInfo(string ctl_id)
		{
			if (_pis == null)
			{
				return null;
			}

			foreach(PropertyInfo pi in _pis)
			{
				if (string.Compare(pi.Name,ctl_id,true) == 0)
				{
					return pi;
				}
			}

			return null;
		}

		/// <summary>
		/// Contains all messages's properties
		/// </summary>
		[Browsable(false)]
		public CMessages Messages
		{
			get
			{
				return _messages;
			}
		}

		/// <summary>
		/// Contains all security's properties
		/// </summary>
		[Browsable(false)]
		public CSecurity Security
		{
			get
			{
				return _security;
			}
		}
        
        public CDataEntryController DataEntryController
        {
            get { return this; }
        }

        /// <summary>
        /// The parent object stored by the last inner SaveData; it is null before any save and
        /// after a save started from SaveData().
        /// </summary>
        public object GetParentBusinessObject
        {
            get
            {
                return _parent_biz_object;
            }
        }



        /// <summary>
        /// 參數化使用DataController
        /// </summary>
        public object DataEntryParameter
        {
            get { return _data_entry_parameter; }
            set { _data_entry_parameter = value; }
        }

        [Browsable(false)]
        public DataEntryEnum DataEntryType
        {
            get
            {
                return _data_entry_type;
            }
            set
            {
                _data_entry_type = value;
            }
        }

        public CCancelSettings CancelSettings
        {
            get { return _cancel_btn_setting; }
        }

        /// <summary>
        /// 是否一直刷新Data,主要是避免被HTML的ViewState保存数据
        /// </summary>
        public bool AlwaysRefreshData
        {
            get { return _always_refresh_data; }
            set { _always_refresh_data = value; }
        }

        #region Events

        /// <summary>
        /// Save button's click event args
        /// </summary>
        public sealed class CSaveClickEventArgs : CButtonClickEventArgs
        {
            public CSaveClickEventArgs() : base() { }
        }

        /// <summary>
        /// Delete button's click event args
        /// </summary>
        public sealed class CDeleteClickEventArgs: CButtonClickEventArgs
        {
            public CDeleteClickEventArgs() : base() { }
        }

        /// <summary>
        /// Refresh Data Event args
        /// </summary>
        public sealed class CRefreshDataEventArgs : EventArgs
        {
            private CAdapter _adapter = null;            
            /// <summary>
            /// Set by an OnRefreshData handler. QueryData copies it into BusinessObject after the
            /// handler returns, and copies a null too.
            /// </summary>
            public Object BusinessObject = null;

            public CRefreshDataEventArgs(CAdapter ad)
            {
                // The adapter belongs to the calling RefreshData, SaveData or DeleteData.
                // QueryData runs before BeginTrans, so reads made through it happen outside the
                // save or delete transaction.
                _adapter = ad;
            }

            /// <summary>
            /// Database connection
            /// </summary>
            public CAdapter Adapter
            {
                get
                {
                    return _adapter;
                }                
            }            
        }

        /// <summary>
        /// Button cancel's click event args
        /// </summary>
        public class CButtonClickEventArgs : System.EventArgs
        {
            /// <summary>
            /// set the property with true, if you don't want to go on the default procedure.
            /// </summary>
            public bool Cancel = false;
        }

        /// <summary>
        /// Button cancel's click event args
        /// </summary>
        public sealed class CCancelClickEventArgs : CButtonClickEventArgs
        {
            public CCancelClickEventArgs() : base() { }
        }

        #endregion


		/// <summary>
		/// Messages
		/// </summary>
		public sealed class CMessages
		{
			/// <summary>
			/// The label every message goes to; while it is unset, every ShowMessage call is
			/// silent.
			/// </summary>
			private Label _lbl_msg=null;
			/// <summary>
			/// Default texts, used unless the page assigns its own through the properties below.
			/// </summary>
			private string _successful_saved_msg = "Successfully saved the changes";
			private string _successful_deleted_msg = "Successfully deleted the record";
			private string _failed_to_save_msg = "Failed to save the changes. Please retry.";
			private string _failed_to_delete_msg = "Failed to delete the record. Please retry.";

            /// <summary>
            /// A handler receives the raw exception text and returns the text that is actually
            /// shown.
            /// </summary>
            public delegate string OnGetExceptionMsgHandler(string exception_msg);
            public event OnGetExceptionMsgHandler OnGetExceptionMsg = null;

            public CMessages()
			{
				
			}

			public string SuccessfulSavedMessage
			{
				set
				{
					_successful_saved_msg = value;
				}
				get
				{	
					return _successful_saved_msg;
				}
			}

			public string FailedToSaveMessage
			{
				set
				{
					_failed_to_save_msg = value;
				}
				get
				{
					return _failed_to_save_msg;
				}
			}

			public string SuccessfulDeletedMessage
			{
				set
				{
					_successful_deleted_msg = value;
				}
				get
				{	
					return _successful_deleted_msg;
				}
			}

			public string FailedToDeleteMessage
			{
				set
				{
					_failed_to_delete_msg = value;
				}
				get
				{	
					return _failed_to_delete_msg;
				}
			}
			/// <summary>
			/// Get or Set the Custom's  message label
			/// </summary>			
			public Label MessageLabel
			{
				get 
				{
					return _lbl_msg;
				}
				set
				{
					_lbl_msg = value;
				}
			}

			/// <summary>
			/// Writes through CFuncs.ShowMsg. Without a label nothing happens and no error is
			/// raised.
			/// </summary>
			public void ShowMessage(string msg)
			{
                if (_lbl_msg != null)
                {
                    CFuncs.ShowMsg(_lbl_msg, msg);
                }
			}

			/// <summary>
			/// With no label this reports empty, so in SaveData a failed save takes the
			/// generic-message branch and OnFailedToSave is not raised from there.
			/// </summary>
			public bool IsEmptyMessage()
			{
				if (_lbl_msg != null)
				{
					return CFuncs.IsEmpty(_lbl_msg.Text);
				}
				else
				{
					return true;
				}				
			}
            /// <summary>
            /// Show Exception message onto screen
            /// </summary>
            /// <param name="exception_msg"></param>
            public void ShowException(string exception_msg)
            {
                // The delete-guard code from DeleteData is turned into readable text before the
                // translation hook runs, so the hook receives "Record is in used" and not the
                // code.
                if (CFuncsExtension.IsEqual(exception_msg, "err_record_in_used"))
                {
                    exception_msg = "Record is in used";
                }

                string msg;
                if (OnGetExceptionMsg != null)
                {
                    // The handler's return value is shown exactly as returned.
                    msg = OnGetExceptionMsg(exception_msg);
                }
                else
                {
                    msg = exception_msg;
                }

                ShowMessage(msg);
            }            
		}

		/// <summary>
		/// Security
		/// </summary>
		public sealed class CSecurity
		{	
			private string _module_prefix;
			private int _module_id;
			private string _main_page;
            private IPageAccessControl _page_access_contorller = null;                   

			/// <summary>
			/// Indicator the Data Entry Control for checking the access level for current user
			/// </summary>
			public string ModulePrefix
			{
				set
				{
					_module_prefix = value;
				}
				get
				{
					return _module_prefix;
				}
			}

			/// <summary>
			/// Indicator the Data Entry Control for checking the access level for current user
			/// </summary>
			public int ModuleId
			{
				set
				{
					_module_id = value;
				}
				get
				{
					return _module_id;
				}
			}

            public Guid ModuleGuid { get; set; }

			/// <summary>
			/// The page will be redirect to this default page, when cancel editting current record
			/// </summary>
			public string MainPageUrl
			{
				// Read by the cancel button's handler as the fallback target when CancelSettings
				// has no RedirectUrl.
				set
				{
					_main_page = value;
				}
				get
				{
					return _main_page;
				}
			}

            public IPageAccessControl PageAccessController
            {                
                set
                {
                    _page_access_contorller = value;
                }
                get
                {
                    return _page_access_contorller;
                }
            }

            public IPageAccessControl_v2 PageAccessControllerV2 { get; set; }


            public enum SecurityCheckingEnum
            {
                Default         = 0,
                V2              = 1,                
            }

            /// <summary>
            /// v1.5.0.114 add
            /// </summary>
            public SecurityCheckingEnum SecurityChecking { get; set; }

		}
        /// <summary>
        /// Read by InitSettings to decide which of the save or delete buttons to look up.
        /// </summary>
        public enum DataEntryEnum
        {
            SaveDataEntry=0,
            DeleteDataEntry=1,
            NoAction=2
        }

		#region Button's Properties & Methods

		/// <summary>
		/// Button's properties
		/// </summary>
		public class CButtonSettings
		{
			/// <summary>
			/// When set, a successful top-level save or delete, or a cancel click, raises
			/// OnRedirectPage with this URL instead of showing a message.
			/// </summary>
			protected string _redirect_url;			
			protected CDataEntryController _data_entry;

            /// <summary>
            /// The wired button; it stays null until SetButton is called, either from code or from
            /// InitSettings.
            /// </summary>
            private IButtonControl _btn = null;
            
            public CButtonSettings(CDataEntryController data_entry)
			{	
				_data_entry = data_entry;
			}

            /// <summary>
            /// Call this once per button. Each non-null call makes the subclass attach another
            /// Click handler, and handlers on an earlier button stay attached. Passing null only
            /// forgets the button.
            /// </summary>
            public void SetButton(IButtonControl btn)
			{
                _btn = btn;
                if (btn != null)
                {
                    OnSetButton();
                }
            }

            protected virtual void OnSetButton()
            {
            }

            /// <summary>
            /// 按钮对象，默认API可以自动查找相应按钮对象"save","delete","cancel"，如果新页面的按钮名称不一样的话，
            /// 可以通过此属性来设置相应按钮对象，放在PageLoad或者INIT。
            /// <example>this.dataEntryV4Control.SaveSettings.Button = this.btn_my_save;</example>
            /// </summary>
            public IButtonControl Button
            {
                get
                {
                    return _btn;
                }
                set
                {
                    SetButton(value);
                }
            }

            /// <summary>
            /// Only Button and ImageButton are changed; other IButtonControl types, such as
            /// LinkButton, are left alone. When HideAfterClick is set the button is also hidden,
            /// whatever value enabled has.
            /// </summary>
            public void EnabledButton(bool enabled)
            {
                if (_btn == null)
                {
                    return;
                }

                var b = _btn as Button;
                if (b != null)
                {
                    b.Enabled = enabled;
                    if (_hide_after_click)
                    {
                        b.Visible = false;
                    }
                    return;
                }

                var ib = _btn as ImageButton;
                if (ib != null)
                {
                    ib.Enabled = enabled;
                    if (_hide_after_click)
                    {
                        ib.Visible = false;
                    }
                    return;
                }
            }

            /// <summary>
            /// 可以隐藏按钮
            /// </summary>
            /// <param name="hide"></param>
            public void HideButton(bool hide)
            {
                // Handles the same two button types as EnabledButton: true makes the button
                // invisible, false makes it visible again.
                if (_btn == null)
                {
                    return;
                }

                var b = _btn as Button;
                if (b != null)
                {
                    b.Visible = !hide;
                    return;
                }

                var ib = _btn as ImageButton;
                if (ib != null)
                {
                    ib.Visible = !hide;
                    return;
                }
            }

            /// <summary>
            /// redirect url
            /// </summary>
            public virtual string RedirectUrl
            {
                set
                {
                    _redirect_url= value;
                }
                get
                {
                    return _redirect_url;
                }
            }

            public bool IsButtonNull()
            {
                return _btn == null;
            }

            private bool _hide_after_click = false;

            /// <summary>
            /// 当按钮事件执行完成后，是否需要隐藏相应的按钮,v1.5.0.104.add
            /// </summary>
            public bool HideAfterClick
            {
                get { return _hide_after_click; }
                set { _hide_after_click = value; }
            }
        }

        /// <summary>
        /// Save button's properties
        /// </summary>
        public sealed class CSaveSettings : CButtonSettings
        {
            /// <summary>
            /// Defaults to true: after a successful save with no redirect, the save button is
            /// disabled.
            /// </summary>
            private bool _disable_btn_after_saved = true;
            private bool _hide_after_saved = false;

            public CSaveSettings(CDataEntryController parent)
                : base(parent)
            {
            }

            protected override void OnSetButton()
            {
                // Reads the button through the Button getter, which works because SetButton stores
                // it before calling this method.
                Button.Click += new EventHandler(this.Button_Click);
            }

            /// <summary>
            /// A handler can veto the save by setting Cancel. Otherwise the full SaveData runs,
            /// with its transaction and its messages.
            /// </summary>
            private void Button_Click(object sender, EventArgs e)
            {
                if (_data_entry.OnSaveButtonClick != null)
                {
                    CSaveClickEventArgs args = new CSaveClickEventArgs();

                    _data_entry.OnSaveButtonClick(args);

                    if (args.Cancel)
                    {
                        return;
                    }
                }

                _data_entry.SaveData();
            }


            /// <summary>
            /// default is true
            /// </summary>
            public bool DisableButtonAfterSaved
            {
                get
                {
                    return _disable_btn_after_saved;
                }
                set
                {
                    _disable_btn_after_saved = value;
                }
            }

            public bool HideAfterSaved
            {
                get { return _hide_after_saved; }
                set { _hide_after_saved = value; }
            }
        }

        /// <summary>
        /// Delete button's properties
        /// </summary>
        public sealed class CDeleteSettings : CButtonSettings
        {
            public CDeleteSettings(CDataEntryController parent)
                : base(parent)
            {
            }

            protected override void OnSetButton()
            {
                Button.Click += new EventHandler(this.Button_Click);
            }

            /// <summary>
            /// A handler can veto the delete by setting Cancel. Otherwise the full DeleteData runs,
            /// which reloads the object before deleting it.
            /// </summary>
            private void Button_Click(object sender, EventArgs e)
            {
                if (_data_entry.OnDeleteButtonClick != null)
                {
                    CDeleteClickEventArgs args = new CDeleteClickEventArgs();

                    _data_entry.OnDeleteButtonClick(args);

                    if (args.Cancel)
                    {
                        return;
                    }
                }

                _data_entry.DeleteData();
            }
        }


        /// <summary>
        /// Cancel button's properties
        /// </summary>
        public sealed class CCancelSettings : CButtonSettings
        {
            public CCancelSettings(CDataEntryController parent)
                : base(parent)
            {
            }

            protected override void OnSetButton()
            {
                Button.Click += new EventHandler(this.Button_Click);
            }

            /// <summary>
            /// Order of checks: OnBeforeCancelClick can stop the cancel; then
            /// CancelSettings.RedirectUrl is used, falling back to Security.MainPageUrl. When
            /// neither is set, a click does nothing.
            /// </summary>
            private void Button_Click(object sender, EventArgs e)
            {
                if (_data_entry.OnBeforeCancelClick != null)
                {
                    CCancelClickEventArgs args = new CCancelClickEventArgs();

                    _data_entry.OnBeforeCancelClick(args);

                    if (args.Cancel)
                    {
                        return;
                    }
                }

                if (CFuncs.IsEmpty(this.RedirectUrl))//判断是否需要自动回退到主页面            
                {
                    if (CFuncs.IsEmpty(_data_entry.Security.MainPageUrl) == false)
                    {
                        _data_entry.Redirect(_data_entry.Security.MainPageUrl);
                    }
                }
                else
                {
                    _data_entry.Redirect(RedirectUrl);
                }
            }
        }

        #endregion

        /// <summary>
        /// Fills in only what is still unset, so buttons or labels assigned in code during Init or
        /// Load are kept. It searches the control tree by ID, so the tree must already be built. It
        /// also applies input lengths, which needs BusinessObjectType.
        /// </summary>
        public void InitSettings()
        {            
            if (_data_entry_type == DataEntryEnum.SaveDataEntry)
            {
                if (this.SaveSettings.IsButtonNull() )
                {
                    // Searches depth-first from the parent for an IButtonControl whose ID is
                    // "save".
                    var btn = FindSaveButton(_parent_ctl.Controls);
                    if (btn != null)
                    {
                        this.SaveSettings.SetButton(btn);
                    }
                }
            }
            else if (_data_entry_type == DataEntryEnum.DeleteDataEntry)
            {
                if (this.DeleteSettings.IsButtonNull())
                {
                    var btn = FindDeleteButton(_parent_ctl.Controls);
                    if (btn != null)
                    {
                        this.DeleteSettings.SetButton(btn);
                    }
                }
            }

            // The cancel button is wired whatever the DataEntryType.
            if (_cancel_btn_setting.Button == null)
            {
                var btn = FindCancelButton(_parent_ctl.Controls);
                if (btn != null)
                {
                    this.CancelSettings.SetButton(btn);
                }
            }

            if (this.Messages.MessageLabel == null)
            {
                var lbl = this.FindMessageLabel(_parent_ctl.Controls);
                if (lbl != null)
                {
                    this.Messages.MessageLabel = lbl;
                }
            }

            SetInputMaxLength();
        }
        
        /// <summary>
        /// 自动查找保存按钮，如果没有自动查找到，请在PageLoad或者INIT中设置此按钮
        /// <example>this.dataEntryV4Control.SaveSettings.Button = this.btn_my_save;</example>
        /// </summary>
        /// <param name="coll"></param>
        /// <returns></returns>
        public IButtonControl FindSaveButton(ControlCollection coll)        
        {
            // Each Find method builds a CSearchControl for the needed type, so only the containers
            // that CSearchControl walks are searched.
            CSearchControl<IButtonControl> search = new CSearchControl<IButtonControl>();
            var ctl = search.FindControl(coll, SAVE_BUTTON_ID);
            return ctl;
        }

        /// <summary>
        /// 自动查找删除按钮，如果没有自动查找到，请在PageLoad或者INIT中设置此按钮
        /// <example>this.dataEntryV4Control.DeleteSettings.Button = this.btn_my_delete;</example>
        /// </summary>
        /// <param name="coll"></param>
        /// <returns></returns>
        public IButtonControl FindDeleteButton(ControlCollection coll)
        {
            CSearchControl<IButtonControl> search = new CSearchControl<IButtonControl>();
            var ctl = search.FindControl(coll, DELETE_BUTTON_ID);
            return ctl;
        }

        /// <summary>
        /// 自动查找取消按钮，如果没有自动查找到，请在PageLoad或者INIT中设置此按钮
        /// <example>this.dataEntryV4Control.CancelSettings.Button = this.btn_my_cancel;</example>
        /// </summary>
        /// <param name="coll"></param>
        /// <returns></returns>
        public IButtonControl FindCancelButton(ControlCollection coll)
        {
            CSearchControl<IButtonControl> search = new CSearchControl<IButtonControl>();
            var ctl = search.FindControl(coll, CANCEL_BUTTON_ID);
            return ctl;
        }

        /// <summary>
        /// 自动查找訊息标签
        /// </summary>
        /// <param name="coll"></param>
        /// <returns></returns>
        public Label FindMessageLabel(ControlCollection coll)
        {
            CSearchControl<Label> search = new CSearchControl<Label>();
            var lbl = search.FindControl(coll, MESSAGE_LABEL_ID);
            return lbl;
        }

		/// <param name="url"></param>
		public void Redirect(string url)
		{
            // Navigation is left entirely to the OnRedirectPage handler; when none is attached,
            // the page does not change.
            if (OnRedirectPage != null)
            {
                OnRedirectPage(url);
            }	
		}

        /// <summary>
        /// 如果meta info里面有配置资料，则会自界将input控件的限制长度和meta info一致
        /// </summary>
        public void SetInputMaxLength()
        {
            // Requires both the type and a CMetaInfoRegistry entry for it; without either, input
            // lengths are left alone.
            if (this.BusinessObjectType == null)
            {
                return;
            }

            var mi = CMetaInfoRegistry.MetaInfos[this.BusinessObjectType];
            if (mi == null)
            {
                return;
            }

            SetInputMaxLength(_parent_ctl.Controls, mi);
        }

        /// <summary>
        /// Descends only into HtmlForm, MasterPage and ContentPlaceHolder. Unlike the data walks it
        /// does not enter Panel or UpdatePanel, so text boxes inside those keep their MaxLength.
        /// </summary>
        private void SetInputMaxLength(ControlCollection coll, CMetaInfo mi)
        {
            foreach (Control ctl in coll)
            {
                if (ctl is HtmlForm)
                {
                    SetInputMaxLength(((HtmlForm)ctl).Controls, mi);
                }
                else if (ctl is MasterPage)
                {
                    MasterPage master = (MasterPage)ctl;
                    SetInputMaxLength(master.Controls, mi);
                }
                else if (ctl is ContentPlaceHolder)
                {
                    ContentPlaceHolder place_holder = (ContentPlaceHolder)ctl;
                    SetInputMaxLength(place_holder.Controls, mi);
                }
                else
                {
                    if (CFuncs.IsEmpty(ctl.ID)) //is empty?
                    {
                        continue;
                    }

                    var pi = this.GetPropertyInfo(ctl.ID);
                    if (pi == null)
                    {
                        continue;
                    }

                    if (ctl is TextBox)
                    {
                        TextBox txt = ctl as TextBox;
                        try
                        {
                            // Looks the field up by property name. Any exception from the lookup
                            // or the assignment is ignored, and the box keeps its current
                            // MaxLength.
                            txt.MaxLength = mi.Fields[pi.Name].MaxLength;
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search that returns the first control of type T whose ID CFuncs.IsEqual
        /// reports equal to ctl_name. The loop stops as soon as a nested container returns a match.
        /// The listed container types are never returned themselves, because their branches come
        /// before the T test.
        /// </summary>
        public class CSearchControl<T> where T : class
        {
            public T FindControl(ControlCollection coll, string ctl_name)
            {
                T res = null;
                foreach (Control ctl in coll)
                {
                    if (ctl is HtmlForm)
                    {
                        res = FindControl(((HtmlForm)ctl).Controls, ctl_name);
                        if (res != null)
                        {
                            break;
                        }
                        continue;
                    }
                    else if (ctl is MasterPage)
                    {
                        MasterPage master = (MasterPage)ctl;
                        res = FindControl(master.Controls, ctl_name);
                        if (res != null)
                        {
                            break;
                        }
                        continue;
                    }
                    else if (ctl is ContentPlaceHolder)
                    {
                        ContentPlaceHolder place_holder = (ContentPlaceHolder)ctl;
                        res = FindControl(place_holder.Controls, ctl_name);
                        if (res != null)
                        {
                            break;
                        }
                        continue;
                    }
                    else if (ctl is Panel)
                    {
                        Panel panel = (Panel)ctl;
                        res = FindControl(panel.Controls, ctl_name);
                        if (res != null)
                        {
                            break;
                        }
                        continue;
                    }
                    else if (ctl is UpdatePanel)
                    {
                        UpdatePanel updpanel = (UpdatePanel)ctl;
                        // An UpdatePanel with no children falls through to the final res check and
                        // the loop moves on.
                        if (updpanel.Controls.Count > 0)
                        {
                            res = FindControl(updpanel.Controls[0].Controls, ctl_name);
                            if (res != null)
                            {
                                break;
                            }
                            continue;
                        }
                    }
                    else if (ctl is T)
                    {
                        if (CFuncs.IsEqual(ctl.ID, ctl_name))
                        {
                            res = ctl as T;
                            break;
                        }
                    }

                    if (res != null)
                    {
                        break;
                    }
                }

                return res;
            }
        }

        /// <summary>
        /// 存放value format设置
        /// </summary>
        public CValueFormatSettings ValueFormatSettings
        {
            get
            {
                // Created on first access, so ValueFormatSettings is never null. Each entry maps a
                // property name to the format applied when filling TextBox and Label controls.
                if (_value_fmt_settings == null)
                {
                    _value_fmt_settings = new CValueFormatSettings();
                }
                return _value_fmt_settings;
            }
        }

        /// <summary>
        /// To adjust whether need to display message if the control is child contol and throws errors.
        /// </summary>
        [Browsable(false)]
        public bool ShowErrorMessageInChild { get; set; }

        /// <summary>
        /// Keys use Dictionary's default comparer, which is case-sensitive and ordinal.
        /// </summary>
        public class CValueFormatSettings : Dictionary<string, string> { }

        public delegate void OnRedirectPageHandler(string url);
        public delegate void OnSaveButtonClickHandler(CDataEntryController.CSaveClickEventArgs args);
        public delegate void OnDeleteButtonClickHandler(CDataEntryController.CDeleteClickEventArgs args);
        /// <summary>
        /// Argument order for the data-exchange events: the bound object, the parent object (null
        /// when the save started from SaveData() or SaveData(bool)), and the adapter in use.
        /// </summary>
        public delegate void OnDataExchangeHandler(object biz_object, object parent_biz_object, CAdapter ad);
        public delegate void OnDataExchangeWithExceptionHandler(object biz_object, object parent_biz_object, CAdapter ad, Exception ex);
        public delegate void OnBeforeCancelClickHandler(CDataEntryController.CCancelClickEventArgs args);
        public delegate void OnRefreshDataHandler(CDataEntryController.CRefreshDataEventArgs refresh_data_args);
    }
}
