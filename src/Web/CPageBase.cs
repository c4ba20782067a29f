/*
 * Stores each page's view state in a file on the server instead of in the page, and adds helpers
 * for module properties and asset tags. On save, GetViewStateFileName builds a path from the view
 * state folder, the page type, the current user's login and a GUID carried in the hidden "_vsid_"
 * field. ObjectStateFormatter writes the state to that path. On postback the same GUID comes back,
 * so load reads the same file. CCleanupViewStateFiles removes files older than an hour, after
 * which load yields null.
 */
namespace Alnovo.Web
{
    using Alnovo.Common;
    using Alnovo.Security;

    using System;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.IO;


    public class CPageBase : System.Web.UI.Page
    {
        /// <summary>
        /// Relative to the AppDomain base directory; both this class and CCleanupViewStateFiles
        /// resolve it through GetViewStatePath.
        /// </summary>
        public static string VIEW_STATE_PATH = "temp\\viewstate\\";
        private string GetViewStateGuid()
        {
            // Request[] checks the query string, form, cookies and server variables. Only a
            // well-formed GUID is reused; any other value is replaced by a new GUID, so arbitrary
            // text never enters the file name.
            string guid = Request["_vsid_"];
            Guid parsed_guid;
            if (guid == null || !Guid.TryParse(guid, out parsed_guid))
            {
                guid = Guid.NewGuid().ToString();
            }

            // Emits the GUID as a hidden field so that the next postback returns it and maps to
            // the same file.
            ClientScript.RegisterHiddenField("_vsid_", guid);

            return guid.ToString();
        }

        #region ViewState using file as back end

        private static object _view_state_server_path_lock_obj = new object();
        private static string _view_state_server_path = null;
        public static string GetViewStatePath()
        {
            string s = _view_state_server_path;
            if (string.IsNullOrEmpty(s))
            {
                lock (_view_state_server_path_lock_obj)
                {
                    s = AppDomain.CurrentDomain.BaseDirectory + VIEW_STATE_PATH;

                    if (!Directory.Exists(s))
                    {
                        Directory.CreateDirectory(s);
                    }
                }
            }
            return s;
        }
        private string GetViewStateFileName()
        {
            string dir = GetViewStatePath();

            string user_login_id = string.Empty;
            IUser user = CFuncs.GetCurrentUserObjByIUser();
            if (user != null)
            {
                user_login_id = string.Format("_{0}_", user.LoginID);
            }
            // Example: page type ASP.orders_aspx, login u1 and GUID g give
            // <dir>orders_aspx_u1_g.view_state. With no user, the login part and its underscores
            // are dropped, giving orders_aspxg.view_state.
            string s = (dir + GetType().ToString().Replace("ASP.", string.Empty))
                       + user_login_id
                       + GetViewStateGuid()
                       + ".view_state";

            s = OnGetViewStateFileName(s);

            return s;
        }

        /// <summary>
        /// Override this to change the name built above. The result is used for both save and load,
        /// so it must map a request to the same name each time.
        /// </summary>
        protected virtual string OnGetViewStateFileName(string file_name)
        {
            return file_name;
        }

        protected override void SavePageStateToPersistenceMedium(Object state)
        {
            System.Web.UI.ObjectStateFormatter formatter = null;
            FileStream fs = null;
            // Failures are swallowed, so the page still renders; the next postback then finds a
            // missing or unreadable file and gets null.
            try
            {
                // FileMode.Create overwrites any earlier state for this GUID, which also resets
                // the file's age for the cleanup timer.
                fs = File.Open(GetViewStateFileName(), FileMode.Create, FileAccess.Write);

                formatter = new ObjectStateFormatter();
                formatter.Serialize(fs, state);
            }
            catch { }
            finally
            {
                formatter = null;
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                    fs = null;
                }
            }
        }

