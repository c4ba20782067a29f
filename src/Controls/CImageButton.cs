using Alnovo.Common;
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Alnovo.Controls
{
    /// <summary>
    /// An image button that sends a "~/" ImageUrl into the current theme folder.
    /// </summary>
    public class CImageButton : ImageButton
    {
        [DefaultValue(true)]
        public bool ThemeEnabled
        {
            get
            {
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


        [DefaultValue(true)]
        public bool AlwaysCheckImageUrlOnThemeFolder
        {
            get
            {
                // A missing entry returns true, matching DefaultValue.
                string ret = CFuncs.ToStr(ViewState["AlwaysCheckImageUrlOnThemeFolder"]);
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
                ViewState["AlwaysCheckImageUrlOnThemeFolder"] = value;
            }
        }
        #region Fire the <see cref=OnLoad />.
        /// <summary>
        /// Fire the <see cref=OnLoad />.
        /// Note: this method will perform auto UI theme adaption. 
        /// If you don't want this feature, please turn the ThemeEnabled property off to leave the original image.
        /// Please invoke base.OnLoad(e) if you re-write this method.
        /// </summary>
        /// <param name="e"></param>
        #endregion
        protected override void OnLoad(EventArgs e)
        {  
            #region do skin switching
            if (ThemeEnabled 
                && !String.IsNullOrEmpty(this.Page.Theme) && !String.IsNullOrEmpty(this.ImageUrl) 
                && this.ImageUrl.IndexOf("~/") == 0)
            {
                // This branch runs on postbacks too; the "~/App_Themes" check stops a URL that is
                // already themed from being prefixed again.
                if (AlwaysCheckImageUrlOnThemeFolder && this.ImageUrl.IndexOf("~/App_Themes") < 0)
                {
                    this.ImageUrl = this.ImageUrl.Replace("~", "~/App_Themes/" + this.Page.Theme);
                }
                else if( !AlwaysCheckImageUrlOnThemeFolder && !this.Page.IsPostBack )
                {
                    // Without the always-check option, the URL is rewritten only on the first
                    // load, as in CImage.
                    this.ImageUrl = this.ImageUrl.Replace("~", "~/App_Themes/" + this.Page.Theme);
                }
            }
            #endregion

            base.OnLoad(e);
        }
    }
}
