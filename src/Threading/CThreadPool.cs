/*
 * Runs work on dedicated threads and supplies small locking helpers for them. CThread keeps one
 * thread that waits on its own monitor and runs a fixed action each time it is pulsed, until Stop
 * sets its flag and pulses once more. CThreadItem is a worker that takes one CCallBackItem at a
 * time through ProcessCallback and runs it on its own thread. It records busy state, times and
 * counts in CSyncVariable fields and reports to an optional runtime statistic. CThreadFuncs
 * supplies the retrying timed lock, the pulse used to wake waiting threads, and a shared locked
 * Random used for timeouts and short sleeps.
 */
using System;
using System.Threading;

using Alnovo;
using Alnovo.Common;
using Alnovo.Process;

namespace Alnovo.Threading
{
	#region CCallBackItem
	/// <summary>
	/// One unit of work for CThreadItem: Callback receives State, and if Callback throws,
	/// FailureCallback receives Tag rather than State. StopAfterProcessCompleted makes the worker
	/// thread leave its loop after this item.
	/// </summary>
	public class CCallBackItem : IDisposable
	{
		public WaitCallback Callback;	
		public WaitCallback FailureCallback { set; get; }
		public object State;
		public string Remarks;
        public bool StopAfterProcessCompleted = false;
        public object Tag { get; set; }
        
        public CCallBackItem(WaitCallback cb) { Callback = cb; }
		public CCallBackItem(WaitCallback cb, object state) { Callback = cb; State = state; }
		public CCallBackItem(WaitCallback cb, object state, string remarks) { Callback = cb; State = state; Remarks = remarks; }
        public CCallBackItem(WaitCallback cb, object state, string remarks, bool stop_after_complete) 
        { 
            Callback = cb; 
            State = state; 
            Remarks = remarks;
            StopAfterProcessCompleted = stop_after_complete;
        }

        /// <summary>
        /// Drops the references so the delegates and payloads can be collected; Remarks and the
        /// stop flag are left unchanged.
        /// </summary>
        public void Dispose()
        {
            Callback = null;
            State = null;
            FailureCallback = null;
            Tag = null;
        }
	}
	#endregion

    /// <summary>
    /// Runs the callback only when no other call is inside it. Callers that see the flag set skip
    /// the callback. A caller that passed the first check before the flag was set waits for the
    /// lock and then runs the callback.
    /// </summary>
    public class CRunOnceConcurrently
    {
        readonly private object _lock_obj = new object();

        private object _is_running = null;

