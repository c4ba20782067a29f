/*
 * Generates and registers client-side JavaScript for Web Forms pages. One group of methods
 * registers script includes under fixed keys. Each include gets a file-timestamp query string, and
 * dependencies are registered first, so that, for example, jQuery UI core and widget come before
 * dialog. Repeated dependency calls are harmless because an include is skipped when its key is
 * already registered. Another group returns JavaScript fragments as strings, such as selectors, if
 * and for headers, and function calls, for callers to join into larger scripts. The ToDbl,
 * fmt_numeric and add_commas pairs each register a helper function and then emit calls to it.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web;
using Alnovo;
using Alnovo.Common;
using System.Security.Cryptography;

using System.Web.UI.WebControls;

namespace Alnovo.Web
{
    public sealed class JsFunctionLib
    {
        /// <summary>
        /// Registration keys: a file is included at most once per page under its key, so any
        /// methods that use the same key share one include.
        /// </summary>
        public const string SCRIPT_KEY_ALNOVO = "alnovo_js";

        public const string SCRIPT_KEY_JQUERY = "jquery";
        public const string SCRIPT_KEY_DATEPICKER = "datepicker_js";
        public const string SCRIPT_KEY_TIMEPICKER = "timepicker_js";

        public const string SCRIPT_KEY_UI_CORE = "jquery_ui_core";
        public const string SCRIPT_KEY_WIDGET = "widget_js";
        public const string SCRIPT_KEY_BUTTON = "button_js";
        public const string SCRIPT_KEY_MOUSE = "mouse_js";
        public const string SCRIPT_KEY_DRAGGABLE = "draggable_js";
        public const string SCRIPT_KEY_POSITION = "position_js";
        public const string SCRIPT_KEY_RESIZABLE = "resizable_js";
        public const string SCRIPT_KEY_DIALOG = "dialog_js";
        public const string SCRIPT_KEY_AUTOCOMPLETE = "autocomplete_js";
        public const string SCRIPT_KEY_ACCORDION = "accordion_js";
        public const string SCRIPT_KEY_SLIDER = "slider_js";

        public const string SCRIPT_KEY_EFFECTS_CORE = "effects_core_js";
        public const string SCRIPT_KEY_EFFECTS_BLIND = "effects_blind_js";
        public const string SCRIPT_KEY_EFFECTS_EXPLODE = "effects_explode_js";

        public const string SCRIPT_KEY_WATERMARK_TEXT = "cel_watermark_text_js";

        public const string SCRIPT_KEY_TIMER = "jquery_timer_js";

        public const string SCRIPT_KEY_SORTABLE = "sortable_js";
        public const string SCRIPT_KEY_MOMENT = "moment_js";




        #region ToDbl() common numeric funcs

        /// <summary>
        /// Registers a client function ToDbl(v) that turns formatted text into a number.
        /// Underscores become 0, commas and a leading $ are removed, and empty or unparsable text
        /// returns 0. Example: $1,2_5 becomes $1,205, then 1205, giving 1205.
        /// </summary>
        public static void ToDbl_script()
        {
            string script = @"
{
    if (v)
    {
        v = v.replace(/_/g, '0');
        v = v.replace(/,/g, '');
        v = v.replace(/^\$/g, '');
        
        if (v.trim() == '') return 0;
        
        var d = parseFloat(v);
        if ((d + '') == 'NaN')
        {
            return 0;
        }
        else
        {
            return d;
        }
    }
    else
    {
        return 0;
    }
}
";

            // Name, parameter and body are all set on the builder before Register is called.
            JsFunctionBuilder built = new JsFunctionBuilder();
            built.FunctionName = "ToDbl";
            built.Parameters.Add("v");
            built.SetBody(script);
            built.Register();
        }

        /// <summary>
        /// Returns call text, not a value: ToDbl("x") gives ToDbl(x), where x is a client-side
        /// expression. ToDbl_script must have registered the function on the page for the call to
        /// run.
        /// </summary>
        public static string ToDbl(string var)
        {
            string s = string.Format("ToDbl({0})", var);
            return s;
        }


        /// <summary>
        /// Registers fmt_numeric(v), which calls toFixed(2), so v must already be a number; 3.14159
        /// gives 3.14. Text can be passed through ToDbl first to get a number.
        /// </summary>
        public static void fmt_numeric_script()
        {
            string script = @"
{
    return v.toFixed(2);
}
";

            JsFunctionBuilder built = new JsFunctionBuilder();
            built.FunctionName = "fmt_numeric";
            built.Parameters.Add("v");
            built.SetBody(script);
            built.Register();
        }

        public static string fmt_numeric(string var)
        {
            string s = string.Format("fmt_numeric({0})", var);
            return s;
        }


        /// <summary>
        /// Registers add_commas(nStr), which adds thousands separators to the integer part only.
        /// The regex splits off the last three digits each time round, so 1234567.891 gives
        /// 1234,567 and then 1,234,567, and the decimal part .891 is added back unchanged.
        /// </summary>
        public static void add_commas_script()
        {
            string script = @"
{
	nStr += '';
	x = nStr.split('.');
	x1 = x[0];
	x2 = x.length > 1 ? '.' + x[1] : '';
	var rgx = /(\d+)(\d{3})/;
	while (rgx.test(x1)) 
    {
		x1 = x1.replace(rgx, '$1' + ',' + '$2');
	}
	return x1 + x2;
}
";
            JsFunctionBuilder built = new JsFunctionBuilder();
            built.FunctionName = "add_commas";
            built.Parameters.Add("nStr");
            built.SetBody(script);
            built.Register();
        }

        public static string add_commas(string var)
        {
            string s = string.Format("add_commas({0})", var);
            return s;
        }


        /// <summary>
        /// Registers all three numeric helpers, so generated code can call ToDbl, fmt_numeric and
        /// add_commas together.
        /// </summary>
        public static void RegisterCommonNumericFuncs()
        {
            ToDbl_script();
            fmt_numeric_script();
            add_commas_script();
        }

        #endregion

        #region common grid funcs

        #endregion



        #region InputBox common funcs

        /// <summary>
        /// 取一個 HTML Input Box (ctl)
        /// </summary>
        public static string GetCtl(string client_id)
        {
            // client_id is placed into an id selector as it is, so it must be the rendered client
            // id; GetCtl("txtA") gives $('#txtA').
            string s = "$('#{0}')".FormatString(client_id);

            return s;
        }

        /// <summary>
        /// 取一個 HTML Input Box (ctl) 的 Value
        /// </summary>
        public static string GetTextBoxValue(string client_id)
        {
            string s = "$('#{0}').val()".FormatString(client_id);

            return s;
        }

        /// <summary>
        /// 設置一個 HTML Input Box (ctl) 的 Value
        /// </summary>
        public static string SetTextBoxValue(string client_id, string new_value_var)
        {
            // new_value_var is inserted as a JavaScript expression, so a literal string needs its
            // own quotes: SetTextBoxValue("t1", "'abc'") gives $('#t1').val('abc').
            string s = "$('#{0}').val({1})".FormatString(client_id, new_value_var);

            return s;
        }

        /// <summary>
        /// 取一個 HTML Label 的 Value
        /// </summary>
        public static string GetLabelValue(string client_id)
        {
            // Uses text() rather than val(), which suits elements such as spans that have no
            // value.
            string s = "$('#{0}').text()".FormatString(client_id);

            return s;
        }

        /// <summary>
        /// 設置一個 HTML Label 的 Value
        /// </summary>
        public static string SetLabelValue(string client_id, string new_value_var)
        {
            string s = "$('#{0}').text({1})".FormatString(client_id, new_value_var);

            return s;
        }
        #endregion


        #region Common javascript script functions

        public static string DimVarWithTerm(string var_name)
        {
            // Same as DimVar with the terminator: DimVarWithTerm("n") gives var n;
            return DimVar(var_name, true);
        }

        public static string DimVar(string var_name, bool bAppend_terminator)
        {
            // Without the terminator the text can be continued, for example DimVar("n", false) + "
            // = 0;" gives var n = 0;
            string s = "var {0}{1}".FormatString(var_name, bAppend_terminator ? ";" : string.Empty);
            
            return s;
        }

        public static string AddComments(string comments)
        {
            string s = "//{0}".FormatString(comments);

            return s;
        }

        /// <summary>
        /// IF, ELSE, ELSE_IF and FOR return only the statement header; the caller appends the body.
        /// </summary>
        public static string IF(string conditions)
        {
            string s = "if ({0})".FormatString(conditions);

            return s;
        }

        public static string ELSE()
        {
            string s = "else";

            return s;
        }

        public static string ELSE_IF(string conditions)
        {
            string s = "else if ({0})".FormatString(conditions);

            return s;
        }


        /// <summary>
        /// FOR("i=0", "i&lt;n", "i++") gives for (i=0; i&lt;n; i++).
        /// </summary>
        public static string FOR(string var, string condition, string looping_process)
        {
            string s = "for ({0}; {1}; {2})".FormatString(var, condition, looping_process);

            return s;
        }


        public static string Cbo_GetSelectedValue(string ctl_var, string result_var)
        {
            // The placeholders <0> and <1> are filled with Replace rather than string.Format, so
            // the literal braces need no escaping. The check on ctl_var leaves result_var
            // unchanged when the element is missing.
            string s = @"if (<0>) { <1> = <0>.options[<0>.selectedIndex].value; }
".Replace("<0>", ctl_var).Replace("<1>", result_var);

            return s;
        }
        #endregion


        #region MS Ajax Common

        /// <summary>
        /// The page comes from CFuncs.GetCurrentPage. With no page the result is false; otherwise
        /// it depends on whether a ScriptManager is attached.
        /// </summary>
        public static bool HasScriptManager()
        {
            var pg = CFuncs.GetCurrentPage();

            if (pg.IsNotEmpty())
            {
                var sm = ScriptManager.GetCurrent(pg);

                return sm.IsNotEmpty();
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Returns what ScriptManager.GetCurrent finds for the current page, which is null when
        /// none is attached.
        /// </summary>
        public static ScriptManager GetScriptManager()
        {
            var pg = CFuncs.GetCurrentPage();

            return ScriptManager.GetCurrent(pg);
        }


        #endregion

        #region RegisterStartupScript
        /// <param name="at_end_request">true: 在 Request End 時才執行</param>
        public static void RegisterAjaxStartupScript(Page pg, string key, string func_name, bool at_end_request = true)
        {
            // The check is done through ClientScript on both paths, under the page type that the
            // script is registered with.
            if (pg.ClientScript.IsStartupScriptRegistered(pg.GetType(), key).IsFalse())
            {
                //
                // If there is a ScriptManager object in the page,
                // We need to use ScriptManager.RegisterStartupScript(...) in stead
                // of Page.ClientScript.RegisterStartupScript(...)
                //
                string s;
                // The flag is a window property named from the key and encoded to fit inside the
                // quoted name; for the key init it is __startup_init.
                string sFlag = HttpUtility.JavaScriptStringEncode("__startup_" + key);

                // With a ScriptManager the startup script can run again on each partial postback,
                // so the window flag makes sure the handler is added to PageRequestManager only
                // once. at_end_request selects add_endRequest, which fires after each async
                // postback, or add_beginRequest, which fires before it.
                if (HasScriptManager())
                {
                    if (at_end_request)
                    {
                        s = string.Format("if (!window['{1}']) {{ window['{1}'] = true; Sys.WebForms.PageRequestManager.getInstance().add_endRequest({0}); }}", func_name, sFlag);
                    }
                    else
                    {
                        s = string.Format("if (!window['{1}']) {{ window['{1}'] = true; Sys.WebForms.PageRequestManager.getInstance().add_beginRequest({0}); }}", func_name, sFlag);
                    }

                    ScriptManager.RegisterStartupScript(pg, pg.GetType(), key, s, true);
                }
                else
                {
                    // Without a ScriptManager the function is simply called: init becomes init();
                    // while init() is used as it is.
                    s = func_name;

                    if (!s.EndsWith("()"))
                    {
                        s = s + "();";
                    }

                    pg.ClientScript.RegisterStartupScript(pg.GetType(), key, s, true);
                }
            }
        }
        #endregion


        public static void IncludeScript(Page pg, string key, string script_url)
        {
            // Only the key is compared, so a second URL under a key that is already used is
            // ignored.
            if (!pg.ClientScript.IsClientScriptIncludeRegistered(key))
            {
                // The timestamp is added before ResolveUrl, so AppendTimestamp sees the ~/ form of
                // the name and caches the result under that form.
                script_url = AppendTimestamp(script_url);

                var url = pg.ResolveUrl(script_url);

                pg.ClientScript.RegisterClientScriptInclude(pg.GetType(), key, url);
            }
        }


        public static void IncludeScript(Page pg, string[,] script_mapping)
        {
            // GetUpperBound(0) is the last row index, so an array with no rows registers nothing.
            for (var ri = 0; ri <= script_mapping.GetUpperBound(0); ri++)
            {
                IncludeScript(pg, script_mapping[ri, 0], script_mapping[ri, 1]);
            }
        }


        /// <summary>
        /// Looks up the current page through CFuncs and includes jQuery in it.
        /// </summary>
        public static void IncludeJQuery()
        {
            var pg = CFuncs.GetCurrentPage();

            IncludeJQuery(pg);
        }

        /// <summary>
        /// Include the references to the jQuery (both UI and Non-UI) javascript file.
        /// jQuery is always required for supporting our custom controls for CWF 2.
        /// </summary>
        public static void IncludeJQuery(Page pg)
        {
            // Registered first, so jQuery comes ahead of every script that depends on it.
            var key = SCRIPT_KEY_JQUERY;
            var url = "~/js/jquery-1.7.js";

            IncludeScript(pg, key, url);


            // jQuery itself is registered before UI core and alnovo.js, so they load after it.
            IncludeJQuery_core(pg);

            // Include jQuery-Format
            Alnovo.Controls.JQuery.CNumericBoxFormatter.IncludeJavascriptReference();

            //--------------------------------------------
            // 看看有沒有 momentjs
            //--------------------------------------------
            var ok = CFuncs.IsFileExists(CFuncs.PathCombine(CFuncs.GetAppDir(), @"js\moment.js"));

            // moment.js is optional: it is included only when js\moment.js exists under the
            // application directory, and this is checked on every call.
            if (ok)
            {
                url = "~/js/moment.js";
                IncludeScript(pg, SCRIPT_KEY_MOMENT, url);
            }

            //--------------------------------
            // Include alnovo.js. 
            // 要記得定義 templateControl
            //--------------------------------
            key = SCRIPT_KEY_ALNOVO;
            url = "~/js/alnovo.js";

            // alnovo.js is registered last, so it follows jQuery, UI core and moment.js.
            IncludeScript(pg, key, url);
        }


        public static void IncludeJQuery_core(Page pg)
        {
            var key = SCRIPT_KEY_UI_CORE;
            var url = "~/js/ui/minified/jquery.ui.core.min.js";

            IncludeScript(pg, key, url);
        }


        /// <summary>
        /// Does nothing when there is no current page.
        /// </summary>
        public static void IncludeJQuery_dialog()
        {
            var pg = CFuncs.GetCurrentPage();

            if (pg.IsNotNull())
            {
                IncludeJQuery_dialog(pg);
            }
        }

        public static void IncludeJQuery_widget(Page pg)
        {
            string[,] mapping = {
                {SCRIPT_KEY_WIDGET , "~/js/ui/minified/jquery.ui.widget.min.js"}
            };

            // Core is registered before the widget file; because of its key, repeat calls from
            // other methods do nothing.
            IncludeJQuery_core(pg);
            IncludeScript(pg, mapping);
        }

        public static void IncludeJQuery_mouse(Page pg)
        {
            string[,] mapping = {
                {SCRIPT_KEY_MOUSE , "~/js/ui/minified/jquery.ui.mouse.min.js"}
            };

            IncludeJQuery_core(pg);
            IncludeScript(pg, mapping);
        }

        public static void IncludeJQuery_dialog(Page pg)
        {
            string[,] mapping = {
                {SCRIPT_KEY_DRAGGABLE , "~/js/ui/minified/jquery.ui.draggable.min.js"}, 
                {SCRIPT_KEY_POSITION , "~/js/ui/minified/jquery.ui.position.min.js"}, 
                {SCRIPT_KEY_RESIZABLE , "~/js/ui/minified/jquery.ui.resizable.min.js"}, 
                {SCRIPT_KEY_DIALOG , "~/js/ui/minified/jquery.ui.dialog.min.js"}               
            };


            // Dependencies are registered first, in the order core, widget, mouse, button, so the
            // dialog files follow them on the page; keys already present from earlier calls are
            // skipped.
            IncludeJQuery_core(pg);
            IncludeJQuery_widget(pg);
            IncludeJQuery_mouse(pg);
            IncludeJQuery_button(pg);
            IncludeScript(pg, mapping);
        }


        public static void IncludeJQuery_draggable()
        {
            var pg = CFuncs.GetCurrentPage();

            IncludeJQuery_draggable(pg);
        }

        public static void IncludeJQuery_draggable(Page pg)
        {
            string[,] mapping = {
                {SCRIPT_KEY_DRAGGABLE , "~/js/ui/minified/jquery.ui.draggable.min.js"}
            };


            // Registers sortable and its dependencies before the draggable file.
            IncludeJQuery_core(pg);
            IncludeJQuery_widget(pg);
            IncludeJQuery_mouse(pg);
            IncludeJQuery_sortable(pg);
            IncludeScript(pg, mapping);
        }


        public static void IncludeJQuery_button(Page pg)
        {
            string[,] mapping = {
                {SCRIPT_KEY_BUTTON , "~/js/ui/minified/jquery.ui.button.min.js"}
            };


            IncludeJQuery_core(pg);
            IncludeJQuery_widget(pg);
            IncludeScript(pg, mapping);
        }


        public static void IncludeJQuery_accordion(Page pg)
        {
            string[,] mapping = {
                {SCRIPT_KEY_ACCORDION , "~/js/ui/minified/jquery.ui.accordion.min.js"}
            };

            IncludeJQuery_core(pg);
            IncludeJQuery_widget(pg);
            IncludeScript(pg, mapping);
        }

        public static void IncludeJQuery_effect(Page pg)
        {
            string[,] js_mapping = {
                {SCRIPT_KEY_EFFECTS_CORE , "~/js/ui/minified/jquery.effects.core.min.js"}, 
                {SCRIPT_KEY_EFFECTS_BLIND , "~/js/ui/minified/jquery.effects.blind.min.js"},
                {SCRIPT_KEY_EFFECTS_EXPLODE , "~/js/ui/minified/jquery.effects.explode.min.js"}
            };

            // The effects core file is listed before blind and explode. No jQuery UI core include
            // is added here.
            IncludeScript(pg, js_mapping);
        }

        public static void IncludeJQuery_automcomplete()
        {
            var pg = CFuncs.GetCurrentPage();

            IncludeJQuery_automcomplete(pg);
        }

        /// <summary>
        /// Autocomplete is a separate plugin file outside js/ui and registers no other includes.
        /// </summary>
        public static void IncludeJQuery_automcomplete(Page pg)
        {
            var key = SCRIPT_KEY_AUTOCOMPLETE;

            var url = "~/js/jquery.autocomplete.js";

            IncludeScript(pg, key, url);
        }


        /// <summary>
        /// Creates a formatter, loads its integer, money, four-decimal and six-decimal input
        /// scripts, and returns it to the caller.
        /// </summary>
        public static Alnovo.Controls.JQuery.CNumericBoxFormatter IncludeJQuery_numeric()
        {
            var ctl = new Alnovo.Controls.JQuery.CNumericBoxFormatter();

            ctl.LoadScript_integer_input();
            ctl.LoadScript_money_input();
            ctl.LoadScript_four_decimal_input();
            ctl.LoadScript_six_decimal_input();

            return ctl;
        }


        public static void IncludeJQuery_datepicker() 
        {
            string key;

            var pg = CFuncs.GetCurrentPage();

            key = SCRIPT_KEY_DATEPICKER;
            var url = "~/js/ui/jquery.ui.datepicker.js";

			IncludeScript(pg, key, url);

            //-------------------------------------------------------------------
            // Add the date-picker control.
            //
            key = "datepicker_ctl";
            // The binding script has its own key, so it is registered only once per request even
            // if this method runs several times.
            if (pg.ClientScript.IsStartupScriptRegistered(key).IsFalse())
            {
                // Binds every element with class datepicker, using dd-M-yy dates with month and
                // year drop-downs. It then calls dt_enable_auto_fill only if the page defines it,
                // so pages without that function do not fail.
                var sb = "$('.datepicker').datepicker({dateFormat:'dd-M-yy',changeMonth:true,changeYear:true});";
                sb += "if (typeof dt_enable_auto_fill == 'function') { dt_enable_auto_fill(); }";

                // Through ScriptManager the binding is also sent on partial postbacks, so date
                // fields rendered during one are bound too.
                if (JsFunctionLib.HasScriptManager())
                {
                    ScriptManager.RegisterStartupScript(pg, typeof (Alnovo.Controls.CDatePicker), key, sb, true);
                }
                else
                {
                    pg.ClientScript.RegisterStartupScript(pg.GetType(), key, sb, true);
                }
            }
        }


        public static void IncludeJQuery_timepicker() 
        {
            string key;

            var pg = CFuncs.GetCurrentPage();

            key = SCRIPT_KEY_TIMEPICKER;
            var url = "~/js/jquery.calendrical.js";

			IncludeScript(pg, key, url);

            key = "timepicker_ctl";
            if (pg.ClientScript.IsStartupScriptRegistered(key).IsFalse())
            {
                // Binds every element with class timepicker, with ISO time output.
                var sb = "$('.timepicker').calendricalTime({ isoTime : true });";

                if (JsFunctionLib.HasScriptManager())
                {
                    ScriptManager.RegisterStartupScript(pg, typeof (System.Web.UI.WebControls.TextBox), key, sb, true);
                }
                else
                {
                    pg.ClientScript.RegisterStartupScript(pg.GetType(), key, sb, true);
                }
            }
        }


        /// <summary>
        /// A single include that registers no dependencies.
        /// </summary>
        public static void IncludeJQuery_watermark_text(Page pg)
        {
            string[,] mapping = {
                          {SCRIPT_KEY_WATERMARK_TEXT , "~/js/alnovo.watermark_text.js"}
            };

            IncludeScript(pg, mapping);
        }

        public static void IncludeJQuery_timer(Page pg)
        {
            string[,] mapping = {
                          {SCRIPT_KEY_TIMER , "~/js/jquery.timer.js"}
            };

            IncludeScript(pg, mapping);
        }

        public static void IncludeJQuery_sortable(Page pg)
        {
            string[,] mapping = {
                          {SCRIPT_KEY_SORTABLE , "~/js/ui/jquery.ui.sortable.js"}
            };

            // Widget and mouse are registered before sortable, and widget itself registers UI core
            // first.
            IncludeJQuery_widget(pg);
            IncludeJQuery_mouse(pg);
            IncludeScript(pg, mapping);
        }


        public static void IncludeJQuery_slider(Page pg)
        {
            string[,] mapping = {
                {SCRIPT_KEY_SLIDER , "~/js/ui/minified/jquery.ui.slider.min.js"}
            };

            IncludeJQuery_widget(pg);
            IncludeJQuery_mouse(pg);
            IncludeScript(pg, mapping);
        }



        /// <summary>
        /// Adds the file's modification time as a query string, so browsers fetch the file again
        /// after it changes. Empty input gives an empty string, and a name that already contains ?
        /// is returned unchanged.
        /// </summary>
        public static string AppendTimestamp(string file_name)
        {
            if (file_name.IsEmpty())
            {
                return string.Empty;
            }
            else
            {
                if (file_name.Contains("?"))
                {
                    return file_name;
                }
                else
                {
                    var s = string.Empty;

                    // The result is looked up through CFuncs.Cache_GetItem under file-timestamp-
                    // plus the name; the function below builds it when needed.
                    s = CFuncs.Cache_GetItem(
                        "file-timestamp-" + file_name,
                        () =>
                        {
                            var app_file = file_name;
                            var temp = string.Empty;

                            // A name starting with ~/ is passed through Mid(2), forward slashes
                            // become backslashes, and the result is combined with the application
                            // directory.
                            if (app_file.StartsWith("~/"))
                            {
                                app_file = app_file.Mid(2);
                            }

                            var app_dir = CFuncs.GetAppDir();

                            app_file = System.IO.Path.Combine(
                                         app_dir, app_file.Replace("/", @"\")
                                         );

                            // A missing file or a failed read is logged and leaves temp empty
                            // instead of throwing.
                            if (CFuncs.IsFileExists(app_file))
                            {
                                try
                                {
                                    var timestamp = CFuncs.GetFileModificationTime(app_file);
                                    temp = file_name + "?" + timestamp.FmtToSysDateTime();
                                }
                                catch (Exception ex)
                                {
                                    CLogEx.AppendError(
                                        "Failed to access the web resoure file '{0}'. Error: {1}".FormatString(
                                            app_file, ex.Message));
                                }
                            }
                            else
                            {
                                CLogEx.AppendError(
                                    "The web resoure file does not exists: {0}".FormatString(app_file));
                            }

                            return temp;
                        }) as string;

                    // An empty result falls back to the plain name, so a missing file still gives
                    // a usable URL, only without a timestamp.
                    if (s.IsEmpty())
                    {
                        s = file_name;
                    }

                    return s;
                }
            }

        }

        /// <summary>
        /// return:   
        /// <link href="/myphyapp/CWF30Enabler/StyleSheet.css?20100316" rel="stylesheet" type="text/css">   
        /// </summary>
        public static string AppendCssLink(string css_file_name)
        {
            // The timestamp is added before the URL is resolved against the application path.
            var s = AppendTimestamp(css_file_name);

            var pg = CFuncs.GetCurrentPage();

            s = pg.ResolveUrl(s);

            // The resolved URL goes inside single quotes in the returned tag.
            var sb = "<link href='" + s + "' rel='stylesheet' type='text/css'/>";

            return sb;
        }


        /// <summary>
        /// The result starts with a space so it can be placed straight inside an HTML tag, and an
        /// empty url gives an empty string. Example: ~/Home.aspx in an application at /app gives
        /// onclick='window.location.href="/app/Home.aspx";'
        /// </summary>
        public static string GetOnClickJs(Page pg, object url)
        {
            var s = string.Empty;

            if (url.IsNotEmpty())
            {
                s = " onclick='window.location.href=\"" + pg.ResolveUrl(url.ToStr()) + "\";'";
            }

            return s;
        }
    }
}
