/*
 * Stores shared values the same way as CAppCache: they live in insertion order in a private
 * OrderedDictionary, addressed by name or by position, and a random GUID serves as the bag's
 * identifier. The indexers and the add, remove and clear methods serialize on one private lock
 * object that SyncRoot also exposes. Abandon gives the bag a new identifier and clears it. There
 * is no Insert or Dispose, so the lock object lasts as long as the instance.
 */
using System;
using System.Web;
using System.Collections;
using System.Collections.Specialized;
using Alnovo;

namespace Alnovo.Common
{
    /// <summary>
    /// Represents a Session State value bag that is shared among multiple applications.
    /// </summary>
    public sealed class CAppSession : ICollection
    {
        private OrderedDictionary _oItems = new OrderedDictionary();
        /// <summary>
        /// Changes only in Abandon; read through SessionID as hyphenated GUID text.
        /// </summary>
        private Guid _session_id = Guid.NewGuid();

        private object _sync_obj = new object();

        public CAppSession()
        {

        }

        public object this[int index]
        {
            get
            {
                lock (_sync_obj)
                {
                    return _oItems[index];
                }
            }

            set
            {
                lock (_sync_obj)
                {
                    _oItems[index] = value;
                }
            }
        }

        /// <summary>
        /// A missing name reads as null; assigning to an existing name replaces its value without
        /// moving it, while a new name is appended at the end.
        /// </summary>
        public object this[string name]
        {
            get
            {
                lock (_sync_obj)
                {
                    return _oItems[name];
                }
            }

            set
            {
                lock (_sync_obj)
                {
                    _oItems[name] = value;
                }
            }
        }

        /// <summary>
        /// Replaces the identifier first and then empties the bag under the lock, leaving the
        /// instance ready for reuse.
        /// </summary>
        public void Abandon()
        {
            _session_id = Guid.NewGuid();
            Clear();
        }

        public void Add(string name, object value)
        {
            // Add throws on a duplicate name.
            lock (_sync_obj)
            {
                _oItems.Add(name, value);
            }
        }

        public void Clear()
        {
            lock (_sync_obj)
            {
                _oItems.Clear();
            }
        }

        /// <summary>
        /// Remove the value by key
        /// </summary>
        /// <param name="name"></param>
        public void Remove(string name)
        {
            lock (_sync_obj)
            {
                // Removing a name that is not present leaves the bag unchanged and does not throw.
                _oItems.Remove(name);
            }
        }

        public void RemoveAll()
        {
            lock (_sync_obj)
            {
                _oItems.Clear();
            }
        }

        public void RemoveAt(int index)
        {
            lock (_sync_obj)
            {
                // Positions follow insertion order, so removing position 0 drops the oldest
                // remaining entry and shifts the rest down by one.
                _oItems.RemoveAt(index);
            }
        }

        public string SessionID
        {
            get
            {
                return _session_id.ToString();
            }
        }

        #region ICollection 成员

        public bool IsSynchronized
        {
            get { return true; }
        }

        public object SyncRoot
        {
            get { return _sync_obj; }
        }

        public int Count
        {
            get { return _oItems.Count; }
        }

        public void CopyTo(Array array, int index)
        {
            _oItems.CopyTo(array, index);
        }

        #endregion

        #region IEnumerable 成员

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _oItems.GetEnumerator();
        }

        public IEnumerator GetEnumerator()
        {
            lock (_sync_obj)
            {
                return _oItems.GetEnumerator();
            }
        }
        #endregion
    }
}
