/*
 * Indexes PropertyInfo objects by lower-cased name so that lookups ignore case.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Alnovo.DB.DataLib
{
    public class CPropertyDictionary : Dictionary<string, PropertyInfo>
    {
        #region Constructor
        
        public CPropertyDictionary(PropertyInfo[] pis)
        {
            for (int i = 0; i < pis.Length; i++)
            {
                // Names that differ only in case collide here, and Add throws ArgumentException.
                Add(pis[i].Name.ToLower(), pis[i]);
            }
        }

        #endregion

        #region Get

        /// <summary>
        /// Hides the base indexer, so keys are lower-cased only when called through this type.
        /// </summary>
        public new PropertyInfo this[string key]
        {
            get
            {
                return base[key.ToLower()];
            }
        }

        #endregion
    }
}
