/*
 * Drop-down lists of comparison operators for search forms. Item values are the integer codes of
 * SqlStmOperatorEnum, and the optional blank item has value -1.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Alnovo.Common;
using static Alnovo.Common.CDbFuncs;

namespace Alnovo.Controls
{
	public class COperatorDropDownList : CDropDownList2
	{
		public override void RefreshData ()
		{
			this.Items.Clear();
			if( ShowBlankItem )
			{
				this.Items.Add( new ListItem(BlankItemDisplayText, "-1") );
			}
			
			// ops and strings are parallel: item i shows strings[i] with the code of ops[i], so
			// the two arrays must be kept the same length and order.
			SqlStmOperatorEnum[] ops= new SqlStmOperatorEnum[]
			{
				SqlStmOperatorEnum.EQUAL,
				SqlStmOperatorEnum.GREATER_EQUAL,
				SqlStmOperatorEnum.LIKE,
				SqlStmOperatorEnum.NOT_EQUAL,
				SqlStmOperatorEnum.NOT_LIKE,
			};
			
			string[] strings= new string[]
			{
				"Is",
				"Begin with",
				"Contains",
				"Is not",
				"Does not contain",
			};
			
			ListItem item;
			for( int i=0; i< strings.Length; i++)
			{
				item = new ListItem();
				item.Text = strings[i].ToProperStr();
				item.Value = ((int)ops[i]).ToStr();
				this.Items.Add(item);
			}
		}
		
		public void RefreshData_is_operator_only()
		{
			this.Items.Clear();
			// This list has no blank item and uses the literal codes 0 and 2 rather than enum
			// casts.
			this.Items.Add(new ListItem("Is", 0.ToStr()) );
			this.Items.Add(new ListItem("Is Not", 2.ToStr()) );
		}

		public void RefreshData_date_operator()
		{
			this.Items.Clear();
			
			if( ShowBlankItem )
			{
				this.Items.Add( new ListItem(BlankItemDisplayText, "-1") );
			}
			
			// Date searches swap the text operators for ordered comparisons. GREATER_EQUAL is
			// labelled "Greater equal" here, while the text list labels it "Begin with".
			SqlStmOperatorEnum[] ops= new SqlStmOperatorEnum[]
			{
				SqlStmOperatorEnum.EQUAL,
				SqlStmOperatorEnum.GREATER_EQUAL,
				SqlStmOperatorEnum.GREATER_THAN,
				SqlStmOperatorEnum.LESS_EQUAL,
				SqlStmOperatorEnum.LESS_THAN,
				SqlStmOperatorEnum.NOT_EQUAL,
			};
			
			string[] strings= new string[]
			{
				"Is",
				"Greater equal",
				"Greater than",
				"Less equal",
                "Less than",
                "Is not",
			};
			
			ListItem item;
			for( int i=0; i< strings.Length; i++)
			{
				item = new ListItem();
				item.Text = strings[i].ToProperStr();
				item.Value = ((int)ops[i]).ToStr();
				this.Items.Add(item);
			}
		}
	}
}
