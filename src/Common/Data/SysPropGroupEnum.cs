/*
 * Names the two groups a system property can belong to.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Alnovo.Common.Data {
    public enum SysPropGroupEnum {
        SYSTEM,
        USER
    }
}
