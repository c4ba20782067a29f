/*
 * Holds shared settings for custom web controls. A control reports whether it follows a global
 * setting and which control type applies. A delegate receives each ListItem handed to it during
 * item adding.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


namespace Alnovo.Controls {
    public enum CelWebControlTypeEnum {
        LABEL,
        TITLE_LABEL,
        TITLE_LABEL2,
        DROP_DOWN_LIST,
        LIST_CONTROL,
        TEXT_BOX,
        TEXT_BOX_DISABLED,
        RADION_BUTTON_LIST
    }

    public interface IControlSettings {
        bool UseGlobalSetting { get; set; }
        CelWebControlTypeEnum CelWebControlType { get; set; }
    }

    public delegate void AddingItemHandler(System.Web.UI.WebControls.ListItem item);

}
