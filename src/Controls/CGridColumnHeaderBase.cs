namespace Alnovo.Controls
{
    /// <summary>
    /// Describes one grid column: header text, the DataRow field to read, and an optional width.
    /// </summary>
    public class CGridColumnHeaderBase
    {
        public string Header = string.Empty;
        public string FieldName = string.Empty;
        /// <summary>
        /// Stays empty unless the three-argument constructor is used.
        /// </summary>
        public string Width = string.Empty;


        /// <summary>
        /// Constructor 1: don't need to provide Width, i.e. default width is empty.
        /// </summary>
        /// <param name="sHeader"></param>
        /// <param name="sFieldName"></param>
        public CGridColumnHeaderBase( string sHeader, string sFieldName )
        {
            Header = sHeader;
            FieldName = sFieldName;
        }

        /// <summary>
        /// Constructor 2: need to provide Width as a string format.
        /// </summary>
        /// <param name="sHeader"></param>
        /// <param name="sFieldName"></param>
        /// <param name="sWidth"></param>
        public CGridColumnHeaderBase(string sHeader, string sFieldName, string sWidth )
        {
            Header = sHeader;
            FieldName = sFieldName;
            Width = sWidth;
        }
    }
}
