using System;
using System.Collections.Generic;

namespace SCMLib.Agent.Operations
{
    /// <summary>
    /// Keeps the sessions of a transport and the long operations running in them.
    /// </summary>
    internal interface IOpManager<T> where T : Session
    {
        IEnumerable<T> AgentSessionList { get; }
        void AddSession(T aSession);
        bool RemoveSession(T aSession);
        bool CloseSessionByGuid(Guid sessionId);
        T SearchSessionByGuid(Guid sessionId);
        void RemoveLongOperation(ILongOperation aOperation);
        ILongOperation SearchLongOperationByGuid(Guid operationId);
    }
}
