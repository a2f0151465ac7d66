using Ellavan.AuditCore;

namespace Ellavan.AuditCore.Internal
{
    public static class NodeUtils
    {
        public delegate void ChildCallback_t(IACNode childNode);

        /// <summary>
        /// Gives back a new ACNodeHandle instead of null when the node doesn't implement
        /// IACNodeInternal or its handle is null.
        /// </summary>
        public static ACNodeHandle GetHandle(IACNode node)
        {
            ACNodeHandle handle = null;
            IACNodeInternal internalNode = node as IACNodeInternal;

            if (internalNode != null)
            {
                handle = internalNode.GetHandle();
            }

            return handle ?? new ACNodeHandle();
        }

        public static void ForEachChild(IACNode node, ChildCallback_t childCb)
        {
            if (node == null)
            {
                Hrx hr = (Hrx)unchecked((int)0x80000005);
            }

            // The count is read once, so the callback changing the children doesn't change how
            // many indices are visited; zero children means no calls.
            uint iChildCount = node.ChildCount;

            for (uint i = 0; i < iChildCount; i++)
            {
                childCb(node.Children[i]);
            }
        }
    }// NodeUtils
};
