/*
 * A Dictionary that can go through XmlSerializer by writing each entry as an item element holding
 * a key element and a value element. Each key and value is filled in by an XmlSerializer for TKey
 * or TValue. WriteXml and ReadXml take their two serializers from the nested cache, so both
 * directions use the same ones. ReadXml adds entries to the existing contents instead of clearing
 * them. The two constructors keep binary serialization working through the base Dictionary.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Runtime.Serialization;

namespace Common.Collections
{
    #region Serializable Dictionary
    [XmlRoot("Dictionary")]
    [System.Serializable]
    public class SerializableDictionary<TKey, TValue>
      : Dictionary<TKey, TValue>, IXmlSerializable
    {
        /// <summary>
        /// Needed for runtime serialization: the base Dictionary restores its entries from info
        /// during deserialization.
        /// </summary>
        public SerializableDictionary(System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
          : base(info, context) { }

        public SerializableDictionary() { }

        #region IXmlSerializable Members
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Expects the layout written by WriteXml with the reader on the wrapper element, which is
        /// consumed first; an empty-element wrapper means no entries are added.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {

            XmlSerializer KeySerializer = SerializerCache.KeySerializer;
            XmlSerializer ValueSerializer = SerializerCache.ValueSerializer;

            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                TKey key = (TKey)KeySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)ValueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // Add throws ArgumentException if the XML holds the same key twice, or a key
                // already present in this dictionary.
                this.Add(key, value);

                reader.ReadEndElement();
                // Skips whitespace between items so the loop test sees either the next item or the
                // closing wrapper tag.
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes only the item elements; the enclosing element is written by the caller, such as
        /// XmlSerializer around this call.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer KeySerializer = SerializerCache.KeySerializer;
            XmlSerializer ValueSerializer = SerializerCache.ValueSerializer;

            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                KeySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                TValue value = this[key];

                ValueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }

        }
        #endregion

        #region Public Methods

        public SerializableDictionary<TKey, TValue> Clone()
        {
            SerializableDictionary<TKey, TValue> clone = new SerializableDictionary<TKey, TValue>();
            // The new dictionary uses the default comparer and receives the same value references,
            // so reference-type values are shared with the original.
            foreach (KeyValuePair<TKey, TValue> entry in this)
            {
                clone[entry.Key] = entry.Value;
            }
            return clone;
        }
        #endregion

        /// <summary>
        /// We need a bit of caching for our serializer of keys and values to maximize
        /// performance. The way we use reflection with serialization is not compatible
        /// with the build-in .NET XmlSerializer cache.
        /// </summary>
        private class SerializerCache
        {
            /// <summary>
            /// Static fields in a class nested in a generic type exist once per TKey/TValue
            /// combination, so each closed dictionary type builds its two serializers once.
            /// </summary>
            private static System.Xml.Serialization.XmlSerializer mKeySerializer = new System.Xml.Serialization.XmlSerializer(typeof(TKey));
            public static System.Xml.Serialization.XmlSerializer KeySerializer
            {
                get { return mKeySerializer; }
            }

            /// <summary>
            /// DBNull is registered as an extra type so DBNull values can be written and read when
            /// TValue is a base type such as Object.
            /// </summary>
            private static System.Xml.Serialization.XmlSerializer mValueSerializer = new System.Xml.Serialization.XmlSerializer(typeof(TValue), new System.Type[] { typeof(System.DBNull) });
            public static System.Xml.Serialization.XmlSerializer ValueSerializer
            {
                get { return mValueSerializer; }
            }

        }

    }
    #endregion
}
