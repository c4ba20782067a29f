/*
 * Produces formatted document numbers by drawing the next number from a counter and wrapping it
 * with a prefix, a number format and a postfix read from system properties. Construction takes
 * either a host object implementing ISharedDb2 and ISharedDbTrans2 or a CAdapter, which supply the
 * connection and transaction. The instance methods pass these into the static FmtDocNo2, which
 * does the lookup and formatting. The counter call and the property reads therefore run on the
 * caller's connection and transaction.
 */
using System;
using Alnovo.Common.Data;
using CF = Alnovo.Common.CFuncs;
using System.Data.Common;
using Alnovo.DB.DataLib;

namespace Alnovo.Common
{
    public class CDocFormatterV2 : IDisposable
    {
        protected ISharedDb2 _DbConn2 = null;
        protected ISharedDbTrans2 _DbTrans2 = null;
        protected object _obHost_cls = null;
        protected string _sTb_name = string.Empty;

        /// <summary>
        /// This constructor leaves the connection fields null, so the instance methods need one of
        /// the other constructors; only the static FmtDocNo2 works from such an instance.
        /// </summary>
        public CDocFormatterV2()
        {

        }

        public CDocFormatterV2(Object host_cls)
        {
            if (host_cls.IsNull()) throw new Exception("host_cls object instance cannot be null");
            if (!(host_cls is ISharedDb2)) throw new Exception("The host_cls object instance did not implment Alnovo.Common.ISharedDbConn2 interface");
            if (!(host_cls is ISharedDbTrans2)) throw new Exception("The host_cls object instance did not implment Alnovo.Common.ISharedDbTrans2 interface");

            _DbConn2 = (ISharedDb2)host_cls;
            _DbTrans2 = (ISharedDbTrans2)host_cls;
            _obHost_cls = host_cls;

            // The table name is optional and stays empty when the host does not implement
            // ITableName.
            if (host_cls is ITableName)
            {
                _sTb_name = ((ITableName)host_cls).TableName;
            }
        }

        public CDocFormatterV2(CAdapter ad)
        {
            _DbConn2 = ad.GetSharedDb2Interface();
            _DbTrans2 = ad.GetSharedDbTrans2Interface();
        }

        public string FmtDocNo2(string sDoc_no_code, string sPrefix_code, string sPostfix_code, string sDoc_fmt_code)
        {
            // Takes the next value of the counter named by sDoc_no_code within the current
            // transaction, then formats it.
            long lDoc_no = CLastID.GetNewID(_DbConn2.DbConn, _DbTrans2.DbTrans, sDoc_no_code);
            return FmtDocNo2(_DbConn2.DbConn, _DbTrans2.DbTrans, lDoc_no
                , sPrefix_code, sPostfix_code, sDoc_fmt_code);
        }

        public string FmtDocNoByCo2(long lCo_id, string sDoc_no_code, string sPrefix_code, string sPostfix_code, string sDoc_fmt_code)
        {
            // Works like FmtDocNo2, but the counter is keyed by lCo_id as well as by the code.
            long lDoc_no = CCoLastID.GetNewID(_DbConn2.DbConn, _DbTrans2.DbTrans, lCo_id, sDoc_no_code);
            return FmtDocNo2(_DbConn2.DbConn, _DbTrans2.DbTrans, lDoc_no
                , sPrefix_code, sPostfix_code, sDoc_fmt_code);
        }

        public string FmtDocNo2(long lDoc_no, string sPrefix_code, string sPostfix_code, string sDoc_fmt_code)
        {
            return FmtDocNo2(_DbConn2.DbConn, _DbTrans2.DbTrans, lDoc_no
                , sPrefix_code, sPostfix_code, sDoc_fmt_code);
        }

        public static string FmtDocNo2(DbConnection cn, DbTransaction tx, long lDoc_no, string sPrefix_code, string sPostfix_code, string sDoc_fmt_code)
        {
            string sPrefix_val = string.Empty;
            string sPostfix_val = string.Empty;
            string sDoc_fmt_val = string.Empty;

            CAdapter ad = new CAdapter(cn, tx);

            // Each code names a system property; a missing one yields an empty string, so that
            // part simply drops out of the result.
            sPrefix_val = Alnovo.Common.Data.CSys_prop.GetPropValue<string>(ad, sPrefix_code, string.Empty);
            sPostfix_val = Alnovo.Common.Data.CSys_prop.GetPropValue<string>(ad, sPostfix_code, string.Empty);
            sDoc_fmt_val = Alnovo.Common.Data.CSys_prop.GetPropValue<string>(ad, sDoc_fmt_code, string.Empty);

            // The result is the prefix, then the number formatted by CF.Format with the format
            // value, then the postfix; with prefix A and postfix B, number 42 gives A, the
            // formatted 42 and B run together.
            string sDoc_no = string.Format("{0}{1}{2}", sPrefix_val
                , CF.Format(lDoc_no, sDoc_fmt_val)
                , sPostfix_val);

            return sDoc_no;
        }

        /// <summary>
        /// Only drops the references; the connection and transaction are not closed or disposed
        /// here.
        /// </summary>
        public void Dispose()
        {
            _DbTrans2 = null;
            _DbConn2 = null;
            _obHost_cls = null;
        }

    }
}
