/*
 * Exposes a .NET Stream to COM code through IStream. Read, Write, Seek and Stat map onto the
 * wrapped stream, and Commit flushes it. Clone, CopyTo, LockRegion, UnlockRegion, Revert and
 * SetSize throw NotImplementedException. The wrapper owns the stream: Dispose disposes it,
 * including one passed in by the caller.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;

namespace Common.IO
{
  public class StreamWrapper : IStream, IDisposable
  {
    private Stream mStream;

    /// <summary>
    /// Without an argument the wrapper is backed by a new, empty MemoryStream.
    /// </summary>
    public StreamWrapper() : this(new MemoryStream()) { }
    public StreamWrapper(Stream stream)
    {
      if (stream == null)
      {
        throw new ArgumentNullException("stream");
      }

      mStream = stream;
    }

    #region IStream Members

    void IStream.Clone(out IStream ppstm)
    {
      throw new NotImplementedException();
    }

    void IStream.Commit(int grfCommitFlags)
    {
      mStream.Flush();
    }

    void IStream.CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
    {
      throw new NotImplementedException();
    }

    void IStream.LockRegion(long libOffset, long cb, int dwLockType)
    {
      throw new NotImplementedException();
    }

    void IStream.Read(byte[] pv, int cb, IntPtr pcbRead)
    {
      // Reports the count actually read, which can be less than cb and is 0 at the end of the
      // stream.
      int read = mStream.Read(pv, 0, cb);
      if (pcbRead != IntPtr.Zero)
      {
        Marshal.WriteInt32(pcbRead, read);
      }
    }

    void IStream.Revert()
    {
      throw new NotImplementedException();
    }

    void IStream.Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
    {
      // The cast works because the IStream origin values 0, 1 and 2 (set, current, end) match
      // SeekOrigin Begin, Current and End.
      long newPosition = mStream.Seek(dlibMove, (SeekOrigin)dwOrigin);
      if (plibNewPosition != IntPtr.Zero)
      {
        Marshal.WriteInt64(plibNewPosition, newPosition);
      }
    }

    void IStream.SetSize(long libNewSize)
    {
      throw new NotImplementedException();
    }

    void IStream.Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
    {
      // Only the size is filled in; grfStatFlag is ignored and every other STATSTG field keeps its
      // default.
      pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG()
      {
        cbSize = mStream.Length,
        clsid = Guid.Empty,
      };
    }

    void IStream.UnlockRegion(long libOffset, long cb, int dwLockType)
    {
      throw new NotImplementedException();
    }

    void IStream.Write(byte[] pv, int cb, IntPtr pcbWritten)
    {
      mStream.Write(pv, 0, cb);
      if (pcbWritten != IntPtr.Zero)
      {
        // *pcbWritten must at least be equal to cb or an error is returned.
        Marshal.WriteInt32(pcbWritten, cb);
      }
    }

    #endregion

    #region IDisposable Members
    public void Dispose()
    {
      if (mStream != null)
      {
        mStream.Dispose();
        // Nulling the field makes a second Dispose do nothing; IStream calls made after disposal
        // hit the null field.
        mStream = null;
      }
    }
    #endregion
  }
}
