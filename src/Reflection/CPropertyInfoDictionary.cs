using Alnovo.Common;
using Alnovo.Threading;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Alnovo.Reflection
{
    /// <summary>
    /// Generic class for manipulating properties. This is used in Datalib.
    /// </summary>
    public class CPropertyInfoDictionary : Dictionary<string, PropertyInfo>
    {
        /// <summary>
        /// The main host object
        /// </summary>
        private object _obj_host = null;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="pi"></param>
        public CPropertyInfoDictionary(PropertyInfo[] pi)
        {
            // Key order follows the array; a duplicate name, including one differing only by case,
            // throws from Add.
            LoadProperties(pi);
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="obj"></param>
        public CPropertyInfoDictionary(object obj)
        {
            // This overload also attaches the object as host, unlike the Type and array overloads.
            if (obj == null)
            {
                throw new ArgumentNullException();
            }
            _obj_host = obj;
            // GetProperties returns only public properties, so private ones cannot be read or set
            // through this map.
            LoadProperties(obj.GetType().GetProperties());
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="t"></param>
        public CPropertyInfoDictionary(Type t)
        {
            if (t == null)
            {
                throw new ArgumentNullException();
            }
            LoadProperties(t.GetProperties());
        }

        /// <summary>
        /// Loads a list of property objects.
        /// </summary>
        /// <param name="pi"></param>
        public void LoadProperties(PropertyInfo[] pi)
        {
            for (int i = 0; i < pi.Length; i++)
            {
                // Keys are stored in the transformed form, so lookups must go through the indexer
                // or ContainsKey of this class.
                Add(GenerateKey(pi[i].Name), pi[i]);
            }
        }

        /// <summary>
        /// Gets a proper from a specified object
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="sProp_name">Property name</param>
        /// <returns></returns>
        public object GetValue(object obj, string sProp_name)
        {
            // A missing name throws KeyNotFoundException; names are matched without regard to
            // case.
            object prop_value = this[sProp_name].GetValue(obj, null);
            return prop_value;
        }

        /// <summary>
        /// Gets a proper from the host object
        /// </summary>
        /// <param name="sProp_name">Property name</param>
        /// <returns></returns>
        public object GetValue(string sProp_name)
        {
            // Host-based overloads need a host set by the object constructor or Attach.
            if (_obj_host == null)
                throw new Exception("Host object cannot be null. Please call Attach() method to attach the host object.");
            return GetValue(_obj_host, sProp_name);
        }

        /// <summary>
        /// Sets a proper value to the specified object.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="sProp_name">Property name</param>
        /// <param name="Value">Property value</param>
        public void SetValue(object obj, string sProp_name, object Value)
        {
            //Value should be type safe
            Value = CFuncs.ToSafeValue(this[sProp_name].PropertyType, Value);

            this[sProp_name].SetValue(obj, Value, null);
        }

        /// <summary>
        /// Sets a proper value to the host object.
        /// </summary>
        /// <param name="sProp_name">Property name</param>
        /// <param name="Value">Property value</param>
        public void SetValue(string sProp_name, object Value)
        {
            if (_obj_host == null)
                throw new Exception("Host object cannot be null. Please call Attach() method to attach the host object.");
            SetValue(_obj_host, sProp_name, Value);
        }

        /// <summary>
        /// Attach a host object
        /// </summary>
        /// <param name="obj_host">The object that going to host</param>
        public void Attach(object obj_host)
        {
            this._obj_host = obj_host;
        }

        /// <summary>
        /// Detach from the host object. The host will be set to null.
        /// </summary>
        public void Detach()
        {
            this._obj_host = null;
        }

        /// <summary>
        /// Gets and Sets the element that has the specified key.
        /// </summary>
        /// <param name="sProp_name"></param>
        /// <returns></returns>
        public new PropertyInfo this[string sProp_name]
        {
            // Hides the base indexer; a reference typed as Dictionary bypasses the key transform
            // and will not find entries.
            get { return base[GenerateKey(sProp_name)]; }
            set { base[GenerateKey(sProp_name)] = value; }
        }

        /// <summary>
        /// Generate a valid key based on a given value.
        /// This is to avoid the key conflicts with "Add", "Remove" and "Clear".
        /// </summary>
        /// <param name="sProp_name"></param>
        /// <returns></returns>
        private string GenerateKey(string sProp_name)
        {
            // Example: "Rpt_Id" becomes "krpt_id", so "RPT_ID" and "rpt_id" map to the same entry.
            return "k" + sProp_name.ToLowerInvariant();
        }

        /// <summary>
        /// Clear all the properties.
        /// </summary>
        public new void Clear()
        {
            // Also detaches the host, so host-based calls throw until Attach is called again.
            base.Clear();
            this._obj_host = null;
        }

        /// <summary>
        /// Determines whether the property contains an element with the specified key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public new bool ContainsKey(string key)
        {
            return base.ContainsKey(GenerateKey(key));
        }

        #region Static Methods 

            //thread-safe lock
            private readonly static object _lock_obj = new object();
            //the cached property collection
            private static Dictionary<Type, CPropertyInfoDictionary> _pi_cache = null;
            /// <summary>
            /// Get Property from the cache by using the object.
            /// * note: - this is to prevent repeated reflection property created (preventing memory leaks)
            /// </summary>
            /// <param name="obj"></param>
            /// <returns></returns>
            public static CPropertyInfoDictionary GetPropertyInfoFromCacheForObject(object obj)
            {
                CPropertyInfoDictionary pi = null;
                // Creates the cache lazily; the second check stops two threads from each creating
                // a dictionary.
                if (_pi_cache == null)
                {
                    lock (_lock_obj)
                    {
                        //Double-checked locking
                        if (_pi_cache == null)
                        {
                            _pi_cache = new Dictionary<Type, CPropertyInfoDictionary>();
                        }
                    }
                }

                // Dictionary is not thread safe, so lookups and inserts both run under the lock.
                CThreadFuncs.LockAndExecute(_lock_obj, () =>
                {
                    // obj must not be null; the lookup is by runtime type, not declared type.
                    Type type = obj.GetType();
                    if (!_pi_cache.TryGetValue(type, out pi))
                    {
                        //key not exists
                        //* instantiate the the property info and set it to the cache
                        pi = new CPropertyInfoDictionary(type.GetProperties());
                        _pi_cache[type] = pi;
                    }
                });

                return pi;
            }

            /// <summary>
            /// Filter the properties by a given type
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="target_type"></param>
            /// <returns></returns>
            public static string[] FilterPropertyNameByType(object obj, Type target_type)
            {
                PropertyInfo[] prop_list;
                List<String> retVal = new List<string>();

                // Matches exact type only, so a derived type or a nullable form of target_type
                // does not match.
                prop_list = obj.GetType().GetProperties();

                foreach (PropertyInfo p in prop_list)
                {
                    if (p.PropertyType == target_type)
                    {
                        retVal.Add(p.Name);
                    }
                }
                return retVal.ToArray();
            }
            #endregion

    }
}
