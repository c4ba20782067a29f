/*
 * Loads rows for type T through a CAdapter, as a list of T, a single T or a DataTable. Each query
 * shape has one overload that opens and disposes its own adapter and one that uses the caller's
 * adapter. A new T is set as the CSql's ParentObject; then either raw SELECT text is assigned or a
 * caller delegate fills in the CSql, and the adapter runs it. Errors inside the query are logged
 * through CLogEx and become a null result rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI.WebControls;

using Alnovo.Common;

using DbType = System.Data.DbType;

namespace Alnovo.DB.DataLib {
    public class CQuery<T> where T : class, new() {

        #region Get

        #region GetObjectList

        public List<T> GetDataList(string select_statement) {
            // The adapter lives only for this call; use the CAdapter overload to run several
            // queries on one adapter.
            using (CAdapter ad = new CAdapter()) {
                return GetDataList(ad, select_statement);
            }
        }

        public List<T> GetDataList(CAdapter ad, string select_statement) {
            List<T> rst = null;

            try {
                T obj = new T();

                CSql sql = new CSql();
                sql.ParentObject = obj;
                // Regeneration is turned off before Sql is set, so the adapter runs
                // select_statement as written.
                sql.RegenerateSqlStatement = false;
                sql.Sql = select_statement;

                // The cast expects Select to return a List<T>. Any other result throws
                // InvalidCastException, which the catch logs, and null is returned.
                rst = (List<T>)ad.Select(obj, sql);
            }
            catch (Exception ex) {
                CLogEx.AppendError(ex);
            }

            return rst;
        }

        public List<T> GetDataList(GenerateWhereClauseHandler gen_where_clause) {
            using (CAdapter ad = new CAdapter()) {
                return GetDataList(ad, gen_where_clause);
            }
        }

        public List<T> GetDataList(CAdapter ad, GenerateWhereClauseHandler gen_where_clause) {
            List<T> rst = null;

            try {
                T obj = new T();

                CSql sql = new CSql();
                sql.ParentObject = obj;
                // The delegate receives the CSql with ParentObject already set and adds its
                // conditions. An exception it throws is logged and yields null.
                gen_where_clause(sql);

                rst = (List<T>)ad.Select(obj, sql);
            }
            catch (Exception ex) {
                CLogEx.AppendError(ex);
            }

            return rst;
        }
        #endregion

        #region GetObject

        public T GetData(string select_statement) {
            using (CAdapter ad = new CAdapter()) {
                return GetData(ad, select_statement);
            }
        }

        public T GetData(CAdapter ad, string select_statement) {
            List<T> ofl = null;

            try {
                T obj = new T();

                CSql sql = new CSql();
                sql.ParentObject = obj;
                sql.RegenerateSqlStatement = false;
                sql.Sql = select_statement;
                ofl = (List<T>)ad.Select(obj, sql);
                // Only the first row is returned when several match. An empty or null list falls
                // through to default(T), which is null because T is a class.
                if (!CFuncs.IsEmpty(ofl)) {
                    return ofl[0];
                }
            }
            catch (Exception ex) {
                CLogEx.AppendError(ex);
            }

            return default(T);
        }


        public T GetData(GenerateWhereClauseHandler gen_where_clause) {
            using (CAdapter ad = new CAdapter()) {
                return GetData(ad, gen_where_clause);
            }
        }
        public T GetData(CAdapter ad, GenerateWhereClauseHandler gen_where_clause) {
            // These checks sit outside the try, so a null adapter or delegate throws instead of
            // being logged like query errors.
            if (ad == null) {
                throw new ArgumentNullException("ad cannot be nlll");
            }
            if (gen_where_clause == null) {
                throw new ArgumentNullException("gen_where_clause cannot be null");
            }

            List<T> lstRst = null;

            try {
                T obj = new T();
                CSql sql = new CSql();
                sql.ParentObject = obj;
                gen_where_clause(sql);

                lstRst = (List<T>)ad.Select(obj, sql);
                if (!CFuncs.IsEmpty(lstRst)) {
                    return lstRst[0];
                }
            }
            catch (Exception ex) {
                CLogEx.AppendError(ex);
            }

            return default(T);
        }

        #endregion

        #region GetTable

        public DataTable GetDataTable(string select_statement) {
            using (CAdapter ad = new CAdapter()) {
                return GetDataTable(ad, select_statement);
            }
        }

        public DataTable GetDataTable(CAdapter ad) {
            // An empty statement leaves regeneration on, so the CSql builds the statement from the
            // T instance alone.
            return GetDataTable(ad, string.Empty);
        }

        public DataTable GetDataTable(CAdapter ad, string select_statement) {
            DataTable dt = null;

            try {
                T obj = new T();

                CSql sql = new CSql();
                sql.ParentObject = obj;
                if (!CFuncs.IsEmpty(select_statement)) {
                    sql.RegenerateSqlStatement = false;
                    sql.Sql = select_statement;
                }

                dt = ad.GetTable(sql);

                return dt;
            }
            catch (Exception ex) {
                CLogEx.AppendError(ex);
            } 

            return null;
        }

        public DataTable GetDataTable(GenerateWhereClauseHandler gen_where_clause) {
            using (CAdapter ad = new CAdapter()) {
                return GetDataTable(ad, gen_where_clause);
            }
        }

        public DataTable GetDataTable(CAdapter ad, GenerateWhereClauseHandler gen_where_clause) {
            if (ad == null) {
                throw new ArgumentNullException("ad cannot be nlll");
            }
            if (gen_where_clause == null) {
                throw new ArgumentNullException("gen_where_clause cannot be null");
            }

            DataTable dt = null;

            try
            {
                T obj = new T();

                CSql sql = new CSql();
                sql.ParentObject = obj;
                gen_where_clause(sql);
                dt = ad.GetTable(sql);

                return dt;
            }
            catch (Exception ex)
            {
                CLogEx.AppendError(ex);
            }

            return null;
        }
        #endregion

        #endregion

        /// <summary>
        /// Callback type for the delegate overloads; it edits the CSql in place and returns
        /// nothing.
        /// </summary>
        public delegate void GenerateWhereClauseHandler(CSql sql);
    }
}
