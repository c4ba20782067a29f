/*
 * Renders a button that opens a client-side color picker, which writes into a text box of the
 * page's first form. OnLoad, for visible instances only, registers the picker's script files and a
 * block declaring the picker variable. Render writes the optional anchor and a button that calls
 * that variable's select method. PopupName has no setter, so every instance on a page uses the
 * same picker variable and the same single declaration.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Text;

namespace Alnovo.Controls
{
    [Obsolete("12.Jul.2013-dev1-do not use this control.")]
    [ToolboxItem(false)]
    public class CColorPickerCtl : System.Web.UI.Control
	{
		private System.Drawing.Rectangle _popup_rect;
		private string _txt_box_client_id = "txt_cp";
		private string _btn_name = "btn_popup1";
		private string _btn_text = "...";
		private string _anchor_name = "anchor1";
		private string _js_folder = "js\\";
		private string _popup_name = "cp";

		public CColorPickerCtl()
		{
			_popup_rect = new System.Drawing.Rectangle(0,0,700,500);
		}


		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// A hidden control registers nothing, so a page whose pickers are all hidden at load
			// has no picker variable even if one is shown later.
			if (!Visible)
				return;

            if (!Page.ClientScript.IsClientScriptIncludeRegistered("AnchorPosition"))
                Page.ClientScript.RegisterClientScriptInclude("AnchorPosition", _js_folder + "AnchorPosition.js");
            if (!Page.ClientScript.IsClientScriptIncludeRegistered("PopupWindow"))
                Page.ClientScript.RegisterClientScriptInclude("PopupWindow", _js_folder + "PopupWindow.js");
            if (!Page.ClientScript.IsClientScriptIncludeRegistered("ColorPicker2"))
                Page.ClientScript.RegisterClientScriptInclude("ColorPicker2", _js_folder + "ColorPicker2.js");


            // Keyed by the shared popup name, so only the first visible instance declares the
            // picker.
            if (Page.ClientScript.IsClientScriptBlockRegistered(_popup_name))
                return;

			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("var {0} = new ColorPicker('window');", _popup_name);

            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), _popup_name, sb.ToString(), true);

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

		/// <summary>
		/// Prefixed as given to each script file name, so it has to end with a path separator.
		/// </summary>
		public string JavaScriptFolder
		{
			get {return _js_folder;}
			set {_js_folder = value;}
		}

		public string PopupName
		{
			get {return _popup_name;}
		}

		public string TextBoxClientID
		{
			get {return _txt_box_client_id;}
			set {_txt_box_client_id = value;}
		}


        protected override void Render(HtmlTextWriter output)
		{
			// The anchor is skipped when blank, but its name is still passed to select, as an
			// empty or blank string in that case.
			if (_anchor_name!= null && _anchor_name.Trim() != string.Empty)
			{
				output.Write("<a href=\"#\" name=\"" + _anchor_name + "\"></a>");
			}

            string descriptor = string.Format(
            "<input type=\"button\" name=\"{0}\"  id=\"{0}\" value=\"{1}\"" + 
            " onclick=\"{2}.select(document.forms[0].{3}, '{4}'); return false;\" />", 					
            _btn_name, _btn_text,
            _popup_name, _txt_box_client_id, _anchor_name);
			output.Write(descriptor);

		}

	}
}
