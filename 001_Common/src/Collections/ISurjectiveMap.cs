/*
 * Dictionary contract with queries by value, where one value may come from many keys, so a reverse
 * lookup yields a sequence of keys.
 */
using System.Collections.Generic;

namespace Common.Collections
{
	public interface ISurjectiveMap<TKey, TValue> : IDictionary<TKey, TValue>
	{
		bool ContainsValue(TValue pValue);
		bool RemoveValue(TValue pValue);
		IEnumerable<TKey> GetKeys(TValue pValue);
		bool TryGetKeys(TValue pValue, out IEnumerable<TKey> pKeys);
	}
}
