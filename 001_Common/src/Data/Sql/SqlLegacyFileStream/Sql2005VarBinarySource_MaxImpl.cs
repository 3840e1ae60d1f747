using System;
using System.Data;
using System.Data.SqlClient;
using Common.Configuration;
using Common.Logging;

namespace Common.Data.Sql.SqlLegacyFileStream
{
	/// <summary>
	/// <p>
	///	Sql2005 Varbinary implementation of a binary source. The field 
	///	must be of type <code>varbinary(max)</code>.
	///	</p>
	/// <p>
	///	Since this is a v2005 only implementation no optimizations
	///	using <code>filestream</code> columns are made and the inmost
	///	naive method of reading is used.
	///	</p>
	/// </summary>
	public class Sql2005VarBinarySource_MaxImpl : IBinarySource
	{
		#region Flags
		/// <summary>
		/// <p>
		/// Defines behaviour for constructor. This implementation
		/// is not thread-safe.
		/// </p>
		/// <p>
		/// The implementor must always provide, at the minimum,
		/// read capabilities.
		/// </p>
		/// </summary>
		[Flags]
		public enum SourceOptions
		{
			/// <summary>
			/// Create the field in the column if it does not
			/// exist (and no row currently has the associated) key
			/// value. If it does exist, it checks wether the
			/// the field is NULL, if the field is NULL set it to 0x
			/// </summary>
			CreateIfNotExist = (1 << 0),

			/// <summary>
			/// Clear out the exisiting field content.
			/// </summary>
			ClearSource = (1 << 1),

			/// <summary>
			/// Set the caret to end of source data.
			/// </summary>
			AppendSource = (1 << 2),

			/// <summary>
			/// Support read operations.
			/// </summary>
			ReadSource = (1 << 3)
		}
		#endregion

		#region Members
		/// <summary>
		/// The connection used.
		/// </summary>
		private SqlConnection mConnection = null;

		/// <summary>
		/// The connection details.
		/// </summary>
		private Sql2005VarBinarySource_ConnectionDetails mConnectionDetails = null;

		/// <summary>
		/// The log.
		/// </summary>
		private static readonly ILog cLog =
			LogFactory.GetLogger(typeof (Sql2005VarBinarySource_MaxImpl));
		#endregion

		#region Properties
		/// <summary>
		/// The <code>ConnectionString</code> which was passed to the constructor.
		/// </summary>
		private string ConnectionString
		{
			get
			{
				return mConnectionDetails.ConnectionString;
			}
			set
			{
				mConnectionDetails.ConnectionString = value;
			}
		}

		/// <summary>
		/// The <code>Table</code> which was passed to the constructor.
		/// </summary>
		private string Table
		{
			get
			{
				return mConnectionDetails.Table;
			}
			set
			{
				mConnectionDetails.Table = value;
			}
		}

		/// <summary>
		/// The <code>DataColumn</code> which was passed to the constructor.
		/// </summary>
		private string DataColumn
		{
			get
			{
				return mConnectionDetails.DataColumn;
			}
			set
			{
				mConnectionDetails.DataColumn = value;
			}
		}

		/// <summary>
		/// The <code>KeyColumn</code> which was passed to the constructor.
		/// </summary>
		private string KeyColumn
		{
			get
			{
				return mConnectionDetails.KeyColumn;
			}
			set
			{
				mConnectionDetails.KeyColumn = value;
			}
		}

		/// <summary>
		/// The <code>Key</code> which was passed to the constructor.
		/// </summary>
		private string Key
		{
			get
			{
				return mConnectionDetails.Key;
			}
			set
			{
				mConnectionDetails.Key = value;
			}
		}
		#endregion

		#region Construction
		public Sql2005VarBinarySource_MaxImpl(Sql2005VarBinarySource_ConnectionDetails pConnectionDetails)
		{
			this.mConnectionDetails = pConnectionDetails;
			// This constructor creates and owns its own connection. SourceOptions come from
			// pConnectionDetails.
			this.mConnection = new SqlConnection(pConnectionDetails.ConnectionString);
			
			try
			{
				CommonConstruct();
			}
			catch
			{
				// No object is returned, so the owned connection is closed here.
				this.mConnection.Close();
				throw;
			}
		}
		
