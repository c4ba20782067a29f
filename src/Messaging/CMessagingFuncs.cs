/*
 * Helper routines for the mail code: setting-name constants, loading SMTP settings into a
 * CSendMail, and splitting address strings into a MailAddressCollection. An outbox pass loads
 * pending tb_mail rows as CMail objects and hands them to CSendMailThread. Two checks remain: one
 * reads a system property that disables SMTP, and one finds whether tb_mail has a reply_to column.
 * SMTP settings come from an app-memory CSendMail when one is stored, otherwise from the
 * configuration file. The reply_to check is cached in a static field after its first call.
 */
using System;

using System.Net.Mail;

using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Configuration;

using Alnovo.Common;

using Alnovo.DB.DataLib;
using Alnovo.Common.Data;

namespace Alnovo.Messaging
{
    public sealed class CMessagingFuncs
    {
        /// <summary>
        /// Keys looked up in ConfigurationManager.AppSettings when no SMTP settings object is held
        /// in app memory.
        /// </summary>
        public const string SMTP_SERVER = "smtp_server";
        public const string SMTP_PORT = "smtp_port";
        public const string SMTP_MAIL_BOX_LOGIN = "smtp_mail_box_login";
        public const string SMTP_MAIL_BOX_PASSWORD = "smtp_mail_box_password";
        public const string SMTP_ENABLE_SSL = "smtp_enable_ssl";

        /// <summary>
        /// Added 26.Aug.2011
        /// </summary>
        public const string SMTP_DISABLE_SERVICE = "smtp_disable_service";

        public const string MAIL_ROUTER_GUID = "mail_router_guid";
        public const string SERVER_IP = "server_ip";
        public const string SERVER_PORT = "server_port";
        public const string MAIL_ACCOUNT_OBJ = "mail_account_obj";

        private static Guid _mail_router_guid = Guid.Empty;

        /// <summary>
        /// Added 2.Feb.2011
        /// 
        /// Return a guid that is:
        /// Defined in tb_sys_table_boundary where table_id=5
        /// </summary>
        public static Guid MailRouterGuid
        {
            get
            {
                // Parsed once from a fixed string and kept in _mail_router_guid for later reads.
                if (_mail_router_guid == Guid.Empty)
                {
                    _mail_router_guid = CFuncs.ToGuid("{8B0CA04A-6A54-43df-A301-525DF479BEE9}");
                }

                return _mail_router_guid;
            }
        }

        /// <summary>
        /// Read from app_vars.  smtp_server, smtp_port, smtp_mail_box_login, smtp_mail_box_password
        /// or from config file.
        /// </summary>
        /// <param name="obSend_mail"></param>
        public static void ReadSmtpSettings(CSendMail obSend_mail)
        {
            // A null argument is ignored. The stored object wins entirely: when CAppVar holds one,
            // none of the configuration keys are read. Any exception is logged and swallowed, and
            // fields assigned before it keep their new values.
            if (obSend_mail != null)
            {
                try
                {

                    CSendMail o = GetSmtpSettingsFromMemory();
                    if (o != null)
                    {
                        obSend_mail.SmtpServerName = o.SmtpServerName;
                        obSend_mail.SmtpServerPort = o.SmtpServerPort;
                        obSend_mail.Uid = o.Uid;
                        obSend_mail.Pwd = o.Pwd;
                        obSend_mail.EnableSSL = o.EnableSSL;
                    }
                    else
                    {

                        // Fallback path: each key is read separately, and the CFuncs converters
                        // decide what a missing key becomes.
                        obSend_mail.SmtpServerName = CFuncs.ToStr(ConfigurationManager.AppSettings[SMTP_SERVER]);

                        obSend_mail.SmtpServerPort = CFuncs.ToInt(ConfigurationManager.AppSettings[SMTP_PORT]);

                        obSend_mail.Uid = CFuncs.ToStr(ConfigurationManager.AppSettings[SMTP_MAIL_BOX_LOGIN]);

                        obSend_mail.Pwd = CFuncs.ToStr(ConfigurationManager.AppSettings[SMTP_MAIL_BOX_PASSWORD]);

                        obSend_mail.EnableSSL = CFuncs.ToBool(ConfigurationManager.AppSettings[SMTP_ENABLE_SSL]);
                    }
                }
                catch(Exception ex)
                {
                    string reason = string.Format("CMessagingFuncs.ReadSmtpSettings() => The SMTP settings is incomplete.");

                    CLogEx.AppendError(ex);
                }
            }
        }

