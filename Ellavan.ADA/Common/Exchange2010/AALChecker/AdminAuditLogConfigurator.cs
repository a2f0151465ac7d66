using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management.Automation;
using Ellavan.ADA.Common.AAL;

namespace Ellavan.ADA.Common.Exchange2010.AALChecker
{
    /// <summary>
    /// The admin-audit-log configuration the Exchange auditing needs of an organization (through the
    /// remote PowerShell of one of its servers): logging on, and every cmdlet and parameter logged.
    /// </summary>
    public class AdminAuditLogConfigurator
    {
        private static readonly Dictionary<string, object> required = new Dictionary<string, object>
        {
            { "AdminAuditLogEnabled", true },
            { "AdminAuditLogCmdlets", "*" },
            { "AdminAuditLogParameters", "*" }
        };

        /// <summary>Each setting of the server's Get-AdminAuditLogConfig, with Add where it is not as needed.</summary>
        public List<AALParamConfig> Check(string serverName)
        {
            PSObject config = Invoke(serverName, "Get-AdminAuditLogConfig", null).Single();
            return required.Select(r => new AALParamConfig
            {
                paramName = r.Key,
                whatToDo = string.Equals(Convert.ToString(config.Properties[r.Key]?.Value), Convert.ToString(r.Value), StringComparison.OrdinalIgnoreCase)
                    ? WhatToDo.None
                    : WhatToDo.Add
            }).ToList();
        }

        /// <summary>Sets (Set-AdminAuditLogConfig) the settings that need it; each one's success is noted in it.</summary>
        public void Apply(string serverName, List<AALParamConfig> configs)
        {
            foreach (AALParamConfig config in configs.Where(c => c.whatToDo != WhatToDo.None))
            {
                try
                {
                    Invoke(serverName, "Set-AdminAuditLogConfig", new KeyValuePair<string, object>(config.paramName, required[config.paramName]));
                    config.successConfigure = true;
                }
                catch (Exception ex)
                {
                    config.successConfigure = false;
                    Trace.TraceError("Setting {0} on [{1}]: {2}", config.paramName, serverName, ex.Message);
                }
            }
        }

        private static ICollection<PSObject> Invoke(string serverName, string command, KeyValuePair<string, object>? parameter)
        {
            using (PowerShell shell = PowerShell.Create())
            {
                shell.Runspace = Singleton<AALValidPowerShellSessionCreator>.Instance.GetSession(serverName);
                shell.AddCommand(command);
                if (parameter.HasValue)
                {
                    shell.AddParameter(parameter.Value.Key, parameter.Value.Value);
                }
                return shell.Invoke();
            }
        }
    }
}
