/*
 * Collects client-side JavaScript in three session entries and later emits it into the current
 * page. The Append... methods and the Add...Handler helpers add lines to the page-load,
 * page-unload or page-end entry. Each Add...Handler writes an add_ call for
 * Sys.WebForms.PageRequestManager into the load script and the matching remove_ call into the
 * unload script. AddToClientScript turns the load and unload text into pageLoad and pageUnload
 * function blocks, and GetPageEndScript returns the end text wrapped in a script tag. Each of
 * these clears its session entry after using non-empty text, so the same lines are not emitted
 * twice.
 */
using System.Collections.Generic;
using System.Text;
using System.Web;

namespace Alnovo.Common
{
    /// <summary>
    /// CAjax
    /// This class control the session variables for storing java script needed to run in ASP.net Ajax controls
    /// </summary>
   
    public sealed class CAjax
    {
        #region "class methods"
        /// <summary>
        /// The cast sits outside the try, so a handler that is not a Page still throws. Any
        /// exception raised while removing, for instance when the page has no session, is
        /// swallowed.
        /// </summary>
        public static void RemoveScript(string sess_name)
        {
            System.Web.UI.Page page = (System.Web.UI.Page)HttpContext.Current.Handler;
            try { page.Session.Remove(sess_name); }
            catch { }
        }

        public static void RemoveAllScripts()
        {
            RemovePageEndScript();
            RemovePageLoadScript();
            RemovePageUnloadScript();
        }

        public static void RemovePageEndScript()
        {
            RemoveScript(SCRIPT_PAGE_END_SCRIPT);
        }

        public static void RemovePageLoadScript()
        {
            RemoveScript(SCRIPT_PAGE_LOAD_SCRIPT);
        }

        public static void RemovePageUnloadScript()
        {
            RemoveScript(SCRIPT_PAGE_UNLOAD_SCRIPT);
        }  

        /// <summary>
        /// Takes the current text for sess_name from CFuncs.SessParamToStr, adds script and a
        /// newline, and stores the whole string back. Scripts pile up in call order, and duplicates
        /// are kept.
        /// </summary>
        public static void AppendScriptToSession(string sess_name, string script)
        {

            System.Text.StringBuilder objBld
                = new System.Text.StringBuilder(CFuncs.SessParamToStr(sess_name));
            objBld.Append(script + "\n");

            CFuncs.SetSessionParam(sess_name, objBld.ToString());

        }     

        public static void AppendPageEndScriptToSession(string script)
        {
            AppendScriptToSession(SCRIPT_PAGE_END_SCRIPT, script);
        }

        public static void AppendPageLoadScriptToSession(string script)
        {
            AppendScriptToSession(SCRIPT_PAGE_LOAD_SCRIPT, script);
        }

        public static void AppendPageUnloadScriptToSession(string script)
        {
            AppendScriptToSession(SCRIPT_PAGE_UNLOAD_SCRIPT, script);
        }

        /// <summary>
        /// Example: "onBegin" appends
        /// "Sys.WebForms.PageRequestManager.getInstance().add_beginRequest(onBegin);" to the load
        /// script and the same call with remove_beginRequest to the unload script, so the handler
        /// is detached when the page unloads. The name goes in unquoted, as a function reference.
        /// </summary>
        public static void AddPageBeginRequestHandler(string js_function_name)
        {
            string s = string.Format("{0}.{1}{2}({3});",
                PageRequestManager, add, beginRequest, js_function_name);

            AppendPageLoadScriptToSession(s);

            s = string.Format("{0}.{1}{2}({3});",
               PageRequestManager, remove, beginRequest, js_function_name);

            AppendPageUnloadScriptToSession(s);
        }

        /// <summary>
        /// Same add_/remove_ pairing as AddPageBeginRequestHandler, here for the endRequest event;
        /// the helpers below follow the same pattern for their events.
        /// </summary>
        public static void AddPageEndRequestHandler(string js_function_name)
        {
            string s = string.Format("{0}.{1}{2}({3});",
               PageRequestManager, add, endRequest, js_function_name);

            AppendPageLoadScriptToSession(s);

            s = string.Format("{0}.{1}{2}({3});",
               PageRequestManager, remove, endRequest, js_function_name);

            AppendPageUnloadScriptToSession(s);
        }

        public static void AddPageInitializeRequestHandler(string js_function_name)
        {
            string s = string.Format("{0}.{1}{2}({3});",
               PageRequestManager, add, initializeRequest, js_function_name);

            AppendPageLoadScriptToSession(s);

            s = string.Format("{0}.{1}{2}({3});",
               PageRequestManager, remove, initializeRequest, js_function_name);

            AppendPageUnloadScriptToSession(s);
        }

        public static void AddPageInitHandler(string js_function_name)
        {
            string s = string.Format("{0}.{1}{2}({3});",
               PageRequestManager, add, init, js_function_name);

            AppendPageLoadScriptToSession(s);

            s = string.Format("{0}.{1}{2}({3});",
               PageRequestManager, remove, init, js_function_name);

            AppendPageUnloadScriptToSession(s);
        }

