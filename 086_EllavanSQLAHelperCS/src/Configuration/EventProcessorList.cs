/*
 * Presents the children of a list node as a sequence of EventProcessor wrappers. Add appends the
 * node taken from the processor's GetNode, Clear removes every child, and enumeration wraps each
 * child as it is reached.
 */
using Ellavan.AuditCore;
using Ellavan.SQLA.Helper.CS.NodeHelpers;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.SQLA.Helper.CS.Configuration
{
    public class EventProcessorList : IEnumerable<EventProcessor>, IEnumerable, IACNodeCompatible, IDisposable
    {
        private IACNode listNode;
        public EventProcessorList(IACNode node)
        {
            listNode = node;
        }
        public void Add(EventProcessor eventProcessor)
        {
            // The list receives the CloneNode result from GetNode, not the processor's own field
            // node.
            listNode.AddChild(eventProcessor.GetNode());
        }
        public void Clear()
        {
            uint childCount = listNode.GetChildCount();
            // Removes children from the last index down, so a count of 3 removes indices 2, 1 and
            // 0. The check comes before the subtraction, so the uint never wraps below zero.
            while (childCount > 0)
            {
                listNode.RemoveChildByIndex(childCount - 1);
                childCount--;
            }
        }
        public IEnumerator<EventProcessor> GetEnumerator()
        {
            // Each wrapper's constructor runs Prepare on the stored child, so enumerating the list
            // writes missing defaults into the list's own nodes.
            return new NodeEnumerator<EventProcessor>(listNode.ChildrenDict.Values.GetEnumerator(), (IACNode n) => new EventProcessor(n));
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
