/*
 * A parsed switch value tied to its switch, available boxed or typed.
 */
namespace Common.CommandLine
{
	public interface ISwitchValue
	{
		object ValueObj { get; }
		ISwitch Switch { get; }
	}

	public interface ISwitchValue<T> : ISwitchValue
	{
		T Value { get; }
	}
}
