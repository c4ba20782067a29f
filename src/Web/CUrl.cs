/*
 * Builds, parses and redirects to page URLs. An instance holds a base address in PageUrl plus
 * named query values; ToString joins them as page?name=value&... with URL-encoded values, and
 * Redirect sends the browser there. The static helpers cut or extract query strings, reload or
 * redirect the current request, and test which page is showing. They also keep a return address in
 * the session under "url_request" and request an arbitrary URL while logging the outcome.
 */
using System;
using System.Linq;
using System.Web;
using Alnovo.Common;
using System.DirectoryServices;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Web.UI;
using System.Net;

namespace Alnovo.Web
{
    public class CUrl
    {
        /// <summary>
        /// Setting a name again replaces its value, so each name appears once in the output. Keys
        /// come out in the order they were first added.
        /// </summary>
        NameValueCollection _param = new NameValueCollection();

        public string PageUrl { get; set; }
        public CUrl()
        {
        }

        public void Clear()
        {
            PageUrl = String.Empty;
            _param.Clear();
        }

        public void ClearParam()
        {
            _param.Clear();
        }

        public void AppendParam(string param_name, string param_value)
        {
            // Values are stored unencoded, and encoding happens once in ToString, so input that is
            // already encoded gets encoded a second time.
            _param[param_name] = param_value.ToStr();
        }
        //---------------------------------------------

        public void AppendParam(string param_name, Guid param_value)
        {
            _param[param_name] = param_value.ToString();
        }

        public void AppendParam(string param_name, int param_value)
        {
            _param[param_name] = param_value.ToString();
        }
        public void AppendParam(string param_name, long param_value)
        {
            _param[param_name] = param_value.ToString();
        }


        public void AppendParam(string param_name, DateTime param_value)
        {
            // Dates use the FmtToSysDate text form, the same one the page parameter helpers store
            // in the session.
            _param[param_name] = param_value.FmtToSysDate();
        }
        public void AppendParam(string param_name, bool param_value)
        {
            _param[param_name] = param_value.ToStr();
        }
        public void AppendIdParam(Guid param_value)
        {
            // When IsEmpty reports the Guid as empty, no id parameter is added at all. The int
            // overload below has no such check and adds id=0.
            if (param_value.IsEmpty()) return;
            AppendParam("id", param_value);
        }

        public void AppendIdParam(int param_value)
        {
            AppendParam("id", param_value);
        }

        public void AppendAxnParam(int param_value)
        {
            AppendParam("axn", param_value);
        }

        public void AppendSeqParam(int param_value)
        {
            AppendParam("seq", param_value);
        }


        /// <summary>
        /// The param text is appended exactly as given, with no encoding. For example, "a.aspx"
        /// with "x=1" gives "a.aspx?x=1", and "a.aspx?x=1" with "y=2" gives "a.aspx?x=1&amp;y=2".
        /// </summary>
        public static string AppendParamToUrl(string url, string param)
        {
            if (!url.Contains("?"))
            {
                url += "?";
            }
            else
            {
                url += "&";
            }
            url = url + param;
            return url;
        }

        /// <summary>
        /// Names are written raw and only the values are URL-encoded. For example, PageUrl
        /// "list.aspx" with id=5 and q="a b" gives "list.aspx?id=5&amp;q=a+b". With no parameters,
        /// PageUrl is returned as it is.
        /// </summary>
        public override string ToString()
        {
            string url1 = PageUrl;
            if (_param.IsNotEmpty())
            {
                string[] ss1 = _param.AllKeys;
                if (_param.Count.IsGreaterThan(0)) url1 += "?";

                string ss2 = String.Empty;
                foreach (string sel in ss1)
                {
                    // ss2 is empty only before the first pair, so "&" goes between pairs and never
                    // in front of the first one.
                    if (ss2.IsNotEmpty()) ss2 += "&";
                    ss2 += sel + "=" + HttpUtility.UrlEncode(_param[sel]);

                }
                url1 += ss2;
            }
            return url1;
        }//ToString

        public void Redirect()
        {
            Page pg = CFuncs.GetCurrentPage();
            if (pg.IsNotEmpty())
            {
                // Response.Redirect(string) ends the response by aborting the request thread, so
                // code after the call does not run.
                pg.Response.Redirect(ToString());
            }
            return;
        }

        public static void Redirect(string url)
        {
            Page pg = CFuncs.GetCurrentPage();
            if (pg.IsNotEmpty())
            {
                pg.Response.Redirect(url);
            }
            return;
        }

        public static void ReloadCurrentPage()
        {
            ReloadCurrentPage(false);
        }

        public static void ReloadCurrentPageWithoutQueryString()
        {
            ReloadCurrentPage(true);
        }



        public static void ReloadCurrentPageWithQueryString(string query_str)
        {
            Page pg = CFuncs.GetCurrentPage();
            if (pg.IsNotEmpty())
            {
                string url1 = pg.Request.Url.ToString();
                //remove the query string
                int pos1 = url1.ToLower().IndexOf(".aspx");
                url1 = pos1 >= 0 ? url1.Left(pos1 + 5) : RemoveQueryString(url1);
                // query_str is appended unencoded, and the "?" is added even when query_str is
                // empty.
                url1 = url1 + "?" + query_str;
                pg.Response.Redirect(url1);
            }
            return;
        }

