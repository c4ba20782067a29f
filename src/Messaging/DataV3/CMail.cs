/*
 * Maps one tb_mail row to a CMail object and offers static load, save, delete and sent-status
 * updates through a CAdapter. Each query builds a CSql and leaves out reply_to when
 * CMessagingFuncs.HasReplyToField reports false, so the same code works with tables lacking that
 * column. LoadMetaInfo registers the column metadata once in CMetaInfoRegistry; GenerateRowID
 * caches, in a static field, whether inserts send row_id. Most data methods catch and log
 * exceptions, returning null or a zero-row result instead of throwing.
 */
using System;
using System.Data;
using System.Web;
using System.Collections.Generic;
using System.Diagnostics;
using Alnovo.Common;
using Alnovo.DB.DataLib;

namespace Alnovo.Messaging.DataV3
{
    /// <summary>
    /// DataObject marks the class for design-time data-source binding.
    /// </summary>
    [System.ComponentModel.DataObject]
    public class CMail : ILoadMetaInfo
    {
        #region Local Field
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private System.Int64 _row_id = 0;
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private System.Guid _row_guid = System.Guid.Empty;
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private System.String _send_to_email;
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private System.String _cc_to_email;
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private System.String _subject;
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private System.String _body_text;
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private System.String _attach_file;
        /// <summary>
        /// Defaults to DateTime.MinValue, as does _sent_on, since DateTime cannot be null.
        /// </summary>
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private System.DateTime _created_on = System.DateTime.MinValue;
        /// <summary>
        /// UpdateSentStatus treats 1 specially: only that status also stamps sent_on.
        /// </summary>
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private System.Int32 _sent_status_id = 0;
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private System.DateTime _sent_on = System.DateTime.MinValue;
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private System.Int32 _mail_type_id = 0;
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private System.String _reply_to;
        #endregion
        #region Public properties

        /// <summary>
        /// Setting key read by GenerateRowID, first from application variables and then from the
        /// config file.
        /// </summary>
        public const string GEN_MAIL_ROW_ID = "Alnovo.Messaging.CMail.GenerateID";


        public System.Int64 row_id
        {
            [DebuggerHidden]
            get { return this._row_id; }
            [DebuggerHidden]
            set { this._row_id = value; }
        }
        public System.Guid row_guid
        {
            [DebuggerHidden]
            get { return this._row_guid; }
            [DebuggerHidden]
            set { this._row_guid = value; }
        }
        public System.String send_to_email
        {
            [DebuggerHidden]
            get { return this._send_to_email; }
            [DebuggerHidden]
            set { this._send_to_email = value; }
        }
        public System.String cc_to_email
        {
            [DebuggerHidden]
            get { return this._cc_to_email; }
            [DebuggerHidden]
            set { this._cc_to_email = value; }
        }
        public System.String subject
        {
            [DebuggerHidden]
            get { return this._subject; }
            [DebuggerHidden]
            set { this._subject = value; }
        }
        public System.String body_text
        {
            [DebuggerHidden]
            get { return this._body_text; }
            [DebuggerHidden]
            set { this._body_text = value; }
        }
        public System.String attach_file
        {
            [DebuggerHidden]
            get { return this._attach_file; }
            [DebuggerHidden]
            set { this._attach_file = value; }
        }
        public System.DateTime created_on
        {
            [DebuggerHidden]
            get { return this._created_on; }
            [DebuggerHidden]
            set { this._created_on = value; }
        }
        public System.Int32 sent_status_id
        {
            [DebuggerHidden]
            get { return this._sent_status_id; }
            [DebuggerHidden]
            set { this._sent_status_id = value; }
        }
        public System.DateTime sent_on
        {
            [DebuggerHidden]
            get { return this._sent_on; }
            [DebuggerHidden]
            set { this._sent_on = value; }
        }
        public System.Int32 mail_type_id
        {
            [DebuggerHidden]
            get { return this._mail_type_id; }
            [DebuggerHidden]
            set { this._mail_type_id = value; }
        }
        public System.String reply_to
        {
            [DebuggerHidden]
            get { return this._reply_to; }
            [DebuggerHidden]
            set { this._reply_to = value; }
        }
        #endregion
        #region Static function and method
        /// <summary>
        /// Selects through ad.Select with a CSql whose parent is a blank CMail; any exception is
        /// logged and null is returned, so callers must handle null as well as an empty list.
        /// </summary>
        public static List<CMail> GetDataList(
           CAdapter ad, CQueryParam p
        )
        {
            List<CMail> l = null;
            try
            {
                CMail obj = new CMail();
                CSql sql = new CSql();
                sql.ParentObject = obj;
                if (CMessagingFuncs.HasReplyToField(ad).IsFalse())
                {
                    sql.ExcludedFields.Add("reply_to");
                }
                l = (List<CMail>)ad.Select(obj, sql);
            }
            catch (Exception ex)
            {
                CLogEx.AppendError(ex);
            }
            return l;
        }

