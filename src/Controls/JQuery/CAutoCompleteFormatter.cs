/*
 * Emits the client script that wires a jQuery autocomplete plugin to an input, and helps answer
 * the plugin's lookup requests on the server. LoadScript registers a per-control setup function
 * and a startup call to it, and can also re-run that setup after each ASP.NET AJAX partial
 * postback. IncludeJavascriptReference adds the plugin's script and stylesheet once per page. On
 * the lookup side, GetQueryParam reads the q and limit query values and WriteItem writes one
 * result line to the response.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Alnovo.Common;
using Alnovo.Web;

namespace Alnovo.Controls.JQuery
{
    public class CAutoCompleteFormatter
    {
        private Page _page = null;
        /// <summary>
        /// Resolved lazily from the current HTTP handler and cached for the lifetime of this
        /// instance.
        /// </summary>
        private Page Page
        {
            get
            {
                if (_page == null)
                {
                    _page = HttpContext.Current.Handler as Page;
                }
                return _page;
            }
        }

        public void LoadScript(bool attach_to_asp_ajax, string control_client_id, string search_url)
        {
            LoadScript(attach_to_asp_ajax, control_client_id, search_url, string.Empty, string.Empty);
        }

        public void LoadScript(bool attach_to_asp_ajax, string control_client_id, string search_url, string extra_param_name, string extra_param_ctl_client_id)
        {
            string script;
            // Keys include the client id, so each control gets its own setup function, registered
            // only once per page even if LoadScript runs again.
            string key_str = "autocomplete_" + control_client_id;
            if (!Page.ClientScript.IsClientScriptBlockRegistered(key_str))
            {
                script = @"
function setup_autocomplete_" + control_client_id + @"(sender, args) {
var s = '#" + control_client_id + @"';
$(s).autocomplete('" + search_url + @"'";


                if (!CFuncs.IsEmpty(extra_param_name))
                {
                    // Example: name "country" with id "'#ddlCountry'" adds ", { extraParams: {
                    // country: function() { return $('#ddlCountry').val(); } } }". The id is
                    // inserted unquoted, so it must already be a valid jQuery argument.
                    string s1 = "[0]: function() { return $([1]).val(); }"
                        .Replace("[0]", extra_param_name)
                        .Replace("[1]", extra_param_ctl_client_id);
                    script += ", { extraParams: { [0] } }".Replace("[0]", s1);
                }

                script += @");}";

                
                Page.ClientScript.RegisterClientScriptBlock(GetType(), key_str, script, true);
            }

            key_str = "startup_s_" + control_client_id;
            if (!Page.ClientScript.IsStartupScriptRegistered(key_str))
            {
                script = "setup_autocomplete_" + control_client_id + "();";
                
                //Asp.Net ajax single page
                if (attach_to_asp_ajax)
                {
                    script += "Sys.WebForms.PageRequestManager.getInstance().add_endRequest(setup_autocomplete_" + control_client_id + ");";
                }

                Page.ClientScript.RegisterStartupScript(GetType(), key_str, script, true);
            }


        }

        public void IncludeJavascriptReference()
        {
            string key = "autocomplete_js";
            string js = "~/js/jquery.autocomplete.js";
            JsFunctionLib.IncludeScript(Page, key, js);

            //css Autocomplete
            key = "autocomplete_css";
            // The startup script registered below only marks that the stylesheet link was added,
            // which keeps the link to one per page.
            if (!Page.ClientScript.IsStartupScriptRegistered(key))
            {
                string s1 = Page.ResolveUrl("~/css/jquery.autocomplete.css");
                HtmlLink link = new HtmlLink();
                link.Attributes.Add("rel", "stylesheet");
                link.Attributes.Add("type", "text/css");
                link.Href = s1;
                Page.Controls.Add(link);

                string s = "var _autocomplete_css_register_ = 0;";
                Page.ClientScript.RegisterStartupScript(GetType(), key, s, true);
            }

        }

        public void WriteItem(string item)
        {
            // Each call writes item followed by CFuncs.CRLF, giving one line of the response.
            Page.Response.Write(item + CFuncs.CRLF);
        }

        public class CQueryParam
        {
            public string search_string { get; set; }
            public int limit { get; set; }
        }

        public CQueryParam GetQueryParam()
        {
            CQueryParam value = new CQueryParam();
            value.search_string = CFuncs.QueryStringToStr("q");
            value.limit = CFuncs.QueryStringToInt("limit");
            return value;
        }

        public CAutoCompleteFormatter()
            : base()
        {

        }
    }
}
