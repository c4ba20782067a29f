/*
 * Label whose CSS class is either its own CssClass or, when UseGlobalSetting is true, the entry of
 * CControlsSettings.Css for CelWebControlType; both switches are kept in ViewState so they persist
 * across postbacks.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Alnovo.Common;


namespace Alnovo.Controls
{
    public class CLabel : Label, IControlSettings
    {
        public CLabel()
        {
            // This goes through the overridden setter below, so the default is stored in
            // base.CssClass and is still what shows whenever UseGlobalSetting is false.
            CssClass = "cell_text";
        }


        #region IControlSettings Members
        [DefaultValue("cell_text")]
        public override string CssClass
        {
            get
            {

                if (UseGlobalSetting)
                {
                    return CControlsSettings.Css[CelWebControlType];
                }
                else
                {
                    return base.CssClass;
                }

            }
            set
            {
                base.CssClass = value;
            }
        }

        [DefaultValue(false)]
        public bool UseGlobalSetting
        {
            get
            {
                // An unset entry reads as false, which matches DefaultValue.
                return CFuncs.ToBool(ViewState["UseGlobalSetting"]);
            }
            set
            {
                if (CFuncs.ToBool(ViewState["UseGlobalSetting"]) == value) return;
                ViewState["UseGlobalSetting"] = value;
            }
        }

       [DefaultValue(CelWebControlTypeEnum.LABEL)]
        public CelWebControlTypeEnum CelWebControlType
        {
            get
            {
                return (CelWebControlTypeEnum)CFuncs.ToInt(ViewState["CelWebControlType"]);
            }
            set
            {
                // Compares as an integer against the stored entry and writes only on change; the
                // getter casts whatever integer ToInt yields from ViewState back to the enum.
                if (CFuncs.ToInt(ViewState["CelWebControlType"]) == (int)value) return;
                ViewState["CelWebControlType"] = value;
            }
        }

        #endregion

    }
}
