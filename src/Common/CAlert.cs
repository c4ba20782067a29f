/*
 * Carries the eight text parts of one alert as a plain mutable bag: recipients, copy and
 * blind-copy lists, subject, message, follow-up action, responsible party and attachment. Each
 * part is read and written through a matching property, with no checks or formatting.
 */
namespace Alnovo.Common
{
    public class CAlert
    {
        /// <summary>
        /// Fields are protected, so subclasses can set them directly without going through the
        /// properties.
        /// </summary>
        protected string _s_send_to;
        protected string _s_cc;
        protected string _s_bcc;
        protected string _s_subject;
        protected string _s_alert_msg;
        protected string _s_followup_axn;
        protected string _s_responsible_by;
        protected string _s_attachment;

        /// <summary>
        /// Starts every field as an empty string, so a default-built alert's properties return
        /// empty text rather than null until a caller assigns something else.
        /// </summary>
        public CAlert()
        {
            //default setting
            _s_responsible_by = string.Empty;
            _s_send_to = string.Empty;
            _s_cc = string.Empty;
            _s_bcc = string.Empty;
            _s_subject = string.Empty;
            _s_alert_msg = string.Empty;
            _s_followup_axn = string.Empty;
            _s_attachment = string.Empty;
        }

        /// <summary>
        /// Stores each argument unchanged, nulls included. Callers must match the parameter order
        /// (recipients first, responsible party seventh, attachment last), not the order of the
        /// assignments below.
        /// </summary>
        public CAlert(string sSend_To, string sCC, string sBCC, string sSubject, string sAlert_msg, string sFollowup_axn, string sResponsible_By, string sAttachment)
        {
            _s_responsible_by = sResponsible_By;
            _s_send_to = sSend_To;
            _s_cc = sCC;
            _s_bcc = sBCC;
            _s_subject = sSubject;
            _s_alert_msg = sAlert_msg;
            _s_followup_axn = sFollowup_axn;
            _s_attachment = sAttachment;
        }

        public string Responsible_By
        {
            get { return _s_responsible_by; }
            set { _s_responsible_by = value; }
        }

        public string Send_To
        {
            get { return _s_send_to; }
            set { _s_send_to = value; }
        }

        public string CC
        {
            get { return _s_cc; }
            set { _s_cc = value; }
        }

        public string BCC
        {
            get { return _s_bcc; }
            set { _s_bcc = value; }
        }

        public string Subject
        {
            get { return _s_subject; }
            set { _s_subject = value; }
        }

        public string Alert_msg
        {
            get { return _s_alert_msg; }
            set { _s_alert_msg = value; }
        }

        public string Followup_axn
        {
            get { return _s_followup_axn; }
            set { _s_followup_axn = value; }
        }

        public string Attachment
        {
            get { return _s_attachment; }
            set { _s_attachment = value; }
        }
    }
}
