/*
 * Reads and writes binary storage at explicit positions instead of a stream cursor, and also
 * offers its length, close and an existence check.
 */
namespace Common.Data.Sql.SqlLegacyFileStream
{
	public interface IBinarySource
	{
		long Length { get; }
		int Read(byte[] buffer, int offset, int count, long pStreamPosition);
		void Write(byte[] buffer, int offset, int count, long pStreamPosition);
		void Close();
    
		bool Exists();
	}
}
