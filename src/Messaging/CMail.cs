/*
 * Builds System.Net.Mail messages from recipient, subject, body and file-path strings, and stores
 * or reloads them as rows through DataV3.CMail. A CMail instance holds one MailMessage, created
 * lazily by GetMsg or replaced by CreateMsg and AttachMsg. It also keeps the list of attached file
 * paths, because only those paths, joined by semicolons, are written to the table. The Save and
 * SaveNew overloads all end in SaveNew3 over a MailMessage, on a connection of their own or on a
 * caller's connection and transaction. They report failure by logging and returning Guid.Empty.
 * GetEmail works the other way, rebuilding a CMail from a stored row.
 */
using System;
using System.Collections.Generic;

using System.Data;
using System.Data.Common;
using System.Collections;
using System.Net.Mail;
using System.Diagnostics;
using System.Text.RegularExpressions;

using Alnovo.Common;
using Alnovo.DB.DataLib;
using Alnovo.Common.Data;

using Alnovo.Messaging.DataV3;


namespace Alnovo.Messaging
{
    /// <summary>
    /// 17.Aug.2011 - create and save mail messages
    /// </summary>
    public class CMail
    {
        /// <summary>
        /// Stored as sent_status_id. GetEmail casts the stored int straight back, so values other
        /// than 0 to 2 give an unnamed MailSendStatus rather than an error.
        /// </summary>
        public enum MailSendStatus : int
        {
            Pending = 0,
            Sent = 1,
            Failed = 2
        }

        /// <summary>
        /// sent_status_id values as int, the same as MailSendStatus.
        /// </summary>
        public static class CONST_SENT_STATUS
        {
            public const int sent = (int)MailSendStatus.Sent;
            public const int fail = (int)MailSendStatus.Failed;
        }

        /// <summary>
        /// Created on demand by GetMsg. CreateMsg and AttachMsg replace it and reset the status and
        /// path list together with it.
        /// </summary>
        private MailMessage _msg = null;

        /// <summary>
        /// Default is pending.
        /// </summary>
        private MailSendStatus _send_status = MailSendStatus.Pending;

        /// <summary>
        /// File paths attached to _msg, kept alongside msg.Attachments because SaveNew3 stores
        /// these paths, not the file contents.
        /// </summary>
        private ArrayList _attachments = null;

        /// <summary>
        /// Set by each Save overload to the guid it returns, which is Guid.Empty after a failed
        /// save. GetEmail sets it to the loaded row's id.
        /// </summary>
        private Guid _mail_guid = Guid.Empty;

        /// <summary>
        /// Defaults to true; this class only stores it and reports it through the Enable, Disable
        /// and IsAutoBccToMyself methods.
        /// </summary>
        private bool _auto_bcc_to_myself = true;

        #region properties


        public Guid MailGuid
        {
            get { return _mail_guid; }
            set { _mail_guid = value; }
        }


        /// <summary>
        /// Replaces the message and starts a new, empty file path list for it.
        /// </summary>
        public void AttachMsg(MailMessage msg)
        {
            // Paths of files already attached to msg are not known here. They are absent from
            // Attachments and from the attach_file column when this message is saved.
            _msg = msg;
            _send_status = MailSendStatus.Pending;
            _attachments = new ArrayList();
        }

        public MailMessage CreateMsg()
        {
            // The previous message, its path list and its status are dropped. Bodies are treated
            // as HTML unless a caller changes IsBodyHtml.
            _msg = new MailMessage();
            _send_status = MailSendStatus.Pending;
            _attachments = new ArrayList();

            _msg.IsBodyHtml = true;

            return _msg;
        }


        /// <summary>
        /// Added rev. 4.Aug.2010
        /// </summary>
        /// <param name="sRecipient_email"></param>
        /// <param name="sSubject"></param>
        /// <param name="sBody_text"></param>
        public MailMessage CreateMsg(string sRecipient_email, string sSubject, string sBody_text)
        {
            return CreateMsg(sRecipient_email, sSubject, sBody_text, string.Empty);
            
        }

