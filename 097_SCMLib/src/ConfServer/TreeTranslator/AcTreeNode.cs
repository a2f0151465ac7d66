/*
 * Wraps an IACNode tree node behind a small API for creating, finding, listing and removing
 * children, adding and querying attributes, serializing the branch to UTF-8 XML and storing it to
 * a config server. Each child returned is a new wrapper around the underlying child node, built
 * with the single-argument constructor, so disposing that wrapper also disposes the child node.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;

namespace SCMLib.ConfServer.TreeTranslator
{
    internal sealed partial class AcTreeNode : IDisposable
    {
        private readonly IACNode acnode;
        /// <summary>
        /// When false, Dispose leaves the wrapped node alone; only the two-argument constructor can
        /// set it to false.
        /// </summary>
        private readonly bool dispose = true;

        internal AcTreeNode(string name)
        {
            acnode = ACNodeFactory.CreateNode(name);
        }

        internal AcTreeNode(IACNode node)
        {
            acnode = node;
        }

        internal AcTreeNode(IACNode node, bool dispose)
        {
            acnode = node;
            this.dispose = dispose;
        }
        
        public string Name
        {
            get { return acnode.Name; }
        }

        public AcTreeNode CreateChild(string name)
        {
            IACNode childNode = null;
            // If AddChild throws, the newly created node is disposed before the exception is
            // rethrown, since no wrapper owns it yet.
            try
            {
                childNode = ACNodeFactory.CreateNode(name);
                acnode.AddChild(childNode);
                var res = new AcTreeNode(childNode);
                return res;
            }
            catch (Exception)
            {
                if (childNode != null)
                    childNode.Dispose();
                throw;
            }
        }

        public bool TryGetChildByName(string name, out AcTreeNode res)
        {
            res = null;
            IACNode childNode;
            if (acnode.ChildrenDict.TryGetValue(name, out childNode))
            {
                res = new AcTreeNode(childNode);
                return true;
            }
            return false;
        }

        public IEnumerable<AcTreeNode> GetChildren()
        {
            foreach (var childNode in acnode.ChildrenDict.Values)
            {
                yield return new AcTreeNode(childNode);
            }
        }

        public IEnumerable<string> GetAttributeNames()
        {
            foreach (var attr in acnode.AttributesDict.Values)
            {
                yield return attr.Name;
            }
        }

        public IACNodeAttribute AddAttribute(string attrName)
        {
            // The attribute is set empty first and then read back, so the caller gets the object
            // the node holds under that name.
            acnode.SetEmptyAttribute(attrName);
            return acnode.GetAttribute(attrName);
        }

        public bool TryGetAttributeByName(string attrName, out IACNodeAttribute res)
        {
            res = acnode.CheckAttribute(attrName);
            // A null from CheckAttribute means the attribute is absent, and this decides the
            // return value.
            return res != null;
        }

        public string GetNodeType()
        {
            return acnode.GetNodeType();
        }

        public void RemoveChild(AcTreeNode child)
        {
            acnode.RemoveChild(child.acnode);
        }

        public string BranchToXml()
        {
            byte[] data = ACNodeFactory.MakeSerializer(NodeSerializationFormat.nsfXml).Serialize(acnode, NodeSerializationOpts.None, true).GetData();
            // The serializer's bytes for this node and its branch are decoded as UTF-8 to form the
            // returned string.
            return System.Text.Encoding.UTF8.GetString(data);
        }

        public void WriteToCs(IConfigServer cs, EnumStoreMode mode)
        {
            cs.Store(acnode, mode);
        }

        public void Dispose()
        {
            if (acnode != null)
            {
                if (dispose)
                {
                    ((IDisposable)acnode).Dispose();
                }
            }
        }
    }
}
