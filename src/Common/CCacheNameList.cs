/*
 * Builds cache keys from a table name, an object-type suffix and optional key arguments, and
 * reads, writes and removes web cache entries. Each of these runs under the lock object that
 * CFuncs.Cache_GetLockObject returns for that key. A key is the name plus the suffix, then "$"
 * plus each non-empty argument, which lets expiry find every entry of a table and type by a
 * lowercase prefix match on name + suffix + "$". Add stores only when GetCache finds nothing, so
 * an entry already present is never overwritten in place; it must be expired or removed first.
 */
using System ;
using System.Collections ;
using System.Collections.Generic ;
using Alnovo.Threading ;
using System.Web ;
using System.Web.Caching ;

namespace Alnovo.Common
{
    /// <summary>
    /// Encapsulate common cache operations, such as adding, removing,
    /// expiring cached object.
    /// </summary>
    public class CCacheNameList
    {
        /// <summary>
        /// Joins key arguments and also closes the prefix that DoExpireByTableName matches.
        /// </summary>
        private const String _cache_name_separator = "$";        
        public const string DATA_LIST_POSTFIX = "list";
        public const string DATA_TABLE_POSTFIX = "table";
        public const string DATA_CLASS_POSTFIX = "class";

        public enum CacheObjectType
        {
            DATA_LIST = 0,
            DATA_TABLE = 1,
            DATA_CLASS = 2,
            CUSTOM = 3,
        }

        /// <summary>
        /// Example: ("Users", DATA_CLASS, 42) gives "Usersclass$42". A null args array, which is
        /// what the two-argument GetCache and Add overloads pass, gives "Usersclass$". An empty
        /// array adds no separator at all, yielding "Usersclass", a key the prefix-based expiry
        /// does not match.
        /// </summary>
        public static String GenCacheName(String table_name,CacheObjectType cache_object_type, params object[] args)
        {
            if (CFuncs.IsEmpty(table_name)) throw new System.ArgumentNullException();

            String cache_key = table_name + GetCacheNamePostfix(cache_object_type);

            if (args != null)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    if (!CFuncs.IsEmpty(args[i]))
                    {
                        cache_key += _cache_name_separator + CFuncs.ToStr(args[i]);
                    }
                }
            }
            else
            {
                cache_key += _cache_name_separator;
            }