        /// <summary>
        /// Added rev. 14.Sep.2010
        /// 
        /// NOTE:  Each attachment must be separated by ";" - semicolon.
        /// </summary>
        /// <param name="sRecipient_email"></param>
        /// <param name="sSubject"></param>
        /// <param name="sBody_text"></param>
        /// <param name="sAttachments"></param>
        /// <returns></returns>
        public MailMessage CreateMsg(string sRecipient_email, string sSubject, string sBody_text, string sAttachments)
        {
            CreateMsg();
            // CreateMsg runs first, so each call starts from a fresh message. Recipients may be a
            // ';' or ',' separated list, and AppendEmail rethrows on an address that
            // MailAddressCollection rejects.
            CMessagingFuncs.AppendEmail(GetMsg().To, sRecipient_email);
            GetMsg().Subject = sSubject;
            GetMsg().Body = sBody_text;
            // Attachments are added last. If a path is missing, AttachFile throws and leaves _msg
            // built with recipients, subject, body and any files before the missing one.
            AttachFile(sAttachments);
            return GetMsg();
        }

        /// <summary>
        /// Added rev. 3.feb.2012
        /// 
        /// NOTE:  Each  email must be separated by ";" - semicolon.
        /// </summary>
        /// <param name="sRecipient_email"></param>
        /// <param name="cc"></param>
        /// <param name="sSubject"></param>
        /// <param name="sBody_text"></param>
        /// <param name="sAttachments"></param>
        /// <returns></returns>
        public MailMessage CreateMsg(string sRecipient_email, string cc, string sSubject, string sBody_text, string sAttachments)
        {
            CreateMsg();
            CMessagingFuncs.AppendEmail(GetMsg().To, sRecipient_email);
            // Same as the four-argument overload, but also fills CC from a separated address list.
            CMessagingFuncs.AppendEmail(GetMsg().CC, cc);
            GetMsg().Subject = sSubject;
            GetMsg().Body = sBody_text;
            AttachFile(sAttachments);
            return GetMsg();
        }


        /// <summary>
        /// Return the current MailMessage object
        /// </summary>
        /// <returns></returns>
        public MailMessage GetMsg()
        {
            // A new CMail gets its message here on first use, with the same defaults as CreateMsg.
            if (_msg == null) CreateMsg();
            return _msg;
        }

        public MailSendStatus SendStatus
        {
            get { return _send_status; }
            set { _send_status = value; }
        }

        /// <summary>
        /// Use ";" - semi-colon through the file to add another attachment.
        /// </summary>
        /// <param name="sFile_path"></param>
        public void AttachFile(string sFile_path)
        {
            // Accepts one path or several separated by ';'. Every path must exist, or the method
            // logs and throws, and files before the failing one stay attached. For "a.pdf;;b.pdf"
            // the split gives "a.pdf", "" and "b.pdf". The empty entry is skipped, and two
            // attachments are added, both recorded in _attachments.
            if (CFuncs.IsEmpty(sFile_path)) return;
            
            Attachment attch;

            MailMessage msg = GetMsg();
            if (msg == null)
            {
                CLogEx.AppendError("Failed to create MailMessage object.");
                throw new Exception("Failed to create MailMessage object.");
            }

            // Without a ';' the whole string is treated as one path.
            if (sFile_path.IndexOf(";") < 0)
            {
                //No more attachment to be added.
                if (!CFuncs.IsFileExists(sFile_path))
                {
                    CLogEx.AppendError("Failed to attached file to the email. File name: " + sFile_path);
                    throw new Exception("Failed to attached file to the email. File name: " + sFile_path);
                }

                //Only add if the attachment exist.
                _attachments.Add(sFile_path);

                attch = new Attachment(sFile_path);

                if (attch == null)
                {
                    CLogEx.AppendError("Failed to create Attachment object (1)");
                    throw new Exception("Failed to create Attachment object (1)");
                }

                //A cloned copy of the attachment is saved to the email
                msg.Attachments.Add(attch);

            }
            else
            {
                //Another attachment is appended.

                String[] arr = Regex.Split(sFile_path, ";");
                
                for (int i = 0; i < arr.Length; i++)
                {
                    if (CFuncs.IsEmpty(arr[i]))
                    {
                        continue;
                    }


                    //Only add if the attachment exist.

                    if (!CFuncs.IsFileExists(arr[i]))
                    {
                        CLogEx.AppendError("Failed to attached file to the email. File name: " + arr[i]);
                        throw new Exception("Failed to attached file to the email. File name: " + arr[i]);
                    }

                    
                    _attachments.Add(arr[i]);

                    attch = new Attachment(arr[i]);

                    if (attch == null)
                    {
                        CLogEx.AppendError("Failed to create Attachment object (2)");
                        throw new Exception("Failed to create Attachment object (2)");
                    }

                    //A cloned copy of the attachment is saved to the email
                    msg.Attachments.Add(attch);
                    
                }


            }
        }


