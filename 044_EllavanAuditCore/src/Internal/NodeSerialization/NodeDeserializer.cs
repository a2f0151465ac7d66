/*
 * Wraps the native DataLayer deserialization API. A context is opened with a format, options and a
 * reader delegate supplied by the caller. The native side pulls input through GetDataCallback,
 * which asks that reader for up to MAX_BUFFER bytes per call. Nodes are then fetched from the
 * context one at a time or in batches of 10 and wrapped as managed nodes. Instances keep one
 * context across calls and reopen it on Reset, while the static helpers open and close their own
 * context around a single pass.
 */
using Ellavan.AuditCore.NodeSerialization;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace Ellavan.AuditCore.Internal.NodeSerialization
{
    class NodeDeserializer : IDisposable
    {
        private static class NativeMethods
        {
            [DllImport("DataLayer.dll", EntryPoint = "AcnStartDeserialization", CharSet = CharSet.Unicode)]
            public static extern int AcnStartDeserialization(NodeSerializationFormat fmt, NodeDeSerializationOpts dsrOpts, GetDataCallBack_t getDataCb, BlobReaderCallback_t readerCb, out IntPtr hDsrCtxt);

            [DllImport("DataLayer.dll", EntryPoint = "AcnDeserializeNodes", CharSet = CharSet.Unicode)]
            public static extern int AcnDeserializeNodes(IntPtr hDsrCtxt, out ACNodeHandle hNode, UIntPtr maxCount, out UIntPtr actualCount);

            [DllImport("DataLayer.dll", EntryPoint = "AcnDeserializeNodes", CharSet = CharSet.Unicode)]
            public static extern int AcnDeserializeNodes(IntPtr hDsrCtxt, IntPtr[] hNodes, UIntPtr maxCount, out UIntPtr actualCount);

            [DllImport("DataLayer.dll", EntryPoint = "AcnCloseDeserializationContext", CharSet = CharSet.Unicode)]
            public static extern void AcnCloseDeserializationContext(IntPtr hDsrCtxt);
        }

        /// <summary>
        /// Implementations set dstBuf to a buffer of up to desLength bytes and return how many
        /// bytes it holds; any count below the requested length, zero included, ends the input.
        /// </summary>
        public delegate int BlobReaderCallback_t(
            out IntPtr  dstBuf,
            int         desLength);

        /// <summary>
        /// Signature the native side calls to obtain input, passing back the reader delegate given
        /// to AcnStartDeserialization.
        /// </summary>
        private delegate int GetDataCallBack_t(
            out IntPtr          ppData,
            out UIntPtr         pDataSize,
            out bool            bFinished,
            BlobReaderCallback_t       blobCb);

        /// <summary>
        /// Chunk size per read: a 2500-byte source is read as 1024, 1024 and 452 bytes, and the
        /// short last read marks the end; exactly 2048 bytes needs a third, empty read.
        /// </summary>
        private const int MAX_BUFFER = 1024;

        private BlobReaderCallback_t    m_readerCb;
        private NodeSerializationFormat         m_nsf;
        private NodeDeSerializationOpts         m_ndso;
        /// <summary>
        /// IntPtr.Zero means no context is open.
        /// </summary>
        private IntPtr          m_hDsrCtxt      = IntPtr.Zero;

        public NodeDeserializer(NodeSerializationFormat nsf, NodeDeSerializationOpts ndso, BlobReaderCallback_t readerCb)
        {
            Hrx.ThrowIfFalse(null != readerCb);

            m_readerCb = readerCb;
            m_nsf      = nsf;
            m_ndso     = ndso;

            Reset();
        }

        /// <summary>
        /// Closes a context that is still open because the instance was not disposed.
        /// </summary>
        ~NodeDeserializer()
        {
            FinishDeserialization();
        }

        /// <summary>
        // Disposes managed resources. 
        /// </summary>
        virtual public void Dispose()
        {
            FinishDeserialization();

            GC.SuppressFinalize(this);
        }

        virtual public IACNode DeserializeNode()
        {
            ACNodeHandle handle;

            if (!Next(out handle))
            {
                return null;
            }

            return new ACNode(handle, true);
        }

        /// <summary>
        /// Uses the context this instance already holds and leaves it open. Nodes are fetched 10 at
        /// a time until a batch comes back short: 23 nodes take batches of 10, 10 and 3, while
        /// exactly 20 nodes need a third, empty batch.
        /// </summary>
        virtual public ICollection<IACNode> DeserializeAll()
        {
            bool    bContinue = true;
            const   int MAX_COUNT = 10;
            var     retVal = new List<IACNode>();
            var     hNodes = new IntPtr[MAX_COUNT];

            while (bContinue)
            {
                UIntPtr uiFetched = UIntPtr.Zero;

                Hrx.ThrowIfNotOk(NativeMethods.AcnDeserializeNodes(m_hDsrCtxt, hNodes, (UIntPtr)MAX_COUNT, out uiFetched));
                retVal.Capacity += (int)uiFetched;

                for (uint i = 0; i < uiFetched.ToUInt32(); ++i)
                {
                    retVal.Add(ACNodeFactory.MakeNodeWrap(hNodes[i], true));
                }

                bContinue = (uiFetched.ToUInt32() == MAX_COUNT);
            }

            return retVal;
        }

        /// <summary>
        /// Closes any open context before opening a new one; the data source behind the reader
        /// callback is not rewound here and must be rewound separately.
        /// </summary>
        public void Reset()
        {
            FinishDeserialization();

            m_hDsrCtxt = StartDeserialization(m_nsf, m_ndso, m_readerCb);
        }

        public bool Next(out ACNodeHandle hNode) 
        {
            const UInt32 num = 1;
            UIntPtr fetched = UIntPtr.Zero;

            Hrx.ThrowIfNotOk(NativeMethods.AcnDeserializeNodes(m_hDsrCtxt, out hNode, (UIntPtr)num, out fetched));
            // Keeps the finalizer from closing the context while the native call is still using
            // it.
            GC.KeepAlive(this);

            return (fetched == (UIntPtr)num);
        }

        /// <summary>
        /// One pass deserialization: Reads, deserializes and closes the deserializationstream.
        /// </summary>
        /// <param name="nsf">Format for deserialization.</param>
        /// <param name="ndso">Options for deserialization.</param>
        /// <param name="readerCb">Callback that implements reading a blob.</param>
        /// <returns>Deserialized node - null on failure</returns>
        public static IACNode DeserializeNode(NodeSerializationFormat nsf, NodeDeSerializationOpts ndso, BlobReaderCallback_t readerCb)
        {
            const UInt32 num = 1;
            ACNodeHandle nodeHandle;
            UIntPtr fetched = UIntPtr.Zero;
            IntPtr hDsrCtxt = StartDeserialization(nsf, ndso, readerCb);

            // The finally block closes the context even when the native call fails; a node is
            // returned only for a valid handle when exactly one was fetched.
            try
            {
                Hrx.ThrowIfNotOk(NativeMethods.AcnDeserializeNodes(hDsrCtxt, out nodeHandle, (UIntPtr)1, out fetched));
            }
            finally
            {
                FinishDeserialization(ref hDsrCtxt);
            }

            if (!nodeHandle.IsInvalid && (UIntPtr)num == fetched)
            {
                return new ACNode(nodeHandle, true);
            }

            return null;
        }

        /// <summary>
        /// Same batching as the instance DeserializeAll, but with a private context that is closed
        /// in the finally block whatever the outcome.
        /// </summary>
        public static ICollection<IACNode> DeserializeAll(NodeSerializationFormat nsf, NodeDeSerializationOpts ndso, BlobReaderCallback_t readerCb)
        {
            bool    bContinue = true;
            const   int MAX_COUNT = 10;
            var     retVal = new List<IACNode>();
            var     hNodes = new IntPtr[MAX_COUNT];
            IntPtr  hDsrCtxt = StartDeserialization(nsf, ndso, readerCb);

            try
            {
                while (bContinue)
                {
                    UIntPtr uiFetched = UIntPtr.Zero;

                    Hrx.ThrowIfNotOk(NativeMethods.AcnDeserializeNodes(hDsrCtxt, hNodes, (UIntPtr)MAX_COUNT, out uiFetched));
                    retVal.Capacity += (int)uiFetched;

                    for (uint i = 0; i < uiFetched.ToUInt32(); ++i)
                    {
                        retVal.Add(ACNodeFactory.MakeNodeWrap(hNodes[i], true));
                    }

                    bContinue = (uiFetched.ToUInt32() == MAX_COUNT);
                }
            }
            finally
            {
                FinishDeserialization(ref hDsrCtxt);
            }

            return retVal;
        }

        private static IntPtr StartDeserialization(NodeSerializationFormat nsf, NodeDeSerializationOpts ndso, BlobReaderCallback_t readerCb)
        {
            IntPtr hDsrCtxt = IntPtr.Zero;
            // Forwards to the static GetDataCallback; the native side hands readerCb back on each
            // call, so the lambda captures nothing.
            GetDataCallBack_t getDataCb = (out IntPtr ppData, out UIntPtr pDataSize, out bool bFinished, BlobReaderCallback_t readCb) => GetDataCallback(out ppData, out pDataSize, out bFinished, readCb);

            Hrx.ThrowIfNotOk(NativeMethods.AcnStartDeserialization(nsf, ndso, getDataCb, readerCb, out hDsrCtxt));

            return hDsrCtxt;
        }

        private void FinishDeserialization()
        {
            FinishDeserialization(ref m_hDsrCtxt);
        }

        /// <summary>
        /// Zeroes the handle after closing, so repeated calls close the context only once.
        /// </summary>
        private static void FinishDeserialization(ref IntPtr hDsrCtxt)
        {
            if (IntPtr.Zero != hDsrCtxt)
            {
                NativeMethods.AcnCloseDeserializationContext(hDsrCtxt);
                hDsrCtxt = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Turns any exception from the reader into an HRESULT so that none crosses into native
        /// code; on failure it reports no data and marks the input finished.
        /// </summary>
        private static int GetDataCallback(out IntPtr ppData, out UIntPtr pDataSize, out bool bFinished, BlobReaderCallback_t readerCb)
        {
            try
            {
                int dataSize = readerCb(out ppData, MAX_BUFFER);
                pDataSize = (UIntPtr)dataSize;
                bFinished = (dataSize < MAX_BUFFER);
            }
            catch(Exception exc)
            {
                ppData    = IntPtr.Zero;
                pDataSize = UIntPtr.Zero;
                bFinished = true;

                return Marshal.GetHRForException(exc);
            }

            return Hrx.Ok;
        }
    }
}
