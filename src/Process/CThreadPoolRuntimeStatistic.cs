using System;
using System.Linq;
using System.Text;

namespace Alnovo.Process
{
    //----------------------
    //counter based thread pool
    public class CThreadPoolRuntimeStatistic : CProcessRuntimeStatistic
    {
        CProcessRuntimeCounterInfo _thread_created = new CProcessRuntimeCounterInfo();
        CProcessRuntimeCounterInfo _queue_item_count = new CProcessRuntimeCounterInfo();
        CProcessRuntimeCounterInfo _item_queue_peak = new CProcessRuntimeCounterInfo();
        public delegate void OnRequestThreadPoolStatisticsHandler(StringBuilder sb);
        public OnRequestThreadPoolStatisticsHandler OnRequestThreadPoolStatistics = null;

        public CThreadPoolRuntimeStatistic()
        {
            // Keeps a longer history than the queue default of 10.
            MaxItemInHistory = 20;
        }

        /// <summary>
        /// New item has been added, update the count
        /// </summary>
        public void AddedNewItem(int item_in_queue_count)
        {
            _queue_item_count.Increment();
            // The first call always sets the peak, even at zero, which also stamps the peak time.
            if (_item_queue_peak.LastModifiedOn == DateTime.MinValue || _item_queue_peak.Count < (ulong)item_in_queue_count)
            {
                _item_queue_peak.Count = (ulong)item_in_queue_count;
            }
        }

        /// <summary>
        /// The accomulated queue item count since the service started
        /// </summary>
        public ulong QueueItemCount
        {
            get { return _queue_item_count.Count; }
        }

        /// <summary>
        /// A new thread has been created, updated the count
        /// </summary>
        public void CreatedNewThread()
        {
            _thread_created.Increment();
        }

        /// <summary>
        /// The accumulated thread count since the service starts
        /// </summary>
        public ulong ThreadCreatedCount
        {
            get { return _thread_created.Count; }
        }


        /// <summary>
        /// Clear all the existing statics
        /// </summary>
        public override void Clear()
        {
            // The peak counter is not cleared, so the peak survives a Clear.
            base.Clear();
            _queue_item_count.Clear();
            _thread_created.Clear();
        }

        /// <summary>
        /// Dump the custom statistic
        /// </summary>
        /// <param name="sb"></param>
        protected override void OnDumpStatistics(StringBuilder sb)
        {
            if (sb != null)
            {
                //data from the thread pool engine
                if (OnRequestThreadPoolStatistics != null)
                {
                    OnRequestThreadPoolStatistics(sb);
                }


                //Total item in queue (since the service started)
                sb.AppendFormat("Total item in queue (since the service started): {0}\n", _queue_item_count.Count.ToString("#,#"));

                //Total item in queue (peak)
                sb.AppendFormat("Total item in queue (peak): {0}\n", _item_queue_peak.Count.ToString("#,#"));
                //Total item in queue (peak) - second
                sb.AppendFormat("Peak time: {0}\n", Alnovo.Common.CFuncs.FmtDateTimeWithMs(_item_queue_peak.LastModifiedOn));

                //Total thread created (since the service started)
                sb.AppendFormat("Total thread created (since the service started): {0}\n", _thread_created.Count.ToString("#,#"));
            }
        }
    }


}
