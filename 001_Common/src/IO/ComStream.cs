/*
 * Adapts a COM IStream to the .NET Stream class, forwarding reads, writes, seeks, length and size
 * changes to the wrapped interface; it reports that it can read, seek and write without asking the
 * COM object.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Common.IO
{
    public sealed class ComStream : Stream
    {
        private IStream mStream;

        public ComStream(IStream pStream)
        {
            if (pStream == null)
            {
                throw new ArgumentNullException("pStream");
            }

            mStream = pStream;
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override void Flush()
        {
            // Commit flags of 0 ask the COM stream to commit pending changes in the default way.
            mStream.Commit(default(int));
        }

        public override long Length
        {
            get
            {
                System.Runtime.InteropServices.ComTypes.STATSTG temporary;
                // Stat flag 1 leaves out the element name, since only cbSize is needed.
                mStream.Stat(out temporary, 1);
                return temporary.cbSize;
            }
        }

        public override long Position
        {
            get
            {
                // Seeking by zero from the current point moves nothing and returns the present
                // offset.
                return Seek(0, SeekOrigin.Current);
            }
            set
            {
                Seek(value, SeekOrigin.Begin);
            }
        }

        public override unsafe int Read(byte[] buffer, int offset, int count)
        {
            long ret = default(long);

            // IStream.Read fills from index zero, so a scratch array is used, and only the bytes
            // actually read (ret, possibly fewer than count) are copied into buffer at offset.
            byte[] temp = new byte[count];

            mStream.Read(temp, count, new IntPtr(&ret));

            Array.Copy(temp, 0L, buffer, offset, ret);

            return (int)ret;
        }

        public override unsafe long Seek(long offset, SeekOrigin origin)
        {
            long ret = default(long);

            // The SeekOrigin values 0, 1 and 2 match the IStream origin codes, so the cast passes
            // the origin straight through, and the new position comes back through ret.
            mStream.Seek(offset, (int)origin, new IntPtr(&ret));

            return ret;
        }

        public override void SetLength(long value)
        {
            mStream.SetSize(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (offset != 0)
            {
                throw new NotSupportedException("Only 0 offset is supported");
            }

            // IStream.Write takes bytes from index zero, which is why other offsets are refused; a
            // zero IntPtr means the written count is not returned.
            mStream.Write(buffer, count, new IntPtr());
        }

        protected override void Dispose(bool disposing)
        {
            // Only the reference is dropped; the COM object is not released here.
            mStream = null;
            base.Dispose(disposing);
        }

    }
}
