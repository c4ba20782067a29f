/*
 * Extension methods that give TextBox and Label a Clear call, which empties their Text.
 */
using System.Web.UI.WebControls;

namespace Alnovo.Controls
{
    public static class CWebControlExtension
    {
        public static void Clear(this TextBox txt)
        {
            txt.Text = string.Empty;
        }
        public static void Clear(this Label lbl)
        {
            lbl.Text = string.Empty;
        }
    }
}
