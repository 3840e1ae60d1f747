/*
 * A one-to-one map stored as two dictionaries, one from key to value and one from value to key, so
 * lookups work in both directions. Every change updates both dictionaries together. Keys, Values,
 * Count, Contains, CopyTo and enumeration read only the key-to-value side. If a removal finds an
 * entry on one side but not the other, it throws InvalidOperationException instead of leaving half
 * a pair behind.
 */
using System.Collections.Generic;

namespace Common.Collections
{
	public class BijectiveMap<TKey, TValue> : IBijectiveMap<TKey, TValue>
	{
		private Dictionary<TKey, TValue> mPrimaryMap;
		private Dictionary<TValue, TKey> mInverseMap;

		/// <summary>
		/// Passing null comparers makes both dictionaries use default equality.
		/// </summary>
		public BijectiveMap() : this(null, null)
		{
		}

		public BijectiveMap(IEqualityComparer<TKey> pKeyComparer, IEqualityComparer<TValue> pValueComparer)
		{
			this.mPrimaryMap = new Dictionary<TKey, TValue>(pKeyComparer);
			this.mInverseMap = new Dictionary<TValue, TKey>(pValueComparer);
		}

		#region IBijectiveMap Members

		public bool ContainsValue(TValue pValue)
		{
			return mInverseMap.ContainsKey(pValue);
		}

		/// <summary>
		/// Finds the key through the inverse map, then removes the pair from both sides. A value
		/// that is not mapped returns false and changes nothing.
		/// </summary>
		public bool RemoveValue(TValue pValue)
		{
			TKey lKey = default(TKey);

			if(mInverseMap.TryGetValue(pValue, out lKey) == false)
			{
				return false;
			}
			else
			{
				if(mPrimaryMap.Remove(lKey) == false)
				{
					throw new System.InvalidOperationException(string.Format("Internal State Inconsistent: pValue find in mInverseMap but lKey could not be found in mPrimaryMap"));
				}
				mInverseMap.Remove(pValue);
				return true;
			}
		}

		/// <summary>
		/// Throws KeyNotFoundException when the value is not mapped; TryGetKey is the form that
		/// does not throw.
		/// </summary>
		public TKey GetKey(TValue pValue)
		{
			return mInverseMap[pValue];
		}

		public bool TryGetKey(TValue pValue, out TKey pKey)
		{
			return mInverseMap.TryGetValue(pValue, out pKey);
		}

		#endregion

		#region IDictionary<TKey,TValue> Members

		/// <summary>
		/// A value already mapped, and then a duplicate key, throw before either dictionary changes.
		/// </summary>
		public void Add(TKey key, TValue value)
		{
			if(mInverseMap.ContainsKey(value))
			{
				throw new System.ArgumentException("An item with the same value has already been added.");
			}
			mPrimaryMap.Add(key, value);
			mInverseMap.Add(value, key);
		}

		public bool ContainsKey(TKey key)
		{
			return mPrimaryMap.ContainsKey(key);
		}

		public ICollection<TKey> Keys
		{
			get
			{
				return mPrimaryMap.Keys;
			}
		}

		/// <summary>
		/// Mirrors RemoveValue: it finds the value from the key, removes the inverse entry, then
		/// removes the primary entry.
		/// </summary>
		public bool Remove(TKey pKey)
		{
			TValue lValue = default(TValue);

			if(mPrimaryMap.TryGetValue(pKey, out lValue) == false)
			{
				return false;
			}
			else
			{
				if(mInverseMap.Remove(lValue) == false)
				{
					throw new System.InvalidOperationException(string.Format("Internal State Inconsistent: pKey found in mPrimaryMap but lValue could not be found in mInverseMap"));
				}
				mPrimaryMap.Remove(pKey);
				return true;
			}
		}

		public bool TryGetValue(TKey pKey, out TValue pValue)
		{
			return mPrimaryMap.TryGetValue(pKey, out pValue);
		}

		public ICollection<TValue> Values
		{
			get
			{
					return mPrimaryMap.Values;
			}
		}

		public TValue this[TKey pKey]
		{
			get
			{
				return mPrimaryMap[pKey];
			}
			set
			{
				// A value owned by another key throws before any change; the key's previous value
				// leaves the inverse map, so no stale entry points at pKey.
				TKey lOwner;
				// Example with {1->a, 2->b}: this[1]=c drops a from the inverse map, leaving
				// {1->c} and {c->1}; this[1]=b throws because key 2 owns b; this[1]=a passes the
				// check because its owner is 1 itself.
				if(mInverseMap.TryGetValue(value, out lOwner) && mPrimaryMap.Comparer.Equals(lOwner, pKey) == false)
				{
					throw new System.ArgumentException("The value is already mapped from another key.");
				}
				TValue lOldValue;
				if (mPrimaryMap.TryGetValue(pKey, out lOldValue))
				{
					mInverseMap.Remove(lOldValue);
				}
				mPrimaryMap[pKey] = value;
				mInverseMap[value] = pKey;
			}
		}

		#endregion

		#region ICollection<KeyValuePair<TKey,TValue>> Members

		public void Add(KeyValuePair<TKey, TValue> pItem)
		{
			this.Add(pItem.Key, pItem.Value);
		}

		public void Clear()
		{
			this.mPrimaryMap.Clear();
			this.mInverseMap.Clear();
		}

		public bool Contains(KeyValuePair<TKey, TValue> item)
		{
			return ((ICollection<KeyValuePair<TKey, TValue>>)this.mPrimaryMap).Contains(item);
		}

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			((ICollection<KeyValuePair<TKey, TValue>>)this.mPrimaryMap).CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get 
			{ 
				return this.mPrimaryMap.Count; 
			}
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// Removes only when both the key and the value match in the primary map, then drops that
		/// value from the inverse map.
		/// </summary>
		public bool Remove(KeyValuePair<TKey, TValue> pItem)
		{
			if(((ICollection<KeyValuePair<TKey, TValue>>)this.mPrimaryMap).Remove(pItem))
			{
				if(this.mInverseMap.Remove(pItem.Value) == false)
				{
					throw new System.InvalidOperationException(string.Format("Internal State Inconsistent: pItem.Key found in mPrimaryMap but pItem.Value could not be found in mInverseMap"));
				}
				return true;
			}
			else
			{
				return false;
			}
		}

		#endregion

		#region IEnumerable<KeyValuePair<TKey,TValue>> Members

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return this.mPrimaryMap.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return ((System.Collections.IEnumerable)this.mPrimaryMap).GetEnumerator();
		}

		#endregion
	}
}
