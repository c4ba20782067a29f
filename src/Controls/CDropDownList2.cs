/*
 * Drop-down list whose items a subclass loads by overriding RefreshData, which is called at every
 * Init outside the designer, with an optional leading blank item. AppendBlankItem adds that item
 * from BlankItemDisplayText and BlankItemValue and turns on AppendDataBoundItems. It must
 * therefore run before other items are added or bound, so that the blank sits at index 0.
 * ValueString and ValueGuid rely on that position to read index 0 as no selection when
 * ShowBlankItem is on, while Value reads it as a number. Settings are kept in view state.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using Alnovo.Common;

namespace Alnovo.Controls
{
    [ControlValueProperty("Value")]
    public class CDropDownList2 : DropDownList
    {
        public CDropDownList2()
		{
            this.CssClass = "txt_input";

            this.ShowBlankItem = true;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Runs on postbacks too, so an override rebuilds its items on every request.
            if (this.DesignMode == true)
                return;

            this.RefreshData();
        }

        [DefaultValue("true")]
        public bool ShowBlankItem
        {
            get
            {
                // A missing entry is taken as true and stored, so the default survives later
                // reads; otherwise the stored text goes through CFuncs.ToBool.
                var s = CFuncs.ToStr(this.ViewState["ShowBlankItem"]);
                if (CFuncs.IsEmpty(s) == true)
                {
                    this.ViewState["ShowBlankItem"] = true;
                    return true;
                }
                else
                {
                    return CFuncs.ToBool(s);
                }

            }
            set
            {       
                this.ViewState["ShowBlankItem"] = CFuncs.ToBool((object)value);
            }

        }  // end-prop

        public virtual void RefreshData()
        {
            // no action here
        }

        [Browsable(false)]
        [Bindable(true)]
        public virtual int Value
        {
            get
            {
                // Returns -1 when nothing is selected. With the blank item selected, it returns
                // ToInt of BlankItemValue, which is "0" by default.
                if (this.SelectedIndex >= 0)
                    return CFuncs.ToInt(this.SelectedValue);

                return -1;
            }
            set
            {
                // A value with no matching item selects the first item instead of keeping the
                // previous selection; an empty list is left untouched.
                if (this.Items.FindByValue(value.ToString()) != null)
                {
                    this.SelectedValue = value.ToString();
                }
                else
                {
                    if (this.Items.Count > 0)
                        this.SelectedIndex = 0;
                }
            }
        } // end-prop


        [Browsable(false)]
        [Bindable(true)]
        public virtual string ValueString
        {
            get
            {
                if (this.ShowBlankItem == true)
                {
                    // Index 0 is taken as the blank item: for items --Select--, A, B, index 0
                    // gives an empty string and index 2 gives B's value.
                    if (this.SelectedIndex > 0)
                        return  this.SelectedValue;
                }
                else // blank-item is -not- shown
                {
                    if (this.SelectedIndex >= 0)
                        return this.SelectedValue;
                }

                return string.Empty;
            }

            set
            {
                // A null value fails here, since ToString is called on it.
                if (this.Items.FindByValue(value.ToString()) != null)
                {
                    this.SelectedValue = value.ToString();
                }
                else
                {
                    if (this.Items.Count > 0)
                        this.SelectedIndex = 0;
                }

            } // end-set

        } // end-prop


        [Browsable(false)]
        [Bindable(true)]
        public virtual System.Guid ValueGuid
        {
            get
            {
                if (this.ShowBlankItem == true)
                {
                    if (this.SelectedIndex > 0)
                        return CFuncs.ToGuid(this.SelectedValue);
                }
                else // blank-item is -not- shown
                {
                    if (this.SelectedIndex >= 0)
                        return CFuncs.ToGuid(this.SelectedValue);
                }

                return Guid.Empty;
            }

            set
            {
                // A Guid that CFuncs.IsEmpty treats as empty, or one with no item whose value
                // equals its ToString form (lowercase with hyphens), selects the first item.
                if (CFuncs.IsEmpty(value) == false && this.Items.FindByValue(value.ToString()) != null)
                {
                    this.SelectedValue = value.ToString();
                }
                else
                {
                    if (this.Items.Count > 0)
                        this.SelectedIndex = 0;
                }

            } // end-set

        } // end-prop

        private const string DEFAULT_BLANK_ITEM_TEXT = "--Select--";

        /// <summary>
        /// Ready-made captions callers can assign to BlankItemDisplayText.
        /// </summary>
        public const string BLANK_ITEM_TEXT_SELECT = "--Select--";
        public const string BLANK_ITEM_TEXT_ALL = "--All--";

        [DefaultValue(DEFAULT_BLANK_ITEM_TEXT)]
        public virtual string BlankItemDisplayText
        {
            get
            {
                var s = CFuncs.ToStr(this.ViewState["BlankItemDisplayText"]);

                // An empty stored caption, including one assigned explicitly, falls back to
                // DEFAULT_BLANK_ITEM_TEXT.
                if (CFuncs.IsEmpty(s) == true)
                {
                    return DEFAULT_BLANK_ITEM_TEXT;
                }

                return s;
            }
            set
            {
                this.ViewState["BlankItemDisplayText"] = value;
            }

        } // end-prop

        [DefaultValue("0")]
        public virtual string BlankItemValue
        {
            get
            {
                var s = CFuncs.ToStr(this.ViewState["BlankItemValue"]);

                // Likewise an empty value falls back to "0", so the blank item can never have an
                // empty string as its value.
                if (CFuncs.IsEmpty(s) == true)
                {
                    return "0";
                }

                return s;
            }
            set
            {
                this.ViewState["BlankItemValue"] = value;
            }

        } // end-prop

        public void AppendBlankItem()
        {
            if (this.ShowBlankItem == true)
            {
                this.Items.Add(new ListItem(this.BlankItemDisplayText, this.BlankItemValue));
                // Keeps this item when data binding later adds the bound items after it.
                this.AppendDataBoundItems = true;
            }

        } // end-sub


        /// <summary>
        /// Free-form string kept in view state across postbacks; nothing shown here reads it.
        /// </summary>
        [Browsable(false)]
        [Bindable(true)]
        public virtual string Tag
        {
            get
            {
                string s = CFuncs.ToStr(this.ViewState["Tag"]);
                return s;
            }
            set
            {
                this.ViewState["Tag"] = value;
            }
        }


    } // end-class-def
}
