/*
 * Describes an enum value by its symbol text and description, as a boxed or typed value.
 */
namespace Common.CommandLine
{
	public interface IEnumSymbol
	{
		string Symbol { get;}
		string Description { get;}
		object ValueObj { get; }
	}

	public interface IEnumSymbol<T> : IEnumSymbol
	{
		T Value { get; }
	}
}
