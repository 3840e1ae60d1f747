/*
 * Immutable pairing of a switch with its parsed value, where ValueObj boxes the same value that
 * Value returns typed. The non-generic SwitchValue has no members.
 */
namespace Common.CommandLine
{
	public class SwitchValue
	{
	}

	public class SwitchValue<T> : ISwitchValue<T>
	{
		private ISwitch mSwitch;
		private T mValue;

		public SwitchValue(ISwitch pSwitch, T pValue)
		{
			mSwitch = pSwitch;
			mValue = pValue;
		}

		public T Value
		{
			get { return mValue; }
		}

		public object ValueObj
		{
			get { return mValue; }
		}

		public ISwitch Switch
		{
			get { return mSwitch; }
		}
	}
}
