/*
 * Exception for an hhmm value that is not in HH:mm form; it always carries the same fixed message.
 */
using System;

namespace Alnovo.Common
{
    public class CInvalidTimeFormatException : Exception 
    {
        public CInvalidTimeFormatException()
            : base("Invalid hhmm value. It should be in \"HH:mm\" format.")
        {     
        }
    }
}
