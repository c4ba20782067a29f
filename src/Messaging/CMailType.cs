/*
 * Names the kinds of outgoing mail: an email or an alert.
 */
using System.Net.Mail;
using System.Web;

using Alnovo.DB.DataLib;
using Alnovo.DB;
using Alnovo.DB.OODB;
using Alnovo.DB.Interface;
using Alnovo.Messaging.DataV3;

namespace Alnovo.Messaging {
    public enum CMailType {
        EMAIL,
        ALERT
    }
}
