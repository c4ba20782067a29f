namespace Alnovo.Controls
{
    using System;
    using System.Web;
    using System.Collections;
    using System.Web.UI;
    using System.ComponentModel;
    using System.Web.UI.HtmlControls;
    using System.Data;
    using Alnovo.Common;
    using Alnovo.Security;




    /// <summary>
    /// Base for HTML table grids: subclasses supply data through OnGetData and columns through
    /// OnInitColHeader, and this class writes the header, rows and footer. When CacheData is on,
    /// the data table is kept in Session under a key built per grid type, login user and pk_id.
    /// </summary>
    [ToolboxItem(false)]
    public class CGridBase : System.Web.UI.Control
    {
        /// <summary>
        /// Indexed by the _style_* constants; InitStyles fills it with _style_max empty strings, so
        /// the indexes 0 to 4 stay valid.
        /// </summary>
        protected ArrayList _styles;//holds the CSS style
        protected ArrayList _col_headers = new ArrayList();
        protected long _pk_id = 0;//the primary id of the grid if any
        protected bool _cache_data = true;//by default, it will cache the data to avoid re-query SQL so many times
        /// <summary>
        /// Flipped before each row is written, so starting at false makes the first row odd. It is
        /// never reset between renders.
        /// </summary>
        protected bool _bIs_odd_row = false;//used to control row CSS as always var row css is odd or even, initial value must be false.
        protected string _sTable_width = "500px";

        #region for CSS style
        public const int _style_header = 0;
        public const int _style_odd_row = 1;
        public const int _style_even_row = 2;
        public const int _style_row_over_event = 3;
        public const int _style_footer = 4;
        /// <summary>
        /// Count of style slots, not a slot itself; it sizes the _styles list.
        /// </summary>
        public const int _style_max = 5;
        #endregion

        public event OnOnCompleteRenderRowsHandler CompleteRenderRows;

        public CGridBase()
        {
        }


        #region set style functions
        public void SetHeaderStyle(string cls_name)
        {
            InitStyles();
            _styles[_style_header] = cls_name;
        }
        public void SetOddRowStyle(string cls_name)
        {
            InitStyles();
            _styles[_style_odd_row] = cls_name;
        }
        public void SetEvenRowStyle(string cls_name)
        {
            InitStyles();
            _styles[_style_even_row] = cls_name;
        }

        public void SetRowOverEvent( string cls_name )
        {
            InitStyles();
            _styles[_style_row_over_event] = cls_name;
        }
        public void SetFooterStyle(string cls_name)
        {
            InitStyles();
            _styles[_style_footer] = cls_name;
        }
        #endregion

        public long pk_id
        {
            get
            {
                return _pk_id;
            }
            set
            {
                _pk_id = value;
            }
        }
        
        
        public bool CacheData
        {
            get
            {
                return _cache_data;
            }
            set
            {
                _cache_data = value;
            }
        }


        /// <summary>
        /// Call this func to clear cached grid rows.
        /// </summary>
        public void Cleanup()
        {
            // The key depends on the current user, so a grid only clears its own user's cache
            // entry.
            if (HttpContext.Current.Session[GetTbCacheName()] != null)
            {
                HttpContext.Current.Session.Remove(GetTbCacheName());
            }
        }


        /// <summary>
        /// Gen an unique table name according to current login user name.
        /// Used for caching table into session so that every user has own cache (whose key is this func returned)
        /// </summary>
        /// <returns></returns>
        public string GetTbCacheName()
        {
            // With no user, the key is the grid type name and pk_id, which every anonymous
            // visitor shares.
            IUser u = CFuncs.GetCurrentUserObjByIUser();
            string s;

            if (u != null)
            {
                s = GetType().FullName + GetTbCacheName(u, _pk_id);
            }
            else
            {
                s = GetType().FullName + _pk_id.ToString();
            }


            return s;
        }



        [Obsolete("7-Jan-2010-JDO-Please use GetTbCacheName(IUser, long) method.")]
        public string GetTbCacheName(Alnovo.Security.CUserBase user, long user_role_id)
        {
            // Plain concatenation: login "abc" with id 12 gives "abc12", which is also what login
            // "abc1" with id 2 gives.
            return user.LoginID + user_role_id.ToString();
        }

        public string GetTbCacheName(Alnovo.Security.IUser user, long user_role_id)
        {
            return user.LoginID + user_role_id.ToString();
        }
        /// <summary>
        /// refresh total data.
        /// </summary>
        public void RefreshData()
        {
            // Loads the data only when nothing is cached yet; existing cached data is not
            // replaced, so call Cleanup first to force a reload.
            if (_cache_data)
            {
                string st_token = GetTbCacheName();
                if (HttpContext.Current.Session[st_token] == null)//ask from database when the data is not cached at all.
                {
                    DataTable dt = OnGetData();
                    HttpContext.Current.Session[st_token] = dt;
                }
            }


            InitColHeader();//initiallization column headers
        }


        protected void InitStyles()
        {
            if (_styles == null)
            {
                _styles = new ArrayList();
                //init array with maximum count of html style items....
                for (int i = 1; i <= _style_max; i++) _styles.Add(string.Empty);

            }
        }


        /// <summary>
        /// reinitialize all info for col header
        /// Invoking OnInitColHeader() of the grid.
        /// </summary>
        public void InitColHeader()
        {
            // Headers load only once for each instance, so OnInitColHeader must add every column
            // in a single call.
            if (_col_headers.Count > 0) return;//header had already been initialized so that we don't need to re-initialize it.
            OnInitColHeader();


        }


        protected string GetHtmlStyle(int iStyle)
        {
            return GetHtmlStyle(iStyle, true);
        }

        /// <summary>
        /// Returns the bare class name when add_class_keyword is false, or an empty string when no
        /// class is set; in that case no class attribute is written.
        /// </summary>
        protected string GetHtmlStyle(int iStyle, bool add_class_keyword)
        {
            InitStyles();

            string s = CFuncs.ToStr(_styles[iStyle]);
            if (s != string.Empty)
            {
                if (add_class_keyword)
                    s = string.Format("class=\"{0}\"", s);
            }


            return s;
        }

        /// <summary>
        /// get current row style.
        /// </summary>
        /// <returns></returns>
        protected string GetCurrentRowStyle()
        {
            if (_bIs_odd_row) return GetHtmlStyle(_style_odd_row);
            else return GetHtmlStyle(_style_even_row);
        }



        #region render funcs
        #region render column header
        /// <summary>
        /// Opens the TABLE tag; RenderColFooter closes it, so both must run as a pair.
        /// </summary>
        protected void RenderColHeader(HtmlTextWriter output)
        {
            InitColHeader();

            string s1 = OnCustomizeTableHtmlTags();

            string s = string.Format("<TABLE width=\"{0}\" {1}>", _sTable_width, s1);
            output.Write(s);

            string sStyle;

            sStyle = GetHtmlStyle(_style_header);

            s = string.Format("<TR {0}>", sStyle);
            output.Write(s);


            CGridColumnHeaderBase i = null;
            for (int j = 0; j < _col_headers.Count; j++)
            {
                i = (CGridColumnHeaderBase)_col_headers[j];

                // The header cell attributes come from OnFormatColHeader; the column's Width value
                // is not used here.
                sStyle = OnFormatColHeader(j);


                s = string.Format("<TD {0}>", sStyle);
                output.Write(s);

                // Header text is written without HTML encoding.
                output.Write(i.Header);
                output.Write("</TD>\n");
            }

            output.Write("</TR>\n");
        }
        #endregion

        #region render column footer
        protected void RenderColFooter(HtmlTextWriter output)
        {
            string sFooter = OnRenderFooter();
            if (sFooter.Trim() != string.Empty)
                output.WriteLine(sFooter);


            output.Write("\n</TABLE>");
        }
        #endregion


        /// <summary>
        /// render rows on HTML output.
        /// </summary>
        /// <param name="output"></param>
        protected void RenderRows(HtmlTextWriter output)
        {
            DataTable dt = null;

            if (_cache_data)
            {
                string st_token = GetTbCacheName();
                // Same load-once rule as RefreshData: the first request for a user queries the
                // data source and later renders reuse the Session copy.
                if (HttpContext.Current.Session[st_token] == null)//ask from database when the data is not cached at all.
                {
                    dt = OnGetData();
                    HttpContext.Current.Session[st_token] = dt;
                }
                else//let's use the cached data.
                {
                    dt = (DataTable)HttpContext.Current.Session[st_token];
                }

            }
            else//no cache, just ask from database.
            {
                dt = OnGetData();
            }



            // With no data nothing more is written and CompleteRenderRows is not raised; the table
            // is still closed by the footer.
            if (dt == null) return;


            DataRow dr;
            string s, s1, sStyle, sCellStyle;
            int items;
            // Arguments are the row id, the hover class and the row's normal class; change_css is
            // expected to be on the client page, for example added by UseDefaultStyles.
            string strWhenHoverRow = "onmouseover=\"change_css('{0}', '{1}');\" onmouseout=\"change_css('{0}', '{2}');\"";


            items = 0;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                dr = dt.Rows[i];

                string sRow_id;

                // Row ids are "r0", "r1" and so on. They are not unique when two grids are on one
                // page.
                sRow_id = string.Format("r{0}", i);

                _bIs_odd_row = !_bIs_odd_row;
                if (_bIs_odd_row)
                {
                    items = _style_odd_row;
                }
                else
                {
                    items = _style_even_row;
                }

                // The hover script is added only when a hover class is set and
                // EnableMouseOverEffect is true.
                sStyle = GetHtmlStyle(_style_row_over_event, false);
                if (sStyle == string.Empty)
                {
                    s = string.Format("<TR id=\"{0}\" {1}>", sRow_id, GetHtmlStyle(items));
                }
                else
                {
                    if (_enable_mouse_over_effect)
                    {
                        s1 = string.Format(strWhenHoverRow, sRow_id, sStyle, GetHtmlStyle(items, false));
                        s = string.Format("<TR id=\"{0}\" {1} {2}>", sRow_id, GetHtmlStyle(items), s1);
                    }
                    else
                    {
                        s = string.Format("<TR id=\"{0}\" {1}>", sRow_id, GetHtmlStyle(items));
                    }
                }


                output.Write(s);

                CGridColumnHeaderBase fld = null;
                for (int j = 0; j < _col_headers.Count; j++)
                {
                    fld = (CGridColumnHeaderBase)_col_headers[j];

                    // OnFormatCell gives raw attributes and OnFormatCellClass adds a class; both
                    // are joined into the TD tag.
                    sStyle = OnFormatCell(j);
                    sCellStyle = OnFormatCellClass(j);


                    if (!CFuncs.IsEmpty(sCellStyle))
                    {
                        sStyle += string.Format(" class=\"{0}\"", sCellStyle);
                    }

                    s = string.Format("<TD {0}>", sStyle);
                    output.Write(s);

                    // The default OnRenderingCell HTML-encodes the value; overrides must do their
                    // own encoding.
                    s1 = OnRenderingCell(i, j, fld.FieldName, dr);

                    output.Write(s1);
                    output.Write("</TD>\n");
                }

                output.Write("</TR>\n");

            }

            if (this.CompleteRenderRows != null)
            {
                this.CompleteRenderRows(dt.Rows.Count);
            }
        }


        #endregion render funcs

        #region render helper functions's output is provided as HTML text.
        protected string FmtHyperlink(string url, string sText)
        {
            string s;

            // The url is placed without quotes or encoding, so it must contain no spaces or
            // quotes.
            s = string.Format("<a href={0}>{1}</a>", url, sText);

            return s;
        }



        /// <summary>
        /// Render a check box with the name specified.
        /// </summary>
        /// <param name="fld_name"></param>
        /// <param name="bValue"></param>
        /// <returns></returns>
        protected string FmtCheckBox(string fld_name, bool bValue, int ctl_id)
        {
            string sChecked = string.Empty;
            string sReal_ctl_name = string.Empty;

            if (bValue) sChecked = "checked=on";

            sReal_ctl_name = FmtCheckBoxName(fld_name, ctl_id);

            string s = string.Format("<INPUT TYPE=\"checkbox\" ID=\"{0}\" NAME=\"{0}\" {1}>", sReal_ctl_name, sChecked);
            return s;
        }

        /// <summary>
        /// Format a name of an input control (no matter it is check or others) to a string.
        /// e.g. ctl_name_123 , the name of control is ctl_name, 123 is its id.
        /// </summary>
        /// <param name="ctl_name"></param>
        /// <param name="ctl_id"></param>
        /// <returns></returns>
        public static string FmtCheckBoxName(string ctl_name, int ctl_id)
        {
            // For example "chk" with 5 gives "chk_5"; the result matches FmtCtlName with two
            // arguments.
            return string.Format("{0}_{1}", ctl_name, ctl_id.ToString());
        }
        public static string FmtCtlName( string ctl_name, int ctl_id )
        {
            return string.Format("{0}_{1}", ctl_name, ctl_id.ToString());
        }
        public static string FmtCtlName(string ctl_name, int iPk, int iSeq)
        {
            return string.Format("{0}_{1}_{2}", ctl_name, iPk, iSeq);
        }
        #endregion


        protected override void Render(HtmlTextWriter output)
        {
            if (DesignMode )
            {
                output.Write("[This is a grid and you are now in design mode.");
                return;
            }


            // The order matters: the header opens the table, the rows fill it, and the footer
            // closes it.
            RenderColHeader(output);
            RenderRows(output);
            RenderColFooter(output);


            OnFinalizeRender(output);//event handler when finishing rendering.
        }

        public virtual void UseDefaultStyles()
        {
            // Needs a Page as the current handler; the cast fails outside a page request.
            Page p = (Page )HttpContext.Current.Handler;

			CFuncs.AddCssToPage(p, "~/css/dynTb.css");

            CFuncs.Js_add_chg_class(p, "chg_row");




            this.SetHeaderStyle("dynamicTable_header");
            this.SetEvenRowStyle("dynamicTable_evenRow");
            this.SetOddRowStyle("dynamicTable_oddRow");
            this.SetFooterStyle("dynamicTable_footer");
            this.SetRowOverEvent("tb_row_over");
        }



        #region virtual functions
        /// <summary>
        /// Virtual function to get data from whatever tier you would like.
        /// You also could use cache made on Session to store the data to accelerate running time
        /// (Session as a cache, you have to handle expired issue of the data cached in Session by yourself.)
        /// It should return a datatable with all fields you are using -- on all rows.
        /// </summary>
        /// <returns>The datatable object contains all info you provided in this function.</returns>
        protected virtual DataTable OnGetData()
        {
            return null;
        }


        /// <summary>
        /// Write code for Column Headers here, all Column Header info should be saved to _col_headers as CGridColumnHeaderBase.
        /// Please take a look at CGridColumnHeaderBase type.
        /// </summary>
        protected virtual void OnInitColHeader()
        {
        }


        #region virtual functions for grid rendering
        protected virtual string OnFormatCell(int iCol)
        {
            return string.Empty;
        }
        protected virtual string OnFormatCellClass(int iCol)
        {
            return string.Empty;
        }
        /// <summary>
        /// get HTML text of header column.
        /// Default implementation: returns an empty string.
        /// If you want customize column-header-style, please override the method below.
        /// </summary>
        /// <param name="iCol"></param>
        /// <returns></returns>
        protected virtual string OnFormatColHeader(int iCol)
        {
            return string.Empty;
        }

        /// <summary>
        /// Rendering cell with any format you would like.
        /// Please return a string with HTML formatted.
        /// </summary>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        /// <param name="sFld_name"></param>
        /// <param name="obRow"></param>
        /// <returns></returns>
        protected virtual string OnRenderingCell(int iRow, int iCol, string sFld_name, DataRow obRow)
        {
            // An empty field name gives an empty cell; a name not found in the row throws.
            if (obRow != null && sFld_name.Trim() != string.Empty)
                return HttpUtility.HtmlEncode(obRow[sFld_name].ToString());
            else
                return string.Empty;
        }
        #endregion


        /// <summary>
        /// Render footer at end.
        /// Default behavior, output empty string.
        /// </summary>
        protected virtual string OnRenderFooter()
        {
            return string.Empty;
        }

        /// <summary>
        /// Usually, you will use to placing html style information before '>' of the table tag.
        /// such as <table style="..."...
        /// </summary>
        /// <returns></returns>
        protected virtual string OnCustomizeTableHtmlTags()
        {
            return string.Empty;
        }
        #endregion


        /// <summary>
        /// return if current row is Odd row.
        /// Calling this method when you are going to render a row (OnFormatCellClass())
        /// </summary>
        /// <returns></returns>
        protected bool IsOddRow()
        {
            return _bIs_odd_row;
        }

        /// <summary>
        /// get the width of table.
        /// usually '100%'.
        /// </summary>
        public string Width
        {
            get
            {
                return _sTable_width;
            }
            set
            {
                _sTable_width = value;
            }
        }

        bool _enable_mouse_over_effect = true;
        /// <summary>
        /// control if you want the grid has mouse_over effect.
        /// Please set the mouse-over-effect-css of the table.
        /// @see method SetRowOverEvent()
        /// </summary>
        [DefaultValue(true)]
        [Browsable(false)]
        public bool EnableMouseOverEffect
        {
            get { return _enable_mouse_over_effect; }
            set { _enable_mouse_over_effect = value; }
        }

        protected virtual void OnFinalizeRender(HtmlTextWriter output)
        {
        }
    }
}
