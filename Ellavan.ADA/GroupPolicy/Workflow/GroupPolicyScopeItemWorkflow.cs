using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Settings;
using Ellavan.Auditing.Workflow;
using sessioninterfaces;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    /// <summary>
    /// A domain's Group Policy run: reads each policy's version from its GPT.INI in the domain's
    /// SYSVOL (\\{domain}\SYSVOL\{domain}\Policies\{id}) and keeps the list in the scope item's data
    /// folder (GpoVersions.txt, "{id}\t{version}" lines). An incremental run first notes the
    /// policies added, changed or removed since the kept list.
    /// </summary>
    public class GroupPolicyScopeItemWorkflow : ScopeItemWorkflowExecutionManager
    {
        private readonly Guid containerId;
        private readonly Guid scopeItemId;
        private readonly string errorFileName;
        private readonly bool incrementalUpdateRequired;

        public GroupPolicyScopeItemWorkflow(Guid containerId, Guid scopeItemId, string errorFileName, bool incrementalUpdateRequired)
        {
            this.containerId = containerId;
            this.scopeItemId = scopeItemId;
            this.errorFileName = errorFileName;
            this.incrementalUpdateRequired = incrementalUpdateRequired;
        }

        /// <summary>The SYSVOL policies folder of a domain.</summary>
        public static string GetPoliciesFolder(string domainName)
        {
            return string.Format(@"\\{0}\SYSVOL\{0}\Policies", domainName);
        }

        public override void Execute()
        {
            string domain = Singleton<SuperSettings>.Instance.ScopeItemName;
            Dictionary<string, string> current = ReadVersions(GetPoliciesFolder(domain));
            string listFile = Path.Combine(FileFolderOperations.GetDataFolderForManagedObject(eSessionProvider.espGPCR, EllaVanFolders.Data, domain), "GpoVersions.txt");

            if (incrementalUpdateRequired && File.Exists(listFile))
            {
                Dictionary<string, string> previous = File.ReadAllLines(listFile).Select(l => l.Split('\t')).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
                foreach (KeyValuePair<string, string> policy in current)
                {
                    string version;
                    if (!previous.TryGetValue(policy.Key, out version))
                        Trace.TraceInformation("Policy {0} added (version {1})", policy.Key, policy.Value);
                    else if (version != policy.Value)
                        Trace.TraceInformation("Policy {0} changed (version {1} to {2})", policy.Key, version, policy.Value);
                }
                foreach (string removed in previous.Keys.Except(current.Keys))
                {
                    Trace.TraceInformation("Policy {0} removed", removed);
                }
            }

            File.WriteAllLines(listFile, current.Select(p => p.Key + "\t" + p.Value));
            Trace.TraceInformation("{0} policies of [{1}] (container {2}, scope item {3}) kept in [{4}]", current.Count, domain, containerId, scopeItemId, listFile);
        }

        private static Dictionary<string, string> ReadVersions(string policiesFolder)
        {
            var versions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string policyFolder in Directory.GetDirectories(policiesFolder))
            {
                string gptIni = Path.Combine(policyFolder, "GPT.INI");
                if (File.Exists(gptIni))
                {
                    string line = File.ReadAllLines(gptIni).FirstOrDefault(l => l.StartsWith("Version=", StringComparison.OrdinalIgnoreCase));
                    versions[Path.GetFileName(policyFolder)] = line == null ? "0" : line.Substring("Version=".Length).Trim();
                }
            }
            return versions;
        }
    }
}
