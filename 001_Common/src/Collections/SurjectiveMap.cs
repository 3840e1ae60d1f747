/*
 * Keeps a many-to-one map from keys to values plus an inverse index from each value to the list of
 * keys that map to it, so keys can be found by value without a scan. Every mutating path (Add,
 * Remove, RemoveValue, Clear and the indexer setter) updates both dictionaries. This keeps the
 * rule that a value is in the inverse index exactly when at least one key maps to it. Keys,
 * Values, Count and enumeration read straight from the primary dictionary.
 */
using System;
using System.Collections.Generic;

namespace Common.Collections
{
    public class SurjectiveMap<TKey, TValue> : ISurjectiveMap<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> mPrimaryMap;
        private readonly Dictionary<TValue, List<TKey>> mInverseMap;

        public SurjectiveMap()
            : this(null, null)
        {
        }			

        /// <summary>
        /// A null comparer makes either dictionary fall back to its type's default equality
        /// comparer; the key comparer is also what Remove uses to find a key inside an inverse
        /// list.
        /// </summary>
        public SurjectiveMap(IEqualityComparer<TKey> pKeyComparer, IEqualityComparer<TValue> pValueComparer)
        {
            mPrimaryMap = new Dictionary<TKey, TValue>(pKeyComparer);
            mInverseMap = new Dictionary<TValue, List<TKey>>(pValueComparer);
        }

        public bool ContainsValue(TValue pValue)
        {
            return mInverseMap.ContainsKey(pValue);
        }

		/// <returns>Returns true if the value was present in the map an thus removed or false if it was not present.</returns>
        public bool RemoveValue(TValue pValue)
        {
            // Drops the value, then every key in its list, from the primary map; for example, if a
            // and b both map to v, RemoveValue(v) removes a, b and v in one call.
            List<TKey> aKeyList = null;
            if (mInverseMap.TryGetValue(pValue, out aKeyList) == false)
            {
                return false;
            }

            mInverseMap.Remove(pValue);
            foreach (TKey aKey in aKeyList)
            {
                if (mPrimaryMap.Remove(aKey) == false)
                {
                    throw new InvalidOperationException("Internal State Inconsistent: lKey not found in mPrimaryMap");
                }
            }

            return true;
        }

        /// <summary>
        /// Indexes the inverse map directly, so an absent value raises KeyNotFoundException; the
        /// caller gets the map's own key list, not a copy.
        /// </summary>
        public IEnumerable<TKey> GetKeys(TValue pValue)
        {
            // skip existence test for performance
            return mInverseMap[pValue];
        }

        /// <summary>
        /// Leaves pKeys null when the value is absent.
        /// </summary>
        public bool TryGetKeys(TValue pValue, out IEnumerable<TKey> pKeys)
        {
            List<TKey> aKeyList = null;
            bool aFound = mInverseMap.TryGetValue(pValue, out aKeyList);
            pKeys = aKeyList;
            return aFound;
        }


        #region IDictionary<TKey,TValue> Members

        public void Add(TKey pKey, TValue pValue)
        {
            // The primary insert comes first so a duplicate key throws before the inverse index is
            // touched; a new value's key list is created on demand.
            mPrimaryMap.Add(pKey, pValue);

            List<TKey> aKeyList = null;
            if (mInverseMap.TryGetValue(pValue, out aKeyList) == false)
            {
                aKeyList = new List<TKey>();
                mInverseMap.Add(pValue, aKeyList);
            }

            aKeyList.Add(pKey);
        }

        public bool ContainsKey(TKey pKey)
        {
            return mPrimaryMap.ContainsKey(pKey);
        }

        public ICollection<TKey> Keys
        {
            get { return mPrimaryMap.Keys; }
        }

        public bool Remove(TKey pKey)
        {
            TValue lValue = default(TValue);
            if (mPrimaryMap.TryGetValue(pKey, out lValue) == false)
            {
                return false;
            }

            List<TKey> lKeys = mInverseMap[lValue];

            // Find the index of the key within lKeys, even though it's exists
            // in mPrimaryMap, for consistency and error checking we'll do a linear search to find the key
            int aIndex = lKeys.FindIndex(x => mPrimaryMap.Comparer.Equals(x, pKey));
            if (aIndex < 0)
            {
                throw new InvalidOperationException("Internal State Inconsistent: pKey exists in mPrimaryMap but could not be found in lKeys");
            }

            lKeys.RemoveAt(aIndex);

            // Dropping an emptied list keeps ContainsValue false for values no key maps to: with a
            // and b on v, removing a leaves [b], and removing b then deletes v.
            if (lKeys.Count == 0)
            {
                mInverseMap.Remove(lValue);
            }

            mPrimaryMap.Remove(pKey);

            return true;
        }

        public bool TryGetValue(TKey pKey, out TValue pValue)
        {
            return mPrimaryMap.TryGetValue(pKey, out pValue);
        }

        public ICollection<TValue> Values
        {
            get { return mPrimaryMap.Values; }
        }

        public TValue this[TKey pKey]
        {
            get
            {
                return mPrimaryMap[pKey];
            }
            set
            {
                // Remove returns false for a new key, so the setter both inserts and replaces;
                // replacing moves the key from its old value's list to the new one.
                this.Remove(pKey);
                this.Add(pKey, value);
            }
        }

        #endregion

        #region ICollection<KeyValuePair<TKey,TValue>> Members

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            this.Add(item.Key, item.Value);
        }

        public void Clear()
        {
            mPrimaryMap.Clear();
            mInverseMap.Clear();
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)mPrimaryMap).Contains(item);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)mPrimaryMap).CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return mPrimaryMap.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            if (((ICollection<KeyValuePair<TKey, TValue>>)mPrimaryMap).Contains(item) == false)
            {
                return false;
            }

            return this.Remove(item.Key);
        }

        #endregion

        #region IEnumerable<KeyValuePair<TKey,TValue>> Members

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return mPrimaryMap.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return mPrimaryMap.GetEnumerator();
        }

        #endregion
    }
}
