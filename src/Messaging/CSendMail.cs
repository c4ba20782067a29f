/*
 * Sends HTML email over SMTP, either one message at a time with a fresh client per call, or
 * through a shared client that the MailMessage overloads open on demand and that Close or Dispose
 * release. Server, port, user id, password and the SSL flag are stored through properties and read
 * only when a client is built, so they must be set before Open or the first send. A
 * CMailCollection can be sent on the calling thread or on a background thread. Each item not
 * already marked Sent is sent and then marked Sent or Failed, and IsBusy goes false when the pass
 * ends. Send failures are logged with the sender and the first recipient, then rethrown.
 */
using System;
using System.Net.Mail;
using Alnovo.Common;
using System.Threading;
using System.Net;

namespace Alnovo.Messaging
{
    public class CSendMail : IDisposable
    {
        /// <summary>
        /// Defaults to port 25 and empty strings, so the four-string SendMail throws until
        /// SmtpServerName is set.
        /// </summary>
        public CSendMail()
        {
            _smtp_server_name = string.Empty;
            _smtp_server_port = 25;
            _uid = string.Empty;
            _pwd = string.Empty;
        }

        ~CSendMail()
        {
            if (_smtp_client != null)
                _smtp_client = null;
            if (_msg_coll != null)
                _msg_coll = null;
        }

        #region public property
        public string SmtpServerName
        {
            get { return _smtp_server_name; }
            set { _smtp_server_name = value; }
        }

        public int SmtpServerPort
        {
            get { return _smtp_server_port; }
            set { _smtp_server_port = value; }
        }

        public string Uid
        {
            get { return _uid; }
            set { _uid = value; }
        }

        public string Pwd
        {
            get { return _pwd; }
            set { _pwd = value; }
        }

        /// <summary>
        /// 是否啟用 SSL 加密連線。
        /// </summary>
        public bool EnableSSL
        {
            get { return _bEnable_ssl; }
            set { _bEnable_ssl = value; }
        }
        #endregion

        #region SendMail
        /// <summary>
        /// Builds its own SmtpClient on every call and never touches the shared one. Credentials
        /// and EnableSSL apply only when Uid is non-empty; otherwise default credentials are used
        /// and EnableSSL is not applied.
        /// </summary>
        public void SendMail(string from, string to, string subject, string body)
        {
            if (_smtp_server_name == string.Empty)
                throw new Exception("Please set the SmtpServer property.");
            SmtpClient client = new SmtpClient(_smtp_server_name, _smtp_server_port);
            if (_uid != string.Empty)
            {
                client.UseDefaultCredentials = false;
                client.Credentials = new NetworkCredential(_uid, _pwd);
                client.EnableSsl = _bEnable_ssl;
            }
            else
            {
                client.UseDefaultCredentials = true;
            }
            client.DeliveryMethod = SmtpDeliveryMethod.Network;

            MailMessage msg = new MailMessage(from, to, subject, body);
            // The body is always sent as HTML, and unlike the MailMessage overload, line breaks
            // are not converted here.
            msg.IsBodyHtml = true;
            try
            {
                client.Send(msg);
            }
            catch (Exception ex)
            {
                // The parts are joined with no separator between them, so a sender a@x and
                // recipient b@y log as "From='a@x'To='b@y', error: ...".
                string s = string.Empty;
                if (CFuncs.IsEmpty(from))
                {
                    s += "'From' is empty";
                }
                else
                {
                    s += string.Format("From='{0}'", from);
                }
                if (CFuncs.IsEmpty(to))
                {
                    s += "'To' is empty";
                }
                else
                {
                    s += string.Format("To='{0}'", to);
                }
                s += string.Format(", error: {0}", ex.Message);
                CLogEx.AppendError(s);
                // A bare throw rethrows the original exception with its stack after logging.
                throw;
            }
        }

        /// <summary>
        /// If auto bcc to myself
        /// </summary>
        /// <param name="msg"></param>
        public void SendMail(MailMessage msg)
        {
            SendMail(msg, true);
        }

        /// <summary>
        /// A true flag is further gated by the static BccToMyself, so the sender is copied only
        /// when both are true; passing false skips the configuration read.
        /// </summary>
        public void SendMail(MailMessage msg, bool auto_bcc_to_myself)
        {
            if (auto_bcc_to_myself)
            {
                auto_bcc_to_myself = BccToMyself;
            }

            // Opens the shared client lazily with the current settings; property changes made
            // later take effect only after Close, when the next send opens a new client.
            if (_smtp_client == null)
                Open();
            msg.IsBodyHtml = true;
            // A message with no sender gets Uid as its sender; with an empty Uid, the MailAddress
            // constructor throws before anything is sent.
            if (msg.From == null)
                msg.From = new MailAddress(_uid);
            if (auto_bcc_to_myself)
            {
                bool found = false;
                // Matches on the exact address string, so sending the same message again never
                // adds the sender to Bcc a second time.
                foreach (MailAddress adr in msg.Bcc)
                {
                    if (adr.Address == msg.From.Address)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    msg.Bcc.Add(new MailAddress(msg.From.Address));
                }
            }
            // Because IsBodyHtml was just set, this branch is taken for every message, and
            // conversion depends only on CFuncs.Html_should_convert_CrlfToBR.
            if (msg.IsBodyHtml)
            {
                if (CFuncs.Html_should_convert_CrlfToBR())
                {
                    // The body is rewritten on the message itself, so sending the same MailMessage
                    // again converts text that was already converted.
                    msg.Body = CFuncs.Html_CrlfToBR(msg.Body);
                }
            }
            try
            {
                _smtp_client.Send(msg);
            }
            catch (Exception ex)
            {
                string s = string.Empty;
                string from = msg.From.ToString();
                if (CFuncs.IsEmpty(from))
                {
                    s += "'From' is empty";
                }
                else
                {
                    s += string.Format("From='{0}'", from);
                }
                string to = string.Empty;
                if (msg.To.Count > 0)
                {
                    // Only the first To recipient is logged; Cc and Bcc are not.
                    to = msg.To[0].ToString();
                }
                if (CFuncs.IsEmpty(to))
                {
                    s += "'To' is empty";
                }
                else
                {
                    s += string.Format("To='{0}'", to);
                }
                s += string.Format(", error: {0}", ex.Message);
                CLogEx.AppendError(s);
                throw;
            }
        }

