/*
 * Server control that renders a list of files as an HTML table: a header row, then one numbered
 * row per entry with a description, a file link and an optional Remove link. Column headers live
 * in _list_col_header and entries in _list_rows, which callers fill through Header and Rows before
 * rendering. CreateChildControls adds the table with its header row. Render appends the data rows
 * with alternating row classes and mouse handlers that call the change_css function registered in
 * OnInit. AllowRemoveFile and ShowFileDescriptAsLink decide which columns appear, in the header
 * and in the rows alike.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Alnovo.Common;

namespace Alnovo.Controls
{
    public class CWebFileList : CompositeControl
    {
        #region Variables
        /// <summary>
        /// The single table that holds both the header and the data rows; CssClassForTable,
        /// CellPadding and CellSpacing read and write it directly.
        /// </summary>
        protected Table _tb = null;
        protected List<CWebFileListHeader> _list_col_header = null;
        protected List<CWebFileListRow> _list_rows = null;

        /// <summary>
        /// Positions in _list_col_header. The header-text properties index by these, so the order
        /// built in InitColHeader must match them.
        /// </summary>
        protected const int _col_seq = 0;
        protected const int _col_description = 1;
        protected const int _col_file_name = 2;
        protected const int _col_remove = 3;

        protected string _css_even_row = "gridview_evenRow";
        protected string _css_odd_row = "gridview_oddRow";

        protected string _css_header_row = "gridview_header";
        protected string _sMouse_over_event_style = "tb_row_over";
        #endregion

        #region "constructor"
        public CWebFileList()
            : base()
        {
            _list_col_header = new List<CWebFileListHeader>();
            // Field initializers run before this body, so _allow_remove_file is still true here
            // and InitColHeader builds four headers. ColRemoveHeaderText therefore has an entry
            // even if AllowRemoveFile is set to false later.
            InitColHeader();
            _list_rows = new List<CWebFileListRow>();

            _tb = new Table();
            _tb.CssClass = "table_border";
        }

        protected override void OnInit(EventArgs e)
        {
            // Registers the change_css helper that the row mouse handlers written in Render call.
            Js_add_chg_class();
            base.OnInit(e);
        }
        #endregion 



        #region "Destructor"
        public override void Dispose()
        {
            // After this the header list and the table are null, so members that touch them,
            // including the CSS and padding properties, throw if used.
            _list_col_header.Clear();
            _list_col_header = null;
            _tb.Dispose();
            _tb = null;
            //Dispose the base 
            base.Dispose();

        }

        #endregion

        #region "Init Data"
        protected void InitColHeader()
        {
            // Replaces the list the constructor created. Header text is later written raw into
            // cell text, so markup such as the fourth header's "&nbsp" is rendered, not shown
            // literally.
            _list_col_header = new List<CWebFileListHeader>();
            _list_col_header.Add(new CWebFileListHeader("#", 30));
            _list_col_header.Add(new CWebFileListHeader("Description", 200));
            _list_col_header.Add(new CWebFileListHeader("File Name", 200));

            if (AllowRemoveFile)
                _list_col_header.Add(new CWebFileListHeader("&nbsp", 30));

        }

        #endregion

        #region "properties"
        public string ColSeqHeaderText
        {
            get { return _list_col_header[_col_seq].Header; }
            set { _list_col_header[_col_seq].Header = value; }
        }

        public string ColDescriptionHeaderText
        {
            get { return _list_col_header[_col_description].Header; }
            set { _list_col_header[_col_description].Header = value; }
        }

        public string ColFileNameHeaderText
        {
            get { return _list_col_header[_col_file_name].Header; }
            set { _list_col_header[_col_file_name].Header = value; }
        }

        public string ColRemoveHeaderText
        {
            get { return _list_col_header[_col_remove].Header; }
            set { _list_col_header[_col_remove].Header = value; }
        }

        private bool _allow_remove_file = true;
        public bool AllowRemoveFile
        {
            get { return _allow_remove_file; }
            set { _allow_remove_file = value; }
        }

        private bool _show_file_desc_as_link = false;
        public bool ShowFileDescriptAsLink
        {
            get { return _show_file_desc_as_link; }
            set { _show_file_desc_as_link = value; }
        }

        protected void CreateColumnHeader()
        {
            // The Remove header is skipped when removal is off, and the File Name header when the
            // description is the link, so header cells line up with the data cells Render writes.
            // The table takes the control's own Width.
            TableRow cRow = new TableRow();
            _tb.Width = this.Width;
            TableCell cHeader;
            //Create header
            for (int i = 0; i < _list_col_header.Count; i++)
            {
                if ((!_allow_remove_file) && (i == _col_remove))
                {
                    //don't display
                }
                else if ((_show_file_desc_as_link) && (i == _col_file_name))
                {
                    //Do not display file name
                }
                else
                {
                    cHeader = new TableCell();
                    cHeader.Text = _list_col_header[i].Header;
                    cHeader.CssClass = _css_header_row;
                    // A width of 0 or less leaves the cell width unset.
                    if (_list_col_header[i].Width > 0)
                        cHeader.Width = _list_col_header[i].Width;
                    cRow.Cells.Add(cHeader);
                }
            }
            _tb.Rows.Add(cRow);


        }

        
        #endregion

        #region "Create controls"
        protected override void CreateChildControls()
        {
            CreateColumnHeader();
            // In design mode, two sample rows are added when the list is empty so the designer
            // shows a preview; the table is added to Controls either way.
            if (this.DesignMode)
            {
                if (_list_rows.Count == 0)
                {
                    _list_rows.Add(new CWebFileListRow("Sample file", "sample_file.doc", "files/sample_file.doc", "remove_file.aspx?id=1"));
                    _list_rows.Add(new CWebFileListRow("Photo 1-Jan", "photo1.jpg", "files/photo1.jpg", "remove_file.aspx?id=2"));
                }
            }
            
           
                Controls.Add(_tb);          
        }
        
        #endregion

        #region "Render"
        protected override void Render(HtmlTextWriter writer)
        {
            // Data rows are built at render time, so entries added to Rows before rendering are
            // shown. In design mode the table is cleared and its header rebuilt first.
            TableRow r;
            TableCell c;
            HyperLink link;
            bool even = true;
            if (this.DesignMode)
            {
                _tb.Rows.Clear();
                CreateColumnHeader();
            }
            for (int i = 0; i < _list_rows.Count; i++)
            {
                r = new TableRow();
                // even starts true, so the first row (#1) gets the odd class and the second the
                // even class, matching the 1-based numbering.
                r.CssClass = (even) ? _css_odd_row : _css_even_row;
                even = !even;

                c = new TableCell();
                // 1-based sequence number: index 0 shows "1".
                c.Text = Convert.ToString((i + 1));
                c.CssClass = CssClassForCell;
                r.Cells.Add(c);
                string s;
                // With ShowFileDescriptAsLink, the description itself links to FileNameUrl and the
                // file name column is dropped, matching the skipped header.
                if (_show_file_desc_as_link)
                {
                    s = CFuncs.Html_popup_url(_list_rows[i].FileNameUrl, HttpUtility.HtmlEncode(_list_rows[i].FileDescription));
                    c = new TableCell();
                    c.Text = s;
                    c.CssClass = CssClassForCell;
                    r.Cells.Add(c);
                }
                else
                {
                    //file description
                    c = new TableCell();
                    // Description and file name are HTML-encoded, because cell text is otherwise
                    // written raw.
                    c.Text = HttpUtility.HtmlEncode(_list_rows[i].FileDescription);
                    c.CssClass = CssClassForCell;
                    r.Cells.Add(c);

                    //file name 
                    s = CFuncs.Html_popup_url(_list_rows[i].FileNameUrl, HttpUtility.HtmlEncode(_list_rows[i].FileName));
                    c = new TableCell();
                    c.Text = s;
                    c.CssClass = CssClassForCell;
                    r.Cells.Add(c);
                }

                //remove url
                if (_allow_remove_file)
                {
                    link = new HyperLink();
                    link.Text = "Remove";
                    // RemoveUrl is used as the link target as given; the control performs no
                    // removal itself.
                    link.NavigateUrl = _list_rows[i].RemoveUrl;
                    c = new TableCell();
                    c.Controls.Add(link);
                    c.CssClass = CssClassForCell;
                    r.Cells.Add(c);
                }
                _tb.Rows.Add(r);

                //Mouse over
                string row_id = this.ClientID + "_row_" + i.ToString();
                r.Attributes.Add("id", row_id);
                s = string.Format("change_css('{0}', '{1}');", row_id, _sMouse_over_event_style);
                r.Attributes.Add("onmousemove", s);

                //mouse out
                s = string.Format("change_css('{0}', '{1}');", row_id, r.CssClass);
                // onmousemove applies the hover class and onmouseout restores the odd/even class
                // captured in this string, so changing the row's CssClass after this point would
                // not be restored.
                r.Attributes.Add("onmouseout", s);
            }

            // Only the table is rendered, because base.Render is not called, so the control adds
            // no wrapper tag of its own.
            _tb.RenderControl(writer);

        }

       

       

       

        protected void Js_add_chg_class()
        {
            // Registers a global change_css(obj_id, cls_name) once per page, keyed by its name. It
            // sets className on the element with that id when the element exists.
            string js_name = "change_css";
            if (Page.ClientScript.IsClientScriptBlockRegistered(js_name))
                return;

            string js = " function change_css(obj_id, cls_name) ";
            js += "{";
            js += "    var x = document.getElementById(obj_id);";
            js += "if (x != null)";
            js += "        x.className =cls_name;";
            js += "}";
            Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), js_name, js, true);
        }

        #endregion

        #region "More properties"
        /// <summary>
        /// Applied to every data cell and empty by default; header cells use CssClassForHeaderRow
        /// instead.
        /// </summary>
        string _CssClassForCell = String.Empty;
        public string CssClassForCell
        {
            get { return _CssClassForCell; }
            set { _CssClassForCell = value; }
        }

        public string CssClassForTable
        {
            get { return _tb.CssClass; }
            set { _tb.CssClass = value; }
        }

        public string CssClassForOddRow
        {
            get { return _css_odd_row; }
            set { _css_odd_row = value; }
        }

        public string CssClassForEvenRow
        {
            get { return _css_even_row; }
            set { _css_even_row = value; }
        }

        public string CssClassForHeaderRow
        {
            get { return _css_header_row; }
            set { _css_header_row = value; }
        }

        public string CssClassForMouseOver
        {
            get { return _sMouse_over_event_style; }
            set { _sMouse_over_event_style = value; }
        }

        /// <summary>
        /// Exposes the live lists, so changes made through them show up directly in the next
        /// render.
        /// </summary>
        public List<CWebFileListHeader> Header
        {
            get { return _list_col_header; }
        }

        public List<CWebFileListRow> Rows
        {
            get { return _list_rows; }
        }

        public int CellPadding
        {
            get { return _tb.CellPadding; }
            set { _tb.CellPadding = value; }
        }

        public int CellSpacing
        {
            get { return _tb.CellSpacing; }
            set { _tb.CellSpacing = value; }
        }

        #endregion

        #region "Classes"
        /// <summary>
        /// Header text and column width, with the width applied in pixels.
        /// </summary>
        public class CWebFileListHeader
        {
            protected string _col_header = string.Empty;
            protected int _col_width = 100;

            public CWebFileListHeader(string header, int width)
            {
                _col_header = header;
                _col_width = width;
            }

            public string Header
            {
                get { return _col_header; }
                set { _col_header = value; }
            }

            public int Width
            {
                get { return _col_width; }
                set { _col_width = value; }
            }
        }

        /// <summary>
        /// One file entry; Render shows or links its four strings as given.
        /// </summary>
        public class CWebFileListRow
        {
            protected string _description = string.Empty;
            protected string _file_name = string.Empty;
            protected string _file_name_url = string.Empty;
            protected string _remove_url = string.Empty;
            protected object _tag = null;

            public CWebFileListRow(string file_description, string file_name, string file_name_url, string remove_url)
            {
                _description = file_description;
                _file_name = file_name;
                _file_name_url = file_name_url;
                _remove_url = remove_url;
            }

            public string FileDescription
            {
                get { return _description; }
                set { _description = value; }
            }

            public string FileName
            {
                get { return _file_name; }
                set { _file_name = value; }
            }

            public string FileNameUrl
            {
                get { return _file_name_url; }
                set { _file_name_url = value; }
            }

            public string RemoveUrl
            {
                get { return _remove_url; }
                set { _remove_url = value; }
            }

            public object Tag
            {
                get { return _tag; }
                set { _tag = value; }
            }
        }
        #endregion

    }
}