        public static int Save(CMail obj, CAdapter ad)
        {
            // A null object throws before the try block, so this error reaches the caller while
            // adapter errors are only logged.
            if (obj == null)
            {
                throw new ArgumentNullException("obj parameter cannot be null");
            }
            int r = 0;
            try
            {
                CSql sql = new CSql();
                sql.ParentObject = obj;
                if (CMessagingFuncs.HasReplyToField(ad).IsFalse())
                {
                    sql.ExcludedFields.Add("reply_to");
                }
                // An empty row_id means a new record: it gets a fresh row_guid, replacing any
                // existing one, and is inserted; otherwise ad.Save writes the existing row.
                if (obj.row_id.IsEmpty())
                {
                    obj.row_guid = Guid.NewGuid();
                    // When GenerateRowID is false, row_id is dropped from the insert column list;
                    // when true, the object's current row_id value is included.
                    if (!GenerateRowID())
                    {
                        sql.ExcludedFields.Add("row_id");
                        r = ad.Insert(obj, sql);
                    }
                    else
                    {
                        r = ad.Insert(obj, sql);
                    }
                }
                else
                {
                    r = ad.Save(obj, sql);
                }
            }
            catch (Exception ex)
            {
                CLogEx.AppendError(ex);
            }
            // r stays 0 after a logged exception, so a failure and an insert or update that
            // affected no rows give the same result.
            return CFuncResult.FromRowsAffected(r);
        }

        /// <summary>
        /// No checks are made; every mail may be deleted.
        /// </summary>
        public static bool CanDelete(CMail obj, CAdapter ad)
        {
            return true;
        }

