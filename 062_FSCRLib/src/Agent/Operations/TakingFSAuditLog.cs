/*
 * Declares a long operation that takes a list of DateTime values and returns a version 1 server
 * session serialized as XML, with the work given to a new AuditLogThread.
 */
using System;
using System.Collections.Generic;

using FSCRLib.ServerSessions.Version1;

namespace FSCRLib.Agent.Operations
{
    internal partial class TakingFSAuditLog : SimpleLongOperation<List<DateTime>, ServerSession>
    {
        public override ReturnedValueType ReturnedValueType
        {
            get { return ReturnedValueType.XmlSerializable; }
        }

        /// <summary>
        /// A new thread object is created on each call and is bound to this operation.
        /// </summary>
        protected override OperationThreadBase<ServerSession> GetImpl()
        {
            return new AuditLogThread(this);
        }

        private sealed partial class AuditLogThread : OperationThread<TakingFSAuditLog>
        {
        }
    }
}
