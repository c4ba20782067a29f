/*
 * Exception type for failed validation. An optional numeric code travels in the exception's Data
 * dictionary under error_code, and the static helpers build and throw the exception in one call.
 */
using System;

using Alnovo.Common;

namespace Alnovo.Common
{
    public class CValidationException : Exception
    {
        public CValidationException() { }
        public CValidationException(string exception_msg) : base(exception_msg) { }
        public CValidationException(string exception_msg, int error_code) : base(exception_msg) 
        {
            Data["error_code"] = error_code;
        }
        
        public static void Throw(string msg)
        {
            throw new CValidationException(msg);
        }

        public static void Throw(string msg, int error_code)
        {
            throw new CValidationException(msg, error_code);
        }

        public static void ThrowIfFailed(string msg)
        {
            // Throws only when the IsResultFailed extension reports msg as a failure, and then
            // uses msg itself as the exception message.
            if (msg.IsResultFailed())
            {
                throw new CValidationException(msg);
            }
        }
      
    }
}
