/*
 * Serializes a wrapped object as one CDATA section, using the stream formatter that a subclass
 * supplies. WriteXml has the formatter write into memory and emits the text read back. ReadXml
 * reverses this and leaves Object null if the formatter returns another type.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Common.Serialization.Formatter
{
	[Serializable]
    public abstract class CDATA<T> : IXmlSerializable
		where T: class
	{
		private T mObj;

		[XmlIgnore]
		public abstract IStreamFormatter Formatter { get; }

		public CDATA()
		{
		}
		public CDATA(T pObj)
		{
			mObj = pObj;
		}

		public T Object
		{
			get
			{
				return mObj;
			}
		}

		#region IXmlSerializable Implementation
		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}
		public virtual void ReadXml(XmlReader pReader)
		{
			string lData = pReader.ReadElementString();
			Stream lStream = new MemoryStream();
			using(StreamWriter lWriter = new StreamWriter(lStream))
			{
				lWriter.Write(lData);
				// Flushed before rewinding so that the written text has reached the stream the
				// formatter reads.
				lWriter.Flush();
				lStream.Seek(0,SeekOrigin.Begin);

				mObj = Formatter.Read(lStream) as T;

			}
		}
		public virtual void WriteXml(XmlWriter pWriter)
		{
			string lData;
			using(Stream lStream= new MemoryStream())
			{
				this.Formatter.Write(lStream, mObj);
				lStream.Seek(0,SeekOrigin.Begin);
				StreamReader lReader = new StreamReader(lStream);
				lData = lReader.ReadToEnd();
			}
			pWriter.WriteCData(lData);
		}
		#endregion
	}
}
