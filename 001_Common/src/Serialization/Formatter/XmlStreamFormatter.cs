/*
 * Serializes objects to XML and reads them back with XmlSerializer, keeping one serializer per
 * object type for writing and one per root element key for reading. On the first read it builds,
 * once, a map from root element keys to the registered types, using their XmlRoot and XmlType
 * attributes. It then picks the type from the document's root element name and namespace. Both
 * serializer caches are Hashtables guarded by their own ReaderWriterLock, taken for reading and
 * upgraded to writing only on a cache miss. The registered types, contained types and attribute
 * overrides are fixed at construction and shape every serializer made.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Common.Threading;

namespace Common.Serialization.Formatter
{
    public class XmlStreamFormatter : IStreamFormatter
    {
        /// <summary>
        /// Pairs a registered type with the namespace found for it while the type map is built.
        /// </summary>
        class TypeInfo
        {
            public TypeInfo()
            {
                mType = null;
                mNamespace = null;
            }

            public TypeInfo(Type pType, string pNamespace)
            {
                mType = pType;
                mNamespace = pNamespace;
            }

            public Type mType;
            public string mNamespace;
        }

        /// <summary>
        /// Registered root types. Every read looks them up by root element key, and they are passed
        /// as extra known types when serializers are built.
        /// </summary>
        Type[] mTypes = null;

        /// <summary>
        /// Extra known types; when non-empty they replace the root types as the extra types for
        /// reading.
        /// </summary>
        Type[] mContainedTypes = null;

        /// <summary>
        /// Serializer caches: writing keys on the object's runtime Type, reading on the root key
        /// string "name" or "name namespace".
        /// </summary>
        Hashtable mSerializerMap = null;
        Hashtable mDeSerializerMap = null;

        ReaderWriterLock mSerializerMapLock = null;
        ReaderWriterLock mDeSerializerMapLock = null;

        /// <summary>
        /// Stays null until the first read, CanRead or Deserialize builds it; writing never needs
        /// it.
        /// </summary>
        Dictionary<string, TypeInfo> mTypeMap = null;

        XmlAttributeOverrides mAttributeOverrides = null;

        /// <summary>
        /// Used only by the Serialize methods; Write passes no namespaces.
        /// </summary>
        XmlSerializerNamespaces mNamespaces = null;

        public XmlStreamFormatter(Type[] pTypes)
        {
            CommonConstruct(pTypes, null, null, null);
        }

        public XmlStreamFormatter(Type[] pTypes, Type[] pContainedTypes)
        {
            CommonConstruct(pTypes, pContainedTypes, null, null);
        }

        public XmlStreamFormatter(Type[] pTypes, Type[] pContainedTypes, XmlAttributeOverrides pAttributeOverrides)
        {
            CommonConstruct(pTypes, pContainedTypes, pAttributeOverrides, null);
        }

        public XmlStreamFormatter(Type[] pTypes, Type[] pContainedTypes, XmlAttributeOverrides pAttributeOverrides, XmlSerializerNamespaces pNamespaces)
        {
            CommonConstruct(pTypes, pContainedTypes, pAttributeOverrides, pNamespaces);
        }

        private void CommonConstruct(Type[] pTypes, Type[] pContainedTypes, XmlAttributeOverrides pAttributeOverrides, XmlSerializerNamespaces pNamespaces)
        {
            mSerializerMap = new Hashtable();
            mSerializerMapLock = new ReaderWriterLock();

            mDeSerializerMap = new Hashtable();
            mDeSerializerMapLock = new ReaderWriterLock();

            mTypes = pTypes;
            mContainedTypes = pContainedTypes;

            mAttributeOverrides = pAttributeOverrides;
            mNamespaces = pNamespaces;
        }

        public Type[] TargetTypes
        {
            get
            {
                return mTypes;
            }
        }

        public Type[] TargetContainedTypes
        {
            get
            {
                return mContainedTypes;
            }
        }

        public virtual bool CanRead(Stream pStream, int? pLen)
        {
            EnsureConstructed();

            // A null resolver stops the reader from fetching external DTDs or entities. The reader
            // pulls from the stream to find the root element, so the stream position has moved
            // once this returns. The result is false only when no start element is found; a root
            // whose key is not registered throws InvalidOperationException instead.
            XmlReader lReader = new XmlTextReader(pStream) { XmlResolver = null };
            XmlSerializer lSerializer = GetSuitableDeserializer(lReader);
            return (lSerializer != null);
        }

        public virtual object Read(Stream pStream, int? pLen)
        {
            EnsureConstructed();

            XmlReader lReader = new XmlTextReader(pStream) { XmlResolver = null };
            XmlSerializer lSerializer = GetSuitableDeserializer(lReader);
            return lSerializer.Deserialize(lReader);
        }

        public virtual object Read(XmlReader pReader)
        {
            EnsureConstructed();

            XmlSerializer lSerializer = GetSuitableDeserializer(pReader);
            return lSerializer.Deserialize(pReader);
        }

        public virtual void Write(Stream pStream, object pObj)
        {
            // Write needs no type map, so unlike the read paths it does not call
            // EnsureConstructed.
            XmlSerializer lSerializer = GetSerializer(pObj);
            lSerializer.Serialize(pStream, pObj);
        }

        public virtual void Write(XmlWriter pWriter, object pObj)
        {
            XmlSerializer lSerializer = GetSerializer(pObj);
            lSerializer.Serialize(pWriter, pObj);
        }

        public void WriteRaw(Stream pStream, byte[] pByteArr)
        {
            // Goes through the virtual Write, so a subclass's Write override also handles the byte
            // array, which is written as an XML-serialized byte[] rather than as raw bytes.
            this.Write(pStream, pByteArr);
        }
        
        /// <summary>
        /// Returns the cached serializer for the object's runtime type, creating it under the write
        /// lock on first use. A null object gets a new, uncached serializer for typeof(object) on
        /// every call.
        /// </summary>
        private XmlSerializer GetSerializer(object pObj)
        {
            XmlSerializer lSerializer = null;
            if (pObj != null)
            {
                Type lType = pObj.GetType();

                using(var lReadLockGuard = new ReaderWriterLockGuard(mSerializerMapLock, ReaderWriterLockGuard.LockType.ForReading))
	            {
                    object lVal = mSerializerMap[lType];
                    if (lVal == null)
                    {
                        // The guard upgrades the reader lock held by the outer guard.
                        // ReaderWriterLock may let another writer in during the upgrade, so the
                        // entry is looked up again before one is built.
                        using (var lWriteLockGuard = new ReaderWriterLockGuard(mSerializerMapLock, ReaderWriterLockGuard.LockType.ForWriting))
	                    {
                            lVal = mSerializerMap[lType];
                            if (lVal == null)
                            {
                                if ((mTypes != null) || (mContainedTypes != null))
                                {
                                    int lIndex = 0;

                                    int lAdditionalArrayLength = 0;
                                    if (mTypes != null)
                                    {
                                        lAdditionalArrayLength += mTypes.Length;
                                    }
                                    if (mContainedTypes != null)
                                    {
                                        lAdditionalArrayLength += mContainedTypes.Length;
                                    }
                                    // Extra types are the root types followed by the contained
                                    // types. For example, 2 root types and 3 contained types give
                                    // a 5-element array with the contained types at indices 2 to
                                    // 4.
                                    Type[] lContextTypes = new Type[lAdditionalArrayLength];

                                    lIndex = 0;
                                    if (mTypes != null)
                                    {
                                        Array.Copy(mTypes, 0, lContextTypes, lIndex, mTypes.Length);
                                        lIndex = mTypes.Length;
                                    }
                                    if (mContainedTypes != null)
                                    {
                                        Array.Copy(mContainedTypes, 0, lContextTypes, lIndex, mContainedTypes.Length);
                                        lIndex = mContainedTypes.Length;
                                    }
                                    lVal = new XmlSerializer(lType, mAttributeOverrides, lContextTypes, null, null);
                                }
                                else
                                {
                                    lVal = new XmlSerializer(lType, mAttributeOverrides);
                                }
                                mSerializerMap[lType] = lVal;
                            }
                        }
                    }
                    if (lVal != null)
                    {
                        lSerializer = (XmlSerializer)lVal;
                    }
                }
            }
            else if (mTypes != null)
            {
                lSerializer = new XmlSerializer(typeof(object), mAttributeOverrides, mTypes, null, null);
            }
            else
            {
                lSerializer = new XmlSerializer(typeof(object), mAttributeOverrides);
            }

            return lSerializer;
        }

        /// <summary>
        /// Chooses the deserializer from the reader's root element. It returns null only when the
        /// reader finds no start element, and it needs EnsureConstructed to have built the type map
        /// first.
        /// </summary>
        private XmlSerializer GetSuitableDeserializer(XmlReader pReader)
        {
            XmlSerializer lSerializer = null;

            // IsStartElement moves past the declaration, whitespace and comments to the first
            // content node, which leaves the reader at the root for Deserialize.
            if (!pReader.IsStartElement())
            {
                return null;
            }

            string lRootElementName = pReader.LocalName;
            string lRootNamespace = pReader.NamespaceURI;
            // The key matches the type map's form: a root <order xmlns="urn:a"> gives "order
            // urn:a", and a root with no namespace gives just "order".
            if ((lRootNamespace != null) && (lRootNamespace.Length > 0))
            {
                lRootElementName = lRootElementName + " " + lRootNamespace;
            }

            using (var lReadLockGuard = new ReaderWriterLockGuard(mDeSerializerMapLock, ReaderWriterLockGuard.LockType.ForReading))
            {
                object lVal = mDeSerializerMap[lRootElementName];

                if (lVal == null)
                {
                    using (var lWriteLockGuard = new ReaderWriterLockGuard(mDeSerializerMapLock, ReaderWriterLockGuard.LockType.ForWriting))
                    {
                        Type lType = null;

                        TypeInfo lTypeInfo = null;
                        // A key absent from the type map leaves lType null and throws, so CanRead
                        // and Read report unregistered roots as InvalidOperationException.
                        bool lTypeInfoRetrievedSuccessfully = mTypeMap.TryGetValue(lRootElementName, out lTypeInfo);
                        if (lTypeInfoRetrievedSuccessfully)
                        {
                            lType = lTypeInfo.mType;
                        }

                        if (lType == null)
                        {
                            throw new InvalidOperationException
                                ("Unable to deserialize XML Stream. Type name \"" + lRootElementName +
                                    "\" is not registered with XmlStreamFormatter for deserialization");
                        }

                        // Without contained types, the serializer takes the root's namespace as
                        // its default, and the overrides and extra types that Write uses.
                        if ((mContainedTypes != null) && (mContainedTypes.Length > 0))
                        {
                            // With contained types, those alone are the extra types and no default
                            // namespace is given.
                            lVal = new XmlSerializer(lType, mAttributeOverrides, mContainedTypes, null, null);
                        }
                        else
                        {
                            lVal = new XmlSerializer(lType, mAttributeOverrides, mTypes, null, lRootNamespace);
                        }
                        mDeSerializerMap[lRootElementName] = lVal;
                        lSerializer = lVal as XmlSerializer;
                    }
                }
                else
                {
                    lSerializer = lVal as XmlSerializer;
                }
            }

            return lSerializer;
        }

        /// <summary>
        /// Builds the root-key-to-type map once, using double-checked locking with the deserializer
        /// Hashtable as the monitor. The map is filled in a local and then published whole through
        /// Interlocked.Exchange, so a thread that sees it non-null outside the lock sees a complete
        /// map.
        /// </summary>
        private void EnsureConstructed()
        {
            if (mTypeMap == null)
            {
                lock (mDeSerializerMap)
                {
                    if (mTypeMap == null)
                    {
                        Dictionary<string, TypeInfo> lTypeMap = new Dictionary<string, TypeInfo>();

                        // Each type is stored under two keys: a primary one that carries a
                        // namespace when one is found, and an alternate one without it. When two
                        // types share a key, the later type wins.
                        foreach (Type lType in mTypes)
                        {
                            object[] lCustomAttrs = lType.GetCustomAttributes(typeof(XmlRootAttribute), true);
                            object[] lXmlTypeCustAttrs = lType.GetCustomAttributes(typeof(XmlTypeAttribute), true);

                            string lTypeMapKey = lType.Name;
                            string lNamespace = string.Empty;
                            string lAlternateTypeMapKey = lTypeMapKey;
                            // Records that XmlRoot named the element, which keeps XmlType's
                            // TypeName from replacing that name.
                            bool lRootNamed = false;

                            if ((lCustomAttrs.Length > 0) || (lXmlTypeCustAttrs.Length > 0))
                            {
                                if (lCustomAttrs.Length > 0)
                                {
                                    XmlRootAttribute lRootAttr = (XmlRootAttribute)lCustomAttrs[0];

                                    string lRootName = lRootAttr.ElementName;
                                    if ((lRootName != null) && (lRootName.Length > 0))
                                    {
                                        lTypeMapKey = lRootName;
                                        lRootNamed = true;
                                    }

                                    lNamespace = lRootAttr.Namespace;
                                    // The alternate key takes the XmlRoot name only here, when
                                    // XmlRoot also gives a namespace. For [XmlRoot("R")] on a
                                    // class Foo the keys are "R" and "Foo", while [XmlRoot("R",
                                    // Namespace = "urn:a")] gives "R urn:a" and "R".
                                    if ((lNamespace != null) && (lNamespace.Length > 0))
                                    {
                                        lAlternateTypeMapKey = lTypeMapKey;
                                        if (lNamespace.Length > 0)
                                        {
                                            lTypeMapKey = lTypeMapKey + " " + lNamespace;
                                        }
                                    }
                                }
                                // An XmlType TypeName names the root in both keys only when XmlRoot
                                // gives no element name, and its namespace is used only when XmlRoot
                                // gives none. Only the first XmlType attribute is used.
                                if (lXmlTypeCustAttrs.Length > 0)
                                {
                                    foreach (XmlTypeAttribute lXmlTypeCustAttr in lXmlTypeCustAttrs)
                                    {
                                        bool lAppendNamespace = false;
                                        if (lXmlTypeCustAttr.TypeName != null && lXmlTypeCustAttr.TypeName.Length > 0 && !lRootNamed)
                                        {
                                            lTypeMapKey = lXmlTypeCustAttr.TypeName;
                                            lAlternateTypeMapKey = lTypeMapKey;
                                            lAppendNamespace = true;
                                        }

                                        // When neither attribute has a namespace the keys stay as
                                        // set; for example, [XmlType("T")] alone gives "T" and
                                        // "T".
                                        if ((lNamespace == null || lNamespace.Length <= 0) &&
                                                (lXmlTypeCustAttr.Namespace == null || lXmlTypeCustAttr.Namespace.Length <= 0))
                                        {
                                            break;
                                        }
                                        // With [XmlRoot("R")] and [XmlType(Namespace = "urn:b")]
                                        // on Foo, the namespace comes from XmlType and the keys
                                        // become "R urn:b" and "Foo".
                                        if (lNamespace == null || lNamespace.Length <= 0)
                                        {
                                            lNamespace = lXmlTypeCustAttr.Namespace;
                                            lAppendNamespace = true;
                                        }
                                        // A key that keeps its XmlRoot name already holds XmlRoot's namespace.
                                        if (lAppendNamespace)
                                        {
                                            lTypeMapKey = lTypeMapKey + " " + lNamespace;
                                        }
                                        break;
                                    }
                                }
                            }
                            lTypeMap[lTypeMapKey] = new TypeInfo(lType, lNamespace);
                            lTypeMap[lAlternateTypeMapKey] = new TypeInfo(lType, lNamespace);
                        }

                        Interlocked.Exchange(ref mTypeMap, lTypeMap);
                    }
                }
            }
        }

        public string MimeType
        {
            get { return "application/xml"; }
        }

        /// <summary>
        /// Unlike Write, these pass the namespaces given at construction and call the serializer
        /// directly, so the virtual Write and its overrides are bypassed.
        /// </summary>
        public void Serialize(XmlWriter pWriter, object pObj)
        {
            GetSerializer(pObj).Serialize(pWriter, pObj, mNamespaces);
        }

        public void Serialize(TextWriter pWriter, object pObj)
        {
            GetSerializer(pObj).Serialize(pWriter, pObj, mNamespaces);
        }

        /// <summary>
        /// Does what Read(XmlReader) does but is not virtual, so subclass overrides of Read do not
        /// apply here.
        /// </summary>
        public object Deserialize(XmlReader pReader)
        {
            EnsureConstructed();

            XmlSerializer lSerializer = GetSuitableDeserializer(pReader);
            return lSerializer.Deserialize(pReader);
        }
    }
}
