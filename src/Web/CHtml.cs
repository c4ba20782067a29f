/*
 * Builds HTML fragments as strings for table markup, hidden inputs and spans. Each Wrap overload
 * with fewer parameters forwards to its fullest overload, passing empty strings. That overload
 * opens the tag and adds attributes through AppendAttribute. It then closes the tag and, for cells
 * and spans, adds the content and the end tag. Values are inserted as given, inside single quotes.
 */
namespace Alnovo.Web
{
    using Alnovo.Common;

    #region CHtml

    public static class CHtml
    {
        /// <summary>
        /// Closes an opening tag once its attributes have been appended.
        /// </summary>
        public const string CLOSE_SYMBOL = ">";
        public const string BLANK_SPACE = "&nbsp;";
        public const string TABLE_BEGIN = "<table>";
        public const string TABLE_END = "</table>";
        public const string TR_BEGIN = "<tr>";
        public const string TR_END = "</tr>";
        public const string TH_BEGIN = "<th>";
        public const string TH_END = "</th>";
        public const string TD_BEGIN = "<td>";
        public const string TD_END = "</td>";

        /// <summary>
        /// Appends name='value' with a leading space only when the value is non-empty, so unset
        /// options add nothing. For example, ("&lt;td", "class", "num") gives "&lt;td class='num'",
        /// while an empty value returns "&lt;td" unchanged.
        /// </summary>
        public static string AppendAttribute(string s, string attr_name, string attr_value)
        {
            if (CFuncsExtension.IsNotEmpty(attr_value))
            {
                s = s + " " + attr_name + "='" + attr_value + "'";
            }
            return s;
        }
        #region TABLE_BEGIN

        /// <summary>
        /// A call with one argument binds here rather than to the optional-parameter overload,
        /// because C# prefers an overload that needs no default values.
        /// </summary>
        public static string WrapWithTABLE_BEGIN(string cls)
        {
            return WrapWithTABLE_BEGIN(cls, string.Empty, string.Empty);
        }
        public static string WrapWithTABLE_BEGIN(string cls, string style)
        {
            return WrapWithTABLE_BEGIN(cls, style, string.Empty);
        }
        /// <summary>
        /// Attributes come out in the order id, class, style; ("grid", "", "t1") gives "&lt;table
        /// id='t1' class='grid'&gt;". Only the opening tag is produced, and TABLE_END closes it.
        /// </summary>
        public static string WrapWithTABLE_BEGIN(string cls, string style = "", string id = "")
        {
            string s = "<table";
            s = AppendAttribute(s, "id", id);
            s = AppendAttribute(s, "class", cls);
            s = AppendAttribute(s, "style", style);

            s = s + CLOSE_SYMBOL;
            return s;
        }

        #endregion

        #region TD

        public static string WrapWithTD(string s)
        {
            return WrapWithTD(s, string.Empty, string.Empty, string.Empty, string.Empty);
        }

        public static string WrapWithTD(string s, string cls)
        {
            return WrapWithTD(s, cls, string.Empty, string.Empty, string.Empty);
        }
        public static string WrapWithTD(string s, string cls, string style)
        {
            return WrapWithTD(s, cls, style, string.Empty, string.Empty);
        }

        public static string WrapWithTD(string s, string cls, string style, string halign)
        {
            return WrapWithTD(s, cls, style, halign, string.Empty);
        }
        /// <summary>
        /// Trace for ("5", "num", "", "right"): class is added, the empty style is skipped, align
        /// is added and the empty valign is skipped, giving "&lt;td class='num'
        /// align='right'&gt;5&lt;/td&gt;".
        /// </summary>
        public static string WrapWithTD(string s, string cls = "", string style = "", string halign = "",
                                        string valign = "")
        {
            string s1 = "<td";
            s1 = AppendAttribute(s1, "class", cls);
            s1 = AppendAttribute(s1, "style", style);
            s1 = AppendAttribute(s1, "align", halign);
            s1 = AppendAttribute(s1, "valign", valign);

            s1 = s1 + CLOSE_SYMBOL + s + TD_END;
            return s1;
        }
        #endregion

        #region TH

        public static string WrapWithTH(string s)
        {
            return WrapWithTH(s, string.Empty, string.Empty);
        }

        public static string WrapWithTH(string s, string cls)
        {
            return WrapWithTH(s, cls, string.Empty);
        }
        public static string WrapWithTH(string s, string cls, string style)
        {
            return WrapWithTH(s, cls, style, string.Empty);
        }

        public static string WrapWithTH(string s, string cls, string style, string halign)
        {
            return WrapWithTH(s, cls, style, halign, string.Empty);
        }
        /// <summary>
        /// Uses the same attribute order and empty-value skipping as WrapWithTD, and closes with
        /// TH_END.
        /// </summary>
        public static string WrapWithTH(string s, string cls = "", string style = "", string halign = "", string valign = "")
        {
            string s1 = "<th";
            s1 = AppendAttribute(s1, "class", cls);
            s1 = AppendAttribute(s1, "style", style);
            s1 = AppendAttribute(s1, "align", halign);
            s1 = AppendAttribute(s1, "valign", valign);

            s1 = s1 + CLOSE_SYMBOL + s + TH_END;
            return s1;
        }
        #endregion

        #region WrapHiddenDataWithID

        public static string WrapHiddenDataWithID(string id, string value)
        {
            // Both attributes are written even when empty, because AppendAttribute is not used
            // here.
            return CDbFuncsExtension.FormatString("<input type='hidden' id='{0}' value='{1}'>", id, value);
        }

        #endregion

        #region WrapHiddenDataWithClass

        public static string WrapHiddenDataWithClass(string cls, string value)
        {
            return CDbFuncsExtension.FormatString("<input type='hidden' class='{0}' value='{1}'>", cls, value);
        }
        #endregion

        #region WrapSpan

        public static string WrapSpan(string value)
        {
            return WrapSpan(value, string.Empty, string.Empty, string.Empty);
        }
        public static string WrapSpan(string value, string id)
        {
            return WrapSpan(value, id, string.Empty, string.Empty);
        }
        public static string WrapSpan(string value, string id, string cls)
        {
            return WrapSpan(value, id, cls, string.Empty);
        }
        public static string WrapSpan(string value, string id, string cls, string style)
        {
            string s = "<span";
            s = AppendAttribute(s, "id", id);
            s = AppendAttribute(s, "class", cls);
            s = AppendAttribute(s, "style", style);

            // The content goes between the opening tag and </span> through the format string,
            // rather than by concatenation as in WrapWithTD.
            s = s + CDbFuncsExtension.FormatString(">{0}</span>", value);
            return s;
        }
        #endregion
    }
    #endregion
}
