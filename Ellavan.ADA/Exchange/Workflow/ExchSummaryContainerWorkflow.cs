using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Ellavan.AuditCore;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.Exchange.Workflow
{
    /// <summary>
    /// A container's Exchange run: one agent run per scope item (the children of
    /// /ManagedObjects/{container}/AuditedSystems/{Exchange}/ScopeItems, named by id, with Name),
    /// each handing its status back through a status file; a run that fails or does not end within
    /// the wait interval fails the container's run.
    /// </summary>
    public class ExchSummaryContainerWorkflow : ContainerWorkflowExecutionManager
    {
        private readonly Guid containerId;
        private readonly string moduleName;
        private readonly TimeSpan waitInterval;

        public ExchSummaryContainerWorkflow(Guid containerId, string moduleName, TimeSpan waitInterval)
        {
            this.containerId = containerId;
            this.moduleName = moduleName;
            this.waitInterval = waitInterval;
        }

        public override void Execute()
        {
            string path = string.Format("/ManagedObjects/{0}/AuditedSystems/{1}/ScopeItems", containerId, ExchangeSettings.ExchangAuditedSystemGuid);
            int failed = 0;
            using (IACNode scopeItems = ConfigServerFactory.GetInstance().RetrieveByPathIfExists(path))
            {
                for (uint i = 0; scopeItems != null && i < scopeItems.GetChildCount(); i++)
                {
                    IACNode scopeItem = scopeItems.GetChildByIndex(i);
                    if (!RunScopeItem(scopeItem.GetName(), scopeItem.GetAttributeString("Name", scopeItem.GetName())))
                    {
                        failed++;
                    }
                }
            }

            if (failed > 0)
            {
                throw new InvalidOperationException(string.Format("{0}: {1} scope item run(s) of container {2} failed", moduleName, failed, containerId));
            }
        }

        private bool RunScopeItem(string scopeItemId, string scopeItemName)
        {
            string statusFile = Path.GetTempFileName();
            try
            {
                string arguments = string.Format("/ContainerId:{0} /AuditSystemId:{1} /ScopeItemId:{2} \"/ScopeItemName:{3}\" /DataCollectionType:Exchange \"/ErrorFileName:{4}\"",
                    containerId, ExchangeSettings.ExchangAuditedSystemGuid, scopeItemId, scopeItemName, statusFile);
                Trace.TraceInformation("{0}: scope item [{1}] started", moduleName, scopeItemName);
                using (Process run = Process.Start(new ProcessStartInfo(Assembly.GetEntryAssembly().Location, arguments) { UseShellExecute = false }))
                {
                    if (!run.WaitForExit((int)Math.Min(int.MaxValue, waitInterval.TotalMilliseconds)))
                    {
                        Trace.TraceError("{0}: scope item [{1}] did not end within {2}", moduleName, scopeItemName, waitInterval);
                        return false;
                    }

                    string message;
                    WorkflowComponentStatus status = IpcWorkflowResultStatusClient.ReadStatus(statusFile, out message);
                    Trace.TraceInformation("{0}: scope item [{1}] ended with {2} {3} {4}", moduleName, scopeItemName, run.ExitCode, status, message);
                    return run.ExitCode == 0 && status != WorkflowComponentStatus.NotCompleted_Error;
                }
            }
            finally
            {
                File.Delete(statusFile);
            }
        }
    }
}
