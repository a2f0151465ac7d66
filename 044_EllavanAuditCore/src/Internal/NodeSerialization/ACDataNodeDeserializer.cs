using Ellavan.AuditCore.NodeSerialization;
using System;
using System.Collections.Generic;
using System.IO;


namespace Ellavan.AuditCore.Internal.NodeSerialization
{
    /// <summary>
    /// Reads nodes from a byte array or a stream by feeding the native deserializer through reader
    /// callbacks; one shared output buffer backs every chunk handed over.
    /// </summary>
    class ACDataNodeDeserializer : IACNodeDeserializer
    {
        private OutputBuffer                m_outBuffer     = new OutputBuffer();
        private NodeSerializationFormat     m_nsf;
        private StreamReaderCallback_t      m_streamReaderCb;

        public ACDataNodeDeserializer(NodeSerializationFormat nsf, StreamReaderCallback_t readerCb)
        {
            m_nsf            = nsf;
            // A null reader callback falls back to a plain Stream.Read.
            m_streamReaderCb = (readerCb == null) ? s_defReaderCb : readerCb;
        }

        virtual public void Dispose()
        {
            m_outBuffer.Dispose();
        }

        virtual public IACNode DeserializeNode(byte[] srcBlob, NodeDeSerializationOpts ndso)
        {
            int srcOffset = 0;

            // srcOffset is captured by the lambda, so each chunk request continues where the
            // previous one stopped.
            NodeDeserializer.BlobReaderCallback_t bcb = (out IntPtr dstBuf, int desLength) => BlobReaderCallback(srcBlob, out dstBuf, desLength, ref srcOffset);

            return NodeDeserializer.DeserializeNode(m_nsf, ndso, bcb);
        }

        virtual public IEnumerable<IACNode> Deserialize(byte[] srcBlob, NodeDeSerializationOpts ndso)
        {
            int srcOffset = 0;

            NodeDeserializer.BlobReaderCallback_t bcb = (out IntPtr dstBuf, int desLength) => BlobReaderCallback(srcBlob, out dstBuf, desLength, ref srcOffset);

            // The reset callback sets the captured offset back to zero, so each new enumeration
            // starts reading the blob from the beginning.
            return new DataNodeDeserEnum( m_nsf, ndso, bcb, () => { srcOffset = 0; } );
        }

        virtual public ICollection<IACNode> DeserializeAll(byte[] srcBlob, NodeDeSerializationOpts ndso)
        {
            int srcOffset = 0;

            NodeDeserializer.BlobReaderCallback_t bcb = (out IntPtr dstBuf, int desLength) => BlobReaderCallback(srcBlob, out dstBuf, desLength, ref srcOffset);

            return NodeDeserializer.DeserializeAll(m_nsf, ndso, bcb);
        }

        virtual public IEnumerable<IACNode> Deserialize(Stream inStream, NodeDeSerializationOpts ndso)
        {
            Hrx.ThrowIfFalse(null != inStream);

            // The position is taken now, when the enumerable is created, so enumerating again
            // rewinds to here; this needs a seekable stream.
            long initialPos  = inStream.Position;
            NodeDeserializer.BlobReaderCallback_t bcb = (out IntPtr srcBuf, int desLength) => StreamReaderCallback(inStream, out srcBuf, desLength);

            return new DataNodeDeserEnum(m_nsf, ndso, bcb, () => { inStream.Position = initialPos; });
        }

        virtual public ICollection<IACNode> DeserializeAll(Stream inStream, NodeDeSerializationOpts ndso)
        {
            Hrx.ThrowIfFalse(null != inStream);

            NodeDeserializer.BlobReaderCallback_t bcb = (out IntPtr srcBuf, int desLength) => StreamReaderCallback(inStream, out srcBuf, desLength);

            return NodeDeserializer.DeserializeAll(m_nsf, ndso, bcb);
        }

        /// <summary>
        /// Converts user data stored in a blob into an undersdtandable data format used internally
        /// </summary>
        /// <param name="srcBlob">Byte array with user data</param>
        /// <param name="offset">Data position from where we start copying data into our internal structure</param>
        /// <param name="desLength">Requested length to be copied into our internal data structure</param>
        /// <param name="dstBuf">Pointer to where copied data will be placed</param>
        /// <returns>Number of bytes actually copied</returns>
        private int BlobReaderCallback(byte[] srcBlob, out IntPtr dstBuf, int desLength, ref int offset)
        {
            // Assign copies at most desLength bytes from offset and moves offset forward; the
            // returned length is what was actually copied.
            m_outBuffer.Assign(srcBlob, ref offset, desLength);

            // The native side reads through this pointer, so the buffer's contents must not be
            // replaced until it has finished with the chunk.
            dstBuf = (IntPtr)m_outBuffer;

            return m_outBuffer.Length;
        }

        /// <summary>
        /// Copies data from the supplied stream into our internal data storage structure
        /// </summary>
        /// <param name="inStream">Stream containing user data</param>
        /// <param name="srcBuf">Pointer to the location where copied data will be placed</param>
        /// <param name="desLength">Requested number of bytes to copy</param>
        /// <returns>Number of bytes actually copied</returns>
        private int StreamReaderCallback(Stream inStream, out IntPtr srcBuf, int desLength)
        {
            Hrx.ThrowIfFalse(desLength > 0);
            byte[] dstData = new byte[desLength];
            // A count below desLength signals the native reader that the end of the data has been
            // reached.
            int dataCount = m_streamReaderCb(inStream, dstData, desLength);

            if (dataCount < 0)
            {
                Hrx.ThrowIfFalse(false);
            }
            else if (0 == dataCount)
            {
                // Zero bytes means end of stream; a null pointer with length zero ends the read.
                srcBuf = IntPtr.Zero;

                return 0;
            }

            m_outBuffer.Assign(dstData, dataCount);
            srcBuf = (IntPtr)m_outBuffer;

            return dataCount;
        }

        private static StreamReaderCallback_t s_defReaderCb = (Stream inStream, byte[] dstData, int desCount) =>
        {            
            if (null == inStream || !inStream.CanRead)
            {
                Hrx.ThrowIfFalse(false);
            }

            return inStream.Read(dstData, 0, desCount);

        };


    }
}
