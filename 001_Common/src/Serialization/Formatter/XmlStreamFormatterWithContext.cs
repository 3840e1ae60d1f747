/*
 * Wraps each virtual read and write of the base formatter in a SerializationContextScope. The
 * state is deserializing around CanRead and both Reads, and serializing around both Writes. The
 * scope is disposed when the base call returns or throws.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Common.Serialization.Context;

namespace Common.Serialization.Formatter
{
    public class XmlStreamFormatterWithContext : XmlStreamFormatter
    {
        /// <summary>
        /// Only three base constructors are exposed, so this formatter is always made without
        /// serializer namespaces.
        /// </summary>
        public XmlStreamFormatterWithContext(Type[] pTypes) : base(pTypes)
        {
        }

        public XmlStreamFormatterWithContext(Type[] pTypes, Type[] pContainedTypes) : base(pTypes, pContainedTypes)
        {
        }

        public XmlStreamFormatterWithContext(Type[] pTypes, Type[] pContainedTypes, XmlAttributeOverrides pAttributeOverrides) : base(pTypes, pContainedTypes, pAttributeOverrides)
        {
        }

        public override bool CanRead(Stream pStream, int? pLen)
        {
            bool lRet;

            using (SerializationContextScope lCntxtScope = new SerializationContextScope(SerializationState.eDeserializing))
            {
                lRet = base.CanRead(pStream, pLen);
            }

            return lRet;
        }

        public override object Read(Stream pStream, int? pLen)
        {
            object lRet;

            using (SerializationContextScope lCntxtScope = new SerializationContextScope(SerializationState.eDeserializing))
            {
                lRet = base.Read(pStream, pLen);
            }

            return lRet;
        }

        public override object Read(XmlReader pReader)
        {
            object lRet;

            using (SerializationContextScope lCntxtScope = new SerializationContextScope(SerializationState.eDeserializing))
            {
                lRet = base.Read(pReader);
            }

            return lRet;
        }

        /// <summary>
        /// Serialize and Deserialize are not virtual, while WriteRaw reaches Write through the
        /// virtual call. So WriteRaw gets the serializing scope, but Serialize and Deserialize run
        /// with no scope from this class.
        /// </summary>
        public override void Write(Stream pStream, object pObj)
        {
            using (SerializationContextScope lCntxtScope = new SerializationContextScope(SerializationState.eSerializing))
            {
                base.Write(pStream, pObj);
            }
        }

        public override void Write(XmlWriter pWriter, object pObj)
        {
            using (SerializationContextScope lCntxtScope = new SerializationContextScope(SerializationState.eSerializing))
            {
                base.Write(pWriter, pObj);
            }
        }
    }
}
