using System;

namespace Common.Exceptions
{
    // Our apps raise this exception to indicate shutdown has been requested, try to terminate immediately
    // with no additional processes or interruptions.
    //
    // It is also used when the app is shutting down and gets
    // ThreadInterruptedException. We want to look at them as the same thing (application shutting down
    // and cut all processing and terminate), since the thread will be aborted next anyway.

    public class ApplicationShuttingDownException : ApplicationException
    {
        /// <summary>
        /// Derives from ApplicationException, so handlers that catch ApplicationException also
        /// catch this shutdown signal.
        /// </summary>
        public ApplicationShuttingDownException()
        {
        }

        public ApplicationShuttingDownException(string pMessage)
            : base(pMessage)
        {
        }

        public ApplicationShuttingDownException(string pMessage, Exception pEx)
            : base(pMessage, pEx)
        {
        }
    }
}
