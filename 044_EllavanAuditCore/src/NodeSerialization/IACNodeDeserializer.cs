/*
 * Turns byte arrays or streams back into nodes under NodeDeSerializationOpts flags.
 * DeserializeNode returns a single node, Deserialize returns an enumerable, and DeserializeAll
 * returns a collection. The interface is disposable.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ellavan.AuditCore.NodeSerialization
{
    public interface IACNodeDeserializer : IDisposable
    {
        IACNode DeserializeNode(byte[] srcData, NodeDeSerializationOpts ndso);

        IEnumerable<IACNode> Deserialize(byte[] srcData, NodeDeSerializationOpts ndso);

        ICollection<IACNode> DeserializeAll(byte[] srcData, NodeDeSerializationOpts ndso);

        IEnumerable<IACNode> Deserialize(Stream inStream, NodeDeSerializationOpts ndso);

        ICollection<IACNode> DeserializeAll(Stream inStream, NodeDeSerializationOpts ndso);
    }
}
