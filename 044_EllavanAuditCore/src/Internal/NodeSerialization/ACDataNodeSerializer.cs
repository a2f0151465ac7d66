/*
 * Serializes nodes either into an in-memory ACDataBlob or into a stream, handing the format work
 * to NodeSerializer. The blob paths run a complete serialization in one call. The stream path
 * returns an open NodeSerializer that writes each produced chunk to the stream through a
 * replaceable writer callback, which defaults to a plain Stream.Write.
 */
using Ellavan.AuditCore.NodeSerialization;
using System;
using System.Collections.Generic;
using System.IO;

namespace Ellavan.AuditCore.Internal.NodeSerialization
{
    class ACDataNodeSerializer : IACNodeSerializer
    {
        private NodeSerializationFormat m_nsf;
        private StreamWriterCallback_t  m_streamWriterCb;

        public ACDataNodeSerializer(NodeSerializationFormat nsf, StreamWriterCallback_t writerCb)
        {
            m_nsf            = nsf;
            m_streamWriterCb = (null == writerCb) ? s_defWriterCb : writerCb;
        }

        virtual public IACBlob Serialize(IACNode node, NodeSerializationOpts nso, bool bRecursive)
        {
            var dstBlob = new ACDataBlob();

            NodeSerializer.BlobWriterCallback_t blobCb = (srcData) => dstBlob.SetData(srcData, true);

            NodeSerializer.Serialize(node, m_nsf, nso, bRecursive, blobCb);
            // Keeps the delegate reachable until the native serialization, which calls it, has
            // returned.
            GC.KeepAlive(blobCb);

            return dstBlob;
        }

        virtual public IACBlob Serialize(ICollection<IACNode> nodes, NodeSerializationOpts nso, bool bRecursive)
        {
            var dstBlob = new ACDataBlob();

            NodeSerializer.BlobWriterCallback_t blobCb = (srcData) => dstBlob.SetData(srcData, true);

            NodeSerializer.Serialize(nodes, m_nsf, nso, bRecursive, blobCb);
            GC.KeepAlive(blobCb);

            return dstBlob;
        }

        /// <summary>
        /// The returned serializer keeps its native context open; the caller must close or dispose
        /// it to finalize the output.
        /// </summary>
        virtual public IStreamSerializer CreateStreamSerializer(NodeSerializationOpts nso, Stream outStream)
        {
            Hrx.ThrowIfFalse(outStream.CanWrite);

            NodeSerializer.BlobWriterCallback_t bcb = (srcData) => m_streamWriterCb(outStream, srcData);

            return new NodeSerializer(m_nsf, nso, bcb);
        }
        
        private static StreamWriterCallback_t s_defWriterCb = (Stream outStream, byte[] srcData) =>
        {
            Hrx.ThrowIfFalse(outStream.CanWrite);

            outStream.Write(srcData, 0, srcData.Length);

            return;

        };

    }
}
