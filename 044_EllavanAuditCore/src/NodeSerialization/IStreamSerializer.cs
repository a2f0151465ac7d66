/*
 * Accepts nodes over repeated Serialize calls, and offers both Close and Dispose.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.AuditCore.NodeSerialization
{
    public interface IStreamSerializer : IDisposable
    {
        void Serialize(IACNode node, bool bRecursive);
        void Serialize(ICollection<IACNode> nodes, bool bRecursive);

        void Close();
    }
}