        /// <summary>
        /// List of attached files.
        /// </summary>
        public ArrayList Attachments
        {
            // Created on demand so callers never see null, even before any message exists.
            // CreateMsg or AttachMsg later replaces this list.
            get 
            {
                if (_attachments == null) _attachments = new ArrayList();
                
                return _attachments;
            }
        }


        #endregion

        #region Save 


        public Guid Save(MailMessage obMail, CMailType iMail_type_id)
        {

            // SaveNew opens its own connection, so this save is not part of any caller
            // transaction.
            _mail_guid = SaveNew(obMail, iMail_type_id);
            return _mail_guid;
        }

        public Guid Save(CMail obMail, CMailType iMail_type_id)
        {

            // Saves obMail, not this instance. The returned guid is stored here, and SaveNew3 also
            // writes it to obMail.MailGuid.
            _mail_guid = SaveNew(obMail, iMail_type_id);
            return _mail_guid;
        }

        public Guid Save(string sRecipient_email, string sSubject, string sBody_text)
        {
            _mail_guid = Save(sRecipient_email, sSubject, sBody_text, string.Empty);
            return _mail_guid;
        }

        /// <summary>
        /// 14.Sep.2010
        /// </summary>
        /// <param name="sRecipient_email"></param>
        /// <param name="sSubject"></param>
        /// <param name="sBody_text"></param>
        /// <param name="sAttachments"></param>
        public Guid Save(string sRecipient_email, string sSubject, string sBody_text, string sAttachments)
        {
            // Replaces the current message with one built from the arguments, then saves this
            // instance so its attachment paths go into the row.
            CreateMsg(sRecipient_email, sSubject, sBody_text, sAttachments);
            _mail_guid = SaveNew(this);
            return _mail_guid;
        }


        public static Guid SaveNew(MailMessage obMail)
        {
            return SaveNew(obMail, CMailType.EMAIL);
        }

        public static Guid SaveNew(CMail obMail)
        {
            return SaveNew(obMail, CMailType.EMAIL);
        }

        /// <summary>
        /// Opens a connection from CDbFuncs.GetConnStr_BestGuess and saves without a transaction.
        /// Attachments are passed as null, so a bare MailMessage never gets an attach_file value.
        /// Errors, including connection failures, are logged and turn into Guid.Empty.
        /// </summary>
        public static Guid SaveNew(MailMessage obMail, CMailType iMail_type_id)
        {

            try
            {
                using (CDb2 db2 = new CDb2(CDbFuncs.GetConnStr_BestGuess()))
                {
                    Guid itemID = SaveNew3(obMail, iMail_type_id, db2.DbConn, null, null);
                    return itemID;
                }
            }
            catch (Exception ex)
            {
                CLogEx.AppendError(ex);
            }

            
            return Guid.Empty;
        }


