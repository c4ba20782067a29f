using Alnovo.Common;
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Alnovo.Controls
{
    /// <summary>
    /// An image that points a "~/" ImageUrl into the current page theme folder on the first load of
    /// the page.
    /// </summary>
    public class CImage : Image
    {
        [DefaultValue(true)]
        public bool ThemeEnabled
        {
            get
            {
                // A missing ViewState entry gives an empty string, which counts as true, to match
                // DefaultValue(true).
                string ret = CFuncs.ToStr(ViewState["ThemeEnabled"]);
                if (CFuncs.IsEmpty(ret))
                {
                    return true;
                }
                else
                {
                    return CFuncs.ToBool(ret);
                }
            }
            set
            {
                ViewState["ThemeEnabled"] = value;
            }
        }

        /// <summary>
        /// Fire the <see cref=OnLoad />.
        /// Note: this method will perform auto UI theme adaption. 
        /// If you don't want this feature, please turn the ThemeEnabled property off to leave the original image.
        /// If you re-write this method, please invoke base.OnLoad(e);
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {  
            // Runs only when the page is not a postback; the rewritten URL is expected to carry
            // over in ViewState, which stops it being prefixed twice.
            if (!Page.IsPostBack && ThemeEnabled 
                && !String.IsNullOrEmpty(Page.Theme) && !String.IsNullOrEmpty(ImageUrl) 
                && ImageUrl.IndexOf("~/") == 0 ) 
            {
              
                // Every "~" in the URL is replaced, not just the leading one. For example, with
                // theme "Blue", "~/img/a.gif" becomes "~/App_Themes/Blue/img/a.gif".
                ImageUrl = ImageUrl.Replace("~", "~/App_Themes/" + Page.Theme);
            }
            base.OnLoad(e);
        }
    }
}
