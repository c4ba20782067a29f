/*
 * Sends mail through SMTP settings loaded by CMessagingFuncs.ReadSmtpSettings and marks each
 * successful send in the database. The instance SendMail and SendMail2 overloads store one mail
 * and guid, or a collection, in fields and then queue DoSendMail or DoSendMail2 on the shared
 * CThreadPool; that callback reads the fields only when it runs. SendMailByThreadPool instead
 * passes one mail as state to the .NET ThreadPool. SendAllMailInQueue2 works through tb_mail one
 * row at a time on its own lazily created CThreadPool. Each row is marked -1 while in progress and
 * then set to sent, to the fail status or to a higher retry count.
 */
using System;
using System.Data;
using System.Net.Mail;
using System.Threading;
using System.Configuration;
using System.Diagnostics;
using Alnovo.Common;
using Alnovo.DB.DataLib;
using Alnovo.Threading;

namespace Alnovo.Messaging
{
  public class CSendMailThread
  {
    /// <summary>
    /// When non-null, the DoSendMail callbacks send this collection and ignore _mail and _guid;
    /// nothing in this class resets it, so an instance that has taken a collection keeps taking the
    /// collection path.
    /// </summary>
    private CMailCollection _mail_coll = null;
    private CMail _mail;
    private Guid _guid;

    /// <summary>
    /// Returns without queuing anything when appSettings has no smtp_server key; DoSendMail still
    /// makes its own SmtpServerName check after reading the settings.
    /// </summary>
    public void SendMail(CMail mail, Guid guid)
    {
      if (ConfigurationManager.AppSettings["smtp_server"] == null) return;

      _mail = mail;
      _guid = guid;

      // The callback reads _mail and _guid when the pool runs it, not at the moment it is queued.
      CThreadPool.GetSharedInstance().Add(new CCallBackItem(new WaitCallback(DoSendMail)));
    }

    /// <summary>
    /// This overload has no appSettings guard, so the SmtpServerName check in DoSendMail is the
    /// only one that applies.
    /// </summary>
    public void SendMail(CMailCollection coll)
    {
      _mail_coll = coll;

      CThreadPool.GetSharedInstance().Add(new CCallBackItem(new WaitCallback(DoSendMail)));
    }

