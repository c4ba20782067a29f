/*
 * Keeps page input controls in step with the session across requests. Callers register controls
 * with AddParam, each with an optional default, and then call RestoreParamValue on every request.
 * On a postback it copies each control's current value into a session entry keyed from the
 * control's ID. On a first load it copies the stored value back into the control, or the default
 * when nothing is stored. UpdateParamValue writes one entry directly, and the prefix methods set
 * or remove a per-request value in the page's Items collection.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Alnovo.Controls;
using Alnovo.Common;
using System.Diagnostics;
namespace Alnovo.Web
{
    public class CPageParameters
    {
        /// <summary>
        /// Registered controls in the order they were added. The list stays null until the first
        /// AddParam call, and RestoreParamValue walks it front to back, so a control registered
        /// twice is handled twice against the same session entry.
        /// </summary>
        protected List<CPageParameterItem> _param;
          
        /// <summary>
        /// Pairs a registered control with the value to fall back on when the session holds nothing
        /// for it on a first load.
        /// </summary>
        public class CPageParameterItem
        {
            private Control _ctl = null;
            /// <summary>
            /// Null means no default. Most restore branches then leave the control untouched,
            /// though the Calendar branch still passes the null to CFuncs.ToDate and assigns the
            /// result.
            /// </summary>
            private Object _default_value = null;
            public Control Ctl { get { return _ctl; } set { _ctl = value; } }
            public Object DefaultValue { get { return _default_value; } set { _default_value = value; } }
        }
        public void AddParam(Control ctl)
        {
            // Registers the control with no default value.
            AddParam(ctl, null);
        }

        /// <summary>
        /// Duplicates are not checked. Each call appends a new item even for a control that is
        /// already in the list.
        /// </summary>
        public void AddParam(Control ctl, Object default_value)
        {
            if (_param == null)
            {
                _param = new List<CPageParameterItem>();
            }

            CPageParameterItem par = new CPageParameterItem();
            par.Ctl = ctl;
            par.DefaultValue = default_value;
            _param.Add(par);
        }

        /// <summary>
        /// Returns at once when no current page is found. IsPostBack sets the direction: a postback
        /// saves control values into the session, and a first load restores them, so the user's
        /// last settings come back when the page is opened again.
        /// </summary>
        public void RestoreParamValue()
        {
            Page pg = CFuncs.GetCurrentPage();
            if (pg == null) return;
            if (pg.IsPostBack)
            {
                // Type checks are tried in order and the first match wins. CDropDownList2 is
                // tested before the general DropDownList, so it gets its own handling if it
                // derives from DropDownList; moving the DropDownList branch above it would change
                // that.
                for (int i = 0; i < _param.Count; i++)
                {
                    if (_param[i].Ctl is System.Web.UI.WebControls.TextBox)
                    {
                        System.Web.UI.WebControls.TextBox ctl = (System.Web.UI.WebControls.TextBox)_param[i].Ctl;
                        // For a disabled or read-only box, Text may not hold what the browser
                        // posted, for example after client script changed it. The raw form field
                        // under UniqueID is read instead, and the current Text is used when the
                        // field was not posted at all.
                        if (ctl.Enabled.IsFalse() || ctl.ReadOnly.IsTrue())
                        {
                            string ss1 = pg.Request.Form[ctl.UniqueID] ?? ctl.Text;
                            CFuncs.SetSessionParam(CFuncs.GetPgSessParam(ctl.ID), ss1);
                            // The posted value is also written back into Text so the rendered page
                            // shows what was saved.
                            if (ctl.Text.IsNotEqual(ss1))
                            {
                                ctl.Text = ss1;
                            }
                        }
                        else
                        {
                            CFuncs.SetSessionParam(CFuncs.GetPgSessParam(ctl.ID), ctl.Text);
                        }
                    }
                    else if (_param[i].Ctl is Alnovo.Controls.CDropDownList2)
                    {
                        Alnovo.Controls.CDropDownList2 ctl = (Alnovo.Controls.CDropDownList2)_param[i].Ctl;
                        // SelectedIndex is -1 when nothing is selected. The session entry is then
                        // left unchanged and keeps the previous selection.
                        if (ctl.SelectedIndex >= 0)
                        {
                            CFuncs.SetSessionParam(CFuncs.GetPgSessParam(ctl.ID), ctl.SelectedValue);
                        }
                    }
                    else if (_param[i].Ctl is System.Web.UI.WebControls.DropDownList)
                    {
                        System.Web.UI.WebControls.DropDownList ctl = (System.Web.UI.WebControls.DropDownList)_param[i].Ctl;
                        if (ctl.SelectedIndex >= 0)
                        {
                            CFuncs.SetSessionParam(CFuncs.GetPgSessParam(ctl.ID), ctl.SelectedValue);
                        }
                    }
                    else if (_param[i].Ctl is System.Web.UI.WebControls.ListBox)
                    {
                        System.Web.UI.WebControls.ListBox ctl = (System.Web.UI.WebControls.ListBox)_param[i].Ctl;
                        if (ctl.SelectedIndex >= 0)
                        {
                            CFuncs.SetSessionParam(CFuncs.GetPgSessParam(ctl.ID), ctl.SelectedValue);
                        }
                    }
                    else if (_param[i].Ctl is System.Web.UI.WebControls.Calendar)
                    {
                        System.Web.UI.WebControls.Calendar ctl = (System.Web.UI.WebControls.Calendar)_param[i].Ctl;
                        if (ctl != null)
                        {
                            // Dates are stored as text through FmtToSysDate. The first-load branch
                            // parses them with FromSysDate2, so these two formats must stay
                            // matched.
                            CFuncs.SetSessionParam(CFuncs.GetPgSessParam(ctl.ID), CFuncs.FmtToSysDate(ctl.SelectedDate));
                        }
                    }
                    else if (_param[i].Ctl is System.Web.UI.WebControls.RadioButtonList)
                    {
                        System.Web.UI.WebControls.RadioButtonList ctl = (System.Web.UI.WebControls.RadioButtonList)_param[i].Ctl;
                        if (ctl.SelectedIndex >= 0)
                        {
                            CFuncs.SetSessionParam(CFuncs.GetPgSessParam(ctl.ID), ctl.SelectedValue);
                        }
                    }
                    else if (_param[i].Ctl is CheckBox)
                    {
                        CheckBox ctl = (CheckBox)_param[i].Ctl;
                        if (ctl != null)
                        {
                            // Stored as the integer form of Checked. The restore branch turns the
                            // stored text back into a bool with ToBool.
                            CFuncs.SetSessionParam(CFuncs.GetPgSessParam(ctl.ID), CFuncs.BoolToInt(ctl.Checked));
                        }
                    }
                    else if (_param[i].Ctl is System.Web.UI.WebControls.HiddenField)
                    {
                        System.Web.UI.WebControls.HiddenField ctl = (System.Web.UI.WebControls.HiddenField)_param[i].Ctl;
                        // Stored even when the value is empty, unlike the list branches, which
                        // skip an empty selection.
                        CFuncs.SetSessionParam(CFuncs.GetPgSessParam(ctl.ID), ctl.Value);
                    }
                }
            }
            else
            {
                // First load: a non-empty stored session value wins over the registered default.
                // The default is used only when the stored string is empty.
                for (int i = 0; i < _param.Count; i++)
                {
                    if (_param[i].Ctl is System.Web.UI.WebControls.TextBox)
                    {
                        System.Web.UI.WebControls.TextBox ctl = (System.Web.UI.WebControls.TextBox)_param[i].Ctl;
                        string ss1 = CFuncs.SessParamToStr(CFuncs.GetPgSessParam(ctl.ID));
                        if (!CFuncs.IsEmpty(ss1))
                        {
                            ctl.Text = ss1;
                        }

                        else if (!CFuncs.IsEmpty(_param[i].DefaultValue))
                        {
                            ctl.Text = CFuncs.ToStr(_param[i].DefaultValue);
                        }
                    }
                    else if (_param[i].Ctl is Alnovo.Controls.CDropDownList2)
                    {
                        Alnovo.Controls.CDropDownList2 ctl = (Alnovo.Controls.CDropDownList2)_param[i].Ctl;
                        string ss1 = CFuncs.SessParamToStr(CFuncs.GetPgSessParam(ctl.ID));
                        if (!CFuncs.IsEmpty(ss1))
                        {
                            // CDropDownList2 is set through ValueString instead of SelectedValue.
                            ctl.ValueString = ss1;
                        }
                        else if (_param[i].DefaultValue != null && !CFuncs.IsEmpty(_param[i].DefaultValue))
                        {
                            ctl.ValueString = CFuncs.ToStr(_param[i].DefaultValue);
                        }
                    }
                    else if (_param[i].Ctl is System.Web.UI.WebControls.DropDownList)
                    {
                        System.Web.UI.WebControls.DropDownList ctl = (System.Web.UI.WebControls.DropDownList)_param[i].Ctl;
                        string ss1 = CFuncs.SessParamToStr(CFuncs.GetPgSessParam(ctl.ID));
                        if (!CFuncs.IsEmpty(ss1))
                        {
                            // Once the list has items, setting SelectedValue to a value that none
                            // of them carries throws ArgumentOutOfRangeException. The list's items
                            // should therefore be loaded with values that match what was stored.
                            ctl.SelectedValue = ss1;
                        }
                        else if (_param[i].DefaultValue != null && !CFuncs.IsEmpty(_param[i].DefaultValue))
                        {
                            ctl.SelectedValue = CFuncs.ToStr(_param[i].DefaultValue);
                        }
                    }
                    else if (_param[i].Ctl is System.Web.UI.WebControls.ListBox)
                    {
                        System.Web.UI.WebControls.ListBox ctl = (System.Web.UI.WebControls.ListBox)_param[i].Ctl;
                        string ss1 = CFuncs.SessParamToStr(CFuncs.GetPgSessParam(ctl.ID));
                        if (!CFuncs.IsEmpty(ss1))
                        {
                            ctl.SelectedValue = ss1;
                        }
                        else if (_param[i].DefaultValue != null && !CFuncs.IsEmpty(_param[i].DefaultValue))
                        {
                            ctl.SelectedValue = CFuncs.ToStr(_param[i].DefaultValue);
                        }
                    }
                    else if (_param[i].Ctl is System.Web.UI.WebControls.Calendar)
                    {
                        System.Web.UI.WebControls.Calendar ctl = (System.Web.UI.WebControls.Calendar)_param[i].Ctl;
                        if (ctl != null)
                        {
                            string ss1 = CFuncs.SessParamToStr(CFuncs.GetPgSessParam(ctl.ID));
                            DateTime dt1;
                            if (!CFuncs.IsEmpty(ss1))
                            {
                                dt1 = CFuncs.FromSysDate2(ss1);
                            }
                            else
                            {
                                // With nothing stored, the default goes through ToDate even when
                                // it is null, and the result is always assigned to SelectedDate.
                                dt1 = CFuncs.ToDate(_param[i].DefaultValue);
                            }
                            ctl.SelectedDate = dt1;
                        }
                    }
                    else if (_param[i].Ctl is System.Web.UI.WebControls.RadioButtonList)
                    {
                        System.Web.UI.WebControls.RadioButtonList ctl = (System.Web.UI.WebControls.RadioButtonList)_param[i].Ctl;
                        string ss1 = CFuncs.SessParamToStr(CFuncs.GetPgSessParam(ctl.ID));
                        if (!CFuncs.IsEmpty(ss1))
                        {
                            ctl.SelectedValue = ss1;
                        }
                        else if (_param[i].DefaultValue != null && CFuncs.IsNumeric(_param[i].DefaultValue))
                        {
                            // Reached only for a numeric default. For example, 2 becomes "2" and
                            // selects the item with that value; a non-numeric default is ignored
                            // here.
                            ctl.SelectedValue = CFuncs.ToStr(_param[i].DefaultValue);
                        }
                    }
                    else if (_param[i].Ctl is CheckBox)
                    {
                        CheckBox ctl = (CheckBox)_param[i].Ctl;
                        string ss1 = CFuncs.SessParamToStr(CFuncs.GetPgSessParam(ctl.ID));
                        if (!CFuncs.IsEmpty(ss1))
                        {
                            ctl.Checked = CFuncs.ToBool(ss1);
                        }
                        else if (_param[i].DefaultValue != null && CFuncs.IsNumeric(_param[i].DefaultValue))
                        {
                            // Only a numeric default reaches ToBool here, which matches the
                            // postback branch storing the check state as an integer through
                            // BoolToInt.
                            ctl.Checked = CFuncs.ToBool(_param[i].DefaultValue);
                        }
                    }
                    else if (_param[i].Ctl is System.Web.UI.WebControls.HiddenField)
                    {
                        System.Web.UI.WebControls.HiddenField ctl = (System.Web.UI.WebControls.HiddenField)_param[i].Ctl;
                        string ss1 = CFuncs.SessParamToStr(CFuncs.GetPgSessParam(ctl.ID));
                        if (!CFuncs.IsEmpty(ss1))
                        {
                            ctl.Value = ss1;
                        }
                        else if (!CFuncs.IsEmpty(_param[i].DefaultValue))
                        {
                            ctl.Value = CFuncs.ToStr(_param[i].DefaultValue);
                        }                        
                    }
                    else
                    {
                        // A registered control of any other type trips this assert in debug builds
                        // and is otherwise skipped. A new control type needs a branch in both
                        // loops.
                        Debug.Assert(false, "The control does not has any handler");
                    }
                }//for each control
            }
        }//RestoreParamValue

        /// <summary>
        /// Use this when code changes a control's value outside the postback path, so that the next
        /// first load restores the new value. DateTime values go through FmtToSysDate to match what
        /// the Calendar branch parses, and anything else goes through ToStr. Only ctl.ID is read,
        /// so the control need not be registered.
        /// </summary>
        public void UpdateParamValue(Control ctl, Object new_value)
        {
            string ss1;
            if (new_value is DateTime)
            {
                ss1 = CFuncs.FmtToSysDate(new_value);
            }
            else
            {
                ss1 = CFuncs.ToStr(new_value);
            }
            CFuncs.SetSessionParam(CFuncs.GetPgSessParam(ctl.ID), ss1);
        }
        //Note: we do not clear session,  
        //we just change the name of the key

        public void SetParamNamePrefix(String prefix)
        {
            // Page.Items lives only for the current page instance, so the prefix has to be set
            // again on each request where it should apply.
            Page pg = CFuncs.GetCurrentPage();
            if (pg.IsNotNull())
            {
                pg.Items["sess_param_name_prefix"] = prefix;
            }
        }

        public void RemoveParamNamePrefix()
        {
            Page pg = CFuncs.GetCurrentPage();
            if (pg.IsNotNull())
            {
                // Removing a key that is absent from Items does nothing.
                pg.Items.Remove("sess_param_name_prefix");
            }
        }
    } //CPageParameters
}//namespace
