/*
 * An ApplicationException type for errors meant to end the run, with the usual message,
 * inner-exception and serialization constructors so it can cross serialization boundaries.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Common.Exceptions
{
    /// <summary>
    /// Describes exceptions that closes the run-time itself.
    /// </summary>
    [Serializable]
    public class FatalException : ApplicationException
    {
        public FatalException(SerializationInfo pInfo, StreamingContext pContext)
            : base(pInfo, pContext)
        {
        }

        public FatalException(string pMessage, Exception pInnerException)
            : base(pMessage, pInnerException)
        {
        }

        public FatalException(string pMessage)
            : base(pMessage)
        {
        }
    }
}
