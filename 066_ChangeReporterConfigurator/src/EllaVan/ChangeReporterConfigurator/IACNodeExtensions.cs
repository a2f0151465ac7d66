/*
 * Gives IACNode a get-or-create lookup for a named child. Three overloads supply an empty node
 * type or discard the created flag, and all of them end in the four-argument version.
 */
using Ellavan.AuditCore;

namespace EllaVan.ChangeReporterConfigurator
{
    public static class IACNodeExtensions
    {
        public static IACNode TryGetChildNode(this IACNode parentNode, string nodeName)
        {
            return parentNode.TryGetChildNode(nodeName, out _);
        }

        public static IACNode TryGetChildNode(this IACNode parentNode, string nodeName, out bool bCreated)
        {
            return parentNode.TryGetChildNode(nodeName, string.Empty, out bCreated);
        }

        public static IACNode TryGetChildNode(this IACNode parentNode, string nodeName, string nodeType)
        {
            return parentNode.TryGetChildNode(nodeName, nodeType, out _);
        }

        /// <summary>
        /// Example: if the parent already has a child named "Audit", that child is returned and
        /// bCreated stays false. Otherwise a new child is added and bCreated becomes true. A null
        /// or empty nodeType selects the AddChild overload that takes no type.
        /// </summary>
        public static IACNode TryGetChildNode(this IACNode parentNode, string nodeName, string nodeType, out bool bCreated)
        {
            bCreated = false;

            var childNode = parentNode.CheckChildByName(nodeName);

            if (childNode == null)
            {
                childNode = string.IsNullOrEmpty(nodeType) ? parentNode.AddChild(nodeName) : parentNode.AddChild(nodeName, nodeType);
                bCreated = true;
            }

            return childNode;
        }
    }
}
