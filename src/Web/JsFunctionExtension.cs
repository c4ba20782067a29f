/*
 * Adds extension methods on System.Web.UI.Page so a page can request script includes and
 * client-side messages with pg.Method(...) calls. Most include methods pass the page straight to
 * JsFunctionLib, which resolves each URL and skips any key that is already registered. The message
 * methods build a JavaScript snippet and register it as a startup script under the caller's key,
 * so a second call with the same key in one request is ignored. The snippet is either an alert()
 * call or a call on a client-side msgbox object. It is registered through ScriptManager when the
 * page has one, and through Page.ClientScript otherwise.
 */
using System;
using System.Web.UI;
using System.Web;
using Alnovo.Common;

namespace Alnovo.Web
{
    public static class JsFunctionExtension
    {
        /// <summary>
        /// Include jQuery js file in this ASPX Page.
        /// </summary>
        public static void IncludeJQuery(this System.Web.UI.Page pg)
        {
            JsFunctionLib.IncludeJQuery(pg);
        }


        public static void IncludeJQuery_core(this System.Web.UI.Page pg)
        {
            JsFunctionLib.IncludeJQuery_core(pg);
        }

        public static void IncludeJQuery_dialog(this System.Web.UI.Page pg)
        {
            JsFunctionLib.IncludeJQuery_dialog(pg);
        }

        public static void IncludeJQuery_button(this System.Web.UI.Page pg)
        {
            JsFunctionLib.IncludeJQuery_button(pg);
        }

        public static void IncludeJQuery_accordion(this System.Web.UI.Page pg)
        {
            JsFunctionLib.IncludeJQuery_accordion(pg);
        }

        public static void IncludeJQuery_effect(this System.Web.UI.Page pg)
        {
            JsFunctionLib.IncludeJQuery_effect(pg);
        }

        public static void IncludeJQuery_automcomplete(this System.Web.UI.Page pg)
        {
            JsFunctionLib.IncludeJQuery_automcomplete(pg);
        }

        public static void IncludeJQuery_watermark_text(this System.Web.UI.Page pg)
        {
            JsFunctionLib.IncludeJQuery_watermark_text(pg);
        }

        public static void IncludeJQuery_timer(this System.Web.UI.Page pg)
        {
            JsFunctionLib.IncludeJQuery_timer(pg);
        }

        public static void IncludeJQuery_datepicker(this System.Web.UI.Page pg) 
        {
            JsFunctionLib.IncludeJQuery_datepicker();
        }

        public static void IncludeJQuery_sortable(this System.Web.UI.Page pg) 
        {
            JsFunctionLib.IncludeJQuery_sortable(pg);
        }

        /// <summary>
        /// Delegates to JsFunctionLib, which adds the file's modification time to the URL as a
        /// query string before resolving it, so a changed file gets a new URL.
        /// </summary>
        public static void IncludeScript(this System.Web.UI.Page pg, string key, string script_url)
        {
            JsFunctionLib.IncludeScript(pg, key, script_url);
        }

        /// <summary>
        /// Each row of script_mapping is one include: column 0 is the key and column 1 the
        /// application-relative URL, registered in row order.
        /// </summary>
        public static void IncludeScript(this System.Web.UI.Page pg, string[,] script_mapping)
        {
            JsFunctionLib.IncludeScript(pg, script_mapping);
        }

        public static void IncludeJQuery_widget(this System.Web.UI.Page pg)
        {
            JsFunctionLib.IncludeJQuery_widget(pg);
        }

        public static void IncludeJQuery_mouse(this System.Web.UI.Page pg)
        {
            JsFunctionLib.IncludeJQuery_mouse(pg);
        }

        public static void IncludeJQuery_slider(this System.Web.UI.Page pg)
        {
            JsFunctionLib.IncludeJQuery_slider(pg);
        }