        protected override Object LoadPageStateFromPersistenceMedium()
        {
            // Returns null when the file is missing, for example after the hourly cleanup or when
            // no valid _vsid_ was posted, and also when deserialization fails.
            if (File.Exists(GetViewStateFileName()))
            {
                FileStream fs = null;
                System.Web.UI.ObjectStateFormatter formatter = null;
                try
                {
                    fs = File.Open(GetViewStateFileName(), FileMode.Open, FileAccess.Read);

                    formatter = new ObjectStateFormatter();
                    Object state = formatter.Deserialize(fs);
                    return state;
                }
                catch
                {
                    return null;
                }
                finally
                {
                    formatter = null;
                    if (fs != null)
                    {
                        fs.Close();
                        fs.Dispose();
                        fs = null;
                    }
                }
            }
            return null;
        }

        #endregion

        public object GetGlobalResourceObject2(string className, string resourceKey)
        {
            // Makes the protected GetGlobalResourceObject callable from outside the page.
            return GetGlobalResourceObject(className, resourceKey);
        }

        public int ModuleId
        {
            get { return CFuncs.ToInt(ViewState["ModuleId"]); }
            set
            {
                // Turning on tracking first marks the entry dirty so it is persisted with view
                // state; entries set before tracking starts are not saved.
                if (!IsTrackingViewState) TrackViewState();
                ViewState["ModuleId"] = CFuncs.ToStr(value);
            }
        }
        public Guid ModuleGuid
        {
            get { return CFuncs.ToGuid(ViewState["ModuleGuid"]); }
            set
            {
                if (!IsTrackingViewState) TrackViewState();
                ViewState["ModuleGuid"] = CFuncsExtension.ToStr(value);
            }
        }
        public string ModulePrefix
        {
            get { return CFuncs.ToStr(ViewState["ModulePrefix"]); }
            set
            {
                if (!IsTrackingViewState) TrackViewState();
                ViewState["ModulePrefix"] = CFuncs.ToStr(value);
            }
        }

        public string AttachCss(string css)
        {
            if (string.IsNullOrEmpty(css))
            {
                return string.Empty;
            }

            // Names may be separated by ';' or ','. They are not trimmed, so "a.css, b.css" looks
            // for " b.css", and an empty entry maps to the folder itself; neither passes
            // File.Exists, so both are skipped.
            string[] css_list = css.Replace(";", ",").Split(new char[] { ',' });
            string s = string.Empty;
            string js_path, rel_path;
            FileInfo fi;
            foreach (string s1 in css_list)
            {
                rel_path = "~/css/" + s1;
                js_path = Server.MapPath(rel_path);
                if (File.Exists(js_path))
                {
                    fi = new FileInfo(js_path);
                    // The last-write time, formatted as yyyyMMddHHmmss in the query string,
                    // changes whenever the file changes, so browsers fetch the new file instead of
                    // a cached copy.
                    js_path = this.ResolveUrl(rel_path) + "?" + fi.LastWriteTime.ToString("yyyyMMddHHmmss");
                    s += string.Format("<link href=\"{0}\" rel=\"stylesheet\"/>", js_path);
                }
            }
            return s;
        }

        public string AttachJs(string js)
        {
            if (string.IsNullOrEmpty(js))
            {
                return string.Empty;
            }

            // Uses the same splitting, existence check and timestamp as AttachCss, but under ~/js/
            // and emitting script tags.
            string[] js_list = js.Replace(";", ",").Split(new char[] { ',' });
            string s = string.Empty;
            string js_path, rel_path;
            FileInfo fi;
            foreach (string s1 in js_list)
            {
                rel_path = "~/js/" + s1;
                js_path = Server.MapPath(rel_path);
                if (File.Exists(js_path))
                {
                    fi = new FileInfo(js_path);
                    js_path = this.ResolveUrl(rel_path) + "?" + fi.LastWriteTime.ToString("yyyyMMddHHmmss");
                    s += string.Format("<script src=\"{0}\"></script>", js_path);
                }
            }
            return s;
        }

    }
}
