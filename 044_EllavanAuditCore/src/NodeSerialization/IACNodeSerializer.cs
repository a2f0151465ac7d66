/*
 * Serializes one node or a collection into an IACBlob, or builds an IStreamSerializer that writes
 * to an output stream.
 */
using System.Collections.Generic;
using System.IO;

namespace Ellavan.AuditCore.NodeSerialization
{
    public interface IACNodeSerializer
    {
        IACBlob Serialize(IACNode node, NodeSerializationOpts nso, bool bRecursive);

        IACBlob Serialize(ICollection<IACNode> nodes, NodeSerializationOpts nso, bool bRecursive);

        IStreamSerializer CreateStreamSerializer(NodeSerializationOpts nso, Stream outStream);
    }
}
