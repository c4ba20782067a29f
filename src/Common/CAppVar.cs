/*
 * Keeps process-wide named objects in one static Dictionary guarded by a private lock object.
 * Every read, write and removal goes through AccessAppVar, which tries to take the lock a few
 * times with short, partly random waits. When it cannot get the lock it gives up quietly, so under
 * heavy contention a get may return null and a set or remove may not happen. InvokeSafely offers
 * the same bounded retry for any caller-supplied lock, with an added pause between attempts.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using Alnovo.Threading;

namespace Alnovo.Common
{
    /// <summary>
    /// Stores variables in application memory without hitting Application State
    /// </summary>
    public static class CAppVar
    {
        static CAppVar()
        {
            InitAppDict();
        }
        /// <summary>
        /// Field initializers run before the static constructor body, so this null is assigned
        /// first and InitAppDict then creates the dictionary.
        /// </summary>
        private static Dictionary<string, object> _app_dict = null;
        private static readonly object _app_dict_lock_obj = new object();

        private static void InitAppDict()
        {
            if (_app_dict == null)
            {
                lock (_app_dict_lock_obj)
                {
                    if (_app_dict == null)
                    {
                        _app_dict = new Dictionary<string, object>();
                    }
                }
            }
        }

        public static object GetAppVar(string key)
        {
            object obj = null;
            // obj stays null both when the key is absent and when the lock could not be taken, so
            // callers cannot tell those cases apart.
            AccessAppVar(() => { _app_dict.TryGetValue(key, out obj); });
            return obj;
        }

        public static void SetAppVar(string key, object val)
        {
            AccessAppVar(() =>
            {
                // The indexer adds a new key or overwrites the value of an existing one.
                _app_dict[key] = val;
            });
        }

        public static void RemoveAppVar(string key)
        {
            AccessAppVar(() =>
            {
                if (_app_dict.ContainsKey(key))
                {
                    _app_dict.Remove(key);
                }
            });
        }

        /// <summary>
        /// Tries max_times to take the lock; when all fail, the callback is not run.
        /// </summary>
        public static void AccessAppVar(Action callback)
        {
            // The first attempt waits 10 ms; each retry waits a fresh value from
            // CThreadFuncs.GenRandomValue(0, 100), spreading out competing callers, for five
            // attempts in all.
            int timeout_in_ms = 10;
            const int max_times = 5;
            for (int i = 0; i < max_times; i++)
            {
                if (Monitor.TryEnter(_app_dict_lock_obj, timeout_in_ms))
                {
                    try
                    {
                        callback();
                    }
                    finally
                    {
                        Monitor.Exit(_app_dict_lock_obj);
                    }
                    return;
                }
                timeout_in_ms = CThreadFuncs.GenRandomValue(0, 100);
            }
        }

        public static void InvokeSafely(object lock_obj, Action callback)
        {
            Debug.Assert(lock_obj.IsNotNull());
            if (lock_obj.IsNull())
            {
                throw new ArgumentNullException("lock_obj param cannot be null");
            }

            int timeout_in_ms = 10;
            const int max_times = 5;

            for (int i = 0; i < max_times; i++)
            {
                if (Monitor.TryEnter(lock_obj, timeout_in_ms))
                {
                    try
                    {
                        callback();
                    }
                    finally
                    {
                        Monitor.Exit(lock_obj);
                    }
                    return;
                }
                // Unlike AccessAppVar, this also pauses through SleepAWhile before each retry, on
                // top of the wait passed to TryEnter.
                CThreadFuncs.SleepAWhile();
                timeout_in_ms = CThreadFuncs.GenRandomValue(0, 100);
            }
        }
    }
}