            return cache_key;
        }


        /// <summary>
        /// Expires only the list-type keys of this table, because bAll_object_types is false.
        /// </summary>
        public static void ExpireObjectList(String table_name)
        {
            ExpireByTableName(table_name + DATA_LIST_POSTFIX, false);
        }

        public static void ExpireDataTable(String table_name)
        {
            ExpireByTableName(table_name + DATA_TABLE_POSTFIX, false);

        }

        public static void ExpireDataClass(String table_name)
        {
            ExpireByTableName(table_name + DATA_CLASS_POSTFIX, false);

        }

        public static void ExpireByTableName(String table_name)
        {
            ExpireByTableName(table_name, true);
        }

        /// <summary>
        /// Uses the object's TableName with every object type included; a null object throws
        /// ArgumentNullException.
        /// </summary>
        public static void ExpireByTableName(ITableName tb)
        {
            if (tb == null)
            {
                throw new ArgumentNullException();
            }

            ExpireByTableName(tb.TableName, true);
        }

        /// <summary>
        /// Example: ("Users", true) collects Usersclass, Userslist, Userstable and Users, so keys
        /// starting with any of those plus "$" are removed. The last prefix covers CUSTOM keys,
        /// whose suffix is empty.
        /// </summary>
        public static void ExpireByTableName(String table_name, bool bAll_object_types)
        {
            List<String> names = new List<string>();

            //remove all cached keys
            if (bAll_object_types)
            {
                names.Add(table_name + DATA_CLASS_POSTFIX);
                names.Add(table_name + DATA_LIST_POSTFIX);
                names.Add(table_name + DATA_TABLE_POSTFIX);
            }

            names.Add(table_name);

            DoExpireByTableName(names.ToArray());
        }

        protected static void DoExpireByTableName(String[] table_name)
        {
            if (table_name == null)
            {
                throw new ArgumentNullException();
            }

            // An empty list returns before touching the cache; a null result from
            // CFuncs.Cache_GetWebCache also ends the call quietly.
            if (table_name.Length == 0) return;

            Cache web_cache = CFuncs.Cache_GetWebCache();

            if (web_cache == null)
            {
                return;
            }

            // Both the cached key and each prefix are lowercased, so matching ignores case; a key
            // is removed when it starts with a prefix followed by "$".
            foreach (DictionaryEntry entry in web_cache)
            {
                String key = CFuncs.ToStr(entry.Key).ToLower();

                for (int i = 0; i < table_name.Length; i++)
                {
                    String key_check = table_name[i].ToLower() + _cache_name_separator;

                    if (key.IndexOf(key_check) == 0)
                    {
                        //possible that the item has already been removed
                        //so adding lock here.
                        CThreadFuncs.LockAndExecute(CFuncs.Cache_GetLockObject(entry.Key.ToStr()), () =>
                        {
                            CFuncs.Cache_RemoveItem(CFuncs.ToStr(entry.Key));
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Remove item from cache by name
        /// </summary>
        /// <param name="cache_name"></param>
        public static void Remove(string cache_name)
        {
            CThreadFuncs.LockAndExecute(CFuncs.Cache_GetLockObject(cache_name.ToStr()), () =>
            {
                CFuncs.Cache_RemoveItem(cache_name);
            });
        }

        public static object GetCache(String table_name, CacheObjectType cache_object_type)
        {
            return GetCache(table_name, cache_object_type, null);
        }

        /// <summary>
        /// Get cached object with the speicfied table_name and other opitional
        /// arguments. if cached object is not found, expire the item because
        /// it is missing.
        /// </summary>
        /// <param name="table_name">name of CDataTable</param>
        /// <param name="args">the PK or other optional arguments to identify the object</param>
        /// <returns></returns>
        public static object GetCache(String table_name, CacheObjectType cache_object_type, params object[] args)
        {
            String cache_name = GenCacheName(table_name, cache_object_type, args);


            object result = null;


            // The read takes the key's lock, so it does not interleave with an add or removal of
            // the same key made through these methods.
            CThreadFuncs.LockAndExecute(CFuncs.Cache_GetLockObject(cache_name.ToStr()), () =>
            {
                result = CFuncs.Cache_GetItem(cache_name);
            });

            //data missing, remove the key
            if (result == null) Remove(cache_name);

            return result;
        }

        /// <summary>
        /// Add object to cache with expiration( expire_in_minutes )
        /// Series of string named "table_name" and optional "args"
        /// </summary>
        /// <param name="object_to_cache"></param>
        /// <param name="expire_in_minutes"></param>
        /// <param name="table_name"></param>
        /// <param name="args">opitional key params used to form key</param>
        public static void Add(object object_to_cache, int expire_in_minutes, String table_name, CacheObjectType cache_object_type, params object[] args)
        {
            String cache_name = GenCacheName(table_name, cache_object_type, args);

            // Looks for an existing entry first; when one is found the call does nothing, and the
            // new object and its expiry are discarded.
            object c = GetCache(table_name, cache_object_type, args);
            if (c == null)
            {
                CThreadFuncs.LockAndExecute(CFuncs.Cache_GetLockObject(cache_name.ToStr()), () =>
                {
                    // expire_in_minutes reaches CFuncs.Cache_AddItem as a nullable int; the
                    // overloads without it pass 5 minutes.
                    CFuncs.Cache_AddItem(cache_name, object_to_cache, (int?)expire_in_minutes);
                });
            }
        }

        public static void Add(object object_to_cache, String table_name, CacheObjectType cache_object_type)
        {
            Add(object_to_cache, table_name, cache_object_type, null);
        }

        public static void Add(object object_to_cache, String table_name, CacheObjectType cache_object_type, params object[] args)
        {
            Add(object_to_cache, 5, table_name, cache_object_type, args);
        }

        /// <summary>
        /// CUSTOM and any value outside the enum give an empty suffix, so such keys begin with the
        /// bare table name.
        /// </summary>
        public static string GetCacheNamePostfix(CacheObjectType cache_object_type)
        {
            string postfix = string.Empty;
            switch (cache_object_type)
            {
                case CacheObjectType.DATA_LIST:
                    postfix = DATA_LIST_POSTFIX;
                    break;

                case CacheObjectType.DATA_TABLE:
                    postfix = DATA_TABLE_POSTFIX;
                    break;

                case CacheObjectType.DATA_CLASS:
                    postfix = DATA_CLASS_POSTFIX;
                    break;

                case CacheObjectType.CUSTOM:
                    postfix = string.Empty;
                    break;
            }

            return postfix;
        }

        /// <summary>
        /// Behaves like Remove: only the exactly named key is removed, under its own lock, with no
        /// prefix matching.
        /// </summary>
        public static void Expire(string cache_name)
        {
            CThreadFuncs.LockAndExecute(CFuncs.Cache_GetLockObject(cache_name.ToStr()), () =>
            {
                CFuncs.Cache_RemoveItem(cache_name);
            });
        }
    }
}