        /// <summary>
        /// Stores the collection in the same field that the background thread reads, then sends it
        /// synchronously on the caller's thread.
        /// </summary>
        public void SendMail(CMailCollection msg_coll)
        {
            _msg_coll = msg_coll;
            SendMail();
        }      
        /// <summary>
        /// Each item goes through SendMail(MailMessage), so the shared client and the bcc rule
        /// apply. Sent items are skipped, so calling again retries only Failed and unsent ones. A
        /// failing item is marked Failed and the loop continues; an error from the collection
        /// itself is logged rather than thrown.
        /// </summary>
        public void SendMail()
        {
            try
            {
                foreach (CMail msg in _msg_coll)
                {
                    if (msg.SendStatus != CMail.MailSendStatus.Sent)
                    {
                        try
                        {
                            SendMail(msg.GetMsg());
                            msg.SendStatus = CMail.MailSendStatus.Sent;
                        }
                        catch (Exception)
                        {
                            msg.SendStatus = CMail.MailSendStatus.Failed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CLogEx.AppendError(ex);
            }
            // Clears the flag set by StartSendMailThread, so callers polling IsBusy can see that
            // the pass has ended.
            _is_busy = false;
        }

        public bool IsBusy
        {
            get { lock (this) { return _is_busy; } }
            set { lock (this) { _is_busy = value; } }
        }

        /// <summary>
        /// Copies the current settings into a new shared client. Unlike the four-string SendMail,
        /// it does not check that a server name is set.
        /// </summary>
        public void Open()
        {
            _smtp_client = new SmtpClient();
            _smtp_client.Host = _smtp_server_name;
            _smtp_client.Port = _smtp_server_port;
            if (_uid != string.Empty)
            {
                _smtp_client.UseDefaultCredentials = false;
                _smtp_client.Credentials = new NetworkCredential(_uid, _pwd);
                _smtp_client.EnableSsl = _bEnable_ssl;
            }
            else
            {
                _smtp_client.UseDefaultCredentials = true;
            }
        }

        /// <summary>
        /// Disposes the client and nulls it, so IsOpen reports false and the next MailMessage send
        /// reopens it.
        /// </summary>
        public void Close()
        {
            if (_smtp_client != null)
            {
                ((IDisposable)_smtp_client).Dispose();
                _smtp_client = null;
            }
        }

        /// <summary>
        /// The busy flag is set before the thread starts, so IsBusy reads true from the moment this
        /// returns until SendMail() finishes.
        /// </summary>
        public void StartSendMailThread(CMailCollection msg_coll)
        {
            _msg_coll = msg_coll;

            // Start thread for sending email 
            _thread = new Thread(new ThreadStart(SendMail));
            _is_busy = true;
            _thread.Start();
            _thread.Name = "Send email";
        }

        /// <summary>
        /// Does nothing if no thread was started or it has already finished; any exception from
        /// Abort is swallowed.
        /// </summary>
        public void StopSendMailThread()
        {
            if (_thread == null)
                return;
            if (_thread.IsAlive)
            {
                try
                {
                    _thread.Abort();
                }
                catch (Exception)
                { }
            }
        }

        public bool IsOpen()
        {
            return _smtp_client != null;
        }

        public void Dispose()
        {
            Close();
        }
        #endregion

        #region private members
        protected string _smtp_server_name = null;
        protected int _smtp_server_port;
        protected string _uid = null;
        protected string _pwd = null;
        protected SmtpClient _smtp_client = null;
        protected Thread _thread = null;
        protected CMailCollection _msg_coll = null;
        protected bool _is_busy = false;
        protected bool _bEnable_ssl = false;
        /// <summary>
        /// Static and shared by every instance; it stays null until BccToMyself is first read or
        /// set.
        /// </summary>
        private static bool? _bcc_to_myself;

        #endregion

        /// <summary>
        /// The first read loads the configuration key, falling back to "1" when the key is empty or
        /// the read throws, and caches the result. Later configuration changes are seen only if the
        /// setter is used, which changes the value for all instances.
        /// </summary>
        public static bool BccToMyself
        {
            get
            {
                if (CFuncsExtension.IsFalse(_bcc_to_myself.HasValue))
                {
                    string s = string.Empty;
                    try
                    {
                        s = CFuncs.ReadConfig("Alnovo.Messaging.CSendMail.BccToMyself");
                    }
                    catch { }
                    if (CFuncsExtension.IsEmpty(s))
                    {
                        s = "1";
                    }
                    _bcc_to_myself = CFuncsExtension.ToBool(s);
                }
                return _bcc_to_myself.Value;
            }
            set
            {
                _bcc_to_myself = value;
            }
        }
    }
}
