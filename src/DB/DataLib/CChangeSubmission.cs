using System;
using System.Collections.Generic;
using Alnovo.Common;

namespace Alnovo.DB.DataLib
{
    /// <summary>
    /// This class is used to submit changes to database conveniently without having 
    /// to hold one adapter between method/function calls. Instead that individual
    /// method/function call will contain a parameter that accepts CChangeSubmission object,
    /// which is just a container for holding all changes to be submitted when CommitChanges
    /// function is called.
    /// </summary>
    public class CChangeSubmission: IDisposable
    {
        public enum ObjectChangesEnum { 
            INSERT,
            UPDATE,
            DELETE
        }

        /// <summary>
        /// One queued change. The request id is created when the entry is made, so callers can
        /// match results to the ids returned by Insert, Update and Delete.
        /// </summary>
        public class CChangeInfo {
            public object obj = null;
            public ObjectChangesEnum change_type = ObjectChangesEnum.UPDATE;
            /// <summary>
            /// Set only after the operation returns without throwing, so after a failure the
            /// entries left false show what did not run.
            /// </summary>
            public bool has_processed = false;
            public readonly Guid request_id = Guid.NewGuid();
            private int _result = 0;

            public CChangeInfo(object o, ObjectChangesEnum e) {
                obj = o;
                change_type = e;
            }

            //result of db operation
            public int result {
                get { return _result; }
            }

            public void SetResult(int i) {
                _result = i;
            }
        }

        private CAdapter _ad = null;
        private List<CChangeInfo> _change_info_list = new List<CChangeInfo>();
        /// <summary>
        /// True only when GetAdapter made the adapter itself, and only then does Dispose dispose
        /// it. The Adapter setter clears it, so an adapter supplied by the caller is never disposed
        /// here.
        /// </summary>
        private bool _create_adapter_locally = false;
        /// <summary>
        /// After a failure this holds the id of the change that was being processed. It stays empty
        /// if the failure came before the loop began.
        /// </summary>
        private Guid _last_execute_request_id = Guid.Empty;

        /// <summary>
        /// this object keeps track of the last exception encountered
        /// while committing the changes.
        /// </summary>
        Exception _last_exec_exception = null;

        public CChangeSubmission() { 
        }

        public CChangeSubmission(CAdapter ad) {
            _ad = ad;
        }

        public CAdapter Adapter {
            get { return _ad; }
            set { _ad = value; _create_adapter_locally = false; }
        }

        /// <summary>
        /// Creates an adapter lazily on first use and takes ownership of it.
        /// </summary>
        private CAdapter GetAdapter() {
            if (_ad == null) {
                _ad = new CAdapter();
                _create_adapter_locally = true;
            }

            return _ad;
        }
        
        /// <summary>
        /// The change is only queued here. Nothing reaches the database until CommitChanges runs.
        /// </summary>
        public Guid Update(object obj) {
            if (obj == null) {
                throw new ArgumentNullException();
            }

            CChangeInfo submit = new CChangeInfo(obj, ObjectChangesEnum.UPDATE);
            _change_info_list.Add(submit);

            return submit.request_id;
        }

        public Guid Delete(object obj) {
            if (obj == null) {
                throw new ArgumentNullException();
            }

            CChangeInfo submit = new CChangeInfo(obj, ObjectChangesEnum.DELETE);
            _change_info_list.Add(submit);

            return submit.request_id;
        }

        public Guid Insert(object obj) {
            if (obj == null) {
                throw new ArgumentNullException();
            }

            CChangeInfo submit = new CChangeInfo(obj, ObjectChangesEnum.INSERT);
            _change_info_list.Add(submit);

            return submit.request_id;

        }

        public List<CChangeInfo> ChangeInfo {
            get {
                if (_change_info_list == null) {
                    _change_info_list = new List<CChangeInfo>();
                }

                return _change_info_list;
            }
        }

        /// <summary>
        /// Clears the queue but leaves the adapter and the last exception as they are.
        /// </summary>
        public void Clear() {
            _change_info_list.Clear();
        }

        /// <summary>
        /// Runs every queued change in queue order inside one transaction. Any exception rolls back
        /// all of it and is thrown again to the caller. Entries with a null object are skipped.
        /// </summary>
        public void CommitChanges() {
            CAdapter ad = null;

            try {
                // Reset before the loop, so a stale id from an earlier run is not reported after a
                // new failure.
                _last_execute_request_id = Guid.Empty;
                ad = GetAdapter();
                ad.BeginTrans();

                foreach (CChangeInfo ci in _change_info_list) {
                    _last_execute_request_id = ci.request_id;

                    if (ci.obj == null) continue;

                    switch (ci.change_type) {
                        case ObjectChangesEnum.INSERT:
                            // _ad is the same instance that GetAdapter returned.
                            ci.SetResult(_ad.Insert(ci.obj));
                            break;
                        case ObjectChangesEnum.UPDATE:
                            ci.SetResult(_ad.Update(ci.obj));
                            break;
                        case ObjectChangesEnum.DELETE:
                            ci.SetResult(_ad.Delete(ci.obj));
                            break;
                    }

                    ci.has_processed = true;
                }

                // With an empty queue this commits an empty transaction.
                ad.Commit();
            }
            catch (Exception ex) {
                //mark down exception so that we can keep track of it
                _last_exec_exception = ex;

                //undo the changes made so far.
                if (ad != null) ad.Rollback();
                //do not allow caller to proceed with the submit.
                throw;
            }
        }

        /// <summary>
        /// this function is used to get the last exception while processing change submission.
        /// </summary>
        /// <returns></returns>
        public Exception GetLastExecException() {
            return _last_exec_exception;
        }

        #region IDisposable Members

        /// <summary>
        /// After Dispose the list is null, so a later call to Update, Insert, Delete, Clear or
        /// CommitChanges throws. ChangeInfo makes a new list.
        /// </summary>
        public void Dispose() {
            if (_change_info_list != null) _change_info_list.Clear();
            _change_info_list = null;

            if (_create_adapter_locally && _ad != null) {
                _ad.Dispose();
            }

            _ad = null;
        }

        #endregion
    }
}
