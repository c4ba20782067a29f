/*
 * Declares storing an object under a name, expiring that name, and reading the entry back typed as
 * T.
 */
using System.CodeDom;

using Alnovo.DB.DataLib;

namespace Alnovo.ComponentModel {
    public interface ICache<T> where T : class {

        void Cache(string cache_name, object cache_object);

        void CacheExpired(string cache_name);

        T GetFromCache(string cache_name);
    }
}