        public static Guid SaveNew(CMail obMail, CMailType iMail_type_id)
        {
            try
            {
                using (CDb2 db2 = new CDb2(CDbFuncs.GetConnStr_BestGuess()))
                {
                    // Same as the MailMessage overload, but obMail's file paths are saved and
                    // obMail.MailGuid is updated.
                    Guid itemID = SaveNew3(obMail, iMail_type_id, db2.DbConn, null);
                    return itemID;
                }
            }
            catch (Exception ex)
            {
                CLogEx.AppendError(ex);
            }

            
            return Guid.Empty;
        }


        /// <summary>
        /// Save the mail within the given connection and transaction.
        /// Added 14.Sep.2010
        /// The attachments will not be saved as blob.
        /// </summary>
        /// <param name="sRecipient_email"></param>
        /// <param name="sSubject"></param>
        /// <param name="sBody_text"></param>
        /// <param name="cn"></param>
        /// <param name="tx"></param>
        public Guid Save(string sRecipient_email, string sSubject, string sBody_text, DbConnection cn, DbTransaction tx)
        {
            _mail_guid = Save(sRecipient_email, sSubject, sBody_text, string.Empty, cn, tx);
            return _mail_guid;
        }


        public Guid Save(string sRecipient_email, string sSubject, string sBody_text, string sAttachments, DbConnection cn, DbTransaction tx)
        {
            CreateMsg(sRecipient_email, sSubject, sBody_text, sAttachments);
            // Runs on the caller's connection and transaction, so the row is committed or rolled
            // back with the caller's other work.
            _mail_guid = SaveNew3(this, CMailType.EMAIL, cn, tx);
            return _mail_guid;
        }

        /// <summary>
        /// Save from Messaging.CMail to the mail table
        /// NOTE:
        /// 1.  The attachments will not be saved as blob.
        /// 17.Aug.2012
        /// </summary>
        /// <param name="obMail"></param>
        /// <param name="iMail_type_id"></param>
        /// <param name="ad"></param>
        public static Guid SaveNew3(CMail obMail, CMailType iMail_type_id, CAdapter ad)
        {
            // Uses the adapter's shared connection and transaction, which joins the insert to
            // whatever transaction that adapter holds.
            return SaveNew3(obMail, iMail_type_id, ad.GetSharedDb2Interface().DbConn, ad.GetSharedDbTrans2Interface().DbTrans);
        }

        /// <summary>
        /// Save from Messaging.CMail to the mail table
        /// NOTE:
        /// 1.  The attachments will not be saved as blob.
        /// 17.Aug.2012
        /// </summary>
        /// <param name="obMail"></param>
        /// <param name="iMail_type_id"></param>
        /// <param name="cn"></param>
        /// <param name="tx"></param>
        public static Guid SaveNew3(CMail obMail, CMailType iMail_type_id, DbConnection cn, DbTransaction tx)
        {
            try
            {
                // If an exception escapes, obMail.MailGuid keeps its previous value and Guid.Empty
                // is returned.
                obMail.MailGuid = SaveNew3(obMail.GetMsg(), iMail_type_id, cn, tx, obMail.Attachments);
                return obMail.MailGuid;
            }
            catch (Exception e)
            {
                CLogEx.AppendError(e);
            }

            return Guid.Empty;
        }


