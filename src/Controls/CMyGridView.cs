/*
 * GridView with preset CSS classes, a page-number drop-down in the pager row, and the sort
 * expression, sort direction and page index remembered in Session. OnSorting and the page-change
 * paths write those values under keys built from MyCtlId. OnLoad reads them back, re-applying the
 * sort on a first load and the page index when a pager row exists. OnRowCreated builds the
 * drop-down and OnDataBound fills it with one entry per page, so both steps must run for it to
 * show; ClearOldAccessInfo removes the stored values.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Web;
using Alnovo.Common;

namespace Alnovo.Controls
{
    public class CMyGridView : GridView
    {
        #region styles
        /// <summary>
        /// Fixed ID of the pager drop-down; OnDataBound finds the control by this ID, so the two
        /// must agree.
        /// </summary>
        protected const string _cbo_pg_ctl_name = "cbo_pg";
        protected const string _pg_text_res_key = "page text";

        protected const string _css_header = "gridview_header";
        protected const string _css_footer = "gridview_footer";
        protected const string _css_even_row = "gridview_evenRow";
        protected const string _css_odd_row = "gridview_oddRow";
        protected const string _sMouse_over_event_style = "tb_row_over";
        #endregion

        #region session name controllers
        protected string _sSess_name_last_pg_idx = "last_pg_idx";
        protected string _sSess_name_sort_expr = "sort_expr";
        protected string _sSess_name_sort_direction = "sort_direction";

        /// <summary>
        /// This flag only gates restoring the page index in OnLoad; the index is saved to Session
        /// whatever its value.
        /// </summary>
        protected bool _bCache_last_page_idx = true;
        #endregion

        protected long _lRow_id = 0;
        protected bool _bIs_odd_row = false;

        public CMyGridView()
        {
            // Sets the default page size to 20 rows; markup or code can still override it after
            // construction.
            PageSize = 20;
        }

        public bool CacheLastPageIdx
        {
            get
            {
                return _bCache_last_page_idx;
            }
            set
            {
                _bCache_last_page_idx = value;
            }
        }
        #region override func
        #region on init
        protected override void OnInit(EventArgs e)
        {

            HeaderStyle.CssClass = _css_header;
            // RowStyle (the odd class) applies to data row 0 and AlternatingRowStyle (the even
            // class) to row 1, so counting from one, the first row is odd.
            AlternatingRowStyle.CssClass = _css_even_row;
            RowStyle.CssClass = _css_odd_row;
            PagerStyle.CssClass = _css_footer;
            FooterStyle.CssClass = _css_footer;


            CssClass = "mygridview_tb_style";

            GridLines = GridLines.None;

            base.OnInit(e);
        }
        #endregion

        #region OnLoad()
        protected override void OnLoad(EventArgs e)
        {
            string sSort_express = GetSortExpressFromSess();
            if (sSort_express != string.Empty)
            {
                // The stored sort is re-applied only on a first load; on a postback it is not
                // applied again.
                if (!Page.IsPostBack)
                {
                    SortDirection sd;

                    sd = GetSortDirectionFromSess();
                    Sort(sSort_express, sd);
                }
            }

            if (BottomPagerRow != null)
            {
                //cache page index.
                if (_bCache_last_page_idx)
                {
                    int i = GetLastAccessPgIdx();
                    // GetLastAccessPgIdx returns -1 when nothing is stored or the value cannot be
                    // read, which leaves PageIndex unchanged.
                    if (i >= 0) PageIndex = i;
                }
            }
            base.OnLoad(e);
        }
        #endregion


        #region OnRowCreated()
        protected override void OnRowCreated(GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.Pager)
            {
                // Replaces the default pager content of cell 0 with a caption and an auto-postback
                // drop-down; the drop-down is created empty here and filled in OnDataBound.
                if (ShowCustomPageNumber)
                {
                    ///show cutom count of pages.
                    e.Row.Cells[0].Controls.Clear();
                    //customize the other controls....

                    Label pgToken = new Label();
                    pgToken.Text = GetPageText();
                    pgToken.CssClass = _css_footer;
                    pgToken.SkinID = "pager_footer";
                    e.Row.Cells[0].Controls.Add(pgToken);

                    DropDownList cbo = new DropDownList();
                    cbo.ID = _cbo_pg_ctl_name;
                    cbo.AutoPostBack = true;
                    cbo.CssClass = "txt_input";
                    cbo.SelectedIndexChanged += new EventHandler(cbo_SelectedIndexChanged);
                    e.Row.Cells[0].Controls.Add(cbo);
                }
            }
            else
            {
                if (e.Row.RowType == DataControlRowType.Header)
                {
                    for (int i = 0; i < e.Row.Cells.Count; i++)
                    {
                        if (e.Row.Cells[i].Controls.Count > 0)
                        {
                            DataControlFieldHeaderCell c1 = (DataControlFieldHeaderCell)e.Row.Cells[i];
                            // A header cell with controls has a LinkButton first when sorting is
                            // on; other content is left unstyled.
                            LinkButton lb = c1.Controls[0] as LinkButton;

                            // Gives the sort link the header class so it is styled like the header
                            // text.
                            if (lb != null) lb.Attributes.Add("class", HeaderStyle.CssClass);
                        }
                    }

                }
            }

            base.OnRowCreated(e);
        }
        #endregion

        private void cbo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Drop-down values are one-based page numbers: choosing "3" sets PageIndex to 2, which
            // is then stored in Session.
            PageIndex = Convert.ToInt16(((DropDownList)sender).SelectedValue) - 1;

            SaveCurrPgIdx();
        }

        #region OnDataBound()
        protected override void OnDataBound(EventArgs e)
        {
            if (BottomPagerRow != null)
            {
                ///if you set property "ShowCustomPageNumber" to "TRUE",
                ///it will show all pages as a drop-down-list control.
                if (ShowCustomPageNumber)
                {
                    DropDownList cbo = BottomPagerRow.FindControl(_cbo_pg_ctl_name) as DropDownList;
                    if (cbo != null)
                    {
                        ListItem item;
                        // Adds values 1 to PageCount, e.g. PageCount 4 gives "1" to "4", and
                        // selects the entry for the zero-based PageIndex; the items have no Text,
                        // so ListItem shows the Value.
                        for (int i = 0; i < PageCount; i++)
                        {
                            item = new ListItem();
                            int j = i + 1;
                            item.Value = j.ToString();
                            if (i == PageIndex)
                                item.Selected = true;
                            cbo.Items.Add(item);
                        }
                    }
                }

            }

            base.OnDataBound(e);
        }
        #endregion
        #endregion

        #region Save Controller
        protected void SaveCurrPgIdx()
        {
            CFuncs.SetSessionParam(GetSessName_LastAccessPgIdx(), PageIndex);
        }

        public void SaveCurrPgIdx( int pg_idx )
        {
            CFuncs.SetSessionParam(GetSessName_LastAccessPgIdx(), pg_idx);
        }

        protected void SaveSortInfo(string sort_expr, SortDirection sort_direction)
        {
            CFuncs.SetSessionParam(GetSessName_SortExpression(), sort_expr);
            // The direction is stored as its integer value and cast back in
            // GetSortDirectionFromSess.
            CFuncs.SetSessionParam(GetSessName_SortDirection(), (int)sort_direction);
        }

        protected int GetLastAccessPgIdx()
        {
            // Checks for a stored value first, so a missing entry gives -1 without going through
            // the conversion.
            if (CFuncs.SessParamToObject(GetSessName_LastAccessPgIdx()) == null) return -1;
            
            int iResult = -1;
            
            try
            {
                iResult = CFuncs.SessParamToInt(GetSessName_LastAccessPgIdx());
            }
            catch (Exception )
            {
            }

            return iResult;
        }


        protected string GetSortExpressFromSess()
        {
            if (CFuncs.SessParamToObject(GetSessName_SortExpression()) == null) return string.Empty;

            return CFuncs.SessParamToStr(GetSessName_SortExpression());
        }

        protected SortDirection GetSortDirectionFromSess()
        {
            // With nothing stored, the direction defaults to Ascending.
            if (CFuncs.SessParamToObject(GetSessName_SortDirection()) == null) return SortDirection.Ascending;

            int iResult = -1;

            try
            {
                iResult = CFuncs.SessParamToInt(GetSessName_SortDirection());
            }
            catch (Exception )
            {
            }

            return (SortDirection)iResult;

        }


        protected string GetSessName_LastAccessPgIdx()
        {
            // All three Session keys start with MyCtlId, so entries for different grids differ
            // only if that prefix does.
            return MyCtlId + _sSess_name_last_pg_idx;
        }
        protected string GetSessName_SortExpression()
        {
            return MyCtlId + _sSess_name_sort_expr;
        }
        protected string GetSessName_SortDirection()
        {
            return MyCtlId + _sSess_name_sort_direction;
        }
        #endregion

        #region common funcs
        protected string MyCtlId
        {
            get
            {
                // The prefix comes from CFuncs.GetPgSessParam applied to this control's ID.
                string s = CFuncs.GetPgSessParam(this.ID);

                return s;
            }
        }

        protected string GetPageText()
        {
            // Reads the caption from the global resource file "resource" and falls back to "Page:"
            // when the key is absent.
            object o = HttpContext.GetGlobalResourceObject("resource", _pg_text_res_key);
            if (o == null) return "Page:";

            return o.ToString();
        }
        #endregion
        #region override functions for data binding
        protected override void OnSorting(GridViewSortEventArgs e)
        {
            //always save sorting info.
            //due to the asp.net GridView standard func not save it.
            SaveSortInfo(e.SortExpression, e.SortDirection);


            // Sort info is saved before base.OnSorting raises the Sorting event.
            base.OnSorting(e);
        }
        #endregion



        #region helper functions
        public void ClearOldAccessInfo()
        {
            //clear all cached access info.
            this.Page.Session.Remove(GetSessName_SortExpression());
            // Removes the sort and page-index entries so the next first load starts unsorted on
            // the default page.
            this.Page.Session.Remove(GetSessName_SortDirection());
            this.Page.Session.Remove(GetSessName_LastAccessPgIdx());
        }
        #endregion

        #region helper properties
        /// <summary>
        /// Control if we need to show custom number of page
        /// default value is TRUE
        /// </summary>
        [DefaultValue(true)]
        public bool ShowCustomPageNumber
        {
            get
            {
                // An unset entry reads as true, matching DefaultValue; the value is checked both
                // when the pager row is created and when the grid is data bound.
                if (ViewState["ShowCustomPageNumber"] == null)
                {
                    return true;
                }
                else
                {
                    return CFuncs.ToBool(ViewState["ShowCustomPageNumber"]);
                }
            }
            set
            {
                ViewState["ShowCustomPageNumber"] = value;
            }
        }
        protected override void OnPageIndexChanging(GridViewPageEventArgs e)
        {
            // The base handler runs first, then e.NewPageIndex is saved so a later OnLoad can
            // restore it.
            base.OnPageIndexChanging(e);

            //save current page index
            SaveCurrPgIdx(e.NewPageIndex);

        }


        [DefaultValue(false)]
        [Obsolete("18.Apr.2012-jdo-get the new gv.css file.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowMouseOverRowEffect
        {
            get
            {
                // Returns true when no value has been set.
                if (ViewState["ShowMouseOverRowEffect"] == null) return true;

                return CFuncs.ToBool(ViewState["ShowMouseOverRowEffect"]);
            }
            set
            {
                ViewState["ShowMouseOverRowEffect"] = value;
            }
        }
        #endregion

    }
}
