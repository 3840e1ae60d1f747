/*
 * Reads and writes objects on a stream with BinaryFormatter, or, when a length is given, reads
 * that many raw bytes instead. The two Read paths return different things: with a length the
 * result is a byte array, without one it is the deserialized object graph. So the output of Write
 * is turned back into an object only by the length-less Read.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Common.Serialization.Formatter
{
    /// <summary>
    /// Format stuff into a Stream
    /// </summary>
    public class BinaryStreamFormatter : IStreamFormatter
    {
        private static readonly Common.Logging.ILog cLog = Common.Logging.LogFactory.GetLogger(typeof(BinaryStreamFormatter));        
        private BinaryFormatter mFormatter = new BinaryFormatter();
            
        //-------------------------------------------------------------------------------  
        public bool CanRead(Stream pStream, int? pLen)
        {
            // No check is made on the stream; every stream is reported as readable.
            return true;
        }

        //-------------------------------------------------------------------------------  
        public object Read(Stream pStream, int? pLen)
        {
            if (pLen.HasValue)  //we have length data - this is for Oracle BLOB's etc.
            {
                byte[] retval = new byte[pLen.Value];
                int byRead = 0;
                int curLen = pLen.Value;
                try
                {
                    while (curLen > 0)
                    {
                        // Stream.Read may return fewer bytes than asked for, so reading repeats
                        // into the next free offset until the count is met.
                        byRead = pStream.Read(retval, retval.Length - curLen, curLen);
                        if (byRead <= 0)
                        {
                            break;
                        }
                        curLen = curLen - byRead;
                    }
                }
                catch (Exception ex)
                {
                    cLog.Error("Read() exception", ex);
                    throw;
                }
                // A stream that ends early leaves a shorter array: with pLen 10 and only 6 bytes
                // available, the loop stops after a read of 0 and the array is cut to 6.
                if (curLen > 0)
                {
                    Array.Resize<byte>(ref retval, retval.Length - curLen);
                }
                return retval;
            }
            else
                return mFormatter.Deserialize(pStream);
        }

        //-------------------------------------------------------------------------------  
        public void Write(Stream pStream, object pObj)
        {
            mFormatter.Serialize(pStream, pObj);
        }

        //-------------------------------------------------------------------------------  
        public string MimeType { get { return "application/octet-stream"; } }

        //-------------------------------------------------------------------------------
        public void WriteRaw(Stream pStream, byte[] pByteArr)
        {
            pStream.Write(pByteArr, 0, pByteArr.Length);
        }
    }
}
