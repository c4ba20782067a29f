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
    /// Provides thread pool functionality to process job item in 
    /// background thread.
    /// </summary>
    public class CThreadPool : IDisposable
    {
        /// <summary>
        /// Initialize the thread pool object
        /// </summary>
        public CThreadPool()
        {
            try
            {
                // Five is the pool size when no size is given; workers are created lazily by
                // FindFreeThread, so no worker threads exist yet.
                this._max_thread_in_pool.SetValue(5);
                // The queue must exist before InitSetup starts the dispatcher, because ProcessPool
                // locks and reads it straight away.
                this._process_queue = new Queue<CCallBackItem>();
                this._thread_pool_runtime_stat = new CThreadPoolRuntimeStatistic();
                // The statistics object calls back into this pool to get the queue length and busy
                // count when it builds its dump.
                this._thread_pool_runtime_stat.OnRequestThreadPoolStatistics += new CThreadPoolRuntimeStatistic.OnRequestThreadPoolStatisticsHandler(OnRequestThreadPoolStatistics);
                // Starts the dispatcher thread from the constructor, so the pool is already
                // running before Start is called.
                this.InitSetup();
            }
            catch (Exception ex)
            {
                // A failure here is only logged, so the caller may get a pool whose dispatcher
                // never started.
                CLogEx.AppendError(ex);
            }
        }

        /// <summary>
        /// Initialize the thread pool object
        /// </summary>
        /// <param name="name">Name given to this thread pool</param>
        /// <param name="thread_pool_size">Maximum threads that thread pool can use</param>
        public CThreadPool(string name, int thread_pool_size)
        {
            try
            {
                this._thread_pool_name = name;
                // This value is not checked here, unlike the MaxThreadInPool setter; zero or a
                // negative number means FindFreeThread never creates a worker.
                this._max_thread_in_pool.SetValue(thread_pool_size);
                this._process_queue = new Queue<CCallBackItem>();
                this._thread_pool_runtime_stat = new CThreadPoolRuntimeStatistic();
                this._thread_pool_runtime_stat.OnRequestThreadPoolStatistics += new CThreadPoolRuntimeStatistic.OnRequestThreadPoolStatisticsHandler(OnRequestThreadPoolStatistics);
                this.InitSetup();
            }
            catch (Exception ex)
            {
                CLogEx.AppendError(ex);
            }
        }

        /// <summary>
        /// Initialize the thread pool. Specify whether to create foreground or background thread.
        /// </summary>
        /// <param name="name">Name given to this thread pool.</param>
        /// <param name="thread_pool_size">Maximum threads that thread pool can use</param>
        /// <param name="is_background_thread">true - create background thread. false - create foreground thread</param>
        public CThreadPool(string name, int thread_pool_size, bool is_background_thread)
        {
            try
            {
                this._thread_pool_name = name;
                this._max_thread_in_pool.SetValue(thread_pool_size);
                // Applies to the dispatcher thread and to every worker created later; a foreground
                // pool keeps the process alive until Stop is called.
                this._is_background_thread = is_background_thread;
                this._process_queue = new Queue<CCallBackItem>();
                this._thread_pool_runtime_stat = new CThreadPoolRuntimeStatistic();
                this._thread_pool_runtime_stat.OnRequestThreadPoolStatistics += new CThreadPoolRuntimeStatistic.OnRequestThreadPoolStatisticsHandler(OnRequestThreadPoolStatistics);
                this.InitSetup();
            }
            catch (Exception ex)
            {
                CLogEx.AppendError(ex);
            }
        }

        /// <summary>
        /// Name of this thread pool.
        /// </summary>
        public string Name
        {
            get
            {
                // An empty or null name shows as "(not specify)" in the statistics dump.
                return (this._thread_pool_name.IsEmpty()) ?
                    "(not specify)" : this._thread_pool_name;
            }
        }

        /// <summary>
        /// Create the primary thread to monitor and process incoming job.
        /// </summary>
        private void InitSetup()
        {
            try
            {
                // The flag is cleared before the thread starts, so ProcessPool does not see a
                // stale stop request and exit at once.
                this._stop.SetValue(false);
                this._main_thread = new Thread(this.ProcessPool);
                this._main_thread.IsBackground = this._is_background_thread;
                // ToStr is used so that a null name does not fail here.
                this._main_thread.Name = this._thread_pool_name.ToStr();
                this._has_init = true;
                this._main_thread.Start();
            }
            catch (Exception ex)
            {
                CLogEx.AppendError(ex);
            }
        }

        /// <summary>
        /// Add a request item into thread pool queue.
        /// </summary>
        /// <exception cref="ArgumentNullException" />
        public bool Add(CCallBackItem callback)
        {
            // A null item is refused because ProcessPool treats a null dequeue as "queue empty"
            // and would wait.
            if (callback == null) { throw new ArgumentNullException(); }

            //
            // Add the callback object into queue
            //
            lock (this._process_queue_lock_obj)
            {
                try
                {
                    this._process_queue.Enqueue(callback);
                }
                catch (Exception ex)
                {
                    CLogEx.AppendError(ex);
                    return false;
                }
            }
            try
            {
                // The count is read after the lock is released, so it may already include or miss
                // items added or taken by other threads.
                this._thread_pool_runtime_stat.AddedNewItem(this.CurrentItemInQueueCount);
                // 
                // Send the signal to inform thread to process
                this.Set();
                return true;  
            }
            catch
            { 
                // Returns false when only the statistics or signal step failed; the item is still
                // queued and will be processed.
                return false; 
            }
        }

        private readonly object _process_queue_lock_obj = new object();

        /// <summary>
        /// Send signal to thread to either process or inform thread to stop.
        /// 
        /// </summary>
        private void Set() { lock ( _signal_lock_obj ) { Monitor.Pulse ( _signal_lock_obj ); } }

        private readonly object _signal_lock_obj = new object();

        /// <summary>
        /// Count how many items currently in queue for processing.
        /// </summary>
        public int CurrentItemInQueueCount
        {
            get 
            {
                lock (this._process_queue_lock_obj ) 
                {
                    return this._process_queue.Count;
                }
            }
        }

        /// <summary>
        /// Maximum threads that thread pool can utilize. This value could be changed
        /// any time.
        /// 
        /// The minimum value should be at least one.
        /// </summary>
        /// <exception cref="ArgumentException" />
        public int MaxThreadInPool
        {
            get
            {
                return this._max_thread_in_pool.GetValue();
            }
            set
            {
                // At least one worker is needed, or the dispatcher would spin forever waiting for
                // a free thread.
                if (value <= 0) { throw new ArgumentException ( "MaxThreadInPool value must be at least 1." ); }

                int iOri_max_thread = this._max_thread_in_pool.GetValue();

                // The new limit takes effect before trimming, so FindFreeThread cannot grow the
                // list back past it in the meantime.
                this._max_thread_in_pool.SetValue(value);

                //
                // Cleanup threads
                //
                if (iOri_max_thread > value)
                {
                    lock (this._thread_pool_lock_obj)
                    {
                        // The oldest workers are dropped first. A removed worker's current job
                        // still finishes, because the worker is only taken out of the list and not
                        // stopped.
                        while (this._thread_pool.Count > value)
                        {
                            // 
                            // Remove thread from the list. We don't want to force abort
                            // the thread here. Let the thread complete its task, once
                            // it complete then the thread will be stopped by monitoring
                            // function later on.
                            // 
                            this._thread_pool.RemoveAt(0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Max item that could keep in the history. 
        /// </summary>
        public int MaxItemInHistory
        {
            set
            {
                this._thread_pool_runtime_stat.MaxItemInHistory = value;
            }
            get
            {
                return this._thread_pool_runtime_stat.MaxItemInHistory;
            }
        }

        /// <summary>
        /// Process all queue item using thread pool.
        /// 
        /// Created a thread instance and configure the thread ready for use.
        /// The thread is in suspend state until awake to process the request job item.
        /// </summary>
        private void ProcessPool()
        { 
            CThreadItem callback_thread = null;
            CCallBackItem p_callback = null;
            // True means "still looking for a worker for the current item"; it is reset on every
            // outer loop pass.
            bool is_thread_created = true; 
             
            try
            {
                while (!this._stop.GetValue())
                {
                    is_thread_created = true;

                    //
                    // Fetch Item
                    //
                    lock (this._process_queue_lock_obj)
                    {
                        // Only one item is taken while the lock is held, so Add is blocked only
                        // for a short time.
                        p_callback = (this._process_queue.Count > 0) ? this._process_queue.Dequeue() : null;
                    }

                    //
                    // We only takes action if a valid item is retrieved. this ensure
                    // that we do not waste any resources to go into find free thread
                    //
                    if (p_callback == null)
                    {
                        // Blocks until Add or Stop pulses. After waking, p_callback is still null,
                        // so the loop goes round and dequeues again.
                        lock ( _signal_lock_obj ) { if (this.CurrentItemInQueueCount == 0 && !this._stop.GetValue()) Monitor.Wait ( _signal_lock_obj ); }
                    }

                    // 
                    // Execute the request
                    //
                    if (p_callback != null)
                    {
                        // Items are dispatched strictly in queue order: the dispatcher blocks on
                        // this item until a worker is free, and later items wait behind it.
                        while (is_thread_created && !this._stop.GetValue())
                        {
                            callback_thread = this.FindFreeThread();
                            if (callback_thread != null)
                            {
                                is_thread_created = false;
                                callback_thread.ProcessCallback(p_callback);
                            }
                            else
                            {
                                is_thread_created = true; 
                                // Polls every 10 ms while all workers are busy and the pool is at
                                // its limit. The stop flag ends this inner loop.
                                Thread.Sleep(10);
                            }
                        }//while
                    }
                }//while
            }
            catch (Exception ex)
            {
                // Any exception ends the dispatcher thread for good; later Add calls only queue
                // items and pulse.
                CLogEx.AppendError(ex);
            }
        }

        /// <summary>
        /// Find the free thread to process request.
        /// </summary>
        private CThreadItem FindFreeThread()
        {
            CThreadItem executing_thread = null;
            try
            {
                //
                // Find the non busy thread 
                // 
                lock (this._thread_pool_lock_obj)
                {
                    foreach (var callback_thread in this._thread_pool)
                    {
                        if (!callback_thread.IsBusy)
                        {
                            // The worker is marked busy while the lock is still held, so two
                            // callers cannot claim the same idle worker.
                            callback_thread.IsBusy = true;
                            executing_thread = callback_thread;
                            break;
                        }
                    }
                }

                // 
                // We couldn't find a callback thread and the thread pool not reach the maximum
                // threads capacity. We should add our new callback thread into the thread pool.
                //
                if (executing_thread == null)
                {
                    lock (this._thread_pool_lock_obj)
                    {
                        // The count is checked again under the lock because MaxThreadInPool can
                        // lower the limit or trim the list between the two lock sections.
                        if (!this._stop.GetValue() && this._thread_pool.Count < this._max_thread_in_pool.GetValue())
                        {
                            // Ids start at 1 and are never reused, even after workers are removed.
                            this._thread_id++;
                            executing_thread = new CThreadItem(this._thread_id, this._thread_pool_runtime_stat,
                                this._is_background_thread, this._thread_pool_name);
                            // The new worker is marked busy before it joins the list, so no other
                            // search can take it before this item is handed over.
                            executing_thread.IsBusy = true; 
                            this._thread_pool.Add(executing_thread);

                            this._thread_pool_runtime_stat.CreatedNewThread();
                        }
                        else
                        {
                            executing_thread = null;
                        }
                    }//lock
                }
            }
            catch (Exception ex)
            {
                CLogEx.AppendError(ex);
            }//try-catch
             
            return executing_thread;
        }

        /// <summary>
        /// Remove all dead thread from the thread pool.
        /// </summary>
        private void CleanupDeadThread() {
            try {
                lock (this._thread_pool_lock_obj) { 
                    List<CThreadItem> remove_callback_list = new List<CThreadItem>(); 
                    foreach (var callback_thread in this._thread_pool) {
                        // Only workers whose thread has fully stopped are removed; idle or
                        // still-busy workers stay in the list.
                        if (callback_thread.ThreadState == ThreadState.Stopped) {
                            remove_callback_list.Add(callback_thread);
                        }
                    }//foreach
                    //
                    // Remove all dead threads
                    //  
                    while (remove_callback_list.Count > 0) {
                        this._thread_pool.Remove(remove_callback_list[0]);
                        remove_callback_list.RemoveAt(0);
                    }
                }//lock
            } catch (Exception ex) {
                CLogEx.AppendError(ex);
            }
        }

        private bool _has_init = false;
        /// <summary>
        /// Start or restart the thread pool services.
        /// </summary>
        public void Start()
        {
            // A second Start is ignored until Stop clears the flag. The constructor also starts a
            // dispatcher and sets this flag, so Start after construction does nothing.
            if (this._has_init) return;
            this._has_init = true;
            //
            // Force a clean start
            //
            this._stop.SetValue(false);

            this.InitSetup();
        }

        /// <summary>
        /// Stop the thread pool services, cleanup all working threads and resources. 
        /// </summary>
        public void Stop()
        {
            try
            {
                this._stop.SetValue(true);
                // Wakes a dispatcher that is blocked waiting, so it can see the stop flag and
                // leave its loop.
                this.Set();

                if (this._thread_pool != null)
                {
                    lock (this._thread_pool_lock_obj) 
                    {
                        while (this._thread_pool.Count > 0)
                        {
                            // Each worker is stopped before it is removed. Items still in the
                            // queue are not cleared.
                            this._thread_pool[0].Stop(); 
                            this._thread_pool.RemoveAt(0);
                        } 
                    }//lock
                }//if

                if (this._main_thread != null) { this._main_thread = null; }
                this._has_init = false;
            }
            catch (Exception ex)
            {
                CLogEx.AppendError(ex);
            }
        }

        /// <summary>
        /// Dump the thread pool statistics 
        /// </summary>
        public string DumpStatistics()
        {
            // Dumps without resetting the counters.
            return DumpStatistics(false);
        }

        /// <summary>
        /// Dump the thread pool statistics 
        /// </summary>
        public string DumpStatistics(bool reset_statistics)
        {
            try
            {
                StringBuilder sb = new StringBuilder(1000);
                sb.AppendFormat("Thread pool name: {0}\n", Name);
                // With the "#,#" format a value of 1000 prints as "1,000".
                sb.AppendFormat("Max thread in pool: {0}\n", MaxThreadInPool.ToString("#,#"));

                if (this._thread_pool_runtime_stat != null)
                    sb.Append(this._thread_pool_runtime_stat.DumpStatistics());

                // The lock keeps workers from being added or removed while the dump lists them.
                lock (this._thread_pool_lock_obj)
                {
                    sb.Append("\nThread pool usage:\n");
                    foreach (var t in this._thread_pool)
                    {
                        sb.Append(t.ToString()); 
                    }
                }

                // The counters are reset only after they have been written into the text, so the
                // returned dump still shows them.
                if (reset_statistics)
                    this._thread_pool_runtime_stat.Clear();

                return sb.ToString();
            }
            catch (Exception ex)
            {
                CLogEx.AppendError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Callback event for thread statistics
        /// </summary>
        private void OnRequestThreadPoolStatistics(StringBuilder sb)
        {
            // This is called from inside the statistics dump, so both values are read at that
            // moment, not when the dump started.
            sb.AppendFormat("Total item not yet process: {0}\n", this.CurrentItemInQueueCount);
            sb.AppendFormat("Total busy threads: {0}\n", this.BusyCount);
        }

        /// <summary>
        /// Indicate whether thread pool has at least one thread that is currently busy
        /// </summary>
        public bool IsBusy
        {
            get
            {
                try
                {
                    lock (this._thread_pool_lock_obj)
                    {
                        foreach (var t in this._thread_pool)
                        {
                            if (t.IsBusy)
                            {
                                return true;
                            }
                        }//foreach 
                    }//lock
                }
                catch (Exception ex)
                {
                    CLogEx.AppendError(ex);
                } 
                return false;
            }
        }

        /// <summary>
        /// Total busy thread count
        /// </summary>
        public int BusyCount
        {
            get
            {
                try
                {
                    lock (this._thread_pool_lock_obj)
                    {
                        int busy_count = 0;
                        foreach (var t in this._thread_pool)
                        {
                            if (t.IsBusy)
                            {
                                busy_count++;
                            }
                        } 
                        return busy_count;
                    }//lock
                }
                catch (Exception ex)
                {
                    CLogEx.AppendError(ex);
                }

                return 0;
            }
        }
        /// <summary>
        /// Dispose the thread pool. 
        /// 
        /// All resources are freed in this function.
        /// </summary>
        public void Dispose()
        {
            // Stops the dispatcher and the workers, then drops references.
            this.Stop();
            if ( this._process_queue != null )
                this._process_queue.Clear();
            this._process_queue = null;

            // After this, any call that uses _stop (InitSetup, Start, Stop, ProcessPool) throws
            // NullReferenceException.
            this._stop = null;

            if (this._thread_pool != null)
            {
                lock (this._thread_pool_lock_obj)
                {
                    // Null is checked again under the lock in case another Dispose call cleared
                    // the list first.
                    if (this._thread_pool != null)
                    {
                        this._thread_pool.Clear();
                    }
                }
            }
            this._thread_pool = null;

            this._thread_pool_runtime_stat = null;
            this._main_thread = null;
        }

        private static CThreadPool _shared_thread_pool = null;
        private static readonly object _shared_thread_pool_lock_obj = new object();
        public static CThreadPool GetSharedInstance()
        {
            // Double-checked lazy creation: the first check avoids the lock on the common path,
            // and the second stops two threads from both creating a pool.
            if ( _shared_thread_pool == null )
            {
                lock ( _shared_thread_pool_lock_obj )
                {
                    if ( _shared_thread_pool == null )
                    {
                        // The shared pool uses the default of five workers.
                        _shared_thread_pool = new CThreadPool();
                    }
                }
            }
            return _shared_thread_pool;
        }

        public static void StopSharedInstance()
        {
            if ( _shared_thread_pool != null )
            {
                lock ( _shared_thread_pool_lock_obj )
                {
                    // The instance is cleared after stopping, so the next GetSharedInstance call
                    // builds a new pool.
                    _shared_thread_pool.Stop();
                    _shared_thread_pool = null;
                }
            }

        }

        private readonly string _thread_pool_name = String.Empty;

        /// <summary>
        /// Variable lock to access the public property
        /// </summary>
        private CSyncVariable<int> _max_thread_in_pool = new CSyncVariable<int>();

        /// <summary>
        /// Variable lock to access public property
        /// </summary>
        private CSyncVariable<Boolean> _stop = new CSyncVariable<Boolean>();
        private readonly object _thread_pool_lock_obj = new object();
        private List<CThreadItem> _thread_pool = new List<CThreadItem>();

        private Thread _main_thread = null;
        private CThreadPoolRuntimeStatistic _thread_pool_runtime_stat;
        /// <summary>
        /// Stays true unless the three-argument constructor sets it.
        /// </summary>
        private readonly Boolean _is_background_thread = true;
        private int _thread_id = 0;

        private Queue<CCallBackItem> _process_queue; 
    }

}
