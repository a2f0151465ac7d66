/*
 * Serializes each IACNode with the BIN2 node serializer and writes the resulting bytes straight
 * onto a stream supplied by the caller. Items are written back to back, with nothing added between
 * them. Dispose only flushes, so the stream stays owned by whoever passed it in.
 */
using System;
using System.IO;

using FSCRLib.Streams.Util;
using Ellavan.AuditCore;
using Ellavan.AuditCore.NodeSerialization;

namespace FSCRLib.Impl.Interoperability
{
    class AcNodeStreamOutput : IOutputConveyer<IACNode>, IDisposable
    {
        IACNodeSerializer serializer;
        Stream stream;
        
        public AcNodeStreamOutput(Stream stream)
        {
            this.stream = stream;
            serializer = ACNodeFactory.MakeSerializer(NodeSerializationFormat.BIN2);
        }
       
        #region IOutputConveyer<IACNode> Members

        public void Write(IACNode item)
        {
            // The whole serialized buffer is written in one call, at offset 0 and for its full
            // length.
            byte[] itemBytes = serializer.Serialize(item, NodeSerializationOpts.Default, true).GetData();
            stream.Write(itemBytes, 0, itemBytes.Length);
        }

        public void Flush()
        {
            stream.Flush();
        }

        #endregion

        #region The magic numbers of Dispose pattern

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Flush();
            }
        }

        #endregion



    }
}
