/*
 * Captures an exception by serializing it with BinaryFormatter into an in-memory stream at
 * construction, so Rethrow can later rebuild it and throw it.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Common.Exceptions
{
    public class MarshalableExceptionContext
    {
        private MemoryStream mExceptionStream;

        public MarshalableExceptionContext(Exception pEx)
        {
            MemoryStream lStream = new MemoryStream();

            BinaryFormatter lFormatter = new BinaryFormatter(null, 
                new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.Persistence));
            // Serialization happens at once, so an exception whose type cannot be serialized makes
            // the constructor throw.
            lFormatter.Serialize(lStream, pEx);
            
            this.mExceptionStream = lStream;
        }

        public void Rethrow()
        {
            if (mExceptionStream == null)
            {
                throw new NullReferenceException("Exception stream is null");
            }

            Exception lEx = null;

            BinaryFormatter lFormatter = new BinaryFormatter(
                    null,
                    new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.Persistence));

            // Rewinding first lets each Rethrow call read the same bytes from the start, giving a
            // new exception object each time.
            mExceptionStream.Seek(0, SeekOrigin.Begin);
            lEx = lFormatter.Deserialize(mExceptionStream) as Exception;

            throw lEx;
        }
    }
}