        /// <summary>
        /// Redirects to the full request URL, so passing false keeps the current query string.
        /// </summary>
        public static void ReloadCurrentPage(bool remove_query_string)
        {
            Page pg = CFuncs.GetCurrentPage();
            if (pg.IsNotEmpty())
            {
                string url1 = pg.Request.Url.ToString();
                if (remove_query_string)
                {
                    //remove the query string
                    int pos1 = url1.ToLower().IndexOf(".aspx");
                    url1 = pos1 >= 0 ? url1.Left(pos1 + 5) : RemoveQueryString(url1);
                }
                pg.Response.Redirect(url1);
            }
            return;
        }
        /// <summary>
        /// A "?" at index 0 does not count as a query start, so "?a=1" comes back unchanged, as
        /// does a URL with no "?".
        /// </summary>
        public static string RemoveQueryString(string url)
        {
            int pos1 = url.IndexOf("?");
            if (pos1 > 0)
            {
                url = url.Substring(0, pos1);
            }
            return url;
        }
        /// <summary>
        /// Returns the text after the first "?", so "p.aspx?a=1&amp;b=2" gives "a=1&amp;b=2". The
        /// result is empty when there is no "?" or it is the first character.
        /// </summary>
        public static string ExtractQueryString(string url)
        {
            int pos1 = url.IndexOf("?");
            if (pos1 > 0)
            {
                url = url.Substring(pos1 + 1);
                return url;
            }
            else
            {
                return string.Empty;
            }
        }

        public static void EnforceSsl()
        {
            // Only writes a timestamped trace line; no redirect or scheme check happens.
            Debug.WriteLine(string.Format("{0}-Alnovo.Web.CUrl.EnforceSsl() <======", DateTime.Now.ToString("d/MMM/yy @ HH:mm:ss.fff")));
        }
        public static void RemoveHttps(string url)
        {
            //removes the 'https' from the current link
            Page pg = CFuncs.GetCurrentPage();
            if (pg.IsNotNull() && pg.Request.IsNotNull() && pg.Request.Url.IsNotNull())
            {
                string newUrl = System.Web.VirtualPathUtility.ToAbsolute(url);
                if (pg.Request.Url.Scheme.IsEqual("https"))
                {
                    newUrl = "http://" + pg.Request.Url.Authority + newUrl;
                    pg.Response.Redirect(newUrl);
                    return;
                }
            }
            // Reached when the request is not HTTPS; the original url is used as given, without
            // the ToAbsolute step.
            pg.Response.Redirect(url);
        }
        public static bool CurrentPageIs(Page pg, params string[] aspx_file_name)
        {
            if (pg.IsNull())
                return false;
            string url1 = pg.Request.Url.ToString();
            return CurrentPageIs(url1, aspx_file_name);
        }

        /// <summary>
        /// The match is a case-insensitive substring test on the whole URL, query string included.
        /// So "login.aspx" also matches "/relogin.aspx" or a "?next=login.aspx" parameter.
        /// </summary>
        public static bool CurrentPageIs(string current_url, params string[] aspx_file_name)
        {
            current_url = current_url.ToLower();
            foreach (var file_name in aspx_file_name)
            {
                if (current_url.Contains(file_name.ToLower()))
                    return true;
            }
            return false;
        }


        public static string CurrentPageUrl()
        {
            Page pg = CFuncs.GetCurrentPage();
            return CurrentPageUrl(pg);
        }

        public static string CurrentPageUrl(Page pg)
        {
            if (pg.IsNull() || pg.Request.IsNull()) return string.Empty;
            return pg.Request.Url.ToString();
        }

        public static string CurrentPageUrlRelative()
        {
            return CurrentPageUrlRelative(CFuncs.GetCurrentPage(), true);
        }

        /// <summary>
        /// Converts RawUrl, the path as requested, to the "~/" app-relative form and then
        /// optionally drops the query string.
        /// </summary>
        public static string CurrentPageUrlRelative(Page pg, bool remove_querystring)
        {
            String url = VirtualPathUtility.ToAppRelative(pg.Request.RawUrl);
            if (remove_querystring)
                url = RemoveQueryString(url);
            return url;
        }



        /// <summary>
        /// Stores the current URL in the session as a return address. Login and logout pages are
        /// skipped, and so is any default.aspx outside a "/modules/" path: "/app/Default.aspx" is
        /// skipped, but "/app/modules/x/default.aspx" is saved. Each save overwrites the previous
        /// one.
        /// </summary>
        public static void SaveUrlRequest()
        {
            string url1;
            url1 = CurrentPageUrl();

            if (CurrentPageIs(url1, "login.aspx", "logout.aspx").IsFalse())
            {
                bool save_it = true;
                string url2 = url1.ToLower();
                if (url2.Contains("default.aspx") && !url2.Contains("/modules/"))
                {
                    save_it = false;
                }
                if (save_it)
                {
                    CFuncs.SetSessionParam("url_request", url1);
                }
            }
        }

        public static void ClearUrlRequest()
        {
            CFuncs.SessParamRemove("url_request");
        }

        public static string GetUrlRequest()
        {
            // Returns what SessParamToStr gives for a missing entry when nothing was saved or the
            // entry was cleared.
            string url1 = CFuncs.SessParamToStr("url_request");
            return url1;
        }


        /// <summary>
        /// execute any URL
        /// </summary>
        /// <param name="url"></param>
        public static void ExecuteUrl(string url)
        {
            try
            {
                CLogEx.AppendAuditLog("Calling URL => " + url);
                // The response is only opened and disposed, and its body is never read. Any
                // failure, including an error status that GetResponse raises as a WebException, is
                // logged and swallowed, so callers cannot tell success from failure.
                WebRequest request = WebRequest.Create(url);
                if (request.IsNotEmpty())
                {
                    using (WebResponse r = request.GetResponse())
                    {
                    }
                }
                CLogEx.AppendAuditLog("The URL has been called successfully => " + url);
            }
            catch (Exception ex)
            {
                CLogEx.AppendAuditLog(CDbFuncsExtension.FormatString("Failed to access the URL ({0}) Error: {1}", url, ex.Message));
            }
        }

    }//CUrl
}
