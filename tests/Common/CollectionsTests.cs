/*
 * Checks the map and dictionary types from Common.Collections. A bijective map keeps one key per
 * value and one value per key. A surjective map groups many keys under one value. A read-only
 * wrapper shows the live contents of the dictionary it wraps. A serializable dictionary
 * round-trips through XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Common.Collections;
using Common.Collections.Generic;
using Xunit;

namespace Tests.Common
{
    public class CollectionsTests
    {
        [Fact]
        public void BijectiveMapLooksUpAndRemovesFromEitherSide()
        {
            BijectiveMap<int, string> lMap = new BijectiveMap<int, string>();
            lMap.Add(1, "one");
            lMap.Add(2, "two");
            Assert.Equal(2, lMap.GetKey("two"));
            Assert.Equal("one", lMap[1]);
            // Adding a value that is already held under another key throws and leaves no entry for
            // the new key.
            Assert.Throws<ArgumentException>(() => lMap.Add(3, "one"));
            Assert.False(lMap.ContainsKey(3));
            // Reassigning a key's value frees the old value, so "two" is gone and "deux" maps back
            // to 2.
            lMap[2] = "deux";
            // Assigning a value that another key holds throws and keeps the existing pair.
            Assert.Throws<ArgumentException>(() => lMap[1] = "deux");
            Assert.Equal("one", lMap[1]);
            Assert.False(lMap.ContainsValue("two"));
            Assert.Equal(2, lMap.GetKey("deux"));
            Assert.True(lMap.RemoveValue("one"));
            Assert.False(lMap.ContainsKey(1));
            Assert.True(lMap.Remove(2));
            Assert.False(lMap.ContainsValue("deux"));
            Assert.False(lMap.RemoveValue("deux"));
        }

        [Fact]
        public void SurjectiveMapKeepsTheKeysOfEachValue()
        {
            SurjectiveMap<string, int> lMap = new SurjectiveMap<string, int>();
            lMap.Add("a", 1);
            lMap.Add("b", 1);
            lMap.Add("c", 2);
            // GetKeys returns the keys of a value in the order they were added.
            Assert.Equal(new[] { "a", "b" }, lMap.GetKeys(1));
            Assert.True(lMap.Remove("a"));
            // A value stays present while any key still maps to it, and removing its last key
            // drops it.
            Assert.True(lMap.ContainsValue(1));
            Assert.True(lMap.Remove("b"));
            Assert.False(lMap.ContainsValue(1));
            lMap.Add("d", 2);
            // RemoveValue removes every key mapped to the value, here "c" and "d", so the map ends
            // up empty.
            Assert.True(lMap.RemoveValue(2));
            Assert.Equal(0, lMap.Count);
            IEnumerable<string> lKeys;
            Assert.False(lMap.TryGetKeys(2, out lKeys));
        }

        [Fact]
        public void ReadOnlyDictionaryShowsTheWrappedDictionaryAndRefusesChanges()
        {
            Dictionary<string, int> lInner = new Dictionary<string, int>();
            ReadOnlyDictionary<string, int> lView = new ReadOnlyDictionary<string, int>(lInner);
            // Changes made to the inner dictionary after wrapping show through the view.
            lInner["x"] = 5;
            Assert.Equal(5, lView["x"]);
            Assert.True(lView.IsReadOnly);
            Assert.Throws<NotSupportedException>(() => lView.Add("y", 1));
            Assert.Throws<NotSupportedException>(() => lView["x"] = 2);
            Assert.Throws<NotSupportedException>(() => lView.Remove("x"));
            Assert.Throws<NotSupportedException>(() => lView.Clear());
        }

        public class Holder
        {
            public SerializableDictionary<string, int> First = new SerializableDictionary<string, int>();
            /// <summary>
            /// An empty dictionary followed by a string field checks that reading an empty element
            /// leaves the next sibling element intact.
            /// </summary>
            public SerializableDictionary<string, int> Empty = new SerializableDictionary<string, int>();
            public string After;
        }

        [Fact]
        public void SerializableDictionaryRoundTripsThroughXml()
        {
            Holder lHolder = new Holder { After = "sibling" };
            lHolder.First["a"] = 1;
            lHolder.First["b"] = 2;
            XmlSerializer lSerializer = new XmlSerializer(typeof(Holder));
            StringWriter lXml = new StringWriter();
            lSerializer.Serialize(lXml, lHolder);
            Holder lBack = (Holder)lSerializer.Deserialize(new StringReader(lXml.ToString()));
            Assert.Equal(2, lBack.First["b"]);
            Assert.Equal(2, lBack.First.Count);
            Assert.Empty(lBack.Empty);
            Assert.Equal("sibling", lBack.After);
        }
    }
}
