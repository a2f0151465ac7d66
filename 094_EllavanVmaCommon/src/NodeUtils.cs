using Ellavan.AuditCore;

namespace Ellavan.Vma.Common
{
    public static class NodeUtils
    {
        /// <summary>
        /// If needed, creates child node, otherwise - returns one from parentNode from the repository
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static IACNode TryGetChildNode(IACNode parentNode, string nodeName)
        {
            bool created;
            return TryGetChildNode(parentNode, nodeName, out created);
        }

        /// <summary>
        /// If needed, creates child node, otherwise - returns one from parentNode from the repository
        /// </summary>
        /// <param name="parentNode">Parent node</param>
        /// <param name="nodeName">Node, that should be created or retrieved if already exists</param>
        /// <param name="created">if true - child node was created</param>
        /// <returns></returns>
        public static IACNode TryGetChildNode(IACNode parentNode, string nodeName, out bool created)
        {
            created = false;
            var node = parentNode.CheckChildByName(nodeName);
            if (null == node)
            {
                node = parentNode.AddChild(nodeName);
                created = true;
            }
            return node;
        }
    }
}