        /// <summary>
        /// Save MailMessage to the mail table
        /// NOTE:
        /// 1.  The attachments will not be saved as blob.
        /// 17.Aug.2011
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="iMail_type_id"></param>
        /// <param name="cn"></param>
        /// <param name="tx"></param>
        /// <param name="attachments"></param>
        /// <returns></returns>
        public static Guid SaveNew3(MailMessage msg, CMailType iMail_type_id, DbConnection cn, DbTransaction tx, ArrayList attachments)
        {
            // Maps the message onto a DataV3.CMail row. To and CC become single strings through
            // MailAddressCollection.ToString, which separates addresses with commas, so
            // AppendEmail splits them on ',' when GetEmail reloads the row. Empty collections
            // leave the row's fields at their defaults.
            Alnovo.Messaging.DataV3.CMail item = new Alnovo.Messaging.DataV3.CMail();

            item.subject = msg.Subject;
            item.body_text = msg.Body;

            if (msg.To.Count > 0)
            {
                item.send_to_email = msg.To.ToString();
            }

            if (msg.CC.Count > 0)
            {
                item.cc_to_email = msg.CC.ToString();
            }

            item.mail_type_id = (int)iMail_type_id;

            // Reply-to addresses are stored only when present, in the same comma-separated form as
            // To and CC.
            if (msg.ReplyToList != null && msg.ReplyToList.Count > 0)
            {
                //Added rev 28.Mar.2013
                item.reply_to = msg.ReplyToList.ToString();
            }

            if (attachments != null)
            {
                if (attachments.Count > 0)
                {
                    // Paths are passed to CFuncs.ArrayToStr with ';', the separator AttachFile
                    // splits on when GetEmail reattaches them.
                    item.attach_file = CFuncs.ArrayToStr(attachments, ";");
                }
            }

            try
            {
                CAdapter ad = new CAdapter((IDbConnection)cn, (IDbTransaction)tx);
                // row_guid is returned only when iResult says the save succeeded; otherwise
                // Guid.Empty is returned.
                int iResult = DataV3.CMail.Save(item, ad);

                Debug.WriteLine(string.Format("{0}-CMail.SaveNew3 => {1}", DateTime.Now.ToString("d/MMM/yy @ HH:mm:ss.fff"), CFuncResult.IsOK(iResult) ? "saved ok" : "failed to save"));

                return CFuncResult.IsOK(iResult) ? item.row_guid : Guid.Empty;
            }
            catch (Exception ex)
            {
                // Exceptions from the adapter or the save are logged here, so callers see only
                // Guid.Empty and cannot tell the cause.
                CLogEx.AppendError(ex);
            }

            return Guid.Empty;
        }

        #endregion


        /// <summary>
        /// Added 28.Mar.2013
        /// </summary>
        public class CMailItem
        {
            private string _to = string.Empty;

            public string To
            {
                get
                {
                    return _to;
                }
                set
                {
                    _to = value;
                }
            }

            private string _cc = string.Empty;

            public string Cc
            {
                get
                {
                    return _cc;
                }
                set
                {
                    _cc = value;
                }
            }

            private string _subject = string.Empty;
            public string Subject
            {
                get
                {
                    return _subject;
                }
                set
                {
                    _subject = value;
                }
            }


            private string _body = string.Empty;
            public string Body
            {
                get
                {
                    return _body;
                }
                set
                {
                    _body = value;
                }
            }


            private string _attachment = string.Empty;
            public string Attachment
            {
                get
                {
                    return _attachment;
                }
                set
                {
                    _attachment = value;
                }
            }


            /// <summary>
            /// Save(CMailItem) casts this to DbConnection, so it must be a DbConnection subclass or
            /// null.
            /// </summary>
            private IDbConnection _cn;
            public IDbConnection DbConn
            {
                get
                {
                    return _cn;
                }

                set
                {
                    _cn = value;
                }
            }

            /// <summary>
            /// Save(CMailItem) casts this to DbTransaction, so it must be a DbTransaction subclass
            /// or null.
            /// </summary>
            private IDbTransaction _tx;
            public IDbTransaction DbTrans
            {
                get
                {
                    return _tx;
                }

                set
                {
                    _tx = value;
                }
            }


            public CMailItem() 
            {
            }


            /// <summary>
            /// Arguments come in the order to, cc, subject, body, attachment. To, cc and attachment
            /// accept ';' separated lists, as in CreateMsg.
            /// </summary>
            public CMailItem(string to, string cc, string subject, string body, string attachment, IDbConnection cn, IDbTransaction tx)
            {
                _attachment = attachment;
                _body = body;
                _cc = cc;
                _cn = cn;
                _subject = subject;
                _to = to;
                _tx = tx;
            }


