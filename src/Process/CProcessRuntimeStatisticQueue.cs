using System;
using System.Collections.Generic;
using System.Linq;

namespace Alnovo.Process
{
    //--------------
    //statistics
    /// <summary>
    /// Statistics for a process
    /// </summary>
    public class CProcessRuntimeStatisticQueue : IDisposable
    {
        
        Queue<CProcessRuntimeStatisticItem> _queue = new Queue<CProcessRuntimeStatisticItem>();
        Object _lock_obj = new Object();
        /// <summary>
        /// Default limit of 10 items.
        /// </summary>
        int _max_item_in_history = 10;

        CProcessRuntimeStatisticItem _last_item = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public CProcessRuntimeStatisticQueue() {}

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="max_item_in_history">The maximum number of item in the process history</param>
        public CProcessRuntimeStatisticQueue(int max_item_in_history)
        {
            _max_item_in_history = max_item_in_history;
        }

        /// <summary>
        /// Gets and sets the maximum number of item in the process history
        /// </summary>
        public int MaxItemInHistory
        {
            get { return this._max_item_in_history; }
            set { this._max_item_in_history = value; }
        }
        /// <summary>
        /// Add a new item
        /// </summary>
        /// <returns></returns>
        public CProcessRuntimeStatisticItem Add()
        {
            try
            {
                // Built outside the lock so its start time is taken before any wait.
                CProcessRuntimeStatisticItem item = new CProcessRuntimeStatisticItem();
                lock (_lock_obj)
                {
                    _last_item = item;  //store the reference
                    _queue.Enqueue(item);
                    // A loop rather than a single dequeue, so lowering MaxItemInHistory trims the
                    // extra items on the next add; zero or less keeps nothing.
                    while (_queue.Count > _max_item_in_history)
                    {
                        _queue.Dequeue();
                    }
                }
                return item;
            }
            catch (Exception ex)
            {
                Alnovo.Common.CLogEx.AppendError(ex);
                return null;
            }
        }

        /// <summary>
        /// Set an item to the indicate that current process has been completed
        /// </summary>
        /// <param name="id">The ID to be updated</param>
        public CProcessRuntimeStatisticItem SetProcessDuration(Guid id)
        {
            lock (_lock_obj)
            {
                try
                {
                    // Iterates a copy; the linear search is fine for the small history size.
                    CProcessRuntimeStatisticItem[] items = _queue.ToArray();
                    foreach (CProcessRuntimeStatisticItem i in items)
                    {
                        if (i.id == id)
                        {
                            i.ProcessCompleted();
                            return i;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Alnovo.Common.CLogEx.AppendError(ex);
                }
            }
            // Null means the id was not found, usually because it was already dropped.
            return null;
        }



        /// <summary>
        /// Get the history
        /// </summary>
        /// <returns>Items in the history</returns>
        public CProcessRuntimeStatisticItem[] GetHistory()
        {
            //Snapshot of the items
            List<CProcessRuntimeStatisticItem> cSnapshot = new List<CProcessRuntimeStatisticItem>();
            lock (_lock_obj)
            {
                try
                {
                    // Clones are returned so callers cannot replace the fields of the queued
                    // items.
                    CProcessRuntimeStatisticItem[] items = _queue.ToArray();
                    if (items != null && items.Length > 0)
                    {
                        //clone the object (to avoid changing the original value)
                        CProcessRuntimeStatisticItem c;
                        foreach (CProcessRuntimeStatisticItem item in items)
                        {
                            c = (CProcessRuntimeStatisticItem)item.Clone();
                            cSnapshot.Add(c);
                        }
                    }
                }
                catch (Exception ex)
                {
                   Alnovo.Common.CLogEx.AppendError(ex);
                }
            }

            return cSnapshot.ToArray();
        }

        /// <summary>
        /// Clean up all the resources and mark this class as COLLECTION READY.
        /// </summary>
        public void Dispose()
        {
            lock (_lock_obj)
            {
                this._last_item = null;
                // The queue is only nulled when it held items; either way the lock object is
                // nulled, so any later call fails.
                if (_queue.Count > 0)
                {
                    _queue.Clear();
                    _queue = null;
                }
            }
            _lock_obj = null;
        }

        /// <summary>
        /// Get the last process item from the Queue
        /// </summary>
        /// <returns></returns>
        public CProcessRuntimeStatisticItem GetLastItem()
        {
            lock (_lock_obj)
            {
                try
                {
                    if (this._last_item != null)
                    {
                        // Keeps the most recent item even after it has left the queue.
                        CProcessRuntimeStatisticItem i = (CProcessRuntimeStatisticItem)this._last_item.Clone();
                        return i;
                    }
                }
                catch (Exception ex)
                {
                    Alnovo.Common.CLogEx.AppendError(ex);
                }
            }
            return null;
        }
    }
}
