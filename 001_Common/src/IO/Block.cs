namespace Common.IO
{
	/// <summary>
	/// Block implementation.
	/// </summary>
	internal class Block : IBlock
	{
		#region Member variables
		/// <summary>
		/// Inner buffer.
		/// </summary>
		private byte[] mData;

		/// <summary>
		/// Block number.
		/// </summary>
		private int mNo;
		#endregion

		#region Properties
		/// <summary>
		/// Sets or gets the data buffer.
		/// </summary>
		public byte[] Data
		{
			get 
			{
				return mData;
			}
			set
			{
				// The setter keeps the caller's array by reference and does not copy it.
				mData = value;
			}
		}

		/// <summary>
		/// Sets or gets the block number.
		/// </summary>
		public int No
		{
			get 
			{
				return mNo;
			}
			set
			{
				mNo = value;
			}
		}
		#endregion
	}
}
