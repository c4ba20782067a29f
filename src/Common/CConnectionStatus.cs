/*
 * Watches a data feed with a timer. Each tick, every Interval milliseconds with a default of 200,
 * counts up; ReceivedData resets the count, and reaching Offline_counter ticks, 5 by default or
 * about one second, while the state is UNKNOWN sets OFFLINE and raises the event once.
 * ReceivedData raises ONLINE only when the last reported state was not ONLINE, then sets the
 * current state back to UNKNOWN so that the next silence can be detected. Elapsed runs on a
 * thread-pool thread, so handlers may be called from that thread as well as from the callers of
 * ReceivedData, Start and Stop.
 */
using System;
using System.Timers;

namespace Alnovo.Common
{
    /// <summary>
    /// Tracks the connection status: it is online while data is received
    /// and goes offline when no data arrives within the offline counter of timer ticks.
    /// </summary>
    public class CConnectionStatus
    {
        public enum ConnectionStatusEnum
        {
            UNKNOWN = -1,
            ONLINE = 0,
            OFFLINE = 1
        }

        // Delegate
        public delegate void OnUpdateConnectionStatusHandler(ConnectionStatusEnum iStatus);

        // Fields.
        private System.Timers.Timer _timer = new System.Timers.Timer();
        private object _obState_lock = new object();
        private object _obPrev_state_lock = new object();
        private ConnectionStatusEnum _eState = ConnectionStatusEnum.UNKNOWN;
        private ConnectionStatusEnum _ePrev_state = ConnectionStatusEnum.UNKNOWN;
        private long _lElapsed_counter = 0;
        /// <summary>
        /// This counts timer ticks, not milliseconds; the time to go offline is Offline_counter
        /// multiplied by Interval.
        /// </summary>
        private long _lOffline_counter = 5;

        // Events
        public event OnUpdateConnectionStatusHandler OnUpdateConnectionStatus = null;

        public CConnectionStatus()
        {
            _timer.AutoReset = true;
            _timer.Interval = 200;//200ms

            _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
        }


        public double Interval
        {
            get
            {
                return _timer.Interval;
            }
            set
            {
                _timer.Interval = value;
            }
        }

        public bool Enabled
        {
            get
            {
                return _timer.Enabled;
            }
            set
            {
                _timer.Enabled = value;
            }
        }

        public long Offline_counter
        {
            get
            {
                return _lOffline_counter;
            }
            set
            {
                _lOffline_counter = value;
            }

        }

        /// <summary>
        /// After OFFLINE is set the state is no longer UNKNOWN, so later ticks raise nothing until
        /// ReceivedData resets it; the counter keeps growing meanwhile.
        /// </summary>
        void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _lElapsed_counter++;
            if (_lElapsed_counter >= _lOffline_counter)
            {
                ConnectionStatusEnum cs = this.CurrentState;
                if (cs == ConnectionStatusEnum.UNKNOWN)
                {
                    CurrentState = ConnectionStatusEnum.OFFLINE;
                    this._ePrev_state = ConnectionStatusEnum.OFFLINE;
                    if (OnUpdateConnectionStatus != null)
                        OnUpdateConnectionStatus(ConnectionStatusEnum.OFFLINE); //we only re-call when ConnnectoinStatus is changed
                }
            }
        }

        public void ReceivedData()
        {
            lock (_obState_lock)
            {
                // Example sequence: Start reports UNKNOWN, the first data reports ONLINE, further
                // data reports nothing, five silent ticks report OFFLINE, and the next data
                // reports ONLINE again.
                if (_ePrev_state != ConnectionStatusEnum.ONLINE)
                {
                    _eState = ConnectionStatusEnum.ONLINE;
                    if (OnUpdateConnectionStatus != null)
                        OnUpdateConnectionStatus(ConnectionStatusEnum.ONLINE); //we only re-call when ConnnectoinStatus is changed
                    _ePrev_state = ConnectionStatusEnum.ONLINE;
                    Console.WriteLine("prev state: " + _ePrev_state.ToString());
                }
            }
            ResetDataState();
        }

        /// <summary>
        /// Setting UNKNOWN through the property also zeroes the tick counter.
        /// </summary>
        private void ResetDataState()
        {
            CurrentState = ConnectionStatusEnum.UNKNOWN;
        }



        /// <summary>
        /// Setting ONLINE or UNKNOWN zeroes the tick counter under the lock; setting OFFLINE leaves
        /// the counter as it is.
        /// </summary>
        private ConnectionStatusEnum CurrentState
        {
            get
            {
                ConnectionStatusEnum eState = ConnectionStatusEnum.UNKNOWN;
                lock (_obState_lock)
                {
                    eState = _eState;
                }
                return eState;
            }
            set
            {
                lock (_obState_lock)
                {
                    _eState = value;
                    if (value == ConnectionStatusEnum.ONLINE || value == ConnectionStatusEnum.UNKNOWN)
                        _lElapsed_counter = 0;
                }
            }
        }

        public void Start()
        {
            lock (_obState_lock)
            {
                _ePrev_state = ConnectionStatusEnum.UNKNOWN;
            }
            ResetDataState();
            _timer.Start();
            // Start and Stop always report UNKNOWN. Start clears the state fields, so ONLINE is
            // raised again when data arrives after a restart.
            if (OnUpdateConnectionStatus != null)
                OnUpdateConnectionStatus(ConnectionStatusEnum.UNKNOWN); //we always call init
        }

        /// <summary>
        /// Stopping the timer leaves the state fields as they are; Start clears them.
        /// </summary>
        public void Stop()
        {
            _timer.Stop();
            if (OnUpdateConnectionStatus != null)
                OnUpdateConnectionStatus(ConnectionStatusEnum.UNKNOWN); //we always call init
        }

    }
}