		/// <param name="pTable"> The table name. Multiple Source objects can
		/// make up, or same</param>
		/// <param name="pDataColumn">The <code>varbinary(max)</code> column
		/// that acts as source.</param>
		/// <param name="pKeyColumn">The key column which is used to identify
		/// the row containeing our source data. It must be such that
		/// it matches uniquely with one, and only one, row</param>
		/// <param name="pKey">The key the identifies our row</param>
		/// <param name="pConnection">An open connection</param>
		/// <param name="pOptions">Source options, see Source Options</param>
		public Sql2005VarBinarySource_MaxImpl(string pTable,
			string pDataColumn,
			string pKeyColumn,
			string pKey,
			SqlConnection pConnection,
			SourceOptions pOptions)
		{
			this.mConnectionDetails = new Sql2005VarBinarySource_ConnectionDetails();
			Table = pTable;
			DataColumn = pDataColumn;
			KeyColumn = pKeyColumn;
			Key = pKey;

			mConnectionDetails.SourceOptions = pOptions;
			// The caller's connection is used as given. CommonConstruct opens it if needed, and
			// Close() closes it.
			mConnection = pConnection;

			// Fetch the inferred connection string
			mConnectionDetails.ConnectionString = pConnection.ConnectionString;
			
			CommonConstruct();
		}

		private void CommonConstruct()
		{
			// Every query below runs on this connection, so it must be open before the metadata
			// check.
			if(mConnection.State != ConnectionState.Open)
			{
				mConnection.Open();
			}

			// Ensure the arguments denotes existing metadata
			if(!GivenSourceMetadataExists())
			{
				// The metadata check only proves the select compiles and runs. A key with no
				// matching row still passes.
				throw new ArgumentException(
					string.Format(
						"Binary metadata for the source "
						+ "(table: {0} data column: {1} key column: {2}) with given "
						+ "parameters does not exist",
						Table,
						DataColumn,
						KeyColumn));
			}

			// Create the source if it does not exist
			if((mConnectionDetails.SourceOptions
				& SourceOptions.CreateIfNotExist) == SourceOptions.CreateIfNotExist)
			{
				// Runs before the clear and NULL steps, so a row inserted here is handled by them
				// too.
				CreateGivenSourceFieldIfNotExist();
			}

			// If the field exists and we supplied the ClearSource option
			// then set the field to 0x (empty)
			if((mConnectionDetails.SourceOptions & SourceOptions.ClearSource) == SourceOptions.ClearSource
				&& GivenSourceFieldExists())
			{
				SetBinarySourceTo0x();
			}

			// If the source field exists, but the source is NULL (does not exist)
			// then set it to 0x
			if(GivenSourceFieldExists() && BinarySourceIsNull())
			{
				// SQL Server's .WRITE cannot update a NULL column, so a NULL value is replaced
				// here before any Write call.
				SetBinarySourceTo0x();
			}
		}

		/// <summary>
		/// Check existance of the source metadata using the given
		/// parameters.
		/// </summary>
		/// <returns>true if the source metadatadata exists, otherwise false</returns>
		private bool GivenSourceMetadataExists()
		{
			bool aRetVal = true;
			string aQuery = string.Format(
				"select {0} from {1} where {2} = @p_Key", 
				DataColumn, Table, KeyColumn);
			
			using(SqlCommand cmd = new SqlCommand(aQuery, mConnection))
			{
				try
				{
					cmd.Parameters.AddWithValue("@p_Key", Key);
					// The reader is opened and closed only to prove that the table, columns and
					// key type are valid.
					using(cmd.ExecuteReader())
					{
					}
				}
				catch(Exception e)
				{
					// Any error from the select (missing table or column, wrong key type) is
					// logged and treated as missing metadata.
					cLog.Error("Error occured in GivenSourceMetadataExists()", e);
					aRetVal = false;
				}
			}
			return aRetVal;
		}

