/*
 * Text box whose CSS class comes from the global CControlsSettings table, choosing the disabled
 * entry when the box is disabled, unless UseGlobalSetting is turned off.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Alnovo.Common;

namespace Alnovo.Controls
{
	/// <summary>
	/// Descript CTextBox.
	/// </summary>
    public class CTextBox : TextBox, IControlSettings
	{
		private bool _bUse_global_setting= true;
		private CelWebControlTypeEnum _cel_web_control_type= CelWebControlTypeEnum.TEXT_BOX;
		
		
		
		/// <summary>
		/// 
		/// Constructor
		/// 
		/// </summary>
		public CTextBox()
		{
			// Applies only when UseGlobalSetting is false.
			this.CssClass = "txt_input";
		}

        //
        // This must be here, since old forms will still call the property 
        //
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                // These class names only take effect when UseGlobalSetting is false; otherwise the
                // getter below picks the class from Enabled itself.
                if (value)
                {
                    this.CssClass = "txt_input";
                }
                else
                {
                    this.CssClass = "txt_display";
                }
                base.Enabled = value;
            }
        }

        public override string CssClass
        {
            get
            {
                if (_bUse_global_setting)
                {
                    // Enabled is read at each access, so switching it changes the class without
                    // another assignment.
                    if (this.Enabled)
                        return CControlsSettings.Css[_cel_web_control_type];
                    else
                        return CControlsSettings.Css[CelWebControlTypeEnum.TEXT_BOX_DISABLED];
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
				// Turning this off makes CssClass return whatever was last assigned, including the
				// class written by the constructor or by Enabled.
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
