namespace Alnovo.Messaging
{
    /// <summary>
    /// Retry mechanism:
    /// By default, any failed email sending will be retried for 3 times.
    /// 
    /// 28.feb.2012
    /// </summary>
    public class CMailSentStatus
    {
        public const int SENDING = -1;

        //Initial state
        public const int PENDING = 0;

        public const int SENT = 1;
        public const int SEND_FAILED = 2;

        //The program has retry 3 sendign attempts; it will not retry in the next session.
        public const int SEND_FAILED_STOP_RETRY = 5;

        private int _iCurrent_status_id = 0;


        public CMailSentStatus()
        {
        }

        /// <summary>
        /// Added 5.feb.2012
        /// </summary>
        /// <param name="status_id"></param>
        public CMailSentStatus(int status_id)
        {
            _iCurrent_status_id = status_id;
        }


        /// <summary>
        /// Return how many retries has been attempted.  0 if not retry has been attempted.
        /// 
        /// Return -1: if this has never been sent.
        /// 
        /// Added 5.feb.2012
        /// </summary>
        public int NoOfRetry
        {
            // Status minus one: PENDING gives -1, SENT gives 0, SEND_FAILED gives 1, and
            // SEND_FAILED_STOP_RETRY gives 4. SENDING gives -2.
            get { return _iCurrent_status_id - 1; }
        }

        public int CurrentStatus
        {
            get { return _iCurrent_status_id; }
        }
    }
}
