using System;
using System.IO;

namespace Common.Data.Sql.SqlLegacyFileStream
{
	/// <summary>
	/// A Stream over an IBinarySource. The source takes the position with every call, so the stream
	/// keeps it: reads and writes start there and move it on by what they moved.
	/// </summary>
	public class SqlLegacyFileStream : Stream
	{
		private IBinarySource mSource;
		private long mPosition;

		public SqlLegacyFileStream(IBinarySource pSource)
		{
			mSource = pSource;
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

		public override long Length
		{
			get { return mSource.Length; }
		}

		public override long Position
		{
			get { return mPosition; }
			set { mPosition = value; }
		}

		public override void Flush()
		{
			// Every write goes straight to the source.
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int lRead = mSource.Read(buffer, offset, count, mPosition);
			mPosition += lRead;
			return lRead;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			mSource.Write(buffer, offset, count, mPosition);
			mPosition += count;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			switch (origin)
			{
				case SeekOrigin.Begin:
					mPosition = offset;
					break;
				case SeekOrigin.Current:
					mPosition += offset;
					break;
				case SeekOrigin.End:
					mPosition = Length + offset;
					break;
			}
			return mPosition;
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Close()
		{
			mSource.Close();
			base.Close();
		}
	}
}
