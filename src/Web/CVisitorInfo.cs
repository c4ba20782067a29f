/*
 * Captures who is making the current request: client IP, user agent, browser name, version and
 * platform, referrer and session ID. SaveData builds an instance from the live request and keeps
 * it in the session under SESS_VISITOR_INFO. GetData reads it back, or builds a new one, and
 * refills it from the current request when its IP is empty. CopyTo writes the values onto another
 * object's properties by name, and GetVisitorIP takes the client address from proxy headers before
 * falling back to the connection address.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Alnovo.Common;
using System.Diagnostics;
namespace Alnovo.Web
{
    /// <summary>
    /// Serializable so that the instance can be kept in session state that is stored outside the
    /// process.
    /// </summary>
    [Serializable()]
    //Note: the remote tasks can access the file
    //when the server couldn't resolve the user_host name,
    //try use the HTTP_X_FORWARDED_FOR to store the remote info
    public class CVisitorInfo
    {
        /// <summary>
        /// Session key shared by SaveData, GetData and Delete.
        /// </summary>
        public const String SESS_VISITOR_INFO = "_visitor_info_";
        private string _visitor_ip;
        private string _browser_type;
        private string _url_referrer;
        private string _asp_sess_id;

        public string browser_name { get; set; }
        public string os_platform { get; set; }
        public string browser_ver { get; set; }
        public string user_agent { get; set; }
        
        
        public string VisitorIP { get { return _visitor_ip; } set { _visitor_ip = value; } }
        public string BrowserType { get { return _browser_type; } set { _browser_type = value; } }
        public string UrlReferrer { get { return _url_referrer; } set { _url_referrer = value; } }
        public string AspSessID { get { return _asp_sess_id; } set { _asp_sess_id = value; } }

        
        /// <summary>
        /// Reads HttpContext.Current directly, so it needs a live request. UrlReferrer stays null
        /// when the request carries no Referer header.
        /// </summary>
        public CVisitorInfo()
        {
            HttpRequest req;
            req = HttpContext.Current.Request;
            if (req != null)
            {
                VisitorIP = GetVisitorIP();
                BrowserType = req.UserAgent;                
                if (HttpContext.Current.Session != null)
                {
                    AspSessID = HttpContext.Current.Session.SessionID;
                }

                if (req.UrlReferrer.IsNotNull())
                {
                    UrlReferrer = req.UrlReferrer.ToString();
                }
                browser_name = req.Browser.Browser;
                browser_ver = req.Browser.Version;
                os_platform = req.Browser.Platform;
                user_agent = req.UserAgent;
                
            }
        }
        
        /// <summary>
        /// Fills the fields exactly as the parameterless constructor does; pg is not read.
        /// </summary>
        public CVisitorInfo(System.Web.UI.Page pg)
        {
            HttpRequest req;
            req = HttpContext.Current.Request;
            if (req != null)
            {
                VisitorIP = GetVisitorIP();
                BrowserType = req.UserAgent;                
                if (HttpContext.Current.Session != null)
                {
                    AspSessID = HttpContext.Current.Session.SessionID;
                }

                if (req.UrlReferrer.IsNotNull())
                {
                    UrlReferrer = req.UrlReferrer.ToString();
                }

                browser_name = req.Browser.Browser;
                browser_ver = req.Browser.Version;
                os_platform = req.Browser.Platform;
                user_agent = req.UserAgent;
            }            
        }

        /// <summary>
        /// Leaves user_agent as it is.
        /// </summary>
        public void Clear()
        {
            VisitorIP = String.Empty;
            BrowserType = String.Empty;
            UrlReferrer = String.Empty;
            AspSessID = String.Empty;
            browser_name = string.Empty;
            browser_ver = string.Empty;
            os_platform = string.Empty;
        }
        /// <summary>
        /// Property names are passed as strings, so the target must use exactly these names.
        /// user_host receives the same IP as visitor_ip.
        /// </summary>
        public void CopyTo(Object obj)
        {
            Debug.Assert(obj.IsNotNull());
            //copies to a remote task object
            if (obj.IsNotNull())
            {
                obj._SetPropValue("visitor_ip", VisitorIP);
                obj._SetPropValue("browser_type", BrowserType);
                obj._SetPropValue("url_referrer", UrlReferrer);
                obj._SetPropValue("asp_sess_id", AspSessID);

                obj._SetPropValue("user_host", VisitorIP);
                obj._SetPropValue("browser_name", browser_name);
                obj._SetPropValue("browser_ver", browser_ver);
                obj._SetPropValue("os_platform", os_platform);
            }
        }

        /// <summary>
        /// An empty VisitorIP is the only trigger. All fields except user_agent are then refilled
        /// from the current request.
        /// </summary>
        public void EnsureValid()
        {
            //Note:
            //1. some old tasks are archived
            //2. when remote jobs restarted
            //since the data is in the older version
            //we need to check the data memebers
            //redone the data if needed
            if (VisitorIP.IsEmpty())
            {
                HttpRequest req;
                req = HttpContext.Current.Request;
                if (req != null)
                {
                    VisitorIP = GetVisitorIP();
                    BrowserType = req.UserAgent;
                    if (HttpContext.Current.Session != null)
                    {
                        AspSessID = HttpContext.Current.Session.SessionID;
                    }

                    if (req.UrlReferrer.IsNotNull())
                    {
                        UrlReferrer = req.UrlReferrer.ToString();
                    }

                    browser_name = req.Browser.Browser;
                    browser_ver = req.Browser.Version;
                    os_platform = req.Browser.Platform;
                }
            }
        }//EnsureValid

        //Static Methods -----------------------------------------------------
        public static void SaveData()
        {
            System.Web.UI.Page pg = CFuncs.GetCurrentPage();
            if (pg.IsNotNull())
            {
                // Overwrites any visitor info stored earlier in this session.
                CVisitorInfo vi = new CVisitorInfo(pg);
                CFuncs.SetSessionParam(SESS_VISITOR_INFO, vi);
            }
        }

        public static CVisitorInfo GetData()
        {
            // The as cast yields null both for a missing entry and for a stored value of another
            // type. Either case leads to a fresh object built from the current request.
            CVisitorInfo vi = CFuncs.SessParamToObject(SESS_VISITOR_INFO) as CVisitorInfo;
            if (vi.IsNull())
            {
                vi = new CVisitorInfo();
            }
            vi.EnsureValid();
            return vi;
        }

        public static CVisitorInfo GetData(HttpContext context)
        {
            // The parameterless constructor still runs first and reads HttpContext.Current. Its
            // fields are then overwritten from the given context, and nothing is written to the
            // session.
            CVisitorInfo vi = new CVisitorInfo();
            vi.VisitorIP = GetVisitorIP(context);
            vi.BrowserType = context.Request.UserAgent;
            if (context.Session.IsNotNull())
            {
                vi.AspSessID = context.Session.SessionID;
            }

            if (context.Request.UrlReferrer.IsNotNull())
            {
                vi.UrlReferrer = context.Request.UrlReferrer.ToString();
            }

            vi.browser_name = context.Request.Browser.Browser;
            vi.browser_ver = context.Request.Browser.Version;
            vi.os_platform = context.Request.Browser.Platform;
            return vi;
        }


        public static void Delete()
        {
            CFuncs.SessParamRemove(SESS_VISITOR_INFO);
        }

        public static string GetVisitorIP(HttpContext ctx = null)
        {
            // Headers are tried in order: X-Forwarded-For, then orig-req-ip, then orig-ip, and
            // finally UserHostAddress.
            if (ctx.IsNull())
                ctx = HttpContext.Current;
            //'For localhost, this HTTP_X_FORWARDED_FOR variable does not exist, 
            //' it will return 0 by using the following stmt,
            //' when it is a online site, the 'string' should exists if the client is using proxy
            string ss1 = ctx.Request.Headers["X-Forwarded-For"];
            if (ss1.IsNotEmpty())
            {
                //the X-Forwarded-For may return 'ip:port' instead of just ip address
                //so we need to parse out the ':xxx'
                if (ss1.Count(c => c == ':') == 1)
                {
                    string[] ss3 = ss1.Split(':');
                    return ss3[0];
                }
                else
                    return ss1;
            }
            else //is empty/not url proxy visitor
            {
                ss1 = ctx.Request.Headers["orig-req-ip"];
                if (ss1.IsNotEmpty()) return ss1;
                
                ss1 = ctx.Request.Headers["orig-ip"];
                if (ss1.IsNotEmpty()) return ss1;
            }

            // Used when none of the headers is set, for example on direct local requests.
            String ss2 = ctx.Request.UserHostAddress;//user host ip
            return ss2;
            
        }
    } //CVisitorInfo
}//Celesial.Web