        public static void AddPageLoadingHandler(string js_function_name)
        {
            string s = string.Format("{0}.{1}{2}({3});",
               PageRequestManager, add, pageLoading, js_function_name);

            AppendPageLoadScriptToSession(s);

            s = string.Format("{0}.{1}{2}({3});",
               PageRequestManager, remove, pageLoading, js_function_name);

            AppendPageUnloadScriptToSession(s);
        }

        public static void AddPageLoadedHandler(string js_function_name)
        {
            string s = string.Format("{0}.{1}{2}({3});",
               PageRequestManager, add, pageLoaded, js_function_name);

            AppendPageLoadScriptToSession(s);

            s = string.Format("{0}.{1}{2}({3});",
               PageRequestManager, remove, pageLoaded, js_function_name);

            AppendPageUnloadScriptToSession(s);
        }

        public static void AddPageUnloadHandler(string js_function_name)
        {
            string s = string.Format("{0}.{1}{2}({3});",
               PageRequestManager, add, pageUnload , js_function_name);

            AppendPageLoadScriptToSession(s);

            s = string.Format("{0}.{1}{2}({3});",
               PageRequestManager, remove, pageUnload , js_function_name);

            AppendPageUnloadScriptToSession(s);
        }


        /// <returns>Returns Java script enclosed in script tag. This JS functions must be called at end of the page for the document to be enterily completed</returns>
        public static string GetPageEndScript()
        {
            // Returns string.Empty when nothing is stored. Otherwise the text is wrapped once and
            // the entry removed, so a second call returns empty until more script is appended.
            string s = CFuncs.SessParamToStr(SCRIPT_PAGE_END_SCRIPT);
            string ret = string.Empty;
            if (CFuncs.IsEmpty(s)) return ret;
            ret = string.Format("<script type=\"text/javascript\">{0}</script>", s);
            RemovePageEndScript();
            return ret;
        }

        /// <summary>
        /// Call after the handler scripts have been added. Each half acts only when its session
        /// entry holds text.
        /// </summary>
        public static void AddToClientScript()
        {
            AddPageLoadFunction();
            AddPageUnloadFunction();
        }          

        #endregion

        #region "private methods"
        private static void AddPageLoadFunction()
        {
            // The stored lines are wrapped in a global pageLoad function inside try/catch, so an
            // error stops the remaining lines and is swallowed. The block is registered at most
            // once per page under the key "pageLoad". If that key is already registered, the
            // stored text is still removed without being emitted.
            string s = CFuncs.SessParamToStr(SCRIPT_PAGE_LOAD_SCRIPT);
            if (CFuncs.IsEmpty(s)) return;
            string js;
            string key = "pageLoad";
            System.Web.UI.Page page = (System.Web.UI.Page)HttpContext.Current.Handler;
            if (!page.ClientScript.IsClientScriptBlockRegistered(key))
            {
                js = "function pageLoad() {\n";
                js += "try {\n";
                js += s ;
                js += "} catch (e) {}\n";
                js += "}\n\n";
                page.ClientScript.RegisterClientScriptBlock(page.GetType(), key, js, true);
            }
            RemovePageLoadScript();
        }

        private static void AddPageUnloadFunction()
        {
            string s = CFuncs.SessParamToStr(SCRIPT_PAGE_UNLOAD_SCRIPT);
            if (CFuncs.IsEmpty(s)) return;
            string js;
            // Same pattern as AddPageLoadFunction, keyed by the value of the pageUnload constant
            // and emitting a pageUnload function.
            string key = pageUnload;
            System.Web.UI.Page page = (System.Web.UI.Page)HttpContext.Current.Handler;
            if (!page.ClientScript.IsClientScriptBlockRegistered(key))
            {
                js = "function pageUnload() {\n";
                js += "try {\n";
                js += s;
                js += "} catch (e) {}\n";
                js += "}\n\n";
                page.ClientScript.RegisterClientScriptBlock(page.GetType(), key, js, true);
            }
            RemovePageUnloadScript();
        }
        #endregion

        #region "Constant"
        /// <summary>
        /// Parts of the Add...Handler strings: the client object, then an add_ or remove_ prefix
        /// joined to one of these event names.
        /// </summary>
        public const string PageRequestManager = "Sys.WebForms.PageRequestManager.getInstance()";
        public const string beginRequest = "beginRequest";
        public const string endRequest = "endRequest";
        public const string init = "init";
        public const string initializeRequest = "initializeRequest";
        public const string pageLoading = "pageLoading";
        public const string pageLoaded = "pageLoaded";
        public const string pageUnload = "pageUnload";

        public const string add = "add_";
        public const string remove = "remove_";

        /// <summary>
        /// Session keys for the three script buffers; they must stay distinct, or two buffers would
        /// share one entry.
        /// </summary>
        public const string SCRIPT_PAGE_END_SCRIPT = "page_end_script";
        public const string SCRIPT_PAGE_LOAD_SCRIPT = "page_load_script";
        public const string SCRIPT_PAGE_UNLOAD_SCRIPT = "page_script_script";
        #endregion
    }
}
