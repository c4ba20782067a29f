/*
 * Attribute for attaching to code elements that stores three free-text strings, a date, an author
 * and comments, and only returns them.
 */
using System;

namespace Alnovo.ComponentModel
{
    public class CComment : System.Attribute
    {
        #region "Constructor"
        /// <summary>
        /// Stores the values as given; none is parsed or checked, so the date is just text.
        /// </summary>
        public CComment(string date, string author, string comments)
        {
            _date = date;
            _author = author;
            _comments = comments;

        }
        #endregion

        #region "Variables"
        private string _date;
        private string _comments;
        private string _author;

        #endregion

        #region "Properties"
        public string Date
        {
            get { return this._date; }
            set { this._date = value; }
        }

        public string Comments
        {
            get { return this._comments; }
            set { this._comments = value; }
        }

        public string Author
        {
            get { return this._author; }
            set { this._author = value; }
        }
        #endregion
    }
}