        /// <summary>
        /// Return the SMTP settings stored in app memory.
        /// 
        /// 28.feb.2012
        /// </summary>
        /// <returns></returns>
        public static CSendMail GetSmtpSettingsFromMemory()
        {
            // The as cast gives null both when nothing is stored under "smtp_settings" and when
            // something of another type is. Callers then fall back to configuration.
            return CAppVar.GetAppVar("smtp_settings") as CSendMail;
        }

        /// <summary>
        /// 18.Feb.2012
        /// </summary>
        /// <param name="collAddr"></param>
        /// <param name="sEmails"></param>
        public static void AppendEmail(MailAddressCollection collAddr, string sEmails)
        {
            if( CFuncsExtension.IsEmpty(sEmails))
            {
                return;
            }

            try
            {
                string[] sArr;

                if (sEmails.IndexOf(';') > 0)
                {
                    sArr = Regex.Split(sEmails, ";");
                }
                else
                {
                    sArr = Regex.Split(sEmails, ",");
                }



                for (int i = 0; i < sArr.Length; i++)
                {
                    if (sArr[i].Trim() == string.Empty) continue;

                    

                    // CR and LF are removed from each part before it is added; other whitespace is
                    // left for the address parser.
                    collAddr.Add(sArr[i].Replace("\r", "").Replace("\n", ""));
                }
            }
            catch (Exception ex)
            {

                string reason = ex.Message + "=>" + sEmails;


                CLogEx.AppendError(reason);

                // Logs the message with the input string, then rethrows so callers such as
                // CreateMsg stop building the mail.
                throw;
            }

        }


        /// <summary>
        /// Send all email in the mail queue (Outbox)
        /// 
        /// 18.Feb.2012
        /// </summary>
        [Obsolete("12.Jul.2012-dev-call CSendMailThread.SendAllMailInQueue2() proc instead of this proc.")]

        public static string SendMailInOutbox()
        {
            try
            {
                // Selects rows with sent_status_id 0, the Pending value of CMail.MailSendStatus.
                // reply_to is not read, so rebuilt mails have no reply-to addresses.
                string sql = @"
SELECT row_guid, send_to_email, cc_to_email, subject, body_text, attach_file
FROM tb_mail
WHERE sent_status_id=0
";



                CMailCollection mailCollection = new CMailCollection();
                CMail mail;

                // Uses CDb2's parameterless constructor, unlike CMail.SaveNew, which passes a
                // connection string.
                using (CDb2 db = new CDb2())
                {

                    using (DataTable dt = CDbFuncs.GetTable(db.DbConn, sql))
                    {

                        string s;
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            try
                            {
                                mail = new CMail();
                                // Attachments are added first. A missing file makes AttachFile
                                // throw, the row's catch logs it, and that row is left out of the
                                // batch while the other rows still load.
                                s = CFuncs.ToStr(dt.Rows[i]["attach_file"]);
                                if (!CFuncs.IsEmpty(s))
                                {
                                    mail.AttachFile(s);
                                }

                                // Only the first address is taken with To.Add; CC addresses are
                                // appended from cc_to_email.
                                mail.GetMsg().To.Add(CFuncs.ToStr(dt.Rows[i]["send_to_email"]));
                                AppendEmail(mail.GetMsg().CC, CFuncs.ToStr(dt.Rows[i]["cc_to_email"]));
                                mail.GetMsg().Subject = CFuncs.ToStr(dt.Rows[i]["subject"]);
                                mail.GetMsg().Body = CFuncs.ToStr(dt.Rows[i]["body_text"]);
                                mail.MailGuid = CFuncs.ToGuid(dt.Rows[i]["row_guid"]);
                                mailCollection.Add(mail);
                            }
                            catch (Exception ex)
                            {
                                CLogEx.AppendError(ex);
                            }
                        }
                    }
                }








                // Nothing is handed to CSendMailThread when no row loaded. The returned strings
                // are messages for the caller to show.
                if (mailCollection.Count > 0)
                {
                    CSendMailThread mailThread = new CSendMailThread();
                    mailThread.SendMail(mailCollection);

                    return "Sending all emails in the queue. This might take a few minutes and you may close this page.";
                }

                return "No email in the mail queue to be sent.";
            }
            catch (Exception ex)
            {
                // Failures outside the per-row loop, such as a failed query, come back as text
                // rather than as an exception.
                return "Failed to send email in the queue. Exception:\n" + ex.Message;
            }
        }



