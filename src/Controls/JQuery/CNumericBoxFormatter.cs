/*
 * Sets up client-side numeric masks: inputs carrying a given CSS class are bound to the jQuery
 * decimalMask plugin, with limits on integer digits, decimal digits and sign. LoadScript registers
 * one setup function per class plus a startup call to it. IncludeJavascriptReference adds the
 * caret and decimalMask plugin files that the setup relies on. The LoadScript_... helpers are
 * presets for money, integer, and four- or six-decimal inputs.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Alnovo.Common;
using Alnovo.Web;

//jquery.caret.1.02.min.js
//jquery.decimalMask.1.1.1.min_.js

namespace Alnovo.Controls.JQuery
{
    public class CNumericBoxFormatter
    {
        public const string DEFAULT_CSS_CLASS = "numeric_box";

        private Page _page = null;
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

        public void LoadScript()
        {
            // Defaults: class numeric_box, 12 integer digits, 2 decimals, negatives allowed.
            LoadScript(true, DEFAULT_CSS_CLASS, 12, 2, true);
        }

        public void LoadScript(bool attach_to_asp_ajax)
        {
            LoadScript(attach_to_asp_ajax, DEFAULT_CSS_CLASS, 12, 2, true);
        }

       

        public void LoadScript(
            bool attach_to_asp_ajax,
            string css_class, 
            int no_of_integer,
            int no_of_decimal,
            bool allow_negative)
        {
            if (css_class == null)
            {
                css_class = DEFAULT_CSS_CLASS;
            }

            // Spaces become underscores because the class name also forms the function name and
            // the keys, e.g. "money box" gives setup_numericbox_money_box selecting ".money_box".
            if (css_class.Contains(" "))
            {
                css_class = css_class.Replace(" ", "_");
            }

            string script;
            string key_str = "setup_numericbox_" + css_class;
            // Registered once per class name; a later call for the same class with other digit
            // limits changes nothing, and the first settings stay.
            if (!Page.ClientScript.IsClientScriptBlockRegistered(key_str))
            {
                // allow_negative becomes the JavaScript literal true or false through
                // lower-casing.
                script
                    = @"
function setup_numericbox_" + css_class + @"(sender, args){
$('." + css_class + @"').decimalMask({ separator: '.', decSize: " + no_of_decimal.ToString() + ", intSize: " + no_of_integer.ToString() 
+@",allowNegative:" + allow_negative.ToString().ToLower()
+@"}); }";

                Page.ClientScript.RegisterClientScriptBlock(GetType(), key_str, script, true);
            }

            key_str = "end_of_request_" + css_class;
            if (!Page.ClientScript.IsStartupScriptRegistered(key_str))
            {
                script = "setup_numericbox_" + css_class + "();";
                // With a ScriptManager, registration goes through it so the startup call is also
                // sent with partial-page updates; otherwise a plain page startup script is used.
                if (JsFunctionLib.HasScriptManager())
                {
                    ScriptManager.RegisterStartupScript(Page, typeof(CNumericBox), key_str, script, true);
                }
                else
                {
                    Page.ClientScript.RegisterStartupScript(GetType(), key_str, script, true);
                }
            }

           
        }  

        public static void IncludeJavascriptReference()
        {
            string key, js;
            Page page = CFuncs.GetCurrentPage();

            //load caret js
            key = "caret_js";
            // Each plugin file is referenced only if it exists under the application directory, so
            // a missing file is skipped instead of producing a script tag.
            string s1 = CFuncs.PathCombine(CFuncs.GetAppDir(),"js\\jquery.caret.1.02.min.js");
            if (CFuncs.IsFileExists(s1))
            {
                js = "~/js/jquery.caret.1.02.min.js";
                JsFunctionLib.IncludeScript(page, key, js);
            }

            //load decimalMask js
            key = "decimalmask_js";
            s1 = CFuncs.PathCombine(CFuncs.GetAppDir(), "js\\jquery.decimalMask.1.1.1.min_.js");
            if (CFuncs.IsFileExists(s1))
            {
                js = "~/js/jquery.decimalMask.1.1.1.min_.js";
                JsFunctionLib.IncludeScript(page, key, js);
            }
        }

        /// <summary>
        /// Registers a signed class and a _positive class with allowNegative false, both with 12
        /// integer digits and 2 decimals.
        /// </summary>
        public void LoadScript_money_input()
        {
            LoadScript(false, "money_input", 12, 2, true);
            LoadScript(false, "money_input_positive", 12, 2, false);
        }
                
        public void LoadScript_money_input(bool attach_to_asp_ajax)
        {
            // Only the signed money_input class is set up here.
            LoadScript(attach_to_asp_ajax, "money_input", 12, 2, true);
        }

        public void LoadScript_integer_input()
        {
            // Integer presets: 10 digits with no decimal part, signed and positive-only.
            LoadScript(false, "integer_input",10, 0, true);
            LoadScript(false, "integer_input_positive", 10, 0, false);
        }

        public void LoadScript_integer_input(bool attach_to_asp_ajax)
        {
            LoadScript(attach_to_asp_ajax, "integer_input", 10, 0, true);
        }

        public void LoadScript_four_decimal_input()
        {
            // 18 integer digits with 4 decimals; LoadScript_six_decimal_input does the same with
            // 6.
            LoadScript(false, "four_decimal_input", 18, 4, true);
            LoadScript(false, "four_decimal_input_positive", 18, 4, false);
        }

        public void LoadScript_six_decimal_input()
        {
            LoadScript(false, "six_decimal_input", 18, 6, true);
            LoadScript(false, "six_decimal_input_positive", 18, 6, false);
        }
    }
}
