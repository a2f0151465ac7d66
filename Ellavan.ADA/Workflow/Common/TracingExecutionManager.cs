using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.Common.Tracing;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.Workflow.Common
{
    /// <summary>
    /// Starts the run's trace (its log named after the audited system and the scope item, or the
    /// container), notes the command line, then executes the steps added to it in order.
    /// </summary>
    public class TracingExecutionManager : IExecutionManager
    {
        private readonly string[] args;
        private readonly Guid auditSystemId;
        private readonly Guid containerId;
        private readonly Guid scopeItemId;
        private readonly string scopeItemName;
        private readonly string logFolder;
        private readonly List<IExecutionManager> executionManagers = new List<IExecutionManager>();
        private bool tracingStarted;

        public TracingExecutionManager(string[] args, Guid auditSystemId, Guid containerId, Guid scopeItemId, string scopeItemName, string logFolder)
        {
            this.args = args;
            this.auditSystemId = auditSystemId;
            this.containerId = containerId;
            this.scopeItemId = scopeItemId;
            this.scopeItemName = scopeItemName;
            this.logFolder = logFolder;
        }

        public void AddExecutionManager(IExecutionManager executionManager)
        {
            if (executionManager == null)
            {
                throw new ArgumentNullException("executionManager");
            }
            executionManagers.Add(executionManager);
        }

        public void Execute()
        {
            if (!tracingStarted)
            {
                AdTraceHelper.InitTracing(auditSystemId, containerId, string.Empty, scopeItemId == Guid.Empty ? containerId : scopeItemId, scopeItemName, logFolder);
                Trace.TraceInformation("Command line: {0}", string.Join(" ", args));
                tracingStarted = true;
            }

            foreach (IExecutionManager executionManager in executionManagers)
            {
                Trace.TraceInformation("Executing {0}", executionManager.GetType().Name);
                executionManager.Execute();
            }
        }
    }

    /// <summary>
    /// Runs a scope item's steps (through the tracing manager) as one connection to it, noted in the
    /// trace from start to end.
    /// </summary>
    public sealed class ConnectionExecutionManager : IExecutionManager, IDisposable
    {
        private readonly string scopeItemName;
        private readonly IExecutionManager inner;

        public ConnectionExecutionManager(string scopeItemName, IExecutionManager inner)
        {
            this.scopeItemName = scopeItemName;
            this.inner = inner;
        }

        public void Execute()
        {
            Trace.TraceInformation("Connection to [{0}] started", scopeItemName);
            inner.Execute();
            Trace.TraceInformation("Connection to [{0}] done", scopeItemName);
        }

        public void Dispose()
        {
            Trace.TraceInformation("Connection to [{0}] closed", scopeItemName);
        }
    }
}
