/*
 * Radio list offering PDF (value 1) or Excel (value 2) output, rebuilt on each init with PDF
 * selected.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using Alnovo.Common;
using static Alnovo.Common.CDbFuncs;

namespace Alnovo.Controls
{
	public class COutputFormatRadioButtonList : CRadioButtonList
	{

		public override void RefreshData ()
		{
			this.Items.Clear();
			
			this.Items.Add( new ListItem("PDF Format", "1") );
			this.Items.Add( new ListItem("Excel Format", "2") );
			
			this.SelectedIndex= 0;
		}
	}
}
