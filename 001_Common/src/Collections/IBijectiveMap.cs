/*
 * Dictionary contract that can also look up, test and remove entries by value, where each value
 * belongs to exactly one key.
 */
using System.Collections.Generic;

namespace Common.Collections
{
	public interface IBijectiveMap<TKey, TValue> : IDictionary<TKey, TValue>
	{
		bool ContainsValue(TValue pValue);
		bool RemoveValue(TValue pValue);
		TKey GetKey(TValue pValue);
		bool TryGetKey(TValue pValue, out TKey pKey);
	}
}
