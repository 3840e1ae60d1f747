/*
 * Tests for stream formatters and the serialization context. The XML formatter is built from a
 * list of types and chooses which type to read from the document's root element. Its context-aware
 * variant wraps each read and write in a scope whose state IXmlSerializable types can read. The
 * binary formatter round-trips objects and reads raw byte runs, and CDATA embeds a formatter's
 * output inside XML written by XmlSerializer. Scopes nest, share data, and run exit finalizers
 * when the outermost scope closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Common.Serialization.Context;
using Common.Serialization.Formatter;
using Xunit;

namespace Tests.Common
{
    public class SerializationTests
    {
        /// <summary>
        /// Order's root name and namespace differ from Plain's, giving the formatter two distinct
        /// roots to choose between.
        /// </summary>
        [XmlRoot("order", Namespace = "urn:orders"), XmlType]
        public class Order { public int Number; }

        [XmlRoot("plain"), XmlType("PlainType")]
        public class Plain { public string Text; }

        [Fact]
        public void XmlStreamFormatterReadsBackByRootElement()
        {
            XmlStreamFormatter lFormatter = new XmlStreamFormatter(new[] { typeof(Order), typeof(Plain) });
            MemoryStream lStream = new MemoryStream();
            lFormatter.Write(lStream, new Order { Number = 7 });
            lStream.Position = 0;
            // CanRead reads from the stream, so the position is reset again before Read.
            Assert.True(lFormatter.CanRead(lStream, null));
            lStream.Position = 0;
            Assert.Equal(7, ((Order)lFormatter.Read(lStream, null)).Number);

            lStream = new MemoryStream();
            lFormatter.Write(lStream, new Plain { Text = "hi" });
            lStream.Position = 0;
            // Read through the interface, with no extra argument, is expected to give the same
            // result.
            Assert.Equal("hi", ((Plain)((IStreamFormatter)lFormatter).Read(lStream)).Text);

            XmlAttributeOverrides lOverrides = new XmlAttributeOverrides();
            lOverrides.Add(typeof(Plain), "Text", new XmlAttributes { XmlElements = { new XmlElementAttribute("t") } });
            // The overrides rename Text's element to "t". The same overrides serve both write and
            // read, so the round trip still yields "over".
            XmlStreamFormatter lOverriding = new XmlStreamFormatter(new[] { typeof(Plain) }, null, lOverrides);
            lStream = new MemoryStream();
            lOverriding.Write(lStream, new Plain { Text = "over" });
            lStream.Position = 0;
            Assert.Equal("over", ((Plain)lOverriding.Read(lStream, null)).Text);

            MemoryStream lUnknown = new MemoryStream(Encoding.UTF8.GetBytes("<other/>"));
            // A root element that matches no known type throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => lFormatter.Read(lUnknown, null));
            Assert.Equal("application/xml", lFormatter.MimeType);
        }

        public class Aware : IXmlSerializable
        {
            public static List<SerializationState> sStates = new List<SerializationState>();
            public XmlSchema GetSchema() { return null; }
            /// <summary>
            /// Skip consumes the element, so the reader ends up past it.
            /// </summary>
            public void ReadXml(XmlReader pReader) { sStates.Add(SerializationContextScope.CurrentState); pReader.Skip(); }
            public void WriteXml(XmlWriter pWriter) { sStates.Add(SerializationContextScope.CurrentState); }
        }

        [Fact]
        public void XmlStreamFormatterWithContextSetsTheState()
        {
            Aware.sStates.Clear();
            XmlStreamFormatterWithContext lFormatter = new XmlStreamFormatterWithContext(new[] { typeof(Aware) });
            MemoryStream lStream = new MemoryStream();
            lFormatter.Write(lStream, new Aware());
            lStream.Position = 0;
            lFormatter.Read(lStream, null);
            // Write runs in eSerializing and read in eDeserializing; afterward the state is back
            // to eNone.
            Assert.Equal(new[] { SerializationState.eSerializing, SerializationState.eDeserializing }, Aware.sStates.ToArray());
            Assert.Equal(SerializationState.eNone, SerializationContextScope.CurrentState);
        }

        [Fact]
        public void BinaryStreamFormatterRoundTripsAndReadsByLength()
        {
            BinaryStreamFormatter lFormatter = new BinaryStreamFormatter();
            MemoryStream lStream = new MemoryStream();
            lFormatter.Write(lStream, new List<int> { 1, 2 });
            lStream.Position = 0;
            Assert.Equal(new List<int> { 1, 2 }, ((IStreamFormatter)lFormatter).Read(lStream));

            MemoryStream lRaw = new MemoryStream();
            lFormatter.WriteRaw(lRaw, new byte[] { 1, 2, 3, 4 });
            // WriteRaw writes the bytes as they are. From position 1, reading 2 gives 2 and 3, and
            // asking for 5 when one remains gives just 4.
            lRaw.Position = 1;
            Assert.Equal(new byte[] { 2, 3 }, lFormatter.Read(lRaw, 2));
            Assert.Equal(new byte[] { 4 }, lFormatter.Read(lRaw, 5));
        }

        public class OrderData : CDATA<Order>
        {
            private static readonly XmlStreamFormatter sFormatter = new XmlStreamFormatter(new[] { typeof(Order) });
            /// <summary>
            /// XmlSerializer needs a parameterless constructor to rebuild Envelope.Data on
            /// deserialize.
            /// </summary>
            public OrderData() { }
            public OrderData(Order pOrder) : base(pOrder) { }
            public override IStreamFormatter Formatter { get { return sFormatter; } }
        }

        public class Envelope { public OrderData Data; public string After; }

        [Fact]
        public void CdataCarriesAFormattedObjectInsideXml()
        {
            XmlSerializer lSerializer = new XmlSerializer(typeof(Envelope));
            StringWriter lXml = new StringWriter();
            lSerializer.Serialize(lXml, new Envelope { Data = new OrderData(new Order { Number = 12 }), After = "x" });
            Assert.Contains("<![CDATA[", lXml.ToString());
            Envelope lBack = (Envelope)lSerializer.Deserialize(new StringReader(lXml.ToString()));
            Assert.Equal(12, lBack.Data.Object.Number);
            // After is checked to show the CDATA section did not swallow the element that follows
            // it on read.
            Assert.Equal("x", lBack.After);
        }

        [Fact]
        public void NestedScopesShareDataAndRunFinalizersOnceAtTheOutermostExit()
        {
            List<string> lRun = new List<string>();
            using (new SerializationContextScope(SerializationState.eSerializing))
            {
                SerializationContextScope.Current.SetData("k", 5);
                SerializationContextScope.Current.AddExitFinalizer("a", () => lRun.Add("a"));
                // A null key adds an unnamed finalizer, which still runs in the order it was
                // added.
                SerializationContextScope.Current.AddExitFinalizer(null, () => lRun.Add("b"));
                using (new SerializationContextScope(SerializationState.eDeserializing))
                {
                    Assert.Equal(SerializationState.eDeserializing, SerializationContextScope.CurrentState);
                    Assert.Equal(5, SerializationContextScope.Current.GetData<int>("k"));
                    SerializationContextScope.Current.AddExitFinalizer("c", () => lRun.Add("c"));
                    // Removing by key returns true and frees the key, so it can be added again.
                    Assert.True(SerializationContextScope.Current.RemoveExitFinalizer("c"));
                    SerializationContextScope.Current.AddExitFinalizer("c", () => lRun.Add("c again"));
                    // Reusing "a", a key added in the outer scope, throws, which shows that keys
                    // are shared across nested scopes.
                    Assert.Throws<InvalidOperationException>(() => SerializationContextScope.Current.AddExitFinalizer("a", () => lRun.Add("dup")));
                }
                // Leaving the inner scope runs nothing. All finalizers run at the outer exit in
                // the order added: a, b, then "c again".
                Assert.Empty(lRun);
                // A missing key gives default(int), which is 0.
                Assert.Equal(0, SerializationContextScope.Current.GetData<int>("missing"));
            }
            Assert.Equal(new[] { "a", "b", "c again" }, lRun);
            // With no scope open, Current is null.
            Assert.Null(SerializationContextScope.Current);
        }
    }
}
