/*
 * Plain holder behind ISector: each property only reads or writes its own field, with no checks.
 */
namespace Common.IO
{
	/// <summary>
	/// Sector implementation.
	/// </summary>
	internal class Sector : ISector
	{
		#region Member variables
		private int mNo;
		/// <summary>
		/// Holds the array reference it is given; the setter does not copy it.
		/// </summary>
		private IBlock[] mBlocks;
		private bool mModified;
		private bool mPermission;
		#endregion

		#region Properties
		public int No
		{
			get { return mNo; }
			set { mNo = value; }
		}

		public IBlock[] Blocks
		{
			get { return mBlocks; }
			set { mBlocks = value; }
		}

		public bool Modified
		{
			get { return mModified; }
			set { mModified = value; }
		}

		public bool Permission
		{
			get { return mPermission; }
			set { mPermission = value; }
		}
		#endregion
	}
}
