using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Alnovo.Common;
using Alnovo.Process;

namespace Alnovo.Threading
{
    /// <summary>
    /// This is a queue class for classes in generic type to be process in single thread
    /// </summary>
    public class CThreadQueue<T> : IDisposable
        where T : class
    {
        /// <summary>
        /// Process item handler object
        /// </summary>
        public delegate void ProcessItemHandler(T item);

        /// <summary>
        /// Create the queue and register callback handler to fire when process queue item
        /// </summary>
        public CThreadQueue(ProcessItemHandler p)
        { 
            // The handler is added with +=, so extra handlers can be attached through the public
            // field later.
            this.OnProcessItem += p;
        }

        public CThreadQueue(ProcessItemHandler p, string thread_name)
        {
            this.OnProcessItem += p; 
            this._thread_name = thread_name;
        }

        /// <summary>
        /// Create a thread queue in single thread mode.
        /// </summary>
        public static CThreadQueue<T> CreateThreadQueueOnce(CThreadQueue<T> q, ProcessItemHandler callback, string thread_name)
        {
            if (q == null)
            {
                lock (_thread_lock_obj)
                {
                    if (q == null)
                    {
                        // The thread_name argument is not used; every queue made here is named
                        // "Exec command queue". Because q is a value parameter, the caller's
                        // variable is unchanged unless the return value is assigned to it.
                        q = new CThreadQueue<T>(new ProcessItemHandler(callback.Invoke), "Exec command queue");
                    }
                }//lock
            }//lock
            return q;
        }

        /// <summary>
        /// Add item into queue. If this is the first time item added into queue, a thread will be created
        /// to process queue concurrently.
        /// 
        /// If .AddQueue is called again after queue processing finish, a new thread will be created again. 
        /// </summary>
        public bool Add(T item)
        {
            try
            {
                // Stays true unless a new dispatch thread was started in this call; in that case a
                // pulse is sent to wake the thread that is already running.
                bool bPulse_thread = true;
                lock (_queue_lock_obj)
                {
                    this._queue.Enqueue(item);

                    // A dispatch thread is created on the first Add, or again when the previous one
                    // has ended.
                    if (this._dispatch_thread == null ||
                        this._dispatch_thread.ThreadState == ThreadState.Stopped)
                    {
                        this._dispatch_thread = null;
                        // The stop flag is reset so that a queue restarted after Stop can run again.
                        this._stop_thread = false;

                        try
                        {
                            this._dispatch_thread = new Thread(this.ProcessItem);
                            this._dispatch_thread.Name = this._thread_name;
                            this._dispatch_thread.IsBackground = true;
                            this._dispatch_thread.Start();
                            // A freshly started thread checks the queue before it waits, so it needs
                            // no pulse.
                            bPulse_thread = false;

                        }
                        catch (Exception ex)
                        {
                            CLogEx.AppendError(ex);
                            return false;
                        }
                    }
                    else
                    {
                        // The running thread has not yet left its loop, so it carries on with the queue.
                        this._stop_thread = false;
                    }
                }

                if (bPulse_thread)
                {
                    // A pulse sent while the thread is not waiting is lost. The item is still
                    // picked up, because the loop checks the queue again before it waits.
                    lock ( _signal_lock_obj ) { Monitor.Pulse ( _signal_lock_obj ); }
                }

                return true;
            }
            catch (Exception ex)
            {
                CLogEx.AppendError(ex);
                return false;
            }
        }

        private void ProcessItem() 
        {
            T item = default(T);
            try
            {
                // The flag is read under the queue lock, so an Add can take back a Stop that this
                // loop has not yet acted on.
                while (true)
                {
                    //
                    // Remove the item from queue
                    // 
                    lock (_queue_lock_obj)
                    {
                        if (this._stop_thread)
                        {
                            this._dispatch_thread = null;
                            break;
                        }
                        if (this._queue.Count > 0)
                        {
                            item = this._queue.Dequeue();
                        }
                        else
                        {
                            item = default(T);
                        }
                    }

                    //
                    // Process the item
                    // 

                    if (item != default(T))
                    {
                        // A statistics entry is started before the handler runs, so the recorded
                        // duration covers only the handler call.
                        CProcessRuntimeStatisticItem statistic = _runtime_stat.NewProcessStart();

                        if (this.OnProcessItem != null)
                        {
                            try
                            {
                                this.OnProcessItem(item);
                                if (statistic != null)
                                {
                                    this._runtime_stat.ProcessCompleted(statistic.id, CProcessRuntimeStatisticItem.StatusEnum.COMPLETED);
                                }

                            }
                            catch
                            {
                                if ( statistic != null )
                                {
                                    this._runtime_stat.ProcessCompleted(statistic.id, CProcessRuntimeStatisticItem.StatusEnum.ERROR);
                                }
                                
                            }
                        }
                    }
                    else
                    {
                        //
                        // After complete all items, we fire the queue empty callback and then
                        // idle the processing.
                        //
                        if ( this.OnQueueEmpty != null )
                        {
                            try
                            {
                                System.Console.WriteLine("on completed:" +  DateTime.Now.ToString("d.MMM.yyyy, ddd @ HH:mm:ss.fff"));
                                // The empty callback runs on the .NET thread pool, so a slow
                                // callback does not hold up this thread. It fires each time the
                                // queue becomes empty.
                                ThreadPool.QueueUserWorkItem(OnQueueEmpty);
                            } catch { }
                        }
                        
                        lock (_signal_lock_obj)
                        {
                            // Waits until Add or Stop pulses. Spurious wakeups are harmless
                            // because the loop checks the queue again.
                            if (!this._stop_thread && this.Count == 0)
                            {
                                Monitor.Wait(_signal_lock_obj);
                            }
                        }
                    }
                }//while
            }
            catch (Exception ex)
            {
                string sMessage = String.Format("thread name: '{0}', exception: {1}", this.ThreadName,
                    CLog.FmtException(ex));
                CLogEx.AppendError(sMessage);
            }
        }

        /// <summary>
        /// Process items
        /// </summary>
        public ProcessItemHandler OnProcessItem = null;

        /// <summary>
        /// Queue is empty. We could do some GC here.
        /// </summary>
        public WaitCallback OnQueueEmpty = null;

        /// <summary>
        /// Stop the thread after all items in queue processed.
        /// </summary>
        public void Stop()
        {
            this._stop_thread = true;
            // The pulse wakes an idle thread so it sees the flag and exits. A thread that is busy
            // exits after its current item.
            lock ( _signal_lock_obj ) { Monitor.Pulse ( _signal_lock_obj ); }

            // Items not yet processed are thrown away and never passed to the handler.
            lock ( _queue_lock_obj ) { this._queue.Clear(); }
        }

        /// <summary>
        /// De-allocate all resources 
        /// </summary>
        public void Dispose()
        {
            this.Stop();
            this._runtime_stat.Dispose();
            this._runtime_stat = null; 
            // After this, a thread still in ProcessItem, or a later Add, would lock on null and
            // throw.
            this._signal_lock_obj = null;
            this._dispatch_thread = null;
            this._queue = null;
        }

        /// <summary>
        /// Indicate whether this cluster has items in queue and wait to process.
        /// </summary>
        public bool HasItemInQueue()
        {
            bool hasItemInQueue = false;
            lock (_queue_lock_obj)
            {
                hasItemInQueue = this._queue.Count > 0;
            }
            return hasItemInQueue;
        } 

        /// <summary>
        /// Count total number of item in queue.
        /// </summary>
        public int Count
        {
            get
            {
                lock (_queue_lock_obj)
                {
                    return this._queue.Count;
                }
            }
        }

        private object _signal_lock_obj = new object(); 
        /// <summary>
        /// This lock is static, so it is shared by every CThreadQueue&lt;T&gt; with the same T.
        /// </summary>
        private static readonly object _thread_lock_obj = new object();
        private CProcessRuntimeStatistic _runtime_stat = new CProcessRuntimeStatistic();
        private readonly object _queue_lock_obj = new object();
        private Queue<T> _queue = new Queue<T>();
        private volatile bool _stop_thread = false;
        private string _thread_name = string.Empty;
        private Thread _dispatch_thread = null;

        /// <summary>
        /// Last process item date time
        /// </summary>
        public DateTime LastProcessDateTime
        {
            get
            {
                DateTime process_time = this._runtime_stat.LastProcessTime; 
                return process_time;
            }
        }

        /// <summary>
        /// Total process duration in last item processed
        /// </summary>
        public double LastProcessDurationMS
        {
            get
            {
                // This reads the statistics object's TotalItemProcessedTimeMs, despite the
                // property name.
                double process_duration_ms = this._runtime_stat.TotalItemProcessedTimeMs;
                return process_duration_ms;
            }
        }

        /// <summary>
        /// Dump the runtime statistics 
        /// </summary>
        public string DumpStatistics()
        {
            return DumpStatistics(false);
        }

        /// <summary>
        /// Dump the runtime statistics 
        /// </summary>
        public string DumpStatistics(bool reset_statistics)
        {
            try
            {
                StringBuilder sb = new StringBuilder(100);
                String thread_name = this.ThreadName;
                sb.AppendFormat("Thread name: {0}\n", thread_name);
                sb.AppendFormat("Total item in queue: {0}\n", this.Count);
                sb.Append(this._runtime_stat.DumpStatistics());
                sb.Append("\n");
                if (reset_statistics)
                    this._runtime_stat.Clear();
                return sb.ToString();
            }
            catch (Exception ex)
            {
                CLogEx.AppendError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Name of the thread
        /// </summary>
        public string ThreadName
        {
            get
            {
                return (this._thread_name.IsEmpty()) ?
                    "(not specify)" : this._thread_name;
            }
        }
    }
}
