/*
 * Shows the children of a list node as MailAddress wrappers. Add appends the node taken from the
 * address's GetNode, Clear empties the node from the back, and enumeration yields a new
 * MailAddress for each child.
 */
using Ellavan.AuditCore;
using Ellavan.SQLA.Helper.CS.NodeHelpers;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.SQLA.Helper.CS.Configuration
{
    public class MailAddressList : IEnumerable<MailAddress>, IEnumerable, IACNodeCompatible, IDisposable
    {
        private IACNode listNode;
        public MailAddressList(IACNode node)
        {
            listNode = node;
        }
        public void Add(MailAddress address)
        {
            // Appends what GetNode returns rather than the address's own field node.
            listNode.AddChild(address.GetNode());
        }
        public void Clear()
        {
            uint childCount = listNode.GetChildCount();
            while (childCount > 0)
            {
                // Index childCount - 1 is always the current last child, so two children are
                // removed as 1 then 0. The loop stops at zero before the uint could wrap.
                listNode.RemoveChildByIndex(childCount - 1);
                childCount--;
            }
        }
        public IEnumerator<MailAddress> GetEnumerator()
        {
            // Each child is wrapped as it is reached, and Prepare in the MailAddress constructor
            // fills in missing Enabled and Address attributes on that stored child.
            return new NodeEnumerator<MailAddress>(listNode.ChildrenDict.Values.GetEnumerator(), (IACNode n) => new MailAddress(n));
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        public IACNode GetNode()
        {
            return listNode.CloneNode(true);
        }
        public void Dispose()
        {
            if (listNode != null)
            {
                listNode.Dispose();
            }
        }
    }
}
