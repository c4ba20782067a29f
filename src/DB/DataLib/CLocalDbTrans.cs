using System;

namespace Alnovo.DB.DataLib {
    /// <summary>
    /// Joins an existing adapter transaction or starts a new one. Only the object that started the
    /// transaction may commit or roll it back.
    /// </summary>
    public class CLocalDbTrans: IDisposable {
        private CAdapter _ad;
        
        public CLocalDbTrans(CAdapter ad) {
            _ad = ad;
            // This must be read before BeginTrans, which creates DbTrans.
            IsLocalDbTrans = ad.DbTrans == null;
            ad.BeginTrans();
        }

        /// <summary>
        /// If the DB Transaction was begun by this local trans object, then return true to allow user to commit
        /// or abort the changes.
        /// </summary>
        public bool IsLocalDbTrans {
            get;
            private set;
        }

        public void Commit() {
            if (_ad != null && IsLocalDbTrans) {
                _ad.Commit();
                IsLocalDbTrans = false;
            }
        }

        public void Rollback() {
            if (_ad != null && IsLocalDbTrans) {
                _ad.Rollback();
                IsLocalDbTrans = false;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// If it was not committed or rolled back, disposing rolls back, so work left by an error
        /// inside a using block is not kept.
        /// </summary>
        public void Dispose() {
            if (IsLocalDbTrans) {
                Rollback();
            }
        }

        #endregion
    } //end class.
}
