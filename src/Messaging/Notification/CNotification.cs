/*
 * Keeps a lock-guarded list of subscriptions, each with a name, an optional client object and a
 * callback, and dispatches data to every subscription whose name matches. Send looks up
 * subscribers at call time and runs their callbacks either inline or as CCallBackItem jobs on a
 * CThreadPool. SendToQueue instead puts the name and data on a lazily created CThreadQueue, whose
 * handler later performs an asynchronous send. A callback that throws loses its subscription: the
 * synchronous path removes it directly, and the asynchronous path gives the pool Remove as
 * FailureCallback with the item as Tag. Dispose clears the subscriptions and stops the private
 * pool and queue.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using Alnovo.Common;
using Alnovo.DB.DataLib;
using Alnovo.Threading;

namespace Alnovo.Messaging.Notification
{
  [Obsolete("28-may-14,jqd-replaced by CListenerManager class")]
  public class CNotification : IDisposable
  {
    /// <summary>
    /// Set to true by the constructor; when false, asynchronous sends use a private pool created on
    /// first need.
    /// </summary>
    public bool UseSharedThreadPool { get; set; }

    int _max_thread = 5;
    /// <summary>
    /// Accepts 1 to 255 and throws ArgumentOutOfRangeException otherwise. Each asynchronous send
    /// copies the value onto the chosen pool, including the shared pool when that one is used.
    /// </summary>
    public int MaxThread
    {
      get { return _max_thread; }
      set
      {
        if (value <= 0 || value > 255)
        {
          throw new ArgumentOutOfRangeException();
        }
        _max_thread = value;
      }
    }

    readonly object _list_lock_obj = new object();
    List<CItem> _list = new List<CItem>();

    public CNotification()
    {
      UseSharedThreadPool = true;
    }

    /// <summary>
    /// Duplicate subscriptions are allowed. The returned item can later be passed to
    /// Remove(object).
    /// </summary>
    public CItem Add(string notification_name, object client, WaitCallback callback)
    {
      CItem ci = new CItem(notification_name, callback, client);
      lock (_list_lock_obj)
      {
        _list.Add(ci);
      }
      return ci;
    }

    public void Clear()
    {
      lock (_list_lock_obj)
      {
        _list.Clear();
      }
    }

    public void Remove(string notification_name)
    {
      Remove(notification_name, null);
    }

    /// <summary>
    /// A null client removes every subscription with the name, because Find then matches on name
    /// alone. Find returns a copy, so each removal takes the lock separately.
    /// </summary>
    public void Remove(string notification_name, object client)
    {
      List<CItem> items = Find(notification_name, client);

      foreach (CItem ci in items)
      {
        lock (_list_lock_obj)
        {
          _list.Remove(ci);
        }
      }
    }


    public void RemoveByClient(object client)
    {
      List<CItem> items = FindByClient(client);

      foreach (CItem ci in items)
      {
        lock (_list_lock_obj)
        {
          _list.Remove(ci);
        }
      }
    }

    static readonly object _shared_obj_lock = new object();
    static CNotification _shared_obj;
    /// <summary>
    /// Double-checked locking creates a single shared instance on first use.
    /// </summary>
    public static CNotification GetSharedInstance()
    {
      if (_shared_obj == null)
      {
        lock (_shared_obj_lock)
        {
          if (_shared_obj == null)
          {
            _shared_obj = new CNotification();
          }
        }
      }

      return _shared_obj;
    }

    public void Send(string notification_name, object data)
    {
      DoSend(notification_name, data, true);
    }

    public void Send(string notification_name, object data, bool async)
    {
      DoSend(notification_name, data, async);
    }

    private void DoSend(string notification_name, object data, bool async)
    {
      // Find returns a snapshot, so subscriptions added or removed while callbacks run do not
      // change this loop.
      List<CItem> items = Find(notification_name);
      CData cd;
      CCallBackItem ci;
      CThreadPool pool = null;
      foreach (CItem item in items)
      {
        cd = new CData(item, data);
        if (async)
        {
          ci = new CCallBackItem(item.callback, cd);
          ci.Tag = item;
          ci.FailureCallback = Remove;

          // The pool is chosen once, for the first asynchronous item, and reused for the rest of
          // this send.
          if (pool == null)
          {
            if (UseSharedThreadPool)
            {
              pool = CThreadPool.GetSharedInstance();
            }
            else
            {
              if (_exec_thread_pool==null)
              {
                _exec_thread_pool = new CThreadPool();
              }
              pool = _exec_thread_pool;
            }
          }

          if (pool.MaxThreadInPool != _max_thread)
          {
            pool.MaxThreadInPool = _max_thread;
          }
          pool.Add(ci);
        }
        else
        {
          try
          {
            // In synchronous mode the callback runs on the caller's thread.
            item.callback(cd);
          }
          catch (Exception ex)
          {
            Debug.WriteLine(string.Format("{0}-{1}-{2}", 
              DateTime.Now.ToString("d/MMM/yy @ HH:mm:ss.fff"),
              CFuncs.WhoCalledMe(),
              ex.Message));
            // In synchronous mode a throwing callback removes only its own entry.
            Remove(item);
          }
        }
      }
    }

    private void DoSend(CQueueData q)
    {
      DoSend(q.notification_name, q.data, true);
    }

    public void SendToQueue(string notification_name, object data)
    {
      CQueueData qd = new CQueueData();
      qd.notification_name = notification_name;
      qd.data = data;
      // Double-checked creation, so concurrent first callers share one queue.
      if (_data_thread_queue == null)
      {
        lock (_data_queue_lock_obj)
        {
          if (_data_thread_queue == null)
          {
            _data_thread_queue = new CThreadQueue<CQueueData>(DoSend);
          }
        }
      }
      
      _data_thread_queue.Add(qd);
    }

    /// <summary>
    /// An argument that is not a CItem is ignored.
    /// </summary>
    public void Remove(object item)
    {
      lock (_list_lock_obj)
      {
        CItem ci = item as CItem;
        if (ci != null)
        {
          _list.Remove(ci);
        }
      }
    }

    public List<CItem> Find(string notification_name)
    {
      return Find(notification_name, null);
    }

    /// <summary>
    /// Clients are compared with == on object, which is reference equality.
    /// </summary>
    public List<CItem> Find(string notification_name, object client)
    {
      lock (_list_lock_obj)
      {
        if (client == null)
        {
          return _list.Where(n => n.notification_name == notification_name).ToList();
        }

        return _list.Where(n => n.notification_name == notification_name && n.client == client).ToList();
      }
    }

    public List<CItem> FindByClient(object client)
    {
      lock (_list_lock_obj)
      {
        return _list.Where(n => n.client == client).ToList();
      }
    }

    public class CItem
    {
      public string notification_name { get; private set; }
      public WaitCallback callback { get; private set; }
      public object client { get; private set; }
      /// <summary>
      /// Copied into CData at send time, so callbacks receive whatever tag the item held when Send
      /// ran.
      /// </summary>
      public object tag { get; set; }

      public CItem(string name, WaitCallback cb)
      {
        notification_name = name;
        callback = cb;
        client = null;
      }

      public CItem(string name, WaitCallback cb, object c)
      {
        notification_name = name;
        callback = cb;
        client = c;
      }
    }

    public class CData
    {
      public string notification_name { get; private set; }
      public object client { get; private set; }
      public object data { get; private set; }
      public object tag { get; set; }

      public CData(CItem item, object data)
      {
        notification_name = item.notification_name;
        client = item.client;
        tag = item.tag;
        this.data = data;
      }
    }

    public class CQueueData
    {
      public string notification_name { get; set; }
      public object data { get; set; }
    }

    private CThreadPool _exec_thread_pool = null;
    readonly object _data_queue_lock_obj = new object();
    private CThreadQueue<CQueueData> _data_thread_queue = null;

    /// <summary>
    /// Subscriptions are cleared before the pool and queue are stopped. The shared CThreadPool is
    /// left running.
    /// </summary>
    public void Dispose()
    {
      Clear();

      if (_exec_thread_pool != null)
      {
        _exec_thread_pool.Stop();
        _exec_thread_pool.Dispose();
        _exec_thread_pool = null;
      }
      if (_data_thread_queue != null)
      {
        _data_thread_queue.Stop();
        _data_thread_queue.Dispose();
        _data_thread_queue = null;
      }
    }
  }
}
