using System;
using System.Collections.Generic;

namespace FSCRLib.ConfServer
{
    /// <summary>
    /// This is an in-memory tree for settings. Child and attribute names are matched
    /// case-insensitively and must be unique per node.
    /// </summary>
    class MemoryTreeNode
    {
        MemoryTreeNode parentCf;
        string nameCf;
        Dictionary<string, TreeNodeAttribute> attributesCf = new Dictionary<string, TreeNodeAttribute>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, MemoryTreeNode> childrenCf = new Dictionary<string, MemoryTreeNode>(StringComparer.OrdinalIgnoreCase);

        internal MemoryTreeNode(string name)
        {
            nameCf = name;
        }

        /// <summary>
        /// Local name
        /// </summary>
        public string Name { get { return nameCf; } }

        /// <summary>
        /// Creates a new node and adds it to the children of this node
        /// </summary>
        /// <param name="name">The name of the node</param>
        /// <returns>The new node</returns>
        public MemoryTreeNode CreateChild(string name)
        {
            var childCf = new MemoryTreeNode(name);
            // Dictionary.Add throws on a duplicate name, including names that differ only in case.
            childrenCf.Add(childCf.Name, childCf);
            return childCf;
        }

        MemoryTreeNode GetChild(string name)
        {
            // The indexer throws KeyNotFoundException when no child has that name.
            return childrenCf[name];
        }
        /// <summary>
        /// Try get a child node by its local name
        /// </summary>
        /// <param name="name">The key to lookup</param>
        /// <param name="child">The node found</param>
        /// <returns>True if node was found</returns>
        public bool TryGetChildByName(string name, out MemoryTreeNode child)
        {
            child = null;
            MemoryTreeNode code;
            // Child lookup ignores case, so "Foo" finds "foo".
            if (childrenCf.TryGetValue(name, out code))
            {
                child = code;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enumerate children
        /// </summary>
        public IEnumerable<MemoryTreeNode> GetChildren()
        {
            foreach (MemoryTreeNode child in childrenCf.Values)
                yield return child;
        }

        /// <summary>
        /// Put a new attribute in <see cref="GetAttributes"/>
        /// </summary>
        public void AddAttribute(TreeNodeAttribute attrib)
        {
            // Adding a second attribute with the same name, in any case, throws ArgumentException.
            attributesCf.Add(attrib.Name, attrib);
        }

        /// <summary>
        /// All the attributes on this node
        /// </summary>
        public IEnumerable<TreeNodeAttribute> GetAttributes()
        {
            // Enumeration order follows the dictionary and is not guaranteed to be insertion
            // order.
            return attributesCf.Values;
        }
    }
}
