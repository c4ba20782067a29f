/*
 * Radio list base that fills its items from RefreshData during OnInit and reads or sets the
 * selection as an int, string or Guid. Each setter falls back to the first item when the value has
 * no match. Its CSS class comes from the global CControlsSettings table unless UseGlobalSetting is
 * turned off, and the blank-item properties let subclasses add an optional first item.
 */
using System;
using System.Web.UI.WebControls;
using Alnovo.Common;

namespace Alnovo.Controls
{
	public class CRadioButtonList : RadioButtonList, IControlSettings
	{
		private bool _bUse_global_setting= true;
		private CelWebControlTypeEnum _cel_web_control_type= CelWebControlTypeEnum.RADION_BUTTON_LIST;
		
		public CRadioButtonList()
		{
			this.RepeatDirection= RepeatDirection.Horizontal;
			// This class is only returned by CssClass when UseGlobalSetting is false.
			this.CssClass= "cell_text";
		}
		
		override protected void OnInit(System.EventArgs e)
		{
			base.OnInit (e);
			if( !this.DesignMode)
			{
				// Items are rebuilt on every request outside the designer, before the page loads
				// posted data into the control.
				RefreshData();		
			}
		}

		public virtual void RefreshData()
		{
		}

		[System.ComponentModel.Browsable(false)]
        [System.ComponentModel.Bindable(true)]
        [System.ComponentModel.DefaultValue(0)]
		public virtual int Value
		{
			get
			{
				// Returns -1 when nothing is selected, so callers can tell that apart from a
				// selected item whose value is 0.
				if (this.SelectedIndex >= 0)
					return CFuncs.ToInt(this.SelectedValue);
				else
					return -1;
			}
			set
			{
				// An unmatched value selects the first item rather than clearing the selection.
				// For example, setting 7 on items "1" and "2" selects "1"; with no items, nothing
				// changes.
				if( this.Items.FindByValue(value.ToString())!= null )
				{
					this.SelectedValue = value.ToString();
				}
				else
				{
					if ( this.Items.Count > 0)
						this.SelectedIndex = 0;
				}
			}
		}

        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.Bindable(true)]
        [System.ComponentModel.DefaultValue("")]
		public virtual string ValueString
		{
			get
			{
				if (this.SelectedIndex >= 0)
					return this.SelectedValue;
				else
					return string.Empty;
			}
			set
			{
				if( this.Items.FindByValue(value.ToString())!= null )
				{
					this.SelectedValue = value.ToString();
				}
				else
				{
					if ( this.Items.Count > 0)
						this.SelectedIndex = 0;
				}
			}
		}

		
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.Bindable(true)]
		public virtual Guid ValueGuid
		{
			get
			{
				if (this.SelectedIndex >= 0)
                    return CFuncs.ToGuid(this.SelectedValue);
				else
					return Guid.Empty;
			}
			set
			{
				// Values for which IsEmpty is true are handled like unmatched ones and select the
				// first item.
				if( !value.IsEmpty() && this.Items.FindByValue(value.ToString())!= null )
				{
					this.SelectedValue = value.ToString();
				}
				else
				{
					if ( this.Items.Count > 0)
						this.SelectedIndex = 0;
				}
			}
		}
		
		public override string CssClass
		{
			get
			{
				if(_bUse_global_setting)
				{
						// The global table, indexed by CelWebControlType, overrides any class set
						// on the control.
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


        [System.ComponentModel.DefaultValue("false")]
		public bool ShowBlankItem
		{
			get
			{
				string s= this.ViewState["ShowBlankItem"].ToStr();
				if( s.IsEmpty() )
				{
					// A missing entry is stored as false so later reads find it.
					this.ViewState["ShowBlankItem"]= false;
					return false;
				}
				else
				{
					return s.ToBool();
				}
			}
			set
			{
                this.ViewState["ShowBlankItem"] = value.ToBool();
			}
		}
		[System.ComponentModel.DefaultValue("All")]
		public virtual string BlankItemDisplayText
		{
			get
			{
                string s = this.ViewState["BlankItemDisplayText"].ToStr();
                if (s.IsEmpty())
                {
                    return "All";
                }
				else
                {
                    return s;
                }
			}
			set
			{
				this.ViewState["BlankItemDisplayText"]= value;
			}
		}
        [System.ComponentModel.DefaultValue("-1")]
		public virtual string BlankItemValue
		{
			get
			{
				string s = this.ViewState["BlankItemValue"].ToStr();
                if (s.IsEmpty())
                {
                    return "-1";
                }
                else
				{
					return s;
				}
			}
			set
			{
				this.ViewState["BlankItemValue"]= value;
			}
		}

        public void AppendBlankItem()
        {
            if (this.ShowBlankItem)
            {
                this.Items.Add(new ListItem(this.BlankItemDisplayText, this.BlankItemValue));

                // AppendDataBoundItems keeps the blank item when data binding adds the rest.
                this.AppendDataBoundItems = true;
            }
        }
	}
}
