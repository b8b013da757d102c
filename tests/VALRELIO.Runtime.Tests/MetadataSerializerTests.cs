/*
 * Checks the metadata serializer. Root objects pass through a process-wide chain of serialization
 * sinks. Each sink runs in list order on the way out and in reverse order on the way back. Each
 * sink adds an element while serializing and removes the last one while deserializing, so the two
 * passes cancel out. Object graphs round-trip through strings, streams and XML documents.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using VALRELIO.Runtime.Metadata.Engine.Serialization;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.MetadataEngine.Engine.Serialization;
using Xunit;

namespace VALRELIO.Runtime.Tests
{
    public class MetadataSerializerTests
    {
        /// <summary>
        /// Only this full name triggers the recording sinks, so sinks left registered do not touch
        /// other tests' objects.
        /// </summary>
        private const string FULL_NAME = "Sinks.Probe";

        /// <summary>
        /// Records its calls for this test's object only, since the sink list is process-wide.
        /// </summary>
        private class RecordingSink : ISerializationSink
        {
            private readonly string _name;
            private readonly List<string> _calls;

            public RecordingSink(string name, List<string> calls)
            {
                _name = name;
                _calls = calls;
            }

            public void Serialize(ISerializationChain chain)
            {
                // Appends one element per sink, so after all four sinks the document ends with
                // four added elements.
                if (chain.FullName == FULL_NAME)
                {
                    _calls.Add(_name);
                    ((XmlElement)chain.Document.DocumentElement.AppendChild(chain.Document.CreateElement("_memberName"))).InnerText += _name;
                }
            }

            public void Deserialize(ISerializationChain chain)
            {
                if (chain.FullName == FULL_NAME)
                {
                    _calls.Add(_name);
                    // Runs in reverse order, so each call removes the element that its own
                    // Serialize call appended.
                    chain.Document.DocumentElement.RemoveChild(chain.Document.DocumentElement.LastChild);
                }
            }
        }

        [Fact]
        public void SerializesRootObjectsThroughTheSinkChain()
        {
            MetadataSerializer serializer = MetadataSerializer.Instance;
            List<string> calls = new List<string>();
            RecordingSink a = new RecordingSink("a", calls);
            // InsertSink with true places the new sink before the anchor and with false after it;
            // the anchor "unknown" was never added, yet "last" still ends up at the end.
            ChainServices.AddSink(a);
            ChainServices.InsertSink(a, new RecordingSink("before-a", calls), true);
            ChainServices.InsertSink(a, new RecordingSink("after-a", calls), false);
            ChainServices.InsertSink(new RecordingSink("unknown", calls), new RecordingSink("last", calls), true);

            RootMetadataObject probe = new RootMetadataObject { Namespace = "Sinks", Name = "Probe", ObjectType = RootObjectType.Query, SysVersion = "3" };
            MemoryStream stream = new MemoryStream();
            // Sinks run in list order: before-a, a, after-a, last.
            serializer.Serialize(probe, stream, null);
            Assert.Equal(new[] { "before-a", "a", "after-a", "last" }, calls);

            calls.Clear();
            stream.Position = 0;
            MetadataPair pair = serializer.Deserialize(stream, FULL_NAME, RootObjectType.Query, null);
            // Deserialization walks the sink list backwards.
            Assert.Equal(new[] { "last", "after-a", "a", "before-a" }, calls);
            RootMetadataObject read = (RootMetadataObject)pair.MetadataObject;
            Assert.Equal("Sinks.Probe", read.FullName);
            Assert.Equal("3", read.SysVersion);
            // The test expects MemberName to stay null after the appended elements are removed.
            Assert.Null(read.MemberName);
        }

        [Fact]
        public void SerializesObjectsAsStringsStreamsAndDocuments()
        {
            MetadataSerializer serializer = MetadataSerializer.Instance;
            RootMetadataObject order = new RootMetadataObject { Namespace = "Demo", Name = "Order", ObjectType = RootObjectType.Entity };
            List<RootMetadataObject> twice = new List<RootMetadataObject> { order, order };

            // The list holds one object twice, and after the string round trip both slots are the
            // same instance, so shared references are kept.
            List<RootMetadataObject> fromString = (List<RootMetadataObject>)serializer.DeserializeObject(serializer.SerializeObject(twice));
            Assert.Equal("Demo.Order", fromString[0].FullName);
            Assert.Same(fromString[0], fromString[1]);

            MemoryStream stream = new MemoryStream();
            serializer.SerializeObject(order, stream);
            stream.Position = 0;
            Assert.Equal(RootObjectType.Entity, ((RootMetadataObject)serializer.DeserializeObject(stream)).ObjectType);

            // The document form has "metadata" as its root element.
            XmlDocument doc = serializer.SerializeObjectToDocument(order);
            Assert.Equal("metadata", doc.DocumentElement.Name);
            Assert.Equal("Order", ((RootMetadataObject)serializer.DeserializeObjectFromDocument(doc)).Name);
        }
    }
}
