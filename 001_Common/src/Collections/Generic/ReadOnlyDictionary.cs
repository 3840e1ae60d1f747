using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Common.Collections.Generic
{
    /**
         * Serializable class, all contained values must be either
         * 1) Serialzable
         * 2) Implements ISerializable
         * 3) Implements IDeserializationCallback
         * 
         * <P>The only way to add or remove items from this dictionary is to work against the underlying dictionary.</P>
         **/
    /// <summary>
    /// This class represents a very typical high performance low overhead wrapper around a dictionary
    /// which also allows a class to publish that dictionary without worry that the dictoinary will be
    /// modified by the method receiving that dictionary. 
    /// </summary>
    [Serializable]
    public class ReadOnlyDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// The real dictionary that the user would like to wrap.
        /// </summary>
        private IDictionary<TKey, TValue> mDictionary;

        /// <summary>
        /// Constant constructor to build a readonly structure around a given
        /// dictionary
        /// </summary>
        /// <param name="pDictionary">The dictionary to wrap.</param>
        public ReadOnlyDictionary(IDictionary<TKey, TValue> pDictionary)
        {
            // The dictionary is wrapped, not copied. Later changes to pDictionary show through
            // every read member here.
            mDictionary = pDictionary;
        }

        public void Add(TKey key, TValue value)
        {
            // Every mutating member throws NotSupportedException, matching IsReadOnly returning
            // true.
            throw new NotSupportedException();
        }

        public bool ContainsKey(TKey key)
        {
            return mDictionary.ContainsKey(key);
        }

        public ICollection<TKey> Keys
        {
            // Keys and Values hand out the inner dictionary's collections directly. Whether those
            // collections can be modified depends on the wrapped dictionary's type.
            get { return mDictionary.Keys; }
        }

        public bool Remove(TKey key)
        {
            throw new NotSupportedException();
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return mDictionary.TryGetValue(key, out value);
        }

        public ICollection<TValue> Values
        {
            get { return mDictionary.Values; }
        }

        public TValue this[TKey key]
        {
            get
            {
                // A missing key throws KeyNotFoundException from the inner dictionary. Use
                // TryGetValue to avoid that.
                return mDictionary[key];
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return mDictionary.Contains(item);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            mDictionary.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return mDictionary.Count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            throw new NotSupportedException();
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return mDictionary.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)mDictionary).GetEnumerator();
        }
    }
}
