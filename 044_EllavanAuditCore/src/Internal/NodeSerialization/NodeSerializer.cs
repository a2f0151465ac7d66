/*
 * Wraps the native DataLayer serialization API. The constructor opens a context bound to a
 * BlobWriterCallback_t. Each Serialize call passes node handles to the native side, which emits
 * bytes through WriterCallback; there they are copied into managed arrays and forwarded to the
 * blob callback. Dispose or Close finalizes the output and closes the context, after which further
 * single-node Serialize calls are rejected. The static Serialize overloads wrap this whole
 * sequence in one using block.
 */
using Ellavan.AuditCore.NodeSerialization;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Ellavan.AuditCore.Internal.NodeSerialization
{
    class NodeSerializer : IStreamSerializer
    {
        private static class NativeMethods
        {
            [DllImport("DataLayer.dll", EntryPoint = "AcnStartSerialization", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            public static extern int AcnStartSerialization(NodeSerializationFormat fmt, NodeSerializationOpts sOpts, WriterCallback_t writerCb, BlobWriterCallback_t blobCb, out IntPtr hSerCtxt);

            [DllImport("DataLayer.dll", EntryPoint = "AcnSerializeNodes", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            public static extern int AcnSerializeNodes(IntPtr hSerCtxt, IntPtr[] nodeHandles, UIntPtr count, UIntPtr maxDepth);

            [DllImport("DataLayer.dll", EntryPoint = "AcnSerializeNodes", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            public static extern int AcnSerializeNodes(IntPtr hSerCtxt, ref ACNodeHandle  hNode, UIntPtr count, UIntPtr maxDepth);



            [DllImport("DataLayer.dll", EntryPoint = "AcnFinalizeSerialization", CharSet = CharSet.Unicode)]
            public static extern int AcnFinalizeSerialization(IntPtr hSerCtxt);

            [DllImport("DataLayer.dll", EntryPoint = "AcnCloseSerializationContext", CharSet = CharSet.Unicode)]
            public static extern void AcnCloseSerializationContext(IntPtr hSerCtxt);
        }

        /// <summary>
        /// Receives each chunk of serialized bytes as a new managed array that it may keep.
        /// </summary>
        public delegate void BlobWriterCallback_t(byte[] blobData);
        /// <summary>
        /// Signature the native side calls with a pointer and a byte count, passing back the blob
        /// callback given at start.
        /// </summary>
        private delegate int WriterCallback_t(IntPtr pSrcData, UIntPtr nDataSize, BlobWriterCallback_t blobCb);

        private IntPtr                  m_hSerCtxt      = IntPtr.Zero;
        /// <summary>
        /// Holds a reference to the blob callback for the lifetime of the serializer.
        /// </summary>
        private BlobWriterCallback_t    m_writerCb;

        /// <summary>
        /// Opens a context for serializing nodes.
        /// </summary>
        /// <param name="nsf">The serialization format</param>
        /// <param name="nso">Serialization options.</param>
        public NodeSerializer(NodeSerializationFormat nsf, NodeSerializationOpts nso, BlobWriterCallback_t writerCb)
        {
            m_writerCb = writerCb;
            m_hSerCtxt = StartSerialization(nsf, nso, writerCb);
        }

        /// <summary>
        /// Only closes the context and does not finalize it, so output from a serializer that was
        /// not disposed is never finalized.
        /// </summary>
        ~NodeSerializer()
        {
            CloseSerializationCtx(ref m_hSerCtxt);
        }

        /// <summary>
        /// Releases assigned resources
        /// </summary>
        virtual public void Dispose()
        {
            // Finalizes, then closes; the handle is zero afterwards, so a later Dispose or Close
            // does nothing.
            FinishSerialization();

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finishes the serialization.
        /// </summary>
        virtual public void Close()
        {
            FinishSerialization();
        }

        private void FinishSerialization()
        {
            FinishSerialization(ref m_hSerCtxt);
        }

        /// <summary>
        /// Implements IStreamSerializer.Serialize( IACNode node ). 
        /// </summary>
        /// <param name="node">Node to serialize.</param>
        virtual public void Serialize(IACNode node, bool bRecursive)
        {
            // Fails once Close or Dispose has zeroed the context, and also for a null node.
            Hrx.ThrowIfFalse(IntPtr.Zero != m_hSerCtxt && null != node);

            ACNodeHandle handle = NodeHandle(node);

            // A depth of int.MaxValue, the same value as DepthValue.AllSubtree, takes the whole
            // subtree; zero matches DepthValue.NoChildren.
            Hrx.ThrowIfNotOk(NativeMethods.AcnSerializeNodes(m_hSerCtxt, ref handle, (UIntPtr)1, (bRecursive ?  (UIntPtr)int.MaxValue : UIntPtr.Zero) ));

            // Keeps the node, and so its handle, reachable until the native call has returned.
            GC.KeepAlive(node);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Implements IStreamSerializer.Serialize( ICollection of IACNode nodes ). 
        /// </summary>
        /// <param name="node">Collection of nodes to serialize.</param>
        virtual public void Serialize(ICollection<IACNode> nodes, bool bRecursive)
        {
            Hrx.ThrowIfFalse(null != nodes);

            uint count = (uint)nodes.Count;

            // An empty collection is rejected rather than passed to the native call.
            Hrx.ThrowIfFalse(count > 0);

            var     hNodes = new IntPtr[(int)count];
            uint    idx = 0;

            foreach (var node in nodes)
            {
                // Only raw handles are gathered here, so the wrappers are kept alive below until
                // the native call returns.
                hNodes[idx++] = NodeHandle(node).GetHandle();
            }

            Hrx.ThrowIfNotOk(NativeMethods.AcnSerializeNodes(m_hSerCtxt, hNodes, (UIntPtr)count, bRecursive ? (UIntPtr)int.MaxValue : UIntPtr.Zero));

            GC.KeepAlive(nodes);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Create serialization context and start serialization.
        /// </summary>
        /// <param name="fmt"></param>
        /// <param name="sOpts"></param>
        /// <returns></returns>
        private static IntPtr StartSerialization(NodeSerializationFormat fmt, NodeSerializationOpts sOpts, BlobWriterCallback_t blobCb)
        {
            IntPtr         hSerCtxt = IntPtr.Zero;
            // Adapts the static WriterCallback to the native signature; the blob callback is
            // passed separately and handed back on each call.
            WriterCallback_t writerCb = (IntPtr pSrcData, UIntPtr nDataSize, BlobWriterCallback_t bcb) => WriterCallback(pSrcData, nDataSize, bcb);

            Hrx.ThrowIfNotOk(NativeMethods.AcnStartSerialization(fmt, sOpts, writerCb, blobCb, out hSerCtxt));

            return hSerCtxt;
        }

        private static void CloseSerializationCtx(ref IntPtr hSerCtxt)
        {
            if (IntPtr.Zero != hSerCtxt)
            {
                NativeMethods.AcnCloseSerializationContext(hSerCtxt);

                hSerCtxt = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Finalization must come before closing; a zero handle makes this a no-op.
        /// </summary>
        private static void FinishSerialization(ref IntPtr hSerCtxt)
        {
            if (IntPtr.Zero != hSerCtxt)
            {
                Hrx.ThrowIfNotOk(NativeMethods.AcnFinalizeSerialization(hSerCtxt));

                CloseSerializationCtx(ref hSerCtxt);
            }
        }

        /// <summary>
        /// One pass serialization - opens the stream and serialize nodes
        /// </summary>
        /// <param name="node">Node to serialize.</param>
        /// <param name="fmt">The serialization format.</param>
        /// <param name="sOpts">Serialization options.</param>
        public static void Serialize(IACNode node, NodeSerializationFormat fmt, NodeSerializationOpts sOpts, bool bRecursive, BlobWriterCallback_t blobCb)
        {
            Hrx.ThrowIfFalse(null != node && null != blobCb);

            // The using block disposes the serializer, which finalizes the output before the
            // method returns.
            using (var ns = new NodeSerializer(fmt, sOpts, blobCb))
            {
                ns.Serialize(node, bRecursive);
            }

            GC.KeepAlive(node);
        }

        /// <summary>
        /// One pass serialization - opens the stream and serialize nodes
        /// </summary>
        /// <param name="node">Nodes to serialize.</param>
        /// <param name="fmt">The serialization format.</param>
        /// <param name="sOpts">Serialization options.</param>
        public static void Serialize(ICollection<IACNode> nodes, NodeSerializationFormat fmt, NodeSerializationOpts sOpts, bool bRecursive, BlobWriterCallback_t blobCb)
        {
            Hrx.ThrowIfFalse(null != nodes && nodes.Count > 0);

            using (var ns = new NodeSerializer(fmt, sOpts, blobCb))
            {
                ns.Serialize(nodes, bRecursive);
            }

            GC.KeepAlive(nodes);
        }

        /// <summary>
        /// Only nodes implementing IACNodeInternal carry a native handle; any other node is
        /// rejected through Hrx.ThrowIfFalse.
        /// </summary>
        private static ACNodeHandle NodeHandle(IACNode node)
        {
            var inl = node as IACNodeInternal;

            if (null == inl)
            {
                Hrx.ThrowIfFalse(false);
            }

            return inl.GetHandle();
        }

        /// <summary>
        /// Callback that receives the serialized bytes and passes them to the blob writer.
        /// </summary>
        /// <param name="pSrcData">pointer to a buffer that contains the serialized bytes</param>
        /// <param name="nDataSize">number of bytes in pSrcData</param>
        /// <param name="blobCb">writer that receives the copied bytes</param>
        /// <returns>HResult</returns>
        private static int WriterCallback(IntPtr pSrcData, UIntPtr nDataSize, BlobWriterCallback_t blobCb)
        {
            // Copies the native buffer into a new array of nDataSize bytes before calling the blob
            // callback, for example 300 bytes into a 300-element array. Any exception is converted
            // into an HRESULT so that none crosses into native code.
            try
            {
                Hrx.ThrowIfFalse(null != blobCb);
                byte[] blobData = new byte[nDataSize.ToUInt32()];
                Marshal.Copy(pSrcData, blobData, 0, (int)nDataSize);
                blobCb(blobData);
            }
            catch(Exception exc)
            {
                return Marshal.GetHRForException(exc);
            }

            return Hrx.Ok;
        }
    }
}
