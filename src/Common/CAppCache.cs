/*
 * Keeps named values in insertion order inside a private OrderedDictionary, reachable by key or by
 * position, and labels the bag with a random GUID. The indexers and the add, insert, remove and
 * clear methods take one private lock, and SyncRoot hands that lock to callers who need several
 * calls to act as one. Insert replaces an entry by removing and re-adding it, and Abandon issues a
 * new identifier and empties the bag. Dispose drops both the storage and the lock object, after
 * which the instance is no longer usable.
 */
using System;
using System.Web;
using System.Web.Caching;
using System.Collections;
using System.Collections.Specialized;

namespace Alnovo.Common
{
    /// <summary>
    /// Represents a Cache Session
    /// </summary>
    public sealed class CAppCache : ICollection, IDisposable
    {
        private OrderedDictionary _oItems = new OrderedDictionary();
        /// <summary>
        /// Regenerated only by Abandon; SessionID exposes it as hyphenated GUID text.
        /// </summary>
        private Guid _session_id = Guid.NewGuid();

        private object _sync_obj = new object();

        public CAppCache()
        {
        }

        /// <summary>
        /// Positions follow insertion order; an index outside 0..Count-1 throws from
        /// OrderedDictionary.
        /// </summary>
        public object this[int index]
        {
            get
            {
                lock (_sync_obj)
                {
                    object oValue = _oItems[index];
                    return oValue;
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
        /// Reading a missing name returns null; assigning adds a new name at the end or replaces an
        /// existing value in place, keeping its position.
        /// </summary>
        public object this[string name]
        {
            get
            {
                lock (_sync_obj)
                {
                    object oValue = _oItems[name];
                    return oValue;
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
        /// Gives the bag a fresh identity and then empties it; unlike after Dispose, the object
        /// stays usable.
        /// </summary>
        public void Abandon()
        {
            _session_id = Guid.NewGuid();
            Clear();
        }

        public void Add(string name, object value)
        {
            // Add throws if the name is already present.
            lock (_sync_obj)
            {
                _oItems.Add(name, value);
            }
        }

        public void Insert(string key, object value, CacheDependency dependencies, DateTime absoluteExpiration, TimeSpan slidingExpiration)
        {
            // The lock is re-entrant, so calling Remove while already holding it does not
            // deadlock. Removing first means an existing key is replaced and moves to the end of
            // the order, and a missing key is simply added.
            lock (_sync_obj)
            {
                Remove(key);
                _oItems.Add(key, value);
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

        #region IDisposable 成员

        /// <summary>
        /// Because _sync_obj is set to null, any later call that locks, such as the indexers or
        /// Add, throws ArgumentNullException. Dispose itself can run twice without error.
        /// </summary>
        public void Dispose()
        {
            if (_oItems != null)
            {
                _oItems.Clear();
                _oItems = null;
            }

            _sync_obj = null;
        }

        #endregion
    }
}
