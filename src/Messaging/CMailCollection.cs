using System.Collections.Generic;

namespace Alnovo.Messaging
{
    /// <summary>
    /// 23.Aug.2011
    /// </summary>
    public class CMailCollection: List<CMail>
    {
        List<CMail> _mails;

        public CMailCollection()
        {
            _mails = new List<CMail>();
        }
        
        /// <summary>
        /// Loads no data; returns 0.
        /// </summary>
        /// <returns></returns>
        public virtual int LoadData()
        {
            // Derived classes override this to fill the collection and return how many mails were
            // loaded.
            return 0;
        }

    }
}
