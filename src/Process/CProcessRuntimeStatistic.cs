using System;
using System.Linq;
using System.Text;
using Alnovo.Threading;


namespace Alnovo.Process
{
    //-----------------5----------
    //runtime process statistics
    public class CProcessRuntimeStatistic : IDisposable
    {
        //property storage
        private DateTime                    _start_time      = DateTime.Now;
        private CProcessRuntimeStatisticQueue _stat_history   = new CProcessRuntimeStatisticQueue();
        private CSyncVariable<long>         _total_item_processed = new CSyncVariable<long>();
        private CSyncVariable<ulong>        _total_item_processed_ms = new CSyncVariable<ulong>();
        private CSyncVariable<ulong>        _longest_item_processed_ms = new CSyncVariable<ulong>();
        private CSyncVariable<DateTime>     _last_processed_time  = new CSyncVariable<DateTime>();
        private volatile bool               _track_process_duration = true;
        private volatile bool               _track_process_status   = true;
        //--------

        /// <summary>
        /// Constructor
        /// </summary>
        public CProcessRuntimeStatistic()
        {
            _start_time = DateTime.Now;
        }
        
        /// <summary>
        /// Each when a process start, add a new history
        /// </summary>
        public CProcessRuntimeStatisticItem NewProcessStart()
        {
            return NewProcessStart(true);
        }

        /// <summary>
        /// Each when a process start, add a new history
        /// </summary>
        /// <param name="increase_item_process_counter">Also increase the statistic number of total process items</param>
        public CProcessRuntimeStatisticItem NewProcessStart(bool increase_item_process_counter)
        {
            // The history queue drops its oldest entries past its limit, but the totals still
            // count every run.
            CProcessRuntimeStatisticItem item = _stat_history.Add();
            // Last process time is the start of the most recent run, not its end.
            _last_processed_time.SetValue(item.process_start);
            if (increase_item_process_counter)
            {
                IncreaseItemProcess();
            }
            return item;
        }

        /// <summary>
        /// Set the status of a process when it is completed.
        /// </summary>
        /// <param name="id">Runtime process ID (item)</param>
        /// <param name="status">Status</param>
        /// <returns>The statistic item</returns>
        public CProcessRuntimeStatisticItem ProcessCompleted(Guid id, CProcessRuntimeStatisticItem.StatusEnum status)
        {
            // Returns null when the id has already dropped out of history, in which case no totals
            // are changed.
            CProcessRuntimeStatisticItem item = _stat_history.SetProcessDuration(id);
            if (item != null)
            {
                //update the accumulative process time (ms)
                _total_item_processed_ms.RunProcess(() =>
                {
                    try
                    {
                        ulong lProcessedTimeMs = _total_item_processed_ms.GetValue();
                        // Example: a total of 1500 ms plus a 250 ms run gives 1750 ms.
                        lProcessedTimeMs += item.process_duration_ms;
                        _total_item_processed_ms.SetValue(lProcessedTimeMs);
                    }
                    catch
                    {
                        _total_item_processed_ms.SetValue(item.process_duration_ms);
                    }
                });
                // The status is set after the duration, so a reader can briefly see a duration
                // with the old status.
                item.Status = status;

                //update the longest process time (ms)
                if (_longest_item_processed_ms.GetValue() < item.process_duration_ms)
                    _longest_item_processed_ms.SetValue(item.process_duration_ms);
            }

            return item;
        }

        /// <summary>
        /// Increase the total item process statistic
        /// </summary>
        private void IncreaseItemProcess()
        {
            _total_item_processed.RunProcess(() =>
            {
                try
                {
                    long lVal = _total_item_processed.GetValue();
                    lVal++;
                    _total_item_processed.SetValue(lVal);
                }
                catch
                {
                    _total_item_processed.SetValue(1);
                }
            });
        }

        /// <summary>
        /// Stores the total items processed.
        /// </summary>
        public long TotalItemProcessed
        {
            get { return _total_item_processed.GetValue(); }
        }

        /// <summary>
        /// Stores the total processed time (per items).
        /// </summary>
        public ulong TotalItemProcessedTimeMs
        {
            get { return _total_item_processed_ms.GetValue(); }
        }

        /// <summary>
        /// Get the average process time (ms) per item
        /// </summary>
        public double AverageProcessTimePerItemMs
        {
            get
            {
                // Only runs counted at start are divided by, while the time total only includes
                // completed runs, so runs still going lower the average.
                long items = this.TotalItemProcessed;
                double ms = this.TotalItemProcessedTimeMs;
                double avgrt;//average runtime
                // Example: 1750 ms over 7 items gives 250.000; with no items the average is 0.
                if (items > 0)
                    avgrt = ms / items;
                else
                    avgrt = 0;

                return avgrt;
            }
        }

        /// <summary>
        /// Stores the start datetime of the process
        /// </summary>
        public DateTime StartTime
        {
            get { return _start_time; }
        }

