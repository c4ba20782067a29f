using Alnovo.Common;
using System;
using System.Collections.Generic;

namespace Alnovo.Messaging
{
    /// <summary>
    /// One subscriber: a callback plus optional command id and session id filters.
    /// </summary>
    public class CListenerInfo
    {
        /// <summary>
        /// Setters are private, so the filters are fixed once the listener is built.
        /// </summary>
        public Action<CListenerParam> callback { get; private set; }
        /// <summary>
        /// Null when not given; only the constructors that take a list set it.
        /// </summary>
        public List<int> CmdIDFilter { get; private set; }
        /// <summary>
        /// Guid.Empty when not given, which is how a listener without a session filter can be told
        /// apart.
        /// </summary>
        public Guid CmdSessionIDFilter { get; private set; }

        /// <summary>
        /// Create a listener to listen to all the messages
        /// </summary>
        /// <param name="callback"></param>
        public CListenerInfo(Action<CListenerParam> callback)
        {
            this.callback = callback;
        }

        /// <summary>
        /// Create a listener to listen a list of message command IDs
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="cmdIDFilter"></param>
        public CListenerInfo(Action<CListenerParam> callback, List<int> cmdIDFilter)
        {
            this.callback = callback;
            this.CmdIDFilter = cmdIDFilter;
        }

        /// <summary>
        /// Create a listener to listen messages base on command session ID
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="cmdSessionIDFilter"></param>
        public CListenerInfo(Action<CListenerParam> callback, Guid cmdSessionIDFilter)
        {
            this.callback = callback;
            this.CmdSessionIDFilter = cmdSessionIDFilter;
        }

        /// <summary>
        /// Create a listener to listen to a list of message id based on command session ID
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="cmdSessionIDFilter"></param>
        /// <param name="cmdIDFilter"></param>
        public CListenerInfo(Action<CListenerParam> callback, Guid cmdSessionIDFilter, List<int> cmdIDFilter)
        {
            this.callback = callback;
            this.CmdSessionIDFilter = cmdSessionIDFilter;
            this.CmdIDFilter = cmdIDFilter;
        }
    }
}
