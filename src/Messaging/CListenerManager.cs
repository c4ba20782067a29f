/*
 * Routes a CListenerParam message to subscribed callbacks. Subscribers are CListenerInfo entries
 * held in one list per manager and guarded by _listener_lock_obj. FindListener picks the entries
 * whose command-ID and session filters match a message. DispatchMsgToListner then calls them
 * either one after another on the calling thread, or each as its own CThreadPool item. A
 * subscriber whose callback throws while being called is dropped from the list after the pass.
 * GetSharedInstance returns a process-wide manager, and CListenerParam carries the message fields
 * plus a Clone that copies its Param and Data contents.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Diagnostics;

using Alnovo.Threading;


namespace Alnovo.Messaging
{
    /// <summary>
    /// Each instance keeps its own subscriber list. GetSharedInstance returns one instance that
    /// callers can share instead of constructing their own.
    /// </summary>
    public class CListenerManager
    {
        private static CListenerManager _shared_listener = null;
        private static readonly object _shared_listener_lock_obj = new object();

        /// <summary>
        /// Every read and change goes through _listener_lock_obj. FindListener hands out copies, so
        /// callers never iterate this list outside the lock.
        /// </summary>
        private List<CListenerInfo> _listener = null;

        private readonly object _listener_lock_obj = new object();
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="instance_name"></param>
        public CListenerManager(string instance_name)
        {

            //Initialize the private variables for the first time.
            if (_listener == null)
            {
                lock (_listener_lock_obj)
                {
                    // If still null
                    if (_listener == null)
                    {
                        // The list starts empty, so FindListener returns null and dispatch does
                        // nothing until AddListener is called.
                        _listener = new List<CListenerInfo>();
                        InstanceName = instance_name;
                    }
                }
            }
        }

        /// <summary>
        /// A unique identifier for each instance of CListenerManager.
        /// </summary>
        public string InstanceName { get; private set; }


        /// <summary>
        /// Add a new listener
        /// </summary>
        /// <param name="info"></param>
        public void AddListener(CListenerInfo info)
        {
            lock (_listener_lock_obj)
            {
                // There is no duplicate check. The same CListenerInfo added twice stays in the
                // list twice, but FindListener's Contains test still reports it once per message,
                // and RemoveListener takes out one copy per call.
                _listener.Add(info);
            }
        }

        /// <summary>
        /// Remove a listener
        /// </summary>
        /// <param name="obj"></param>
        public void RemoveListener(Action<CListenerParam> obj)
        {
            lock (_listener_lock_obj)
            {
                foreach (CListenerInfo info in _listener)
                {
                    // Delegate equality applies: this matches when the stored callback has the
                    // same target object and method as obj.
                    if (info.callback == obj)
                    {
                        _listener.Remove(info);
                        // Stops after the first match, which also keeps the foreach from
                        // continuing over a list it just changed. Other entries with the same
                        // callback stay registered.
                        break;
                    }
                }
            }
        }

        public void ClearAll()
        {
            lock (_listener_lock_obj)
            {
                _listener.Clear();
            }
        }


        public void DispatchMsgToListnerAsync(CListenerParam param)
        {
            // Returns at once. DispatchMsgToListner later runs on a CThreadPool worker with param
            // as its state, so the caller does not learn which listeners were called or failed.
            CThreadPool.GetSharedInstance().Add(new CCallBackItem(new WaitCallback(DispatchMsgToListner), param));
        }


        /// <summary>
        /// Send msg to all registered listener
        /// </summary>
        /// <param name="state"></param>
        private void DispatchMsgToListner(object state)
        {
            CListenerParam param = state as CListenerParam;

            if (state == null)
            {
                return;
            }
            // Collects the listeners whose callbacks threw, so they can be removed in one locked
            // step after the loop.
            List<CListenerInfo> list = new List<CListenerInfo>();
            
            List<CListenerInfo> listener;
            lock (_listener_lock_obj)
            {

                //Find all listeners base on CmdID and CmdSessionID
                listener = FindListener(param.CmdID, param.CmdSessionID);
                // FindListener returns null when nothing is registered and an empty list when
                // nothing matches; both end the dispatch.
                if (listener == null || listener.Count == 0)
                {
                    return;
                }
            }

            // The loop runs outside the lock over the copied list. Callbacks may therefore add or
            // remove listeners, and slow callbacks do not hold up other threads.
            foreach (CListenerInfo info in listener)
            {
                try
                {
                    //Dispatch result: parallel or sequence

                    if (param.DispatchResultAsync)
                    {
                        //Parallel

                        CThreadPool.GetSharedInstance().Add(new CCallBackItem((obj)=>
                            {
                                // Each subscriber becomes a separate pool item, so parallel
                                // callbacks run in no set order and this loop does not wait for
                                // them.
                                info.callback(param);

                            }, param));

                    }
                    else
                    {
                        //Sequence
                        info.callback(param);                        
                    }
                }
                catch (Exception ex)
                {
                    // Reached when a sequential callback throws or when queuing a parallel one
                    // fails. The listener is marked for removal and the loop continues with the
                    // rest.
                    list.Add(info);

                    Debug.WriteLine(string.Format("{0}-ListenerManager => detected broken client. Error: {1}", System.DateTime.Now.ToString("d/MMM/yy @ HH:mm:ss.fff"), ex.Message));
                }
            }

            if (list.Count > 0)
            {
                lock (_listener_lock_obj)
                {
                    foreach (CListenerInfo info in list)
                    {
                        // This removal runs under _listener_lock_obj, like every other change to
                        // the list.
                        _listener.Remove(info);
                    }
                }
            }
        }

        /// <summary>
        /// Find listener according to CmdID and CmdSessionID
        /// </summary>
        /// <param name="CmdID"></param>
        /// <param name="CmdSessionID"></param>
        /// <returns></returns>
        public List<CListenerInfo> FindListener(int CmdID, Guid CmdSessionID)
        {
            lock (_listener_lock_obj)
            {
                // This null differs from the empty list returned when listeners exist but none
                // match.
                if (_listener == null || _listener.Count==0)
                {
                    return null;
                }

                // The result is built in four passes over _listener, in this order: no CmdIDFilter
                // and an empty session filter (all messages); no CmdIDFilter and the message's
                // session; a CmdIDFilter containing CmdID with an empty session; a CmdIDFilter
                // containing CmdID and the message's session. Example with CmdID 7 and session S:
                // a listener with filter {3, 7} and Guid.Empty is taken in pass three. One with
                // {3} and Guid.Empty is not, and neither is one with no filter and session T.
                List<CListenerInfo> list = new List<CListenerInfo>();

                List<CListenerInfo> bySessionID;

                //Listener subscribes to all messages
                bySessionID = _listener.Where(n => 
                    n.CmdIDFilter == null && n.CmdSessionIDFilter == Guid.Empty
                    ).ToList();

                if (bySessionID != null && bySessionID.Count > 0)
                {
                    foreach (CListenerInfo info in bySessionID)
                    {
                        // Contains keeps a listener matched by more than one pass from being
                        // called twice. The first pass that matches decides its position in the
                        // result.
                        if (!list.Contains(info))
                        {
                            list.Add(info);
                        }
                    }
                }

                //Listener subscribes to message from a particular command session
                bySessionID = _listener.Where(n =>
                    n.CmdIDFilter == null && n.CmdSessionIDFilter == CmdSessionID).ToList();

                // When the message's CmdSessionID is Guid.Empty, this pass selects the same
                // listeners as the first one, and the Contains check skips them.
                if (bySessionID != null && bySessionID.Count > 0)
                {
                    foreach (CListenerInfo info in bySessionID)
                    {
                        if (!list.Contains(info))
                        {
                            list.Add(info);
                        }
                    }
                }


                
                //All listeners with specific CmdID 

                bySessionID = _listener.Where(n => 
                    (n.CmdIDFilter != null && n.CmdIDFilter.Where(m => m == CmdID).Count()>0)
                    && n.CmdSessionIDFilter == Guid.Empty
                    ).ToList();


                // CmdIDFilter is a collection of command IDs, and the Where/Count test is a
                // membership check, so one listener can follow several commands.
                if (bySessionID != null && bySessionID.Count > 0)
                {
                    foreach (CListenerInfo info in bySessionID)
                    {
                        if (!list.Contains(info))
                        {
                            list.Add(info);
                        }
                    }
                }


                // All listerners with the specific session id and CmdID
                bySessionID = _listener.Where(n =>
                    (n.CmdIDFilter != null && n.CmdIDFilter.Where(m=>m==CmdID).Count()>0)
                    && n.CmdSessionIDFilter == CmdSessionID).ToList();

                if (bySessionID != null && bySessionID.Count > 0)
                {
                    foreach (CListenerInfo info in bySessionID)
                    {
                        if (!list.Contains(info))
                        {
                            list.Add(info);
                        }
                    }
                }

                return list;
            }
        }


        /// <summary>
        /// Return the shared CListenerManager instance
        /// </summary>
        /// <returns></returns>
        public static CListenerManager GetSharedInstance()
        {
            //Create only one instance of the shared CListenerManager object
            if (_shared_listener == null)
            {
                // Second null check inside the lock: two threads can both see null above, and only
                // the first to enter the lock creates the instance.
                lock (_shared_listener_lock_obj)
                {
                    //Still has to check since another thread may running the same logic and set the value to non null
                    if (_shared_listener == null)
                    {
                        _shared_listener = new CListenerManager("Shared CListenerManager");
                    }
                }
            }

            return _shared_listener;
        }
    }



    /// <summary>
    /// The message passed to every matching callback. CmdID and CmdSessionID select the listeners,
    /// DispatchResultAsync chooses parallel or sequential calls, and the same instance is handed to
    /// each callback.
    /// </summary>
    public class CListenerParam : ICloneable
    {
        public int CmdID { get; set; }
        public Guid CmdSessionID { get; set; }

        public bool ShouldResponse { get; set; }

        /// <summary>
        /// true: dispatch result on parallel;
        /// false: dispatch result on sequence
        /// </summary>
        public bool DispatchResultAsync { get; set; }


        public Dictionary<string, object> Param { get; set; }

        /// <summary>
        /// Set only by the one-argument constructor or by Clone; the parameterless constructor
        /// leaves it null.
        /// </summary>
        public string sender { get; private set; }

        public List<object> Data { get; set; }

        public CListenerParam()
        {
            Param = new Dictionary<string, object>();
        }


        public CListenerParam(string sender)
        {
            Param = new Dictionary<string, object>();
            this.sender = sender;
        }


        #region ICloneable Members

        /// <summary>
        /// Copies the scalar fields and builds new Param and Data containers. Entries implementing
        /// ICloneable are cloned, while all others are shared with the source by reference. Param
        /// is always a new dictionary, empty when the source's Param is null, while Data stays null
        /// when the source's Data is null.
        /// </summary>
        public object Clone()
        {
            CListenerParam result = new CListenerParam();
            result.CmdID = CmdID;
            result.CmdSessionID = CmdSessionID;

            result.ShouldResponse = ShouldResponse;

            result.DispatchResultAsync = DispatchResultAsync;

            result.sender = sender;

            result.Param = new Dictionary<string, object>();

            ICloneable cloneable;

            if (Param != null)
            {
                foreach (KeyValuePair<string, object> p in Param)
                {
                    cloneable = p.Value as ICloneable;
                    if (cloneable != null)
                    {
                        result.Param[p.Key] = cloneable.Clone();
                    }
                    else
                    {
                        result.Param[p.Key] = p.Value;
                    }
                }
            }

            if (Data != null)
            {
                result.Data = new List<object>();
                foreach(object data in Data)
                {
                    cloneable = data as ICloneable;
                    if (cloneable != null)
                    {
                        result.Data.Add(cloneable.Clone());
                    }
                    else
                    {
                        result.Data.Add(data);
                    }
                }
            }

            return result;
        }

        #endregion
    }
}
