using System;
using System.Diagnostics;
using System.Security;
using Ellavan.ADA.Common;
using Ellavan.ADA.ConfigFileEngine;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;

namespace Ellavan.ADA.Workflow.Common
{
    /// <summary>Sets up the process-wide pieces a run needs before its steps execute.</summary>
    public static class InitializationManager
    {
        /// <summary>Factories that refuse every directory connection (agent removal needs none).</summary>
        public static void InitializeDummySingletonAdConnectionFactories(Guid containerId, Guid auditSystemId, Guid scopeItemId)
        {
            AdConnectionFactoryCreator.Instance.InitializeDummy();
        }

        /// <summary>Connects as the task's data-processing account, read from the configuration server.</summary>
        public static void InitializeSingletonAdConnectionFactories(Guid containerId, Guid auditSystemId, Guid scopeItemId, bool useTaskAccount)
        {
            CTaskInfo task = useTaskAccount
                ? new TaskInfoConfigServerNewSchemaStorage(new[] { auditSystemId }).Load().Find(t => t.ContainerId == containerId)
                : null;
            AccountCredentials account = task?.DataProcessingAccount ?? new AccountCredentials();
            InitializeSingletonAdConnectionFactories(containerId, auditSystemId, scopeItemId, account.UserName, account.Password, useTaskAccount);
        }

        /// <summary>Connects as the account given (no user name: the process's own).</summary>
        public static void InitializeSingletonAdConnectionFactories(Guid containerId, Guid auditSystemId, Guid scopeItemId, string userName, SecureString password, bool useTaskAccount)
        {
            Trace.TraceInformation("Directory connections of container {0} as [{1}]", containerId, string.IsNullOrEmpty(userName) ? "process account" : userName);
            AdConnectionFactoryCreator.Instance.Initialize(userName, password);
        }

        /// <summary>Loads the container's omit list, which the analysis leaves out.</summary>
        public static void InitializeOmitListManager(Guid containerId, Guid auditSystemId)
        {
            Singleton<OmitListManager>.Instance.Load(containerId, auditSystemId);
        }
    }
}
