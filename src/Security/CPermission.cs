using System.Linq;

namespace Alnovo.Security
{
    /// <summary>
    /// Access permission defination for Alnovo.  
    /// </summary>
    public struct CPermission
    {
        /// <summary>
        /// Indicate permitted all operation. 
        /// </summary>
        public const int ALL = 0;

        /// <summary>
        /// Indicate permitted to insert new data
        /// </summary>
        public const int INSERT = 1;
        
        /// <summary>
        /// Indicate permitted to update existing data
        /// </summary>
        public const int UPDATE = 2;

        /// <summary>
        /// Indicate permitted to delete existing data
        /// </summary>
        public const int DELETE = 4;

        /// <summary>
        /// Indicate permitted to view data
        /// </summary>
        public const int VIEW = 8;

        /// <summary>
        /// Indicate permitted to execute program
        /// </summary>
        public const int EXECUTE = 16;

        /// <summary>
        /// Indicate permitted to execute program but without showing it in the menu
        /// </summary>
        public const int EXECUTE_HIDDEN = 32;

        /// <summary>
        /// Translate the permission string convert from AlnovoTools to number format
        /// </summary>
        /// <returns>Permission in integer format, prepared for OR operator</returns>
        public static int TranslateAxn(string axn)
        { 
            // Only "l", "d", "s" and "u" are mapped. Any other string, including null, grants
            // EXECUTE.
            int perm = 0;
            if (axn == "l")
            {
                perm = CPermission.VIEW;
            } 
            else if ( axn == "d" )
            {
                perm = CPermission.DELETE;
            }
            else if ( axn == "s" || axn == "u" )
            {
                // "s" and "u" both grant insert and update together, which is 3.
                perm = CPermission.INSERT | CPermission.UPDATE;
            }
            else
            {
                perm = CPermission.EXECUTE;
            }
            return perm;
        }
    }
}
