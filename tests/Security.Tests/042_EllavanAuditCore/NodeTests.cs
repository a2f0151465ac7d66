using System;
using System.Linq;
using Ellavan.AuditCore;
using Xunit;

namespace Security.Tests.AuditCore
{
    public class NodeTests
    {
        [Fact]
        public void BuildsReadsAndClonesATypedTree()
        {
            var id = Guid.NewGuid();
            using (IACNode root = ACNodeFactory.CreateNode("Root", "Config"))
            {
                root.Path = "System/Settings/Root";
                root.SetAttribute("Text", "héllo");
                root.SetAttribute("Count", -5);
                root.SetAttribute("Size", 7u);
                root.SetAttribute("Big", long.MinValue);
                root.SetAttribute("Huge", ulong.MaxValue);
                root.SetAttribute("On", true);
                root.SetAttribute("Id", id);
                root.SetAttribute("Bytes", new byte[] { 1, 2, 3 });
                root.SetAttribute("Names", new[] { "a", "", "bc" });
                root.SetAttribute("Numbers", new[] { 1, 2, 3 });
                IACNode child = root.AddChild("Child", "Item");
                child.SetAttribute("Value", 42);
                root.AddChild("Second");

                Assert.Equal("System/Settings/Root/Child", child.Path);
                Assert.True(child.GetParent().IsSame(root));
                Assert.Equal("héllo", root.GetAttributeString("Text"));
                Assert.Equal(-5, root.GetAttributeInt32("Count"));
                Assert.Equal(7u, root.GetAttributeUInt32("Size"));
                Assert.Equal(long.MinValue, root.GetAttributeInt64("Big"));
                Assert.Equal(ulong.MaxValue, root.GetAttributeUInt64("Huge"));
                Assert.True(root.GetAttributeBool("On"));
                Assert.Equal(id, root.GetAttributeGuid("Id"));
                Assert.Equal(new byte[] { 1, 2, 3 }, root.GetAttributeBinary("Bytes"));
                Assert.Equal(new[] { "a", "", "bc" }, root.GetAttributeMVString("Names"));
                Assert.Equal(new[] { 1, 2, 3 }, root.GetAttributeMVInt32("Numbers"));
                Assert.Equal(AttributeType.atMVInt32, root.Attributes["Numbers"].ValueType);
                Assert.Equal(10, root.AttributesDict.Count);
                Assert.Equal(new[] { "Child", "Second" }, root.ChildrenDict.Keys.ToArray());

                using (IACNode deep = root.CloneNode(true))
                using (IACNode flat = root.CloneNode(false))
                {
                    root.Children["Child"].SetAttribute("Value", 1);
                    Assert.Equal(42, deep.Children["Child"].GetAttributeInt32("Value"));
                    Assert.Equal(root.Path, deep.Path);
                    Assert.Equal(0u, flat.ChildCount);
                    Assert.Equal(id, flat.GetAttributeGuid("Id"));
                }
            }
        }

        [Fact]
        public void MissingChildrenAndAttributesFailOrFallBack()
        {
            using (IACNode node = ACNodeFactory.CreateNode("N"))
            {
                Assert.Null(node.CheckChildByName("none"));
                Assert.Null(node.CheckAttribute("none"));
                Assert.Equal(9, node.GetAttributeInt32("none", 9));
                Assert.Equal(unchecked((int)0x80070490), Assert.Throws<Hrx>(() => node.GetChildByName("none")).ErrorCode);
                Assert.Throws<Hrx>(() => node.GetAttributeString("none"));

                node.SetAttribute("Text", "12");
                Assert.Equal(12, node.GetAttributeInt32("Text"));
                node.SetAttribute("Text", "x");
                Assert.Throws<Hrx>(() => node.GetAttributeInt32("Text"));
                node.DeleteAttribute("Text");
                Assert.Null(node.CheckAttribute("Text"));
            }
        }

        [Fact]
        public void RemovingAChildDetachesIt()
        {
            using (IACNode node = ACNodeFactory.CreateNode("N"))
            {
                IACNode a = node.AddChild("A");
                node.AddChild("B");
                node.RemoveChild(a);
                Assert.Null(a.CheckParent());
                node.RemoveChildByIndex(0);
                Assert.Equal(0u, node.ChildCount);
            }
        }
    }
}
