/*
 * Holds process-wide host objects behind a lazily created singleton: the agent plan manager, a CPU
 * throttler created on first use, and an optional requested CPU rate-limit engine. Static helpers
 * build the agent's working folders by passing a root path, "Agent" and a fixed subfolder name to
 * Funcs.Combine.
 */
using System.Security;
using SCMLib.Impersonation;
using SCMLib.ServerSessions;
using SCMLib.ConfServer;
using SCMLib.LogManagement;
using SCMLib.ServerSessions.Listeners;
using SCMLib.ConfServer.DataCollection;
using SCMLib.Throttling;

namespace SCMLib.HostImpl
{
    public class HostServices
    {
        static HostServices instance;
        private AgentPlanManager m_agentPlanManager;
        private CpuThrottler cpuThrottler;
        private CpuLimitEngine? reqCpuRateLimitEngine;

        public static HostServices Instance
        {
            get 
            {
                // Created on first access; later reads return the same instance.
                if (instance == null)
                {                   
                    var tmp = new HostServices();
                    instance = tmp;
                }
                return instance;
            }
        }

        public AgentPlanManager AgentPlanManager
        {
            get { return m_agentPlanManager; }
            set { m_agentPlanManager = value; }
        }

        /// <summary>
        /// The State, Status, ActivitySummary and ActivityQueue folders are built from the audit
        /// archive path, while WSABackup and Temp below take an sts path as their root.
        /// </summary>
        internal static string GetRemoteAgentStateDir(string auditArchive)
        {
            return Funcs.Combine(auditArchive, "Agent", "State");
        }

        internal static string GetMpStatusDir(string auditArchive)
        {
            return Funcs.Combine(auditArchive, "Agent", "Status");
        }

        internal static string GetActivitySummaryDir(string auditArchive)
        {
            return Funcs.Combine(auditArchive, "Agent", "ActivitySummary");
        }

        internal static string GetActivityQueueDir(string auditArchive)
        {
            return Funcs.Combine(auditArchive, "Agent", "ActivityQueue");
        }

        public static string GetWSABackupDir(string stsPath)
        {
            return Funcs.Combine(stsPath, "Agent", "WSABackup");
        }

        public static string GetTempDir(string stsPath)
        {
            return Funcs.Combine(stsPath, "Agent", "Temp");
        }

        public CpuThrottler CpuThrottlerInstance
        {
            get
            {
                // The throttler is built on the first read and reused afterwards.
                if (this.cpuThrottler == null)
                {
                    this.cpuThrottler = new CpuThrottler();
                }

                return this.cpuThrottler;
            }
        }

        /// <summary>
        /// Null means no engine has been requested; the setter stores the value as given, with no
        /// checks.
        /// </summary>
        public CpuLimitEngine? RequestedCpuRateLimitEngine
        {
            get
            {
                return this.reqCpuRateLimitEngine;
            }
            set
            {
                this.reqCpuRateLimitEngine = value;
            }
        }

    }
}