		/// <summary>
		/// Check existance of the specific file that we're currently
		/// a source for.
		/// </summary>
		/// <returns>true if the source already exists, otherwise false</returns>
		private bool GivenSourceFieldExists()
		{
			bool aRetVal = true;

			// If the source does not row at all, return false;
			string aQuery = string.Format(
				"select {0} from {1} where {2} = @p_Key", 
				DataColumn, Table, KeyColumn);

			using(SqlCommand cmd = new SqlCommand(aQuery, mConnection))
			{
				try
				{
					cmd.Parameters.AddWithValue("@p_Key", Key);
					using(SqlDataReader sdr =
						cmd.ExecuteReader())
					{
						// True only when at least one row matches Key. Errors reach the caller,
						// so a failed check is not taken for a missing row.
						aRetVal = sdr.HasRows;
					}
				}
				catch(Exception)
				{
					throw;
				}
			}

			return aRetVal;
		}

		/// <summary>
		/// Create the field in the database and set its value to 0x,
		/// if it does not already exist.
		/// </summary>
		private void CreateGivenSourceFieldIfNotExist()
		{
			if(!this.GivenSourceMetadataExists())
			{
				throw new ArgumentException(
					string.Format(
						"Binary metadata for the source with given"
						+ " parameters does not exist"));
			}

			if(!GivenSourceFieldExists())
			{
				using(SqlCommand aInsertCmd = mConnection.CreateCommand())
				{
					// Only the key column is inserted. The other columns of the table must allow
					// NULL or have defaults, and the data column starts as NULL.
					aInsertCmd.CommandText = string.Format(
						"insert into {0}({1}) values(@p_Key)",
						Table,
						KeyColumn);

					aInsertCmd.Parameters.AddWithValue("@p_Key", Key);

					aInsertCmd.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Set the field to be 0x. Leave it as it is in the table as 
		/// <code>varbinary(max)</code> NOT NULL.
		/// </summary>
		private void SetBinarySourceTo0x()
		{
			const string cQuery =
				"update {0} set {1} = @p_Data "
				+ "where {2} = @p_Key";
			string aUpdateQuery = string.Format(
				cQuery,
				Table,
				DataColumn,
				KeyColumn);
			using(SqlCommand UpdateCmd = new SqlCommand(aUpdateQuery, mConnection))
			{
				UpdateCmd.Parameters.AddWithValue("@p_Key", Key);
				UpdateCmd.Parameters.AddWithValue("@p_Data", new byte[0]);

				UpdateCmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Check whether the source field is NULL or not.
		/// </summary>
		/// <returns>true if the source field is NULL otherwise false</returns>
		private bool BinarySourceIsNull()
		{
			return GetLength() == 0;
		}
		#endregion

		#region IBinarySource Members
		/// <summary>
		/// Get an estimate of the source length. Remains with the emphasis
		/// on the term estimate.
		/// </summary>
		public long Length
		{
			get
			{
				return GetLength();
			}
		}

		/// <summary>
		/// Get the actual length.
		/// </summary>
		/// <returns>The number of elements in this source.</returns>
		private long GetLength()
		{
			using(SqlCommand cmd = mConnection.CreateCommand())
			{
				// The value comes back through an output variable. With no matching row, the
				// variable stays NULL and surfaces as DBNull.
				SqlParameter aParamOutLength =
				                                	cmd.Parameters.Add("@p_Length", SqlDbType.BigInt);
				aParamOutLength.Direction = ParameterDirection.Output;

				// The cast to bigint makes the output value unbox as long, whatever width
				// datalength returns for the column.
				cmd.CommandText = string.Format(
					"select @p_Length = cast(datalength({0}) as bigint) from {1} where {2} = @p_Key",
					DataColumn,
					Table,
					KeyColumn);

				cmd.Parameters.AddWithValue("@p_Key", Key);

				cmd.ExecuteNonQuery();
				// Both a NULL column and a missing row give 0.
				return
					aParamOutLength.Value == DBNull.Value ? 0 : (long) aParamOutLength.Value;
			}
		}

        /// <summary>
        ///  Default Interface implementation. Implementor mostly deal in long scalar types when specifying
        /// buffer sizes. This parameter types are kept for backwards compatability reasons.
        /// </summary>
		public int Read(byte[] buffer, int offset, int count, long pPosition)
		{
			// May return fewer bytes than count near the end of the data. Reading at or past the
			// end returns 0.
			byte[] aData = ReadStreamBuffer(pPosition, count);

			if(aData == null)
			{
				return 0;
			}

			// buffer must have room for count bytes from offset. Only the bytes actually read are
			// copied.
			Buffer.BlockCopy(aData, 0, buffer, offset, aData.Length);

			return aData.Length;
		}

		/// <param name="pOffset">The zero-indexed offset in the stream</param>
		/// <param name="pLength">The length the client wants to read</param>
		/// <returns>The read data</returns>
		public byte[] ReadStreamBuffer(long pOffset, long pLength)
		{
			string aQuery =
				"select substring({0}, @p_Offset, @p_Length)\r\n"
				+ "from {1}\r\n"
				+ "where {2} = @p_Key";

            aQuery = string.Format(
				aQuery,
				DataColumn,
				Table,
				KeyColumn);

            byte[] aRetVal = null;
			using(SqlCommand cmd = new SqlCommand(aQuery, mConnection))
			{
				// T-SQL substring is 1-based. Example: pOffset 10 with pLength 4 reads zero-based
				// bytes 10 to 13.
				cmd.Parameters.AddWithValue("@p_Offset", (pOffset + 1)); // non-zero indexed
				cmd.Parameters.AddWithValue("@p_Length", pLength);
				cmd.Parameters.AddWithValue("@p_Key", Key);

				// ExecuteScalar returns null when no row matches, and that null is returned. A
				// NULL column comes back as DBNull, and the byte[] cast throws
				// InvalidCastException.
				aRetVal =
					(byte[]) cmd.ExecuteScalar();
			}

			return aRetVal;
		}

        /// <summary>
        /// Default Interface implementation. Implementor mostly deal in long scalar types when specifying
        /// buffer sizes. This parameter types are kept for backwards compatability reasons.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count, long pStreamPosition)
		{
			// Sends exactly count bytes, so a caller's oversized buffer does not write extra data.
			byte[] aWriteBuffer = GetWriteBuffer(buffer, count, offset);

			WriteStreamBuffer(aWriteBuffer, pStreamPosition, count);
		}

		private void WriteStreamBuffer(byte[] pBuffer, long pOffset, long pLength)
		{
			// .WRITE takes a zero-based offset, unlike substring in ReadStreamBuffer. It replaces
			// @p_Length bytes at @p_Offset with @p_Buffer. An offset equal to the current length
			// appends.
			string aQuery =
				"\r\n"
				+ "update {0}\r\n"
				+ "set {1}.write(@p_Buffer, @p_Offset, @p_Length)\r\n"
				+ "where {2} = @p_Key";

			aQuery = string.Format(
				aQuery,
				Table,
				DataColumn,
				KeyColumn);

			using(SqlCommand cmd = this.mConnection.CreateCommand())
			{
				cmd.CommandText = aQuery;
				cmd.Parameters.AddWithValue("@p_Buffer", pBuffer);
				cmd.Parameters.AddWithValue("@p_Offset", pOffset);
				cmd.Parameters.AddWithValue("@p_Length", pLength);
				cmd.Parameters.AddWithValue("@p_Key", Key);
				cmd.ExecuteNonQuery();
			}
		}

		static private byte[] GetWriteBuffer(byte[] buffer, int count, int offset)
		{
			// A buffer exactly count long goes through without copying. offset is not applied on
			// this path.
			if(buffer.Length == count)
			{
				return buffer;
			}

			// Example: a buffer of 10, offset 2 and count 5 gives a 5-byte array holding bytes 2
			// to 6.
			byte[] aWriteBuffer = new byte[count];
			Buffer.BlockCopy(buffer, offset, aWriteBuffer, 0, count);
			
			return aWriteBuffer;
		}		

		/// <summary>
		/// Closes the connection provided.
		/// </summary>
		public void Close()
		{
			// The connection is closed even when the caller supplied it.
			this.mConnection.Close();
		}

		/// <summary>
		/// The source is just a field in a table so we check
		/// the field, instead of the file.
		/// </summary>
		public bool Exists()
		{
			return GivenSourceFieldExists();
		}
		#endregion
    }
}
