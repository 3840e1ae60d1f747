using System.IO;

namespace Common.Serialization.Formatter
{
    /// <summary>
    /// Writes objects to a stream and reads them back; pLen limits how many bytes a read takes,
    /// null the whole stream.
    /// </summary>
    public interface IStreamFormatter
    {
        bool CanRead(Stream pStream, int? pLen);
        object Read(Stream pStream, int? pLen = null);
        void Write(Stream pStream, object pObj);
        string MimeType { get; }
        void WriteRaw(Stream pStream, byte[] pByteArr);
    }
}