        /// <summary>
        /// Check whether smtp service has been disabled.
        /// 
        /// 26.Aug.2011
        /// </summary>
        /// <param name="ad"></param>
        /// <returns></returns>
        public static bool IsDisabledSmtpService(CAdapter ad)
        {
            // Reads the smtp_disable_service system property as a string, giving "0" as the
            // fallback argument, and converts it with CFuncsExtension.ToBool.
            bool b = CFuncsExtension.ToBool(Alnovo.Common.Data.CSys_prop.GetPropValue<string>(ad, SMTP_DISABLE_SERVICE, "0"));
            return b;
        }




        /// <summary>
        /// Read from app_vars.  smtp_server, smtp_port, smtp_mail_box_login, smtp_mail_box_password
        /// or from config file.
        /// </summary>
        /// <param name="obSend_mail"></param>
        /// <param name="cn"></param>
        /// <param name="tx"></param>
        public static void ReadSmtpSettings2(CSendMail obSend_mail, DbConnection cn, DbTransaction tx)
        {
            // Same lookup order as ReadSmtpSettings, but here a failure logs a fixed text instead
            // of the exception.
            if (obSend_mail != null)
            {
                try
                {

                    CSendMail o = GetSmtpSettingsFromMemory();
                    if (o != null)
                    {
                        obSend_mail.SmtpServerName = o.SmtpServerName;
                        obSend_mail.SmtpServerPort = o.SmtpServerPort;
                        obSend_mail.Uid = o.Uid;
                        obSend_mail.Pwd = o.Pwd;
                        obSend_mail.EnableSSL = o.EnableSSL;
                    }
                    else
                    {

                        obSend_mail.SmtpServerName = CFuncs.ToStr(ConfigurationManager.AppSettings[SMTP_SERVER]);

                        obSend_mail.SmtpServerPort = CFuncs.ToInt(ConfigurationManager.AppSettings[SMTP_PORT]);

                        obSend_mail.Uid = CFuncs.ToStr(ConfigurationManager.AppSettings[SMTP_MAIL_BOX_LOGIN]);

                        obSend_mail.Pwd = CFuncs.ToStr(ConfigurationManager.AppSettings[SMTP_MAIL_BOX_PASSWORD]);

                        obSend_mail.EnableSSL = CFuncs.ToBool(ConfigurationManager.AppSettings[SMTP_ENABLE_SSL]);

                    }
                }
                catch
                {
                    string reason = string.Format("CMessagingFuncs.ReadSmtpSettings() => The SMTP settings is incomplete.");

                    CLogEx.AppendError(reason);
                }
            }
        }


        /// <summary>
        /// Added rev. 28.Mar.2013
        /// </summary>
        /// <remarks>
        /// i.e.
        /// using (CDb2 db = new CDb2(conn_str))
        /// {
        /// if (CMessagingFuncs.HasReplyToField(new CAdapter(db)))
        /// {
        /// sReplyTo = thisW.fld_reply_to.Text.Trim();
        /// }
        /// }
        /// </remarks>
        private static bool ? _is_reply_to_field_exist = default(bool?);

        /// <summary>
        /// Get whether the reply_to field is existed in the tb_mail.
        /// 
        /// It detects if the field exist.
        /// 
        /// Rev. 29.Mar.2013
        /// </summary>
        /// <param name="ad"></param>
        /// <returns></returns>
        public static bool HasReplyToField(CAdapter ad)
        {
            // The answer is computed on the first call and reused for every later call, whichever
            // adapter is passed. The query's WHERE 1>2 returns no rows but still yields the
            // tb_mail columns, which IsFieldExist inspects. Any failure, such as a missing table,
            // is cached as false.
            if (_is_reply_to_field_exist.HasValue.IsFalse())
            { 
                try
                {
                    string sql = "select * from tb_mail where 1>2";
                    using (DataTable dt = ad.GetTable(sql))
                    {
                        _is_reply_to_field_exist = CDbFuncs.IsFieldExist(dt, "reply_to");
                    }
                }
                catch(Exception)
                {
                    _is_reply_to_field_exist = false;
                }
            }

            return _is_reply_to_field_exist.Value;
        }

    }
}
