using System;
using System.IO;
using System.Linq;
using System.Text;
using Ellavan.AuditCore;
using Ellavan.AuditCore.NodeSerialization;
using Xunit;

namespace Security.Tests.AuditCore
{
    public class SerializationTests
    {
        static IACNode MakeTree(string name)
        {
            IACNode root = ACNodeFactory.CreateNode(name, "Config");
            root.SetAttribute("Text", "a <b> & \"c\"\nd");
            root.SetAttribute("Count", 3);
            root.SetAttribute("Id", new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"));
            root.SetAttribute("Bytes", new byte[] { 0, 255, 7 });
            root.SetAttribute("Names", new[] { "x", "y" });
            root.SetAttribute("Flags", new[] { true, false });
            root.SetEmptyAttribute("Nothing");
            IACNode child = root.AddChild("Child", "Item");
            child.SetAttribute("Big", 1L << 40);
            child.AddChild("Leaf");
            return root;
        }

        [Theory]
        [InlineData(NodeSerializationFormat.nsfXml, NodeSerializationOpts.None)]
        [InlineData(NodeSerializationFormat.nsfXml, NodeSerializationOpts.nsoXmlPretty | NodeSerializationOpts.nsoXmlAddBOM)]
        [InlineData(NodeSerializationFormat.nsfBinary, NodeSerializationOpts.None)]
        [InlineData(NodeSerializationFormat.nsfBinary, NodeSerializationOpts.nsoBinaryCompress | NodeSerializationOpts.nsoBinaryBase64)]
        public void RoundTripsNodesToEqualTrees(NodeSerializationFormat format, NodeSerializationOpts opts)
        {
            using (IACNode one = MakeTree("One"))
            using (IACNode two = MakeTree("Two"))
            {
                IACBlob blob = ACNodeFactory.MakeSerializer(format).Serialize(new[] { one, two }, opts, true);

                using (IACNodeDeserializer deserializer = ACNodeFactory.MakeDeserializer(format))
                {
                    IACNode[] back = deserializer.DeserializeAll(blob.GetData(), NodeDeSerializationOpts.None).ToArray();

                    Assert.Equal(2, back.Length);
                    Assert.Equal(one.ToStringPresentation(true), back[0].ToStringPresentation(true));
                    Assert.Equal(two.ToStringPresentation(true), back[1].ToStringPresentation(true));
                    Assert.Equal(AttributeType.atUuid, back[0].Attributes["Id"].ValueType);
                    Assert.Equal(new[] { true, false }, back[0].GetAttributeMVBool("Flags"));
                }
            }
        }

        [Fact]
        public void StreamsNodesAndReadsThemOneByOne()
        {
            var stream = new MemoryStream();
            using (IACNode one = MakeTree("One"))
            {
                IStreamSerializer writer = ACNodeFactory.MakeSerializer(NodeSerializationFormat.nsfXml)
                    .CreateStreamSerializer(NodeSerializationOpts.nsoSavePath, stream);
                for (int i = 0; i < 3; i++)
                    writer.Serialize(one, false);
                writer.Close();
            }

            stream.Position = 0;
            using (IACNodeDeserializer reader = ACNodeFactory.MakeDeserializer(NodeSerializationFormat.nsfXml))
            {
                var nodes = reader.Deserialize(stream, NodeDeSerializationOpts.None).ToList();
                Assert.Equal(3, nodes.Count);
                Assert.All(nodes, n => Assert.Equal(0u, n.ChildCount));
                Assert.Equal("a <b> & \"c\"\nd", nodes[2].GetAttributeString("Text"));
            }
        }

        [Fact]
        public void XmlWithoutTypesReadsBackAsStrings()
        {
            using (IACNode one = MakeTree("One"))
            {
                byte[] xml = ACNodeFactory.MakeSerializer(NodeSerializationFormat.nsfXml)
                    .Serialize(one, NodeSerializationOpts.nsoXmlDontSaveDataTypes, true).GetData();
                IACNode back = ACNodeFactory.MakeDeserializer(NodeSerializationFormat.nsfXml).DeserializeNode(xml, NodeDeSerializationOpts.None);

                Assert.Equal(AttributeType.atString16, back.Attributes["Count"].ValueType);
                Assert.Equal(3, back.GetAttributeInt32("Count"));
            }
        }

        [Theory]
        [InlineData(NodeSerializationFormat.nsfBinary, "ACNB\x05\0")]
        [InlineData(NodeSerializationFormat.nsfXml, "<Nodes><Node Name=\"a\"><Attr")]
        [InlineData(NodeSerializationFormat.nsfXml, "<Nodes><Node Name=\"a\"><Attribute Name=\"x\">1</Attribute>")]
        public void DamagedInputFails(NodeSerializationFormat format, string input)
        {
            var deserializer = ACNodeFactory.MakeDeserializer(format);
            Assert.Throws<Hrx>(() => deserializer.DeserializeAll(Encoding.ASCII.GetBytes(input), NodeDeSerializationOpts.None));
        }
    }
}