        /// <summary>
        /// Stores the last date/time of the process.
        /// </summary>
        public DateTime LastProcessTime
        {
            get { return _last_processed_time.GetValue(); }
        }


        /// <summary>
        /// Get the last N number of run time items
        /// </summary>
        /// <returns></returns>
        public CProcessRuntimeStatisticItem[] GetHistory()
        {
            CProcessRuntimeStatisticItem[] items = _stat_history.GetHistory();
            return items;
        }

        /// <summary>
        /// Resources clean up
        /// </summary>
        public void Dispose()
        {
            // After this the sync fields are null and later calls on the counters throw.
            this._stat_history.Dispose();
            this._last_processed_time = null;
            this._total_item_processed = null;
            this._total_item_processed_ms = null;
        }

        /// <summary>
        /// Clear all the statistics
        /// </summary>
        public virtual void Clear()
        {
            // Start time and history are kept; only the totals and last time are reset.
            _total_item_processed.SetValue(0);
            _total_item_processed_ms.SetValue(0);
            _longest_item_processed_ms.SetValue(0);
            _last_processed_time.SetValue(DateTime.MinValue);
        }

        /// <summary>
        /// Hook for derived classes to add lines after the duration section and before the history.
        /// </summary>
        protected virtual void OnDumpStatistics(StringBuilder sb)
        {

        }

        /// <summary>
        /// Dump the statistics into a readable format.
        /// </summary>
        /// <returns></returns>
        public virtual string DumpStatistics()
        {
            try
            {
                StringBuilder sb = new StringBuilder(1000);
                sb.AppendFormat("Dump on: {0}\n", Alnovo.Common.CFuncs.FmtDateTimeWithMs(DateTime.Now));
                sb.AppendFormat("Process start time: {0}\n",Alnovo.Common.CFuncs.FmtDateTimeWithMs(this.StartTime));

                TimeSpan lt = TimeSpan.FromMilliseconds(this.LiveTime);
                sb.AppendFormat("Process live time: {0}\n", Alnovo.Common.CFuncs.FmtTimeSpan(lt));
                sb.AppendFormat("Last process on: {0}\n", Alnovo.Common.CFuncs.FmtDateTimeWithMs(this.LastProcessTime));


                long items;
                //Total processed
                items = TotalItemProcessed;
                // With the "#,#" format a zero count prints as an empty string.
                sb.AppendFormat("Total items processed: {0}\n", items.ToString("#,#"));


                if (_track_process_duration)
                {
                    //process time per item
                    sb.AppendFormat("Total processed time (ms) per item: {0}\n", TotalItemProcessedTimeMs.ToString("#,#"));

                    //Average process time (ms) per item
                    double avgms = this.AverageProcessTimePerItemMs;
                    sb.AppendFormat("Average processed time (ms) per item: {0}\n", avgms.ToString("#,#0.000"));
                    

                    //longest process time
                    ulong longest_process_time_ms = _longest_item_processed_ms.GetValue();
                    sb.AppendFormat("Longest processed time (ms): {0}\n", longest_process_time_ms.ToString("#,#0.000"));
                }

                // Derived output goes between the totals and the history.
                OnDumpStatistics(sb);


                //History
                CProcessRuntimeStatisticItem[] past_items = this.GetHistory();
                if (!Alnovo.Common.CFuncs.IsEmpty(past_items))
                {
                    sb.AppendFormat("\nLast {0} items in the history:\n", past_items.Length);
                    items = 1;
                    foreach (CProcessRuntimeStatisticItem item in past_items)
                    {
                        sb.AppendFormat("{0}. ", items).Append(item.Dump(this._track_process_duration, this._track_process_status)).Append("\n");
                        items++;
                    }
                }
                else
                {
                    sb.AppendFormat("(No items in the history.)\n");
                }

                return sb.ToString();
            }
            catch (Exception ex)
            {
                Alnovo.Common.CLogEx.AppendError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Indicates if the component will the duration(ms) of each process
        /// </summary>
        public bool TrackProcessDuration
        {
            get { return this._track_process_duration; }
            set { this._track_process_duration = value; }
        }

        /// <summary>
        /// Indicates if the process will keep the status of the process
        /// </summary>
        public bool TrackProcessStatus
        {
            get { return this._track_process_status; }
            set { this._track_process_status = value; }
        }

        /// <summary>
        /// The millisecond from the current time to the value of "StartTime"
        /// </summary>
        public double LiveTime
        {
            // Measured from construction; Clear does not reset it.
            get { return (DateTime.Now - this._start_time).TotalMilliseconds; }
        }

        /// <summary>
        /// Gets and sets the maximum items that will be kept in the process history
        /// </summary>
        public int MaxItemInHistory
        {
            get { return this._stat_history.MaxItemInHistory; }
            set { this._stat_history.MaxItemInHistory = value; }
        }
    }


}