        public void Execute(Action callback)
        {
            if (_is_running == null)
            {
                lock (_lock_obj)
                {
                    if (_is_running == null)
                    {
                        try
                        {
                            _is_running = new object();
                            // The flag is set before the callback so callers checking outside the
                            // lock return at once instead of queueing on the lock.
                            callback();
                        }
                        finally
                        {
                            // Cleared in finally so a throwing callback does not leave every later
                            // call skipped.
                            _is_running = null;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Guards one value with a public lock object. Monitor locks are re-entrant, so GetValue and
    /// SetValue can be called inside RunProcess on the same thread, which makes read-modify-write
    /// sequences atomic.
    /// </summary>
    public class CSyncVariable<T>
    {
        readonly public object _lock_obj = new object();

        private T _var = default(T);

        public void SetValue(T t)
        {
            lock (_lock_obj)
            {
                _var = t;
            }
        }

        public T GetValue()
        {
            lock (_lock_obj)
            {
                return _var;
            }
        }

        public delegate void RunProcessHandler();

        /// <summary>
        /// The handler runs while the lock is held, so it must not wait on another thread that
        /// needs this variable.
        /// </summary>
        public void RunProcess(RunProcessHandler e)
        {
            lock (_lock_obj)
            {
                e();
            }
        }
    }

	#region CThread
	public class CThread
	{
		public Thread thread { get; set; }

		public Action callback { get; private set; }	//callback to run
		/// <summary>
		/// Written by Stop on the caller's thread and read by the loop thread.
		/// </summary>
		volatile bool _is_stop;
		readonly object _wait_obj;	
		public object wait_obj { get { return _wait_obj; } }
		public bool is_stop { get { return _is_stop; } }

		public CThread(Action cb)
			: base()
		{
			_wait_obj = new object();
			callback = cb;
		}

		/// <summary>
		/// The flag is set before the pulse so the loop, once woken, sees it and exits instead of
		/// running the callback.
		/// </summary>
		public void Stop() 
		{ 
			_is_stop = true; 
			CThreadFuncs.Signal(wait_obj);
		}

		public void Start()
		{
			StartThread(this, "", true);
		}

		public static void ExecuteAtBackground(object state)
		{
			CThread settings = state as CThread;

			System.Diagnostics.Debug.Assert(settings != null);
			System.Diagnostics.Debug.Assert(settings.callback != null);

			try
			{
				// The monitor is held for the whole loop, so the callback runs with wait_obj
				// locked; Monitor.Wait releases it only while waiting.
				Monitor.Enter(settings.wait_obj);

				while (!settings.is_stop)
				{
					// Monitor.Pulse only wakes a thread that is already waiting, so a Signal sent
					// while the callback runs does not cause a second run.
					Monitor.Wait(settings.wait_obj);

					if (!settings.is_stop)
						settings.callback();
				}
			}
			finally
			{
				Monitor.Exit(settings.wait_obj);
			}
		}

		public static void StartThread(CThread settings, string name, bool is_background)
		{
			Thread _thread = new Thread(new ParameterizedThreadStart(ExecuteAtBackground));
			_thread.Name = name;
			_thread.IsBackground = is_background;

			_thread.Start(settings);

			// Assigned after Start, so the thread property is briefly null while the new thread is
			// already running.
			settings.thread = _thread;
		}
	}
	#endregion

	#region CThreadFuncs
	public static class CThreadFuncs
	{
		/// <summary>
		/// Number of timed lock attempts LockAndExecute makes; the static constructor sets it to 5.
		/// </summary>
		public static int MAX_RETRY { set; get; }
		private static Random _global = null;
		private static readonly object _random_lock_obj = new object();

		static CThreadFuncs()
		{
			MAX_RETRY = 5;
		}

		/// <summary>
		/// Tries up to MAX_RETRY times to take the lock, each time waiting a random 0 to 99 ms. If
		/// no attempt succeeds, the callback is skipped and nothing tells the caller.
		/// </summary>
		public static void LockAndExecute(object lock_obj, Action callback)
		{
			int trial = 0;

			// A null lock object falls back to the lock that also guards the shared Random.
			if (lock_obj == null)
				lock_obj = _random_lock_obj;

			while (trial < MAX_RETRY)
			{
				int millisec_timeout = GenRandomValue(0, 100);

				if (Monitor.TryEnter(lock_obj, millisec_timeout))
				{
					try
					{
						if (callback != null)
							callback();
					}
					finally
					{
						Monitor.Exit(lock_obj);
					}

					// Leaves after one successful run, so the callback runs at most once per call.
					break;
				}

				trial++;
			}
		}

		/// <summary>
		/// Pulse must be called while holding the monitor, which LockAndExecute provides; if the
		/// lock is not obtained in time, no pulse is sent.
		/// </summary>
		public static void Signal(object wait_obj)
		{
			LockAndExecute(wait_obj, delegate()
			{
				Monitor.Pulse(wait_obj);
			});
		}

		/// <summary>
		/// Creates the shared Random on first use and calls it only under a lock, because Random is
		/// not thread-safe. The upper bound is exclusive, so the defaults give 0 to 99.
		/// </summary>
		public static int GenRandomValue(int min = 0, int max = 100)
		{
			if (_global == null)
			{
				lock (_random_lock_obj)
				{
					if (_global == null)
					{
						_global = new Random();
					}
				}
			}

			lock (_random_lock_obj)
			{
				return _global.Next(min, max);
			}
		}

		public static void SleepAWhile()
		{
			int gena = GenRandomValue(1, 50);
			Thread.Sleep(gena);
		}

		/// <summary>
		/// Fixes the range before sleeping. A min of 0 becomes 1 and a max of -5 becomes 50. A min
		/// of 80 with a max of 50 makes the max 130, giving a sleep of 80 to 129 ms.
		/// </summary>
		public static void SleepAWhile(int min_sleep_ms = 1, int max_sleep_ms = 50)
		{
			if (!(min_sleep_ms > 0))
				min_sleep_ms = 1;

			if (max_sleep_ms < 0)
				max_sleep_ms = 50;

			if (min_sleep_ms > max_sleep_ms)
				max_sleep_ms = min_sleep_ms + 50;

			int gena = GenRandomValue(min_sleep_ms, max_sleep_ms);
			Thread.Sleep(gena);
		}
	}
	#endregion

	#region CThreadItem
	/// <summary>
	/// Owns one thread that waits for a CCallBackItem, runs it, and goes back to waiting until
	/// stopped. The current item, busy flag, times, count and stop flag are each a CSyncVariable so
	/// other threads can read them while it works.
	/// </summary>
	public class CThreadItem : IDisposable
	{
		#region local variables
		/// <summary>
		/// Monitor used both for the worker's wait and for the pulse from Set.
		/// </summary>
		private readonly object _signal_lock_obj = new object();

		private Thread _thread;
		private int _thread_id = 0;

		/// <summary>
		/// Taken at construction, which is also when InitSetup starts the thread.
		/// </summary>
		readonly DateTime _thread_start_time = DateTime.Now;

		CSyncVariable<bool> _is_busy = new CSyncVariable<bool>();
		CSyncVariable<DateTime> _process_time = new CSyncVariable<DateTime>();
		CSyncVariable<CCallBackItem> _callback = new CSyncVariable<CCallBackItem>();
		CSyncVariable<bool> _stop = new CSyncVariable<bool>();
		CSyncVariable<ulong> _total_item_processed = new CSyncVariable<ulong>();

		/// <summary>
		/// Optional; when null, no per-item statistics are recorded.
		/// </summary>
		CThreadPoolRuntimeStatistic _parent_runtime_stat = null;
		#endregion

		#region MyMember
		string _last_item_remarks = string.Empty;
		readonly bool _is_background_thread = true;
		#endregion

		#region constructor & deconstructor
		public CThreadItem(int thread_id, CThreadPoolRuntimeStatistic parent_runtime_stat)
		{
			_thread_id = thread_id;
			_parent_runtime_stat = parent_runtime_stat;
			InitSetup();
		}
		public CThreadItem(int thread_id, CThreadPoolRuntimeStatistic parent_runtime_stat, bool is_background_thread, string thread_pool_name)
		{
			_thread_id = thread_id;
			_parent_runtime_stat = parent_runtime_stat;
			_is_background_thread = is_background_thread;
			InitSetup(thread_pool_name);
		}
		#endregion

		#region MyMember
		public int ThreadID { get { return _thread_id; } }
		public DateTime ThreadStartTime { get { return _thread_start_time; } }
		public ThreadState ThreadState { get { if (_thread != null) return _thread.ThreadState; else return ThreadState.Unstarted; } }
		#endregion

		#region private & protected member
		/// <summary>
		/// Starts the thread from the constructor. A failure here is only logged, so the object
		/// exists even if no thread runs.
		/// </summary>
		private void InitSetup(string thread_pool_name = "")
		{
			try
			{
				_stop.SetValue(false);
				_thread = new Thread(ProcessItem);
				_thread.IsBackground = _is_background_thread;
				_thread.Name = string.Format("{0} #{1}", thread_pool_name.ToStr(), ThreadID);
				_thread.Start();
			}
			catch (Exception ex)
			{
				CLogEx.AppendError(ex);
			}
		}

		/// <summary>
		/// The worker holds _signal_lock_obj for its whole life and releases it only inside
		/// Monitor.Wait. Set and Stop therefore block while a callback runs and continue once the
		/// worker waits again.
		/// </summary>
		private void ProcessItem()
		{
			CCallBackItem item = null;
			CProcessRuntimeStatisticItem perf_item = null;

			try
			{
				lock (_signal_lock_obj)
				{
					#region Infinite Loop
					while (!_stop.GetValue())
					{
						#region process record and wait for callback item
						// An item handed in by ProcessCallback while the previous one ran is found
						// here on the next pass, with no wait.
						item = _callback.GetValue();

						if (item == null)
						{
							#region wait for callback item
							// Wakes on a pulse from Set; the loop then rechecks the stop flag and
							// the current item.
							Monitor.Wait(_signal_lock_obj);
							#endregion
						}
						else
						{
							try
							{
								#region if got callback
								try
								{
									//toggle is busy with true
									_is_busy.SetValue(true);
									// ProcessTime holds the start time while busy and the end time
									// once the finally block runs; ToString labels it to match.
									_process_time.SetValue(DateTime.Now);

									//update how many item have been processed (before)
									IncreaseTotalItemProcess();
									_last_item_remarks = item.Remarks;

									if (_parent_runtime_stat != null)
									{
										perf_item = _parent_runtime_stat.NewProcessStart();
									}

                                    //execute the callback function
                                    item.Callback.Invoke(item.State);
									
									//2014.12.18 - save the runtime debug info
									if (perf_item != null)
									{
										if (_parent_runtime_stat != null)
										{
											_parent_runtime_stat.ProcessCompleted(perf_item.id, CProcessRuntimeStatisticItem.StatusEnum.COMPLETED);
										}
									}
								}
								catch
								{
									//2014.12.18
									if (perf_item != null)
									{
										if (_parent_runtime_stat != null)
										{
											_parent_runtime_stat.ProcessCompleted(perf_item.id, CProcessRuntimeStatisticItem.StatusEnum.ERROR);
										}
									}

									//2015.07.03 add FailureCallback
									if (item.FailureCallback != null)
									{
										// Errors from the failure callback only go to the debug
										// output, so the worker keeps running.
										try
										{
											item.FailureCallback(item.Tag);
										}
										catch (Exception ex)
										{
											System.Diagnostics.Debug.WriteLine("{0}-{1}-{2}".FormatString(DateTime.Now.ToString("d/MMM/yy @ HH:mm:ss.fff"), CFuncs.WhoCalledMe(), ex.Message));
										}
									}
								}
								#endregion
							}
							finally
							{
								// Cleared only if the slot still holds this item, so a newer item
								// handed in during the run is kept and processed next. The check
								// and the clear share one lock, so no SetValue can fall between
								// them.
								_callback.RunProcess(delegate()
								{
									if (ReferenceEquals(_callback.GetValue(), item))
										_callback.SetValue(null);
								});
								_process_time.SetValue(DateTime.Now);
								_is_busy.SetValue(false);
							}

                            // Ends the loop and the thread without setting _stop.
                            if (item.StopAfterProcessCompleted)
                            {
                                break;
                            }
                        }
						#endregion
					}
					#endregion
				}
			}
			catch (Exception ex)
			{
				// Any exception that reaches here ends the worker thread after being logged.
				CLogEx.AppendError(ex);
			}
		}

		/// <summary>
		/// The read and write run inside RunProcess so concurrent increments are not lost. If the
		/// addition throws, as it would at ulong.MaxValue in a checked context, the count restarts
		/// at 1.
		/// </summary>
		private void IncreaseTotalItemProcess()
		{
			//update total item processed
			_total_item_processed.RunProcess(delegate()
			{
				try
				{
					ulong new_sum = _total_item_processed.GetValue() + 1;
					_total_item_processed.SetValue(new_sum);
				}
				catch
				{
					_total_item_processed.SetValue(1);
				}
			});
		}

		public ulong TotalItemProcessed
		{
			get { return _total_item_processed.GetValue(); }
		}

		public bool IsBusy
		{
			get { return _is_busy.GetValue(); }
			set { _is_busy.SetValue(value); }
		}

		public DateTime ProcessTime
		{
			get { return _process_time.GetValue(); }
		}

		/// <summary>
		/// The flag is set before the pulse so the worker exits when it wakes. Set waits for the
		/// lock, so Stop blocks until any running callback ends. Dropping _thread makes ThreadState
		/// report Unstarted afterwards.
		/// </summary>
		public void Stop()
		{
			_stop.SetValue(true);
			Set();
			_thread = null;
		}

		//2014.12.16 return true / false to indicate is able to accept new callback process or not
		public bool ProcessCallback(CCallBackItem item)
		{
			// Replaces whatever item is in the slot, so an item not yet started is overwritten by
			// the next call. Set blocks until the worker waits on the monitor, which can be after
			// the new item has also run.
			try
			{
				_callback.SetValue(item);
				Set();
				// False only when an exception is thrown; true does not mean the worker was idle.
				return true;
			}
			catch (Exception ex)
			{
				CLogEx.AppendError(ex);
				return false;
			}
		}

		public TimeSpan GetCurrentProcessDuration()
		{
			// Zero when idle; otherwise the time since the current item started.
			if (!_is_busy.GetValue())
				return new TimeSpan();

			TimeSpan duration = (DateTime.Now - _process_time.GetValue());
			return duration;
		}

		private void Set()
		{
			lock (_signal_lock_obj)
			{
				Monitor.Pulse(_signal_lock_obj);
			}
		}

		public string LastItemRemarks
		{
			get
			{
				if (CFuncs.IsEmpty(_last_item_remarks))
					return "(No remarks)";
				else
					return _last_item_remarks;
			}
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Waits 50 ms after Stop, then drops the synchronized fields, so members such as IsBusy or
		/// ProcessCallback cannot be used afterwards.
		/// </summary>
		public void Dispose()
		{
			Stop();
			Thread.Sleep(50);

			_callback = null;
			_is_busy = null;
			_stop = null;
			_thread = null;
		}
		#endregion

		#region for debugging purpose
		public override string ToString()
		{
			string ret;

			// The busy format adds the running duration and treats ProcessTime as the start; the
			// idle format treats it as the last end.
			if (IsBusy)
			{
				ret = string.Format("Thread #: {0}, start time={1}, process remarks='{2}', is busy={3}, process start on={4}, process duration={5}, total item processed={6}\n"
				, ThreadID
				, ThreadStartTime.FmtDateTimeWithMs()
				, LastItemRemarks
				, IsBusy.ToBool().FmtToYesNo()
				, ProcessTime.FmtDateTimeWithMs()
				, GetCurrentProcessDuration().FmtTimeSpan()
				, TotalItemProcessed.ToString("#,#")
				);
			}
			else
			{
				ret = string.Format("Thread #: {0}, start time={1}, process remarks='{2}', is busy={3}, last process end on={4}, total item processed={5}\n"
					, ThreadID
					, ThreadStartTime.FmtDateTimeWithMs()
					, LastItemRemarks
					, IsBusy.ToBool().FmtToYesNo()
					, ProcessTime.FmtDateTimeWithMs()
					, TotalItemProcessed.ToString("#,#")
					);
			}

			return ret;
		}
		#endregion
	}
	#endregion
}
