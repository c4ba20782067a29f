using System.Net.Mail;
using System.Web;

using Alnovo.DB.DataLib;
using Alnovo.DB;
using Alnovo.Messaging.DataV2;
using Alnovo.DB.OODB;
using Alnovo.Util;
using Alnovo.Security.Lib;
using Alnovo.DB.Interface;
using Alnovo.Configuration;
using Alnovo.Messaging.DataV3;

namespace Alnovo.Messaging {
    /// <summary>
    /// Both kinds are kept in the same store and told apart by mail_type_id.
    /// </summary>
    public enum CMailType {
        EMAIL,
        ALERT
    }
}
