/*
 * Renders an HTML button that opens a client-side PopupWindow anchored at a named element. OnLoad
 * registers the two shared script files and a block that creates the popup object under PopupName
 * with the offset, size and URL set here, so those properties must be set before OnLoad. Render
 * then writes the button, whose click calls showPopup on that object.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Drawing;

namespace Alnovo.Controls
{
    public class CPopupButtonCtl : Control
    {
        Rectangle _popup_rect;
        string _btn_name = "btn_popup1";
        string _btn_text = "...";
        string _anchor_name = "anchor1";
        string _js_folder = "js/";
        string _target_url = string.Empty;
        string _popup_name = "popup1";

        public CPopupButtonCtl()
        {
            // The popup gets offset 0,0 and size 700 by 500.
            _popup_rect = new Rectangle(0, 0, 700, 500);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (!this.Visible)
            {
                return;
            }

            // Fixed keys mean the include files are added once per page however many buttons it
            // has; their paths are relative to JavaScriptFolder.
            if (!Page.ClientScript.IsClientScriptIncludeRegistered("AnchorPosition"))
                Page.ClientScript.RegisterClientScriptInclude("AnchorPosition", _js_folder + "AnchorPosition.js");
            if (!Page.ClientScript.IsClientScriptIncludeRegistered("PopupWindow"))
                Page.ClientScript.RegisterClientScriptInclude("PopupWindow", _js_folder + "PopupWindow.js");

            //
            // button onclick
            //
            if (!Page.ClientScript.IsClientScriptBlockRegistered(_btn_name))
            {
                System.Text.StringBuilder script = new System.Text.StringBuilder();
                script.AppendFormat("var {0} = new PopupWindow();", _popup_name);
                script.AppendFormat("{0}.offsetX={1};", _popup_name, _popup_rect.Left);
                script.AppendFormat("{0}.offsetY={1};", _popup_name, _popup_rect.Top);
                script.AppendFormat("{0}.setSize({1}, {2});", _popup_name, _popup_rect.Width, _popup_rect.Height);
                script.AppendFormat("{0}.autoHide();", _popup_name);
                script.AppendFormat("{0}.setUrl('{1}');\r\n", _popup_name, _target_url);

                // The block is keyed by the button name, so a second control with the same
                // ButtonName reuses the first one's popup script.
                Page.ClientScript.RegisterClientScriptBlock(this.GetType(), _btn_name, script.ToString(), true);
            }
        }

        public string AnchorName
        {
            get { return _anchor_name; }
            set { _anchor_name = value; }
        }

        public string ButtonName
        {
            get { return _btn_name; }
            set { _btn_name = value; }
        }
        public string ButtonText
        {
            get { return _btn_text; }
            set { _btn_text = value; }
        }

        public string TargetUrl
        {
            get { return _target_url; }
            set { _target_url = value; }
        }
        public string JavaScriptFolder
        {
            get { return _js_folder; }
            set { _js_folder = value; }
        }
        public string PopupName
        {
            get { return _popup_name; }
            set { _popup_name = value; }
        }

        protected override void Render(HtmlTextWriter output)
        {
            // return false stops the button from posting the form back; the popup object named
            // here must match the one created in OnLoad.
            string s = string.Format
            (
                "<input type=\"button\" name=\"{0}\"  id=\"{0}\" value=\"{1}\" onclick=\"{2}.showPopup('{3}'); return false;\" />",
                _btn_name, _btn_text, _popup_name, _anchor_name
            );
            output.Write(s);
        }
    }
}
