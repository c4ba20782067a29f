/*
 * Binds one fixed cache key to a typed object. Add, Expired and GetFromCache pass the key given to
 * the constructor to the explicit ICache<T> methods, which delegate to the CFuncs cache helpers.
 */
using Alnovo.ComponentModel;

namespace Alnovo.Common
{
    public class CSimpleCache<T> : ICache<T> 
        where T : class
    {
        private string _cache_name;

        public CSimpleCache(string cache_name)

        {
            _cache_name = cache_name;
        }

        /// <summary>
        /// Accepts any object, but GetFromCache casts what is read back to T, so the object added
        /// must be a T for that read to succeed.
        /// </summary>
        public void Add(object cache_object)
        {
            ((ICache<T>)this).Cache(_cache_name, cache_object);
        }

        public void Expired()
        {
            ((ICache<T>)this).CacheExpired(_cache_name);
        }

        public T GetFromCache()
        {
            return ((ICache<T>)this).GetFromCache(_cache_name);
        }

        #region ICache Members

        void ICache<T>.Cache(string cache_name, object cache_object)
        {
            CFuncs.Cache_AddItem(cache_name, cache_object, 5, null);
        }

        void ICache<T>.CacheExpired(string cache_name)
        {
            CFuncs.Cache_RemoveItem(cache_name);
        }

        T ICache<T>.GetFromCache(string cache_name)
        {
            T t = (T)CFuncs.Cache_GetItem(cache_name);
            return t;
        }

        #endregion
    }
}
