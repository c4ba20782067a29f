/*
 * Renders a button that opens a client-side calendar popup for a text box on the page's first
 * form, and loads the scripts that popup needs. OnLoad registers the script files from
 * JavaScriptFolder, each under a fixed key so several instances add them once. It then registers a
 * block declaring a popup variable named by CalendarId. Render writes an anchor and a button whose
 * click calls that variable's select method. The names must be set, directly or through InitCtl,
 * before OnLoad, so that the declared variable and the one the button calls agree.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Text;

namespace Alnovo.Controls
{
    [Obsolete("Please use CCalendarCtl2 which is AJAX enabled.")]
    [ToolboxItem(false)]
    public class CCalendarCtl : System.Web.UI.Control
	{
		private string _txt_box = "txt_dt";
		private string _btn_name = "btn_dt1";
		private string _anchor_name = "anchor1";
		private string _btn_text = "...";
		private string _cal_id = "cal_dt1";
		private string _js_folder = "js/";

		public CCalendarCtl()
		{
		}

		protected override void OnLoad(EventArgs e)
		{
            base.OnLoad(e);

            if (!Page.ClientScript.IsClientScriptIncludeRegistered("date"))
                Page.ClientScript.RegisterClientScriptInclude("date", _js_folder + "date.js");
            if (!Page.ClientScript.IsClientScriptIncludeRegistered("AnchorPosition"))
                Page.ClientScript.RegisterClientScriptInclude("AnchorPosition", _js_folder + "AnchorPosition.js");
            if (!Page.ClientScript.IsClientScriptIncludeRegistered("PopupWindow"))
                Page.ClientScript.RegisterClientScriptInclude("PopupWindow", _js_folder + "PopupWindow.js");
            if (!Page.ClientScript.IsClientScriptIncludeRegistered("CalendarPopup"))
                Page.ClientScript.RegisterClientScriptInclude("CalendarPopup", _js_folder + "CalendarPopup.js");

			// Instances sharing a CalendarId share one popup object, so the declaring block is
			// added only once per page.
			if (Page.ClientScript.IsClientScriptBlockRegistered(_cal_id))
				return;

			StringBuilder sb = new StringBuilder();
			// CalendarId becomes a script variable name here, so it must be a valid JavaScript
			// identifier.
			sb.AppendFormat("var {0} = new CalendarPopup(); ", _cal_id);
			sb.AppendFormat("{0}.showYearNavigation();", _cal_id);
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), _cal_id, sb.ToString(), true);
			
		} 


		public string TextBoxName
		{
			get {return _txt_box;}
			set {_txt_box = value;}
		}

		public string AnchorName
		{
			get {return _anchor_name;}
			set {_anchor_name = value;}
		}

		public string ButtonName
		{
			get {return _btn_name;}
			set {_btn_name = value;}
		}

		public string ButtonText
		{
			get {return _btn_text;}
			set {_btn_text = value;}
		}

		public string CalendarId
		{
			get {return _cal_id;}
			set {_cal_id = value;}
		}

		public string JavaScriptFolder
		{
			get {return _js_folder;}
			set {_js_folder = value;}
		}

        protected override void Render(HtmlTextWriter output)
		{
			output.Write("<a href=\"#\" name=\"" + _anchor_name + "\"></a>");
            // Placeholders: 0 is the text box, looked up as a field of document.forms[0]; 1 is the
            // anchor the popup is positioned by; 2 is the caption; 3 is the popup variable; 4 is
            // the button name and id. The picked date is written as MM/dd/yyyy.
            string descriptor = string.Format(
            "<input type=\"button\" name=\"{4}\"  id=\"{4}\" value=\"{2}\"" +
            " onclick=\"{3}.select(document.forms[0].{0},'{1}','MM/dd/yyyy'); return false;\" />", _txt_box, _anchor_name, _btn_text,
            _cal_id, _btn_name);

			output.Write(descriptor);
		}

		/// <summary>
		/// Sets the four names in one call; CalendarId must be set before OnLoad to match the
		/// registered block.
		/// </summary>
		public void InitCtl(string sTextBoxClientID, string sAnchorName, string sCalendarID, string sBtnName)
		{
			_txt_box = sTextBoxClientID;
			_anchor_name = sAnchorName;
			_cal_id = sCalendarID;
			_btn_name = sBtnName;
		}
    }
}
