/*
 * Creates, behind the untyped IObjectFactory interface, either a new T through its parameterless
 * constructor or an empty List<T>, each returned as object.
 */
using System;
using System.Collections.Generic;

namespace Alnovo.DB.DataLib {
    public class CObjectFactory<T> : IObjectFactory where T : new() {

        #region IObjectFactory Members

        public object CreateObject() {
            var obj = Activator.CreateInstance<T>();
            return obj;
        }

        public object CreateList() {
            var list = new List<T>();
            return list;
        }

        #endregion
    }
}
