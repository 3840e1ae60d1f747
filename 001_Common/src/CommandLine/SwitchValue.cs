namespace Common.CommandLine
{
	/// <summary>
	/// Declares no members of its own.
	/// </summary>
	public class SwitchValue
	{
	}
}
