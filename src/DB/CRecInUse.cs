/*
 * CRecInUse2 holds groups of table names, each with one shared WHERE condition (CTableInfo), and
 * checks them in the order added with CDbFuncs.IsRecInUse on the connection and transaction it was
 * given. The first group that reports true stops the check, and the table name that call gives
 * back is passed out. Call order is: construct with db and transaction, AddInfo one or more
 * groups, then IsRecInUse. Clear empties the groups so the instance can be reused.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Alnovo.Common;

namespace Alnovo.DB
{
    /// <summary>
    /// To get all Record information that in used.
    /// </summary>
    public class CRecInUse
    {
        public class CTableInfo
        {
            protected List<string> _list_tb = null;
            protected string _sWhere = string.Empty;

            public CTableInfo()
            {
                _list_tb = new List<string>();
            }

            public CTableInfo(string tb_name, string where)
            {
                _list_tb = new List<string>();
                _list_tb.Add(tb_name);
                // The WHERE text is stored as given and applies to every table in this group.
                _sWhere = where;    
            }

            public CTableInfo(string[] tb_name_arr, string where)
            {
                _list_tb = new List<string>();
                _list_tb.AddRange(tb_name_arr);
                _sWhere = where;
            }

            public List<string> TbNameList { get { return _list_tb; } }
            public string Where { get { return _sWhere; } set { _sWhere = value; } }

        }
    }

    public class CRecInUse2
    {
        protected ISharedDb2 _db = null;
        protected ISharedDbTrans2 _tx = null;
        protected List<CRecInUse.CTableInfo> _list_tb_info = null;

        public CRecInUse2()
        {
        }

        // 限定 object host_cls 必須 implement ISharedDb2 與 ISharedDbTrans2, 才可使用本 constructor
        /// <summary>
        /// host_cls object instance must implement ISharedDb2 and ISharedDbTrans2 interface
        /// </summary>
        /// <param name="host_cls"></param>
        public CRecInUse2(object host_cls)
        {
            // One host object serves as both the connection source and the transaction source, so
            // it must implement both interfaces.
            if (host_cls == null) throw new Exception("host_cls object instance cannot be null");
            if ((host_cls is ISharedDb2) == false) throw new Exception("The host_cls object instance did not implment Alnovo.Common.ISharedDbConn interface");
            if ((host_cls is ISharedDbTrans2) == false) throw new Exception("The host_cls object instance did not implment Alnovo.Common.ISharedDbTrans interface");
            _db = (ISharedDb2)host_cls;
            _tx = (ISharedDbTrans2)host_cls;
        }
        // 刪除或修改的 api 在 transaction 中進行, 所以將 transaction obj 放進來
        public CRecInUse2(ISharedDb2 db, ISharedDbTrans2 tx)
        {
            // Neither argument is checked for null here; a null only fails later when IsRecInUse
            // reads DbConn or DbTrans.
            _db = db;
            _tx = tx;
        }

        // CAdapter 為實作 ISharedDb2 及 ISharedDbTrans2 介面的 class
        public CRecInUse2(Alnovo.DB.DataLib.CAdapter ad)
        {
            _db = ad;
            _tx = ad;
        }

        public void AddInfo(CRecInUse.CTableInfo tb_info)
        {
            // The list is created on first use, so an instance with no groups added answers false
            // from IsRecInUse.
            if (_list_tb_info == null) _list_tb_info = new List<CRecInUse.CTableInfo>();
            _list_tb_info.Add(tb_info);
        }

        public bool IsRecInUse()
        {
            string sTb = string.Empty;
            return this.IsRecInUse(out sTb);
        }

        public bool IsRecInUse(out string sTb_in_used)
        {
            sTb_in_used = string.Empty;
            // With no groups, the out name stays empty and the result is false.
            if (_list_tb_info == null) return false;
            for (int i = 0; i < _list_tb_info.Count; i++)
            {
                // A group with three table names is passed as one three-item array with its single
                // WHERE text.
                if (CDbFuncs.IsRecInUse(_db.DbConn, _tx.DbTrans, _list_tb_info[i].TbNameList.ToArray(), _list_tb_info[i].Where, out sTb_in_used))
                {
                    return true;
                }
            }
            return false;
        }

        public void Clear()
        {
            // The list instance is kept, so later AddInfo calls add to it again.
            if (this._list_tb_info.IsNotEmpty()) this._list_tb_info.Clear();
        }
    }
}
