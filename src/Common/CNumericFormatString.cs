namespace Alnovo.Common {
    using System;

    /// <summary>
    /// <para mbr="G">
    /// Class <b>CNumericFormatString</b> defines the numeric format string. E.g. "{0:$ #;($ #)}".
    /// </para>
    /// <para mbr="N">
    /// Note: The Visual Basic style ("$;($)") is not allow. You must use the raw/.NET style ("{0:$ #;($ #)}"). The reverse can be done as well.
    /// </para>
    /// </summary>
    /// <example>
    /// <example_title>1) How to parse a string to numeric format string:</example_title>
    /// <code>
    /// <![CDATA[ 
    ///     private void DoParseStringToNumFormatString()
    ///     {
    ///         CNumericFormatString fs = new CNumericFormatString();
    ///         
    ///         string sNumFormatStr = "{0:$ #;($ #)}";
    ///         fs.Parse(sNumFormatStr);
    ///         
    ///         Console.WriteLine("Raw                 = [" + fs[CNumericFormatString.SECTION_LEFT] + "]");
    ///         Console.WriteLine("Positive Number     = [" + fs[CNumericFormatString.SECTION_DEFAULT] + "]");
    ///         Console.WriteLine("Negative Number     = [" + fs[CNumericFormatString.SECTION_NEGATIVE_VALUE] + "]");
    ///         Console.WriteLine("Zero                = [" + fs[CNumericFormatString.SECTION_ZERO] + "]");
    ///         
    ///         fs.SetNegativeSymbol("-"); 
    ///         Console.WriteLine("Negative symbol set = [" + fs[CNumericFormatString.SECTION_NEGATIVE_VALUE] + "]");
    ///         
    ///         fs.SetZeroString("Zero");
    ///         Console.WriteLine("Zero string set     = [" + fs[CNumericFormatString.SECTION_ZERO] + "]");
    ///     }
    /// ]]>
    /// </code>
    /// 
    /// <example_title>2) How to convert from numeric format string to a string:</example_title>
    /// <code>
    /// <![CDATA[ 
    ///     private void DoConvertToString()
    ///     {
    ///         CNumericFormatString fs = new CNumericFormatString();
    ///         string sNumFormatStr = "{0:$ #;($ #)}";
    ///         fs.Parse(sNumFormatStr);
    /// 
    ///         // Originally we have this string.
    ///         Console.WriteLine("String (as is)     = [" + fs.ToString() + "]");
    /// 
    ///         // Convert to Visual Basic style.
    ///         Console.WriteLine("String (VB stlye)  = [" + fs.ToStringVB_style() + "]");
    /// 
    ///         // Set Negative Symbol and then convert to string.
    ///         fs.SetNegativeSymbol("-");
    ///         Console.WriteLine("Negative string    = [" + fs.ToString() + "]");
    ///     }
    /// ]]>
    /// </code>
    /// </example>
    /// <seealso cref="CFuncs" />
    /// 
    public class CNumericFormatString
    {
        #region Constructor(s) and destructor.

        /// <summary>
        /// Constructor.
        /// </summary>
        public CNumericFormatString()
        {
        }

        /// <summary>
        /// Constructor. Parse then initialize.
        /// </summary>
        /// <param name="s"></param>
        public CNumericFormatString(string s)
        {
            // Needs the same input shape as Parse, which is braces, an index and a colon.
            Parse(s);
        }

        #endregion

        #region Public methods.

        /// <summary>
        /// Parse string to different sections. It must contain {} before passing.
        /// </summary>
        /// <param name="format_string"></param>
        public void Parse(string format_string)
        {
            // Clear first so sections missing from the new string are empty instead of left over
            // from an earlier parse.
            Clear();

            // Assumes a colon is present. With none, iPos is -1 and Substring(1, -2) throws.
            int iPos = format_string.IndexOf(":");

            // Drops the leading brace. For "{0:$ #;($ #)}" section 0 is "0".
            _sSection[0] = format_string.Substring(1, iPos - 1);

            // Drops the colon and the closing brace. The example gives "$ #;($ #)".
            string s2 = format_string.Substring(iPos + 1, format_string.Length - iPos - 2);

            // More than three ';' parts overflow the four-slot array and throw
            // IndexOutOfRangeException.
            string[] all = s2.Split(';');
            for (int i = 0; i < all.Length; i++)
            {
                _sSection[i + 1] = all[i];
            }
        }

        /// <summary>
        /// Clear the current state / initialize.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < _sSection.Length; i++)
            {
                _sSection[i] = string.Empty;
            }
        }

        /// <summary>
        /// Item position in the string.
        /// </summary>
        public string this[int pos]
        {
            set
            {
                // No bounds check. Only 0 to 3 are valid, matching the SECTION_ constants.
                _sSection[pos] = value; ;
            }
            get
            {
                return _sSection[pos];
            }
        }

        /// <summary>
        /// Convert numeric format string back to string format. In .NET style (e.g. "{0:$ #;($ #)}" ) hence it contains {}.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(20);
            sb.Append("{").Append(_sSection[0]).Append(":");

            // Writes all three value sections, empty ones included. After parsing "{0:#}" the
            // output is "{0:#;;}", not the input.
            for (int i = 1; i < _sSection.Length; i++)
            {
                if (i > 1)
                    sb.Append(";");
                sb.Append(_sSection[i]);
            }

            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Convert numeric format string back to string format. In Visual Basic (VB) style (e.g. '$ #;($ #)'). The string does not contain {}.
        /// </summary>
        public string ToStringVB_style()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(20);

            // Section 0 is left out, so there are no braces and no index. With the example the
            // result is "$ #;($ #)".
            for (int i = 1; i < _sSection.Length; i++)
            {
                if (i > 1)
                    sb.Append(";");
                sb.Append(_sSection[i]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Set negative symbol to string. Default is not symbol for this, hence there won't be any negative symbole for calculated values.
        /// It uses (1234), so we must make it -1234.
        /// </summary>
        public void SetNegativeSymbol(string negative_symbol)
        {
            SetNegativeSymbol(negative_symbol, string.Empty);
        }

        /// <summary>
        /// Set negative symbol to string. Default is not symbol for this, hence there won't be any negative symbole for calculated values.
        /// It uses (1234), so we must make it -1234.
        /// </summary>
        public void SetNegativeSymbol(string negative_symbol_prefix, string negative_symbol_postfix)
        {
            // Replaces an existing negative section with the positive format wrapped in prefix and
            // postfix. When no negative section exists, "-" is used and the arguments are ignored.
            if (!string.IsNullOrEmpty(_sSection[2]))
                _sSection[2] = negative_symbol_prefix + _sSection[1] + negative_symbol_postfix;
            else
                _sSection[2] = "-" + _sSection[1];
        }

        /// <summary>
        /// Set Zero display string.
        /// </summary>
        /// <param name="zero_string"></param>
        public void SetZeroString(string zero_string)
        {
            // Sets section 3, which ToString and ToStringVB_style emit as the zero format.
            _sSection[3] = zero_string;
        }

        #endregion


        #region Constants.

        /// <summary>
        /// Raw or left of VB style.
        /// </summary>
        public const int SECTION_LEFT = 0;

        /// <summary>
        /// Default format.
        /// </summary>
        public const int SECTION_DEFAULT = 1;

        /// <summary>
        /// Default format for negative.
        /// </summary>
        public const int SECTION_NEGATIVE_VALUE = 2;

        /// <summary>
        /// Display this when the value is 0.
        /// </summary>
        public const int SECTION_ZERO = 3;

        #endregion

        #region Member variables.

        /// <summary>
        /// Contains up to 4 sections.
        /// 
        /// Only 0 is always processed.
        /// </summary>
        private string[] _sSection = new string[4] { string.Empty, string.Empty, string.Empty, string.Empty };

        #endregion
    }
}
