/*
 * Declares a checker that inspects one mail or a list of mails, and names the columns of a mail
 * record as enum members.
 */
using System.Collections.Generic;
using System.Collections;

using Alnovo.DB.DataLib;
using Alnovo.DB.OODB;
using Alnovo.DB.Interface;

namespace Alnovo.Messaging.DataV3 {
    public interface IBinDataChecker {

        void CheckRecord(CMail mail);
        void CheckRecord(IList mails);
    }

    public enum CMailEnum {
        row_id,
        row_guid,
        send_to_email,
        cc_to_email,
        subject,
        body_text,
        attach_file,
        created_on,
        sent_status_id,
        sent_on,
        mail_type_id,
        reply_to
    }
}
