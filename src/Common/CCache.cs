using System.Web;
using Alnovo ;
using Alnovo.Threading ;

namespace Alnovo.Common
{
    /// <summary>
    /// Provides a safe and easy-to-use interface to the caching system.
    /// Making it easy to manage cache by classes.  this is a little different
    /// from CCacheNameList, which provides more fined granularity, while also
    /// need more effort to use.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CCache<T>
        where T : class
    {
        /// <summary>
        /// Get a cache object by a specific type.  The type must be
        /// derived from class.
        /// </summary>
        /// <returns></returns>
        public static T GetObject()
        {
            // The key is the full type name with the class postfix, so each type T has one cache
            // slot.
            T value = (T)CCacheNameList.GetCache(typeof(T).ToString(), CCacheNameList.CacheObjectType.DATA_CLASS);

            return value;
        }

        /// <summary>
        /// Get a cache object by a specific type.  The type must be
        /// derived from class.
        /// </summary>
        /// <returns></returns>
        public static object GetObjectBase()
        {
            object value = (object)CCacheNameList.GetCache(typeof(T).ToString(), CCacheNameList.CacheObjectType.DATA_CLASS);

            return value;
        }

        /// <summary>
        /// Stores obj under T's key for the default five minutes, and does nothing if the slot
        /// already holds a value.
        /// </summary>
        public static void Add(object obj)
        {
            CCacheNameList.Add(obj, typeof(T).ToString(), CCacheNameList.CacheObjectType.DATA_CLASS);
        }

        /// <summary>
        /// Only keys built from T's type name plus the class postfix are removed.
        /// </summary>
        public static void Expired()
        {
            CCacheNameList.ExpireDataClass(typeof(T).ToString());
        }
    }
}