        // --------------------------------------
        // Alert msg with javascript
        // --------------------------------------
        public static void ShowMsgWithJs(this System.Web.UI.Page pg, string key, string msg, string js_script = "", MsgTypeEnum msg_type = MsgTypeEnum.Info, 
            AlertMsgIn alert_in = AlertMsgIn.AlertFunc)
        {
            // The key is checked before any work is done, so the first message registered under a
            // key in this request wins and later calls with the same key do nothing.
            if (!pg.ClientScript.IsStartupScriptRegistered(key))
            {
                var sb = string.Empty;
                // The message goes inside a single-quoted JavaScript literal, so backslashes,
                // single quotes and line breaks are escaped. For example, it's becomes it\'s.
                msg = msg.Replace(@"\", @"\\").Replace("'", @"\'").Replace("\r", @"\r").Replace("\n", @"\n");

                // In AlertFunc mode js_script is appended after the alert call, and since alert
                // blocks until it is closed, the extra script runs afterwards. For example, msg
                // Saved with js_script x(); gives alert('Saved');x();
                if (alert_in == AlertMsgIn.AlertFunc)
                {
                    sb = "alert('{0}');".FormatString(msg) + js_script;
                }
                else if (alert_in == AlertMsgIn.DivHtml)
                {
                    // DivHtml mode calls a client-side msgbox object instead and picks show, err
                    // or warn from msg_type. For example, Warning with js_script x(); gives
                    // msgbox.warn('text', function() {x();});
                    sb = "msgbox.";

                    if (msg_type == MsgTypeEnum.Info)
                    {
                        sb += "show";
                    }
                    else if (msg_type == MsgTypeEnum.Error)
                    {
                        sb += "err";
                    }
                    else if (msg_type == MsgTypeEnum.Warning)
                    {
                        sb += "warn";
                    }

                    sb += "('" + msg + "'";

                    // js_script is passed as a callback only when it is non-empty, so an empty
                    // string gives a one-argument call such as msgbox.show('text');
                    if (js_script.IsNotEmpty())
                    {
                        sb += ", function() {" + js_script + "}";
                    }

                    sb += ");";
                }

                // ScriptManager registration is used when the page has one, so the script is also
                // sent on partial postbacks; otherwise the plain ClientScript registration is
                // used, with script tags added in both cases.
                if (JsFunctionLib.HasScriptManager())
                {
                    ScriptManager.RegisterStartupScript(pg, pg.GetType(), key, sb, true);
                }
                else
                {
                    pg.ClientScript.RegisterStartupScript(pg.GetType(), key, sb, true);
                }
            }
        }


        /// <summary>
        /// Selects how ShowMsgWithJs shows a message: a browser alert, or the client-side msgbox
        /// object.
        /// </summary>
        public enum AlertMsgIn
        {
            AlertFunc ,
            DivHtml
        }

        /// <summary>
        /// Picks the msgbox method in DivHtml mode; in AlertFunc mode it has no effect on the
        /// script.
        /// </summary>
        public enum MsgTypeEnum
        {
            Info,
            Error,
            Warning
        }

        //---------------------------
        // Define method of ShowAlertMsg;
        //---------------------------
        public static AlertMsgIn ShowAlertMsgMethod { get; set; }

        // --------------------------------------
        // ShowErrMsgWithJs
        // --------------------------------------
        public static void ShowErrMsgWithJs(this System.Web.UI.Page pg, string key, string msg, string js_script = "")
        {
            // AlertFunc mode is passed here, so the result is a plain alert() and the Error type
            // does not change the script.
            ShowMsgWithJs(pg, key, msg, js_script, MsgTypeEnum.Error, AlertMsgIn.AlertFunc);
        }


        public static void ShowErrMsgWithJs(this System.Web.UI.Page pg, string key, CValidationException v, string js_script = "")
        {
            // Only the exception's Message text is shown.
            ShowMsgWithJs(pg, key, v.Message, js_script, MsgTypeEnum.Error, AlertMsgIn.AlertFunc);
        }

        // --------------------------------------
        // ShowWarningMsgWithJs
        // --------------------------------------
        public static void ShowWarningMsgWithJs(this System.Web.UI.Page pg, string key, string msg, string js_script = "")
        {
            ShowMsgWithJs(pg, key, msg, js_script, MsgTypeEnum.Warning, AlertMsgIn.AlertFunc);
        }

        // --------------------------------------
        // ShowMsgWithJsAndJumpToUrl
        // --------------------------------------
        public static void ShowMsgWithJsAndJumpToUrl(this System.Web.UI.Page pg, string key, string msg, string url)
        {
            // The URL is encoded as a JavaScript string before it goes into a single-quoted
            // literal. A default Info alert runs first and the redirect follows once it is closed.
            var js = "window.location.href='{0}';".FormatString(HttpUtility.JavaScriptStringEncode(url));

            ShowMsgWithJs(pg, key, msg, js);
        }


        /// <summary>
        /// Append javascript into Page. (Client Side)
        /// It will check if the javascript has already been appended or not by the Key.
        /// So make sure that the script has the key the same.
        /// </summary>
        public static void AppendJs(this System.Web.UI.Page pg, string key, string script)
        {
            // Unlike the message methods, this registers a client script block, which is written
            // near the start of the form rather than at its end. Script tags are added around the
            // text.
            if (pg.ClientScript.IsClientScriptBlockRegistered(key).IsFalse())
            {
                pg.ClientScript.RegisterClientScriptBlock(pg.GetType(), key, script, true);
            }
        }

        public static string GetOnClickJs(this System.Web.UI.Page pg, object url)
        {
            // Returns an onclick attribute string, or an empty string when url is empty.
            return JsFunctionLib.GetOnClickJs(pg, url);
        }
    }
}
