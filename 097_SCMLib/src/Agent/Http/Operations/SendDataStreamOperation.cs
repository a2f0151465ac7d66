/*
 * Abstract base for operations that receive an agent's data in pieces. Its type constraint makes
 * every payload derive from DataPayload, so each piece carries the agent id, the stream id it
 * belongs to, its bytes and a Remainder value, and the operation itself returns nothing.
 */
using System;

using Ellavan.WSA.Common;
using SCMLib.Agent.Operations;
using SCMLib.HostImpl;

// ReSharper disable once CheckNamespace
namespace SCMLib.Agent.Http.Operations
{
    abstract class SendDataStreamOperation<T> : QuickOperation<T, NotRequired>
        where T : SendDataStreamOperation<T>.DataPayload
    {
        protected SendDataStreamOperation(Guid sessionId) : base(sessionId)
        {
        }

        [Serializable]
        internal class DataPayload
        {
            public string AgentId
            {
                get;
                set;
            }

            /// <summary>
            /// Ties each piece to one stream, so pieces from several streams can arrive in the same
            /// session.
            /// </summary>
            public Guid DataStreamId
            {
                get;
                set;
            }

            public byte[] Data
            {
                get;
                set;
            }

            public long Remainder
            {
                get;
                set;
            }
        }
    }
}
