/*
 * Two sealed exceptions with fixed messages: a record deleted by another user, and a delete
 * refused because the record is still in use.
 */
using System;

namespace Alnovo.DB
{
    public sealed class CDbException_RecWasDelByOthers : Exception
    {
        public CDbException_RecWasDelByOthers()
            : base("The record was deleted by others.")
        {
        }
    }

    public sealed class CDbException_RecIsInUsed : Exception
    {
        public CDbException_RecIsInUsed()
            : base("Deletion is not allow because of the record is in used.")
        {
        }
    }
}
