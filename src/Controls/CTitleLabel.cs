/*
 * Label for titles whose CSS class comes from the global CControlsSettings table for its
 * CelWebControlType, unless UseGlobalSetting is turned off.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Alnovo.Common;


namespace Alnovo.Controls
{
	/// <summary>
	/// Summary description for CTitleLabel .
	/// </summary>
    public class CTitleLabel : Label, IControlSettings
	{
		private bool _bUse_global_setting= true;
		private CelWebControlTypeEnum _cel_web_control_type= CelWebControlTypeEnum.TITLE_LABEL;


		public CTitleLabel()
		{
			// Used only when UseGlobalSetting is false, because the getter below ignores the
			// stored class otherwise.
			this.CssClass = "title_text";
		}

		
		public override string CssClass
		{
			get
			{
				if(_bUse_global_setting)
				{
						// The default type is TITLE_LABEL, so the table entry for it wins over any
						// class set in markup.
						return CControlsSettings.Css[_cel_web_control_type];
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
		
		public bool UseGlobalSetting
		{
			get { return _bUse_global_setting; }
			set
			{
				if (_bUse_global_setting == value)
					return;
				_bUse_global_setting = value;
			}
		}
		
		public CelWebControlTypeEnum CelWebControlType
		{
			get { return _cel_web_control_type; }
			set
			{
				if (_cel_web_control_type == value)
					return;
				_cel_web_control_type = value;
			}
		}
	}
}
