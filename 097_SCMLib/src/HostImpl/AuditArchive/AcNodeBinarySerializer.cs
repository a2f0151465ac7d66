/*
 * Converts audit nodes to and from the binary node format, using one serializer and one
 * deserializer built at construction. The static helpers turn whole sequences into byte arrays and
 * back, and can replace node names. All of these helpers are lazy, so their work happens only
 * during enumeration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.AuditCore.NodeSerialization;
using SCMLib.Streams.Util;

namespace SCMLib.HostImpl.AuditArchive
{
    /// <summary>
    /// Reads and writes audit nodes in the binary format; the same format is used in both directions
    /// so output can be read back.
    /// </summary>
    public class AcNodeBinarySerializer : IBinarySerializer<IACNode>, IDisposable
    {
        private IACNodeSerializer serializer;
        private IACNodeDeserializer deserializer;
        public AcNodeBinarySerializer()
        {
            serializer = ACNodeFactory.MakeSerializer(NodeSerializationFormat.nsfBinary);
            deserializer = ACNodeFactory.MakeDeserializer(NodeSerializationFormat.nsfBinary);

        }

        public IEnumerable<IACNode> ReadFromStream(Stream stream)
        {
            return deserializer.Deserialize(stream, NodeDeSerializationOpts.None);
        }

        public byte[] ToByteArray(IACNode obj)
        {
            return serializer.Serialize(obj, NodeSerializationOpts.None, true).GetData();

        }
        public void Dispose()
        {
            Dispose(true);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                if (deserializer != null)
                    ((IDisposable)deserializer).Dispose();
        }

        /// <summary>
        /// The Select is deferred, so nothing is serialized until enumeration, and each new
        /// enumeration serializes again.
        /// </summary>
        public static IEnumerable<byte[]> ConvertToBinary<K>(IEnumerable<K> tList, IBinaryProvider<K> ser) 
        {
            return tList.Select(t => ser.ToByteArray(t));
        }

        /// <summary>
        /// Each array is read through its own memory stream, which stays open while its items are
        /// yielded. It is disposed once they run out or the caller stops enumerating.
        /// </summary>
        public static IEnumerable<K> ConvertFromBinary<K>(IEnumerable<byte[]> tList, IBinarySerializer<K> ser)
        {
            foreach (var data in tList)
            {
                using (var ms = new MemoryStream(data))
                {
                    foreach (var item in ser.ReadFromStream(ms))
                        yield return item;
                }
            }
        }

        /// <summary>
        /// Overwrites each node's name in place with a fresh GUID. Because this is lazy, names
        /// change only when enumerated and change again on every pass.
        /// </summary>
        public static IEnumerable<IACNode> NormalizeName(IEnumerable<IACNode> tList) 
        {
            foreach (var t in tList)
            {
                t.Name = Guid.NewGuid().ToString();
                yield return t;
            }
        }
    }
}
