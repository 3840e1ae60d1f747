/*
 * Minimal contract for anything that exposes an element count.
 */
namespace Common.Collections
{
	public interface ICountable
	{
		int Count { get; }
	}
}
