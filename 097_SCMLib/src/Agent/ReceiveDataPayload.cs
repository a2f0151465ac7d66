/*
 * Serializable holder that pairs a data stream's Guid with a byte array and a FullLength value. It
 * only holds settable fields and has no logic.
 */
using System;

namespace SCMLib.Agent
{
    [Serializable]
    class ReceiveDataPayload
    {
        private Guid dataStreamId;
        private byte[] data;
        private long fullLength;

        public Guid DataStreamId { get => dataStreamId; set => dataStreamId = value; }
        public byte[] Data { get => data; set => data = value; }
        public long FullLength { get => fullLength; set => fullLength = value; }
    }
}
