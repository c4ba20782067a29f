/*
 * Keeps CSql objects keyed by their Name. Add rejects a repeated name with
 * CSqlNameAlreadyExistException. The indexer returns a Clone of the stored entry, while
 * GetOriginalObjectInstance returns the stored object itself.
 */
using System;
using System.Collections.Generic;

namespace Alnovo.DB.DataLib
{
    public class CSqlList : Dictionary<string, CSql>
    {
        public CSqlList()
        { }

        public void Add(CSql sql)
        {
            // Checking first raises the named exception instead of Dictionary's ArgumentException.
            if (this.ContainsKey(sql.Name))
                throw new CSqlNameAlreadyExistException(sql.Name);

            base.Add(sql.Name, sql);
        }

        public CSql GetOriginalObjectInstance(String sql_name)
        {
            CSql sql = base[sql_name];
            return (sql);
        }

        /// <summary>
        /// Hides the base indexer only when typed as CSqlList; an unknown name throws
        /// KeyNotFoundException.
        /// </summary>
        public new CSql this[String sql_name]
        {
            get
            {
                CSql sql = base[sql_name];
                CSql new_sql = (CSql)sql.Clone();
                return (new_sql);
            }
        }
    }
}
