using System;

namespace Alnovo.Security
{
    /// <summary>
    /// The signed-in user, kept in session under CConst.USER_OBJ.
    /// </summary>
    [Serializable]
    public class CUserBase : IUser
    {
        public string LoginID { get; set; }

        public long UserID { get; set; }
    }
}
