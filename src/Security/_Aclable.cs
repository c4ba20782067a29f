/*
 * Declares a user with a login and a numeric id, and an object that applies access control rules.
 */
using System.Runtime.Remoting.Messaging;

using Alnovo.DB.DataLib;

namespace Alnovo.Security {
    public interface IUser {

        string LoginID { get; set; }
        long UserID { get; set; }
    }

    public interface IApplyAcl {

        void ApplyAcl();
    }
}
