using System;
using Alnovo.Threading;
using System.Diagnostics;

namespace Alnovo.Process
{
    //---------------
    /// <summary>
    /// Statistic item for CProcessRuntimeStatistic
    /// </summary>
    public class CProcessRuntimeStatisticItem : ICloneable, IDisposable
    {
        

        //status types
        public enum StatusEnum
        {
            IN_PROCESS, COMPLETED, ERROR, CANCELLED
        }

        //property storage
        private Guid _id = Guid.NewGuid();
        /// <summary>
        /// Start time is fixed at construction, so the item must be created when the run begins.
        /// </summary>
        private DateTime _process_start = DateTime.Now;

        //process time
        private CSyncVariable<ulong> _processing_duration_ms = new CSyncVariable<ulong>();
        private CSyncVariable<object> _tag = null;
        private CSyncVariable<StatusEnum> _status = new CSyncVariable<StatusEnum>();

        //------------------------

        /// <summary>
        /// The ID
        /// </summary>
        public Guid id { get { return _id; } }

        /// <summary>
        /// The process start time
        /// </summary>
        public DateTime process_start { get { return _process_start; } }

        /// <summary>
        /// The process duration
        /// </summary>
        public UInt64 process_duration_ms { get { return _processing_duration_ms.GetValue(); } }

        /// <summary>
        /// Indicates if a process has been completed, this is to calculate the process duration and return the result.
        /// </summary>
        /// <returns></returns>
        public ulong ProcessCompleted()
        {
            // Duration is measured from construction to this call; calling it again overwrites it
            // with a longer value.
            DateTime p = DateTime.Now;
            TimeSpan span = p - process_start;
            // The cast drops fractions, so 250.9 ms is stored as 250.
            ulong  pduration = (ulong)span.TotalMilliseconds;
            _processing_duration_ms.SetValue(pduration);
            return pduration;
        }

        /// <summary>
        /// Other user information for the item
        /// </summary>
        public object Tag
        {
            get
            {
                // The tag wrapper is created on first use, without a lock.
                if (_tag == null)
                {
                    _tag = new CSyncVariable<object>();
                }
                return _tag.GetValue(); 
            }
            set
            {
                if (_tag == null)
                {
                    _tag = new CSyncVariable<object>();
                }
                _tag.SetValue(value); 
            }
        }

        /// <summary>
        /// The process status
        /// </summary>
        public StatusEnum Status
        {
            get { return _status.GetValue(); }
            set { _status.SetValue(value); }
        }

        /// <summary>
        /// Clone the current instance
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            try
            {
                // Copies references to the same sync wrappers, so a later status or duration
                // change on the original is seen through the clone.
                CProcessRuntimeStatisticItem item = new CProcessRuntimeStatisticItem();
                item._id = _id;
                item._process_start = _process_start;
                item._processing_duration_ms = _processing_duration_ms;
                item._status = _status;
                item._tag = _tag;
                return item;
            }
            catch (Exception ex)
            {
                Alnovo.Common.CLogEx.AppendError(ex);
                return null;
            }
        }

        /// <summary>
        /// Clean up the resources
        /// </summary>
        public void Dispose()
        {
            // Dump and process_duration_ms throw after this call.
            this._processing_duration_ms = null;
            this._tag = null;
        }

        public override string ToString()
        {
            string s = this.Dump();
            if (Alnovo.Common.CFuncs.IsEmpty(s))
                return base.ToString();
            else
                return s;
        }

        /// <summary>
        /// Dump the item in readable format
        /// </summary>
        /// <returns></returns>
        public string Dump()
        {
            return this.Dump(true, true);
        }

        /// <summary>
        /// Dump the item in readable format
        /// </summary>
        /// <param name="track_process_duration">Track the duration of process? For each item.</param>
        /// <param name="track_process_status">Track the status of the process for each item?</param>
        /// <returns></returns>
        public string Dump(bool track_process_duration, bool track_process_status)
        {
            try
            {


                string s = string.Format("ID={0}, start time={1}", _id, Alnovo.Common.CFuncs.FmtDateTimeWithMs(_process_start));

                if (track_process_duration)
                {
                    s += string.Format(", time taken (ms)={0}", _processing_duration_ms.GetValue());
                }

                if (track_process_status)
                {
                    s += ", status=";
                    // Values outside the four members add nothing after "status=".
                    switch (_status.GetValue())
                    {
                        case StatusEnum.IN_PROCESS:
                            s += "In process";
                            break;
                        case StatusEnum.COMPLETED:
                            s += "Completed";
                            break;
                        case StatusEnum.ERROR:
                            s += "Error";
                            break;
                        case StatusEnum.CANCELLED:
                            s += "Cancelled";
                            break;
                    }
                }
                return s;
            }
            catch (Exception ex)
            {
                Alnovo.Common.CLogEx.AppendError(ex);
                return string.Empty;
            }
        }
    }
}
