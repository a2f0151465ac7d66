/*
 * Adapts MemoryTreeNode to INodeTranslator, so the same translation code can write objects into an
 * in-memory tree and read them back. Containers become child nodes and primitives become
 * string-valued attributes. Values are converted to text and back with the invariant culture, so a
 * double such as 1.5 is stored as "1.5" whatever the current culture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace FSCRLib.ConfServer
{
    /// <summary>
    /// Translates the MemoryTreeNode tree to an INodeTranslator used in several areas for translating to/from .NET class
    /// object heirarchies
    /// </summary>
    partial class MemoryTreeNodeWriter : INodeTranslator<MemoryTreeNode>
    {
        #region INodeTranslator<CNode> Members

        /// <summary>
        /// The mode argument is ignored. CreateChild adds to a case-insensitive dictionary, so
        /// writing a second container named "Agents" or "agents" under the same node throws.
        /// </summary>
        public MemoryTreeNode WriteContainer(string name, MemoryTreeNode current, WriteMode mode)
        {
            return current.CreateChild(name);
        }

        /// <summary>
        /// AddAttribute uses Dictionary.Add, so writing the same primitive name twice on one node
        /// throws.
        /// </summary>
        public void WritePrimitive(Type valueType, string name, object value, MemoryTreeNode current)
        {
            TreeNodeAttribute attribute = new TreeNodeAttribute(name);
            attribute.Value = Convert.ChangeType(value, typeof(string), CultureInfo.InvariantCulture);
            current.AddAttribute(attribute);
        }

        public bool TryReadContainer(string name, MemoryTreeNode current, out MemoryTreeNode childNode)
        {
            return current.TryGetChildByName(name, out childNode);
        }

        public bool TryReadPrimitive(Type valueType, string name, MemoryTreeNode current, out object value)
        {
            TreeNodeAttribute attrib = null;
            // The scan uses ordinal, case-sensitive ==, although children are found
            // case-insensitively. A request for "Enabled" does not match a stored attribute named
            // "enabled".
            foreach (TreeNodeAttribute node in current.GetAttributes())
            {
                if (node.Name == name)
                {
                    attrib = node;
                    break;
                }
            }

            if (attrib != null)
            {
                // A stored string that cannot become valueType, such as "abc" requested as int,
                // makes ChangeType throw rather than return false.
                value = Convert.ChangeType(attrib.Value, valueType, CultureInfo.InvariantCulture);
                return true;
            }

            // An absent attribute yields false with a null value, and the caller decides what to
            // do.
            value = null;
            return false;
        }

        public IEnumerable<string> GetChildrenNames(MemoryTreeNode container)
        {
            foreach (MemoryTreeNode node in container.GetChildren())
                yield return node.Name;
        }

        public IEnumerable<string> GetAttributeNames(MemoryTreeNode container)
        {
            foreach (TreeNodeAttribute attribute in container.GetAttributes())
                yield return attribute.Name;
        }

        /// <summary>
        /// Nodes carry only a name, attributes and children, so no type name is ever reported.
        /// </summary>
        public string GetNodeType(MemoryTreeNode container)
        {
            return null;
        }
        #endregion
    }
}