    protected void DoSendMail(object state)
    {
      try
      {
        using (CSendMail sender = new CSendMail())
        {
          CMessagingFuncs.ReadSmtpSettings(sender);
          if (CFuncs.IsEmpty(sender.SmtpServerName))
          {
            CLogEx.AppendError("The 'smtp_server' was not specified in web.config file.");
            return;
          }

          if (_mail_coll == null)
          {
            sender.SendMail(_mail.GetMsg());
            // The status is updated only when SendMail returns; if it throws, the outer catch logs
            // the error and the stored status stays as it was.
            UpdateMailSentStatus(_guid);
          }
          else
          {
            foreach (CMail mail in _mail_coll)
            {
              // A per-mail try means one failing message is logged and the loop moves on to the
              // next; the failed mail keeps its current status.
              try
              {
                sender.SendMail(mail.GetMsg());
                UpdateMailSentStatus(mail.MailGuid);
              }
              catch (Exception ex)
              {
                CLogEx.AppendError(ex);
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        CLogEx.AppendError(ex);
      }
    }

    /// <summary>
    /// Virtual so a subclass can replace how success is recorded; the default passes the guid to
    /// the static updater.
    /// </summary>
    public virtual void UpdateMailSentStatus(Guid guid)
    {
      DoUpdateMailSentStatus(guid);
    }
    protected static void DoUpdateMailSentStatus(Guid guid)
    {
      // Exceptions are logged and swallowed, so a failed status write does not stop the remaining
      // mails in a collection.
      try
      {
        using (CAdapter ad = new CAdapter())
        {
          Alnovo.Messaging.DataV3.CMail.UpdateSentStatus(guid, CMail.CONST_SENT_STATUS.sent);
        }
      }
      catch (Exception ex2)
      {
        CLogEx.AppendError(ex2);
      }
    }

    /// <summary>
    /// A null mail throws ArgumentNullException at once, while errors from queuing are only logged.
    /// </summary>
    public static void SendMailByThreadPool(CMail mail)
    {
      if (mail == null)
        throw new ArgumentNullException();

      try
      {
        ThreadPool.QueueUserWorkItem(
          new WaitCallback(DoSendMailByThreadPool), mail);
      }
      catch (Exception ex)
      {
        CLogEx.AppendError(ex);
      }
    }

    /// <summary>
    /// An empty guid returns before any lookup. An adapter is created and disposed here only when
    /// the caller passes none; a caller's adapter stays open. A lookup that finds nothing queues
    /// nothing.
    /// </summary>
    public static void SendMailByThreadPool(Guid mail_id, CAdapter ad = null)
    {
      if (mail_id.IsEmpty())
        return;

      bool dispose_ad = false;
      if (ad == null)
      {
        ad = new CAdapter();
        dispose_ad = true;
      }

      CMail mail = CMail.GetEmail(ad, mail_id);
      if (mail.IsNotNull())
      {
        SendMailByThreadPool(mail);
      }

      if (dispose_ad)
      {
        ad.Dispose();
        ad = null;
      }
    }

    /// <summary>
    /// Forces an HTML body and passes the mail's IsAutoBccToMyself flag to the sender. A missing
    /// SMTP server is logged as a warning here, where DoSendMail logs an error.
    /// </summary>
    protected static void DoSendMailByThreadPool(object state)
    {
      try
      {
        CMail mail = state as CMail;
        using (CSendMail sender = new CSendMail())
        {
          CMessagingFuncs.ReadSmtpSettings(sender);
          if (CFuncs.IsEmpty(sender.SmtpServerName))
          {
            CLogEx.AppendWarning("The 'smtp_server' was not specified in web.config file.");
            return;
          }

          mail.GetMsg().IsBodyHtml = true;
          sender.SendMail(mail.GetMsg(), mail.IsAutoBccToMyself());
          DoUpdateMailSentStatus2(mail.MailGuid);
        }
      }
      catch (Exception ex)
      {
        CLogEx.AppendError(ex);
      }
    }

    /// <summary>
    /// Runs the queue on the mail pool rather than on the caller's thread.
    /// </summary>
    public static void SendAllMailInQueue2()
    {
      SendAllMailInQueue2(true);
    }

    static readonly object _mail_thread_pool_lock_obj = new object();
    static CThreadPool _mail_thread_pool = null;
    /// <summary>
    /// The lock makes sure concurrent first callers share a single pool instance.
    /// </summary>
    private static CThreadPool GetThreadPool()
    {
      lock (_mail_thread_pool_lock_obj)
      {
        if (_mail_thread_pool == null)
        {
          _mail_thread_pool = new CThreadPool("Alnovo Email Thread Pool", 1);
        }
      }

      return _mail_thread_pool;
    }

    /// <summary>
    /// With false, the whole queue is processed synchronously on the calling thread.
    /// </summary>
    public static void SendAllMailInQueue2(bool run_in_new_thread)
    {
      if (run_in_new_thread)
      {
        CThreadPool p = GetThreadPool();
        if (p == null)
        {
          DoSendAllMailInQueue2(null);
          return;
        }

        p.Add(new CCallBackItem(new WaitCallback(DoSendAllMailInQueue2)));
      }
      else
      {
        DoSendAllMailInQueue2(null);
      }
    }

    /// <summary>
    /// Processing stops early if the disable_send_mail config value is true, and again later if the
    /// database reports the SMTP service as disabled.
    /// </summary>
    private static void DoSendAllMailInQueue2(object state)
    {
      bool disable_send_mail = CFuncs.ReadConfig("disable_send_mail").ToBool();
      if (disable_send_mail)
      {
        Debug.WriteLine(string.Format("{0}-disable_send_mail=true, skip..",
          DateTime.Now.ToString("d/MMM/yy @ HH:mm:ss.fff")));
        return;
      }

      // step records the last stage reached so the catch can log where a failure happened; count
      // feeds the audit line written in finally.
      string step = "start";
      int count = 0;
      long row_id = 0;
      int retried_send = 0;  
      string xtra_sql = string.Empty;
      CLogEx.AppendAuditLog("Start SendAllMailInQueue2()..");

      try
      {
        CMail mail;
        bool error_flag;
        // max_send is both the status ceiling in the query and the retry limit checked against
        // each row.
        int max_send = 5;
        // Cursor for the run: each query asks only for row_id above the last row taken, so a row
        // is picked at most once per run and a failed row can be retried only in a later run.
        long 
          last_row_id = 0;
        // The literal {{0}} is replaced with the optional select column before FormatString fills
        // {0} and {1}. For example, with last_row_id 120 and max_send 5 the filter becomes row_id
        // > 120 and sent_status_id below 5, excluding statuses -1 and 1.
        string 
          sql, 
          attach_file,
          sql_template =
@"
SELECT 
    top 1 row_id, row_guid, send_to_email, cc_to_email, subject, body_text, attach_file, sent_status_id
    {{0}}

FROM tb_mail

WHERE 
    row_id > {0}
    AND sent_status_id NOT IN (-1, 1)
    AND sent_status_id < {1}

ORDER BY
    created_on
";  // Database not supporting OFFSET FETCH NEXT

          // Created outside a using block and disposed in the finally below, which also covers the
          // early returns.
          CSendMail sender = new CSendMail();
          try
          {
            CMessagingFuncs.ReadSmtpSettings(sender);
            if (sender == null || CFuncs.IsEmpty(sender.SmtpServerName))
            {
              CLogEx.AppendError("The 'smtp_server' was not specified in web.config file.");
              return;
            }

            var rnd = new Random(DateTime.Now.Second);

            using (CAdapter ad = new CAdapter())
            {
              disable_send_mail = CMessagingFuncs.IsDisabledSmtpService(ad);
              if (disable_send_mail)
              {
                CLogEx.AppendWarning(@"The Smtp service has been disabled (prop_name=smtp_disable_service)");
                return;
              }

              bool has_reply_to_field = false;
              if (CMessagingFuncs.HasReplyToField(ad))
              {
                xtra_sql = ",reply_to";
                has_reply_to_field = true;
              }

              // Adds ",reply_to" to the select list only when the table has that column; otherwise
              // the placeholder is removed.
              sql_template = sql_template.Replace("{{0}}", xtra_sql);

              while (true)
              {
                // Uses the first three characters of a random integer as milliseconds. For
                // example, 1843920571 gives "184", a 184 ms pause, and a short value such as 57
                // gives 57 ms, so each pause is under one second.
                var s_delay = rnd.Next().ToStr().Left(3);
                Thread.Sleep(s_delay.ToInt());

                step = "loading records..";

                sql = sql_template.FormatString(last_row_id, max_send);
                using (DataTable tb = ad.GetTable(sql))
                {
                  if (tb == null)
                  {
                    step = "tb var is NULL. Abort.";
                    return;
                  }
                  // No more qualifying rows ends the loop normally, and the adapter is then
                  // disposed.
                  if (tb.Rows.Count == 0)
                  {
                    step = "No more email";
                    break;
                  }

                  step = "loaded records: " + tb.Rows.Count;

                  error_flag = false;
                  last_row_id = tb.Rows[0]["row_id"].ToLong();
                  retried_send = tb.Rows[0]["sent_status_id"].ToInt();
                  // Reaching the limit ends the whole run, not just this row.
                  if (retried_send >= max_send)
                    return;

                  // The row is marked -1 before sending, so the query, which excludes -1, does not
                  // select it again while it is in progress.
                  sql = "update tb_mail set sent_status_id = {1} where row_id = {0}".FormatString(last_row_id, -1/*processing*/);
                  ad.ExecSql(sql);

                  step = "loading row_id=" + last_row_id + ",subject:" + tb.Rows[0]["subject"].ToStr();

                  mail = new CMail();
                  if (mail == null)
                  {
                    step += ", failed to create new instance of CMail object";
                    throw new Exception("send mail failed.");
                  }
                  step += ", created mail object";

                  #region getting attachment

                  // attach_file holds semicolon-separated paths; each is recorded on the CMail and
                  // attached to the MailMessage.
                  attach_file = tb.Rows[0]["attach_file"].ToStr();
                  if (!attach_file.IsEmpty())
                  {
                    step += ",attaching file..";

                    string[] attachment = attach_file.Split(';');
                    error_flag = false;
                    foreach (string s_file in attachment)
                    {
                      try
                      {
                        step += s_file + ",";
                        mail.Attachments.Add(s_file);

                        System.Net.Mail.Attachment data = new System.Net.Mail.Attachment(s_file);
                        mail.GetMsg().Attachments.Add(data);
                      }
                      catch (Exception ex)
                      {
                        CLogEx.AppendError("Failed to attach file to mail: {0}, file='{1}', Exception:\n{2}".FormatString(tb.Rows[0]["row_guid"].ToGuid(), s_file, ex.Message));
                        // The first failing file stops attaching and skips the send. The row is
                        // not updated again and stays at -1, which the query never selects.
                        error_flag = true;
                        break;
                      }
                    }
                  }

                  #endregion

                  if (!error_flag)
                  {
                    CMessagingFuncs.AppendEmail(mail.GetMsg().To, tb.Rows[0]["send_to_email"].ToStr());
                    CMessagingFuncs.AppendEmail(mail.GetMsg().CC, tb.Rows[0]["cc_to_email"].ToStr());
                    mail.GetMsg().Subject = tb.Rows[0]["subject"].ToStr();
                    mail.GetMsg().Body = tb.Rows[0]["body_text"].ToStr();
                    mail.GetMsg().IsBodyHtml = true;
                    mail.MailGuid = tb.Rows[0]["row_guid"].ToGuid();

                    if (has_reply_to_field)
                    {
                      // The reply-to value is optional, and any error while adding it is ignored
                      // so it cannot stop the send.
                      string email2 = tb.Rows[0]["reply_to"].ToStr();
                      if (email2.IsNotEmpty())
                      {
                        try
                        {
                          CMessagingFuncs.AppendEmail(mail.GetMsg().ReplyToList, email2);
                        }
                        catch (Exception) { }
                      }
                    }

                    #region send mail/update sent status

                    try
                    {
                      if (!disable_send_mail)
                      {
                        sender.SendMail(mail.GetMsg());
                      }
                      // count only includes rows that reached this point without an exception from
                      // SendMail.
                      ++count;
                      sql = "update tb_mail set sent_status_id = {1}, sent_on={2} where row_id = {0}".FormatString(last_row_id, CMail.CONST_SENT_STATUS.sent, DateTime.Now.ToSql(true));
                      ad.ExecSql(sql); // set to send
                    }
                    catch
                    {
                      // A first failure (status 0) records the fail status; a later failure raises
                      // the stored count by one. For example, status 3 becomes 4, and a failure at
                      // 4 gives 5, which the below-max_send filter excludes from later runs.
                      if (retried_send == 0)
                        sql = "update tb_mail set sent_status_id = {1}, sent_on={2} where row_id = {0}".FormatString(last_row_id, CMail.CONST_SENT_STATUS.fail, DateTime.Now.ToSql(true));
                      else
                        sql = "update tb_mail set sent_status_id = {1}, sent_on={2} where row_id = {0}".FormatString(last_row_id, retried_send + 1, DateTime.Now.ToSql(true));
                      ad.ExecSql(sql); // set to set to fail, or retry
                    }

                    #endregion
                  }
                }
              } // end while(true)
            }
          }
          finally
          {
            if (sender != null)
              sender.Dispose();
          }          
      }
      catch (Exception ex)
      {
        // step shows how far processing got for the row that failed.
        CLogEx.AppendError("Failed to send email in the queue at step: '" + step + "', Exception:\n" + ex.Message);
      }
      finally
      {
        step = "found mail: " + count.ToStr();
        CLogEx.AppendAuditLog("Exiting SendAllMailInQueue2(). Step:" + step);
      }
    }

    /// <summary>
    /// The SendMail2 overloads follow the same pattern as SendMail but queue DoSendMail2, which
    /// records status through UpdateMailSentStatus2.
    /// </summary>
    public void SendMail2(CMail mail)
    {
      SendMail2(mail, mail.MailGuid);
    }

    /// <summary>
    /// Uses the caller's adapter for the lookup; when no mail is found, nothing is queued.
    /// </summary>
    public void SendMail2(CAdapter ad, Guid mail_id)
    {
      CMail mail = CMail.GetEmail(ad, mail_id);
      if (mail.IsNotNull())
      {
        SendMail2(mail, mail.MailGuid);
      }
    }

    public void SendMail2(CMail mail, Guid guid)
    {
      if (ConfigurationManager.AppSettings["smtp_server"] == null) return;

      _mail = mail;
      _guid = guid;

      CThreadPool.GetSharedInstance().Add(new CCallBackItem(new WaitCallback(DoSendMail2)));
    }

    /// <summary>
    /// As with SendMail(CMailCollection), there is no appSettings guard before queuing.
    /// </summary>
    public void SendMail2(CMailCollection coll)
    {
      _mail_coll = coll;

      CThreadPool.GetSharedInstance().Add(new CCallBackItem(new WaitCallback(DoSendMail2)));
    }

    protected void DoSendMail2(object state)
    {
      try
      {
        using (CSendMail sender = new CSendMail())
        {
          CMessagingFuncs.ReadSmtpSettings(sender);
          if (CFuncs.IsEmpty(sender.SmtpServerName))
          {
            CLogEx.AppendWarning("The 'smtp_server' was not specified in web.config file.");
            return;
          }

          if (_mail_coll == null)
          {
            sender.SendMail(_mail.GetMsg());
            UpdateMailSentStatus2(_guid);
          }
          else
          {
            foreach (CMail mail in _mail_coll)
            {
              try
              {
                sender.SendMail(mail.GetMsg());
                UpdateMailSentStatus2(mail.MailGuid);
              }
              catch (Exception ex)
              {
                CLogEx.AppendError(ex);
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        CLogEx.AppendError(ex);
      }
    }

    public virtual void UpdateMailSentStatus2(Guid guid)
    {
      DoUpdateMailSentStatus2(guid);
    }
    /// <summary>
    /// Public and static, so the ThreadPool path in DoSendMailByThreadPool can record status
    /// without an instance.
    /// </summary>
    public static void DoUpdateMailSentStatus2(Guid guid)
    {
      try
      {
        using (CAdapter ad = new CAdapter())
        {
          Alnovo.Messaging.DataV3.CMail.UpdateSentStatus(guid, CMail.CONST_SENT_STATUS.sent);
        }
      }
      catch (Exception ex2)
      {
        CLogEx.AppendError(ex2);
      }
    }
  }
}