        /// <summary>
        /// Deletes through ad.Delete without calling CanDelete; the caller decides whether to check
        /// it first.
        /// </summary>
        public static int Delete(CMail obj, CAdapter ad)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj parameter cannot be null");
            }
            int r = 0;
            try
            {
                r = ad.Delete(obj);
            }
            catch (Exception ex)
            {
                CLogEx.AppendError(ex);
            }
            return CFuncResult.FromRowsAffected(r);
        }

        public static bool Validate(CMail obj, CAdapter ad)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj parameter cannot be null");
            }
            // Only the null check is made; any non-null mail passes.
            return true;
        }
        /// <summary>
        /// Unlike the data methods above, the GetData overloads have no try block, so adapter
        /// errors propagate to the caller.
        /// </summary>
        public static CMail GetData(
            CAdapter ad, long id)
        {
            CQuery<CMail> query = new CQuery<CMail>();
            CMail cm = query.GetData(ad, delegate(CSql sql)
            {
                sql.WhereFields.Add("row_id", id);
                // The reply_to check is repeated on each call, inside the delegate that configures
                // the query.
                if (CMessagingFuncs.HasReplyToField(ad).IsFalse())
                {
                    sql.ExcludedFields.Add("reply_to");
                }
            });
            return cm;
        }

        public static CMail GetData(
            CAdapter ad, System.Guid mail_uid)
        {
            CQuery<CMail> query = new CQuery<CMail>();
            CMail cm = query.GetData(ad, delegate(CSql sql)
            {
                sql.WhereFields.Add("row_guid", mail_uid);
                if (CMessagingFuncs.HasReplyToField(ad).IsFalse())
                {
                    sql.ExcludedFields.Add("reply_to");
                }
            });
            return cm;
        }

        /// <summary>
        /// Opens its own adapter, disposed by the using block, and swallows any error after logging
        /// it.
        /// </summary>
        public static void UpdateSentStatus(Guid mail_uid, int mail_status_id)
        {
            try
            {
                using (CAdapter ad = new CAdapter())
                {
                    UpdateSentStatus(ad, mail_uid, mail_status_id);
                }
            }
            catch (Exception ex)
            {
                CLogEx.AppendError(ex);
            }
        }

        public static void UpdateSentStatus(
            CAdapter ad, Guid mail_uid, int mail_status_id)
        {
            try
            {
                string sql;
                // Status 1 sets sent_on to the local DateTime.Now as well; any other status
                // changes only sent_status_id and leaves sent_on as it was. Values reach the SQL
                // text through the ToSql extensions and FormatString.
                if (mail_status_id == 1)
                {
                    sql = CDbFuncsExtension.FormatString(@"
update tb_mail
set sent_status_id = 1,
    sent_on = {0}
where
    row_guid={1}
", DateTime.Now.ToSql(true), mail_uid.ToSql());
                }
                else
                {
                    sql = CDbFuncsExtension.FormatString(@"
update tb_mail
set sent_status_id = {0}
where
    row_guid={1}
", mail_status_id, mail_uid.ToSql());
                }


                int r = ad.ExecSql(sql);
            }
            catch (Exception ex)
            {
                CLogEx.AppendError(ex);
            }
        }

        /// <summary>
        /// Null until the first GenerateRowID or SetGenMailRowID call; once set, later changes to
        /// the app variable or config are not read again.
        /// </summary>
        static bool? _gen_row_id = null;
        public static bool GenerateRowID()
        {
            // Lookup order: the application variable, then the config file, then "1" when both are
            // empty; ToBool turns the text into the flag.
            if (!_gen_row_id.HasValue)
            {
                /* Check the custom value */
                string s = CAppVar.GetAppVar(GEN_MAIL_ROW_ID).ToStr();
                if (s.IsEmpty())
                {
                    s = CFuncs.ReadConfig(GEN_MAIL_ROW_ID);
                    if (s.IsEmpty()) s = "1";//default value
                }

                _gen_row_id = s.ToBool();//default true;
            }
            return _gen_row_id.Value;
        }

        /// <summary>
        /// Sets the cached flag directly, so later GenerateRowID calls skip the app variable and
        /// config lookup.
        /// </summary>
        public static void SetGenMailRowID(bool b)
        {
            _gen_row_id = b;
        }
        #endregion

        #region ILoadMetaInfo Members

        /// <summary>
        /// Builds and registers the metadata only when CMetaInfoRegistry has none for CMail; later
        /// calls return the registered instance.
        /// </summary>
        public CMetaInfo LoadMetaInfo()
        {
            if (!CMetaInfoRegistry.MetaInfos.Exists(typeof(CMail)))
            {
                CMetaInfo mi = new CMetaInfo(typeof(CMail), "tb_mail", new CObjectFactory<CMail>());

                mi.TableAlias = "";
                mi.PrimaryKey.Add("row_id");
                // Generate fields metadata description
                mi.Fields.Add("row_id", DbType.Int64, 0, 0, 0);
                mi.Fields.Add("row_guid", DbType.Guid);
                mi.Fields.Add("send_to_email", DbType.String);
                mi.Fields.Add("cc_to_email", DbType.String);
                mi.Fields.Add("subject", DbType.String, 255);
                mi.Fields.Add("body_text", DbType.String);
                mi.Fields.Add("attach_file", DbType.String);
                mi.Fields.Add("created_on", DbType.DateTime);
                mi.Fields.Add("sent_status_id", DbType.Int32, 0, 0, 0);
                mi.Fields.Add("sent_on", DbType.DateTime);
                mi.Fields.Add("mail_type_id", DbType.Int32, 0, 0, 0);
                // Every field is registered, including reply_to; queries drop it per call through
                // ExcludedFields rather than here.
                mi.Fields.Add("reply_to", DbType.String, -1);
                // The standard before-insert and before-update triggers are fetched by name from
                // the registry, so they must be registered under these names first.
                mi.Triggers.Add(CMetaInfoRegistry.Triggers["__std_before_insert_trigger"]);
                mi.Triggers.Add(CMetaInfoRegistry.Triggers["__std_before_update_trigger"]);
                CMetaInfoRegistry.MetaInfos.Add(mi);
                return mi;
            }
            else
            {
                return CMetaInfoRegistry.MetaInfos[typeof(CMail)];
            }
        }

        #endregion

        /// <summary>
        /// Empty type used only as the parameter type of GetDataList.
        /// </summary>
        public class CQueryParam
        {
        }
    }
}