            public CMailItem(string to, string cc, string subject, string body, string attachment, IDbConnection cn)
            {
                _attachment = attachment;
                _body = body;
                _cc = cc;
                _cn = cn;
                _subject = subject;
                _to = to;
                _tx = null;
            }


            public CMailItem(string to, string cc, string subject, string body, string attachment)
            {
                _attachment = attachment;
                _body = body;
                _cc = cc;
                _cn = null;
                _subject = subject;
                _to = to;
                _tx = null;
            }
        }


        /// <summary>
        /// Added 28.Mar.2013
        /// 
        /// Call with the reply-to field
        /// </summary>
        /// <param name="mail_item"></param>
        public Guid Save(CMailItem mail_item)
        {
            // Unlike the other Save overloads, this builds CC too, then saves on the item's
            // connection and transaction.
            CreateMsg(mail_item.To, mail_item.Cc, mail_item.Subject, mail_item.Body, mail_item.Attachment);
            _mail_guid = SaveNew3(this, CMailType.EMAIL, (DbConnection)mail_item.DbConn, (DbTransaction)mail_item.DbTrans);
            return _mail_guid;
        }


        /// <summary>
        /// Returns null when no row is found for mail_id or when loading fails before the CMail
        /// exists. Once the CMail exists, a later failure is logged and the partly filled object is
        /// still returned. For example, if a stored attachment path no longer exists, AttachFile
        /// throws and the catch logs it. The email then comes back with recipients, subject, body
        /// and status, but without that file or any after it.
        /// </summary>
        public static CMail GetEmail(CAdapter ad, Guid mail_id)
        {
            CMail email = null;

            try
            {
                DataV3.CMail dv3 = DataV3.CMail.GetData(ad, mail_id);

                if(!dv3.IsNotNull())
                {
                    return null;
                }


                email = new CMail();
                email.MailGuid = mail_id;

                var msg = email.GetMsg();

                if (msg == null)
                    return email;


                CMessagingFuncs.AppendEmail(msg.To, dv3.send_to_email); 
                CMessagingFuncs.AppendEmail(msg.CC, dv3.cc_to_email);

                //Added rev 28.Mar.2013
                if (dv3.reply_to.IsNotEmpty())
                {
                    // A bad reply-to value is logged and skipped, so the rest of the mail still
                    // loads. Errors in To or CC are not caught here and end the load.
                    try
                    { 
                        CMessagingFuncs.AppendEmail(msg.ReplyToList, dv3.reply_to);
                    }
                    catch(Exception ex)
                    {
                        CLogEx.AppendError(ex);
                    }


                }

                msg.Subject = dv3.subject;
                msg.Body = dv3.body_text;

                msg.IsBodyHtml = true;

                email.SendStatus = (MailSendStatus)dv3.sent_status_id;

                // Stored paths are reattached from disk, so each file must still exist at load
                // time.
                string attachmentS = dv3.attach_file;
                
                if(attachmentS.IsNotEmpty())
                {
                    email.AttachFile(attachmentS);
                }



                return email;
            }
            catch (Exception ex)
            {
                string reason = CDbFuncsExtension.FormatString("Failed to load email. mail_id={0}, err={1}, StackTrace={2}", mail_id, ex.Message, ex.StackTrace);

                CLogEx.AppendError(reason);
            }


            return email;




        }


        /// <summary>
        /// Rev. 16.Jan.2014
        /// 
        /// Do not BCC to me
        /// 
        /// </summary>
        public void DisableAutoBcc()
        {
            _auto_bcc_to_myself = false;
        }


        /// <summary>
        /// Rev. 16.Jan.2014
        /// 
        /// BCC to Me
        /// 
        /// </summary>
        public void EnableAutoBcc()
        {
            _auto_bcc_to_myself = true;
        }


        /// <summary>
        /// Rev. 16.Jan.2014
        /// 
        /// BCC to Me
        /// 
        /// </summary>
        public bool IsAutoBccToMyself()
        {
           return _auto_bcc_to_myself;
        }
    }
}
