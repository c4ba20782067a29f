/*
 * Keeps per-type table metadata in a shared registry and builds it on demand. CMetaInfoList maps
 * each Type to its CMetaInfo. On a lookup miss it asks an instance of the type to load its own
 * metadata, or else creates and stores a default entry. CMetaInfoRegistry exposes that list, along
 * with relationships, a data dictionary, views and triggers, through static properties. It
 * resolves table names through the list and turns a type's fields into a CREATE TABLE statement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;

using Alnovo;
using Alnovo.Common;

using DbType = System.Data.DbType;

namespace Alnovo.DB.DataLib {
    public class CMetaInfoAlreadyExistException : Exception
    {
        public CMetaInfoAlreadyExistException(string obj_name)
            : base("The meta information already exist in the registry: " + obj_name)
        { }
    }

    public class CMetaInfoList : Dictionary<Type, CMetaInfo> {

        #region Private

        private object _lock_obj = new object();

        #endregion

        #region Methods

        #region Add

        /// <summary>
        /// A type already present is left untouched, with no error. The key is checked outside
        /// _lock_obj and again inside it, so concurrent adds of one type store only the first. Any
        /// failure is logged rather than thrown.
        /// </summary>
        public void Add(CMetaInfo mi) {
            if (mi == null) {
                throw new ArgumentNullException("mi param cannot be null");
            }

            if (mi.ObjectType == null) {
                throw new ArgumentNullException("mi.ObjectType cannot be null");
            }

            try {
                if (!ContainsKey(mi.ObjectType)) {
                    lock (_lock_obj) {
                        if (!ContainsKey(mi.ObjectType)) {
                            base.Add(mi.ObjectType, mi);
                        }
                    }
                }
            } catch (Exception ex) {
                CLogEx.AppendError(ex);
            }
        }
        #endregion

        #region Get

        /// <summary>
        /// A hit returns the stored entry. On a miss the type is instantiated with its
        /// parameterless constructor; a failure there is ignored and treated as no instance.
        /// </summary>
        public CMetaInfo this[Type obj_type] {
            get {
                CMetaInfo rst = null;

                if (ContainsKey(obj_type)) {
                    rst = base[obj_type];
                    return rst;
                } else {
                    object o = null;
                    try {
                        o = Activator.CreateInstance(obj_type);
                    } catch { }

                    // A type that implements ILoadMetaInfo supplies its own metadata. If it also
                    // implements IAfterLoadMetaInfo, it receives that result afterwards. This
                    // branch returns the loaded info without adding it to the dictionary itself.
                    if (o != null && o is ILoadMetaInfo) {
                        ILoadMetaInfo ly = o as ILoadMetaInfo;
                        
                        if (ly != null) {
                            rst = ly.LoadMetaInfo();
                        }

                        try {
                            IAfterLoadMetaInfo ialmi = o as IAfterLoadMetaInfo;
                            if (ialmi != null) {
                                ialmi.AfterLoadMetaInfo(rst);
                            }
                        }
                        catch (Exception ex) {
                            // An AfterLoadMetaInfo failure is only written to debug output with a
                            // timestamp; the loaded info is still returned.
                            Debug.WriteLine(string.Format("{0}-IAfterLoadMetaInfo failure => " + ex.Message, DateTime.Now.ToString("d/MMM/yy @ HH:mm:ss.fff")));
                        }
                    } else {
                        // Types with no loader, or that could not be constructed, get default
                        // metadata built from the type and marked as auto-created.
                        rst = new CMetaInfo(obj_type);
                        rst.MarkAutoCreateMetaInfo(true);
                        // The key is checked again under _lock_obj so that two threads missing the
                        // same type at once share the first entry added.
                        lock (_lock_obj) {
                            if (ContainsKey(obj_type)) {
                                rst = base[obj_type];
                            } else {
                                base.Add(obj_type, rst);
                            }
                        }
                    }
                    return rst;
                }
            }
        }

        #endregion

        #region Exists

        public bool Exists(Type obj_type) {
            bool rst = ContainsKey(obj_type);
            return rst;
        }

        #endregion

        #region FindByObjectName

        /// <summary>
        /// Matches against TableName, not the type name, using CFuncs.IsEqual. The first match in
        /// dictionary enumeration order wins, and null means no match.
        /// </summary>
        public CMetaInfo FindByObjectName(string obj_name) {
            foreach (var mi in Values) {
                if (CFuncs.IsEqual(mi.TableName, obj_name)) {
                    return mi;
                }
            }
            return null;
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Every collection property below creates its collection on first access, then returns that
    /// same instance to all callers.
    /// </summary>
    public class CMetaInfoRegistry {

        public const string TRIGGER_BACKUP = "__backup_trigger";
        public const string TRIGGER_STANDARD_BEFORE_INSERT = "__std_before_insert_trigger";
        public const string TRIGGER_STANDARD_BEFORE_UPDATE = "__std_before_update_trigger";

        #region Members

        static CObjectRelationshipList _obj_relationship_list = null;
        static CMetaInfoList _meta_info_list = null;
        static CDataDictionary _data_dict = null;
        static CSqlList _views = null;
        [NonSerialized]
        static CTriggerList _triggers = null;

        #endregion

        #region Object Relationship

        static public CObjectRelationshipList Relationships {
            get {
                if (_obj_relationship_list == null) {
                    _obj_relationship_list = new CObjectRelationshipList();
                }

                return _obj_relationship_list;
            }
        }

        #endregion

        static public CMetaInfoList MetaInfos {
            get {
                if (_meta_info_list == null) {
                    _meta_info_list = new CMetaInfoList();
                }
                return _meta_info_list;
            }
        }
        
        #region DataDictionary

        static public CDataDictionary DataDictionary {
            get {
                if (_data_dict == null) {
                    _data_dict = new CDataDictionary();
                }

                return _data_dict;
            }
        }

        #endregion

        #region Views

        static public CSqlList Views {
            get {
                if (_views == null) {
                    _views = new CSqlList();
                }

                return _views;
            }
        }

        #endregion

        #region Triggers

        static public CTriggerList Triggers {
            get {
                if (_triggers == null) {
                    _triggers = new CTriggerList();
                }

                return _triggers;
            }
        }

        #endregion

        #region GetTableName

        static public string GetTableName(object biz_obj) {
            if (biz_obj == null) {
                throw new ArgumentNullException("biz_obj param cannot be null");
            }

            // Goes through the MetaInfos indexer, so the first call for a type also loads or
            // auto-creates its metadata.
            string tb_name = MetaInfos[biz_obj.GetType()].TableName;
            return tb_name;
        }

        static public string GetTableName(Type obj_type) {
            if (obj_type == null) {
                throw new ArgumentNullException("obj_type param cannot be null");
            }

            string tb_name = MetaInfos[obj_type].TableName;
            return tb_name;
        }

        #endregion

        /// <summary>
        /// For example, an Int32 key field Id and a String field Name with MaxLength 50 give:
        /// create table Shop.dbo.Orders (Id int not null,Name nvarchar(50));
        /// </summary>
        static private string GenCreateTableSql(string tb_name, Type obj_type, string db_name) {
            StringBuilder sb = new StringBuilder(100);
            CMetaInfo mi = MetaInfos[obj_type];
            // The indexer returns null when a type's own loader yields null; that case is reported
            // here.
            if (mi == null) {
                throw new Exception("Failed to retrieve the meta info for type: " + obj_type.ToString());
            }

            foreach (CField fld in mi.Fields) {
                // The separator goes before every field but the first. This check works because
                // the CREATE header is inserted only after the loop.
                if (sb.Length > 0) { 
                    sb.Append(","); 
                }
                sb.Append(fld.FieldName).Append(" ");

                if (fld.DataType == DbType.Int32) {
                    sb.Append("int");
                } else if (fld.DataType == DbType.Int64) {
                    sb.Append("bigint");
                } else if (fld.DataType == DbType.String) {
                    // Strings of length 1 to 3999 become nvarchar(n); zero, negative, or 4000 and
                    // above become ntext.
                    if (fld.MaxLength < 4000 && fld.MaxLength > 0)
                        sb.AppendFormat("nvarchar({0})", fld.MaxLength);
                    else
                        sb.Append("ntext");
                } else if (fld.DataType == DbType.Guid) {
                    sb.Append("uniqueidentifier");
                } else if (fld.DataType == DbType.DateTime) {
                    sb.Append("datetime");
                } else {
                    System.Diagnostics.Debug.Assert(false);
                }

                // A column gets not null only when its name matches a primary key field under
                // CFuncs.IsEqual; all other columns get no nullability clause.
                var pk = mi.PrimaryKey.Where(f => CFuncs.IsEqual(f.FieldName, fld.FieldName));
                if (pk.Count() > 0) {
                    sb.Append(" not null");
                }
            }

            sb.Insert(0, string.Format("create table {0}.dbo.{1} (", db_name, tb_name));
            sb.Append(");");

            var s = sb.ToString();
            return s;
        }
    }
}
