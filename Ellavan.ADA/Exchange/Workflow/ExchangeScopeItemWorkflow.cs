using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Xml.Serialization;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.AAL;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Exchange2010;
using Ellavan.Auditing.Workflow;
using sessioninterfaces;

namespace Ellavan.ADA.Exchange.Workflow
{
    /// <summary>
    /// Reads an Exchange organization's admin audit log since the last read (Search-AdminAuditLog
    /// through the remote PowerShell of the scope item's server) and saves its entries as
    /// AALResult XML in the scope item's data folder.
    /// </summary>
    public class ExchangeScopeItemWorkflow : ScopeItemWorkflowExecutionManager
    {
        private readonly Guid containerId;
        private readonly Guid scopeItemId;
        private readonly string errorFileName;

        public ExchangeScopeItemWorkflow(Guid containerId, Guid scopeItemId, string errorFileName)
        {
            this.containerId = containerId;
            this.scopeItemId = scopeItemId;
            this.errorFileName = errorFileName;
        }

        public override void Execute()
        {
            AdminAuditLogSettingsManager settings = Singleton<AdminAuditLogSettingsManager>.Instance;
            DateTime from = settings.GetLastCollected();
            DateTime to = DateTime.UtcNow;
            Trace.TraceInformation("Admin audit log of [{0}] from {1:o} to {2:o}", settings.ServerName, from, to);

            var result = new AALResult { Events = Search(settings.ServerName, from, to).ToArray() };
            string folder = FileFolderOperations.GetDataFolderForManagedObject(eSessionProvider.espECR, EllaVanFolders.Data, settings.ServerName);
            string file = Path.Combine(folder, to.ToString("yyyyMMddHHmmss") + ".aal.xml");
            using (var writer = new StreamWriter(file))
            {
                new XmlSerializer(typeof(AALResult)).Serialize(writer, result);
            }
            settings.SetLastCollected(to);
            Trace.TraceInformation("{0} admin audit log entries of container {1}, scope item {2} saved to [{3}]", result.Events.Length, containerId, scopeItemId, file);
        }

        private static IEnumerable<AALResult._Event> Search(string serverName, DateTime from, DateTime to)
        {
            using (PowerShell shell = PowerShell.Create())
            {
                shell.Runspace = Singleton<AALValidPowerShellSessionCreator>.Instance.GetSession(serverName);
                shell.AddCommand("Search-AdminAuditLog").AddParameter("StartDate", from.ToLocalTime()).AddParameter("EndDate", to.ToLocalTime());
                foreach (PSObject entry in shell.Invoke())
                {
                    yield return new AALResult._Event
                    {
                        Caller = Text(entry, "Caller"),
                        Cmdlet = Text(entry, "CmdletName"),
                        ObjectModified = Text(entry, "ObjectModified"),
                        RunDate = Text(entry, "RunDate"),
                        Succeeded = Text(entry, "Succeeded"),
                        Error = Text(entry, "Error"),
                        OriginatingServer = Text(entry, "OriginatingServer"),
                        CmdletParameters = new AALResult._Parameter[0]
                    };
                }
            }
        }

        private static string Text(PSObject entry, string name)
        {
            return Convert.ToString(entry.Properties[name]?.Value);
        }
    }
}
