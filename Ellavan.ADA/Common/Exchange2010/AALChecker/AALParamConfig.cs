using System.Collections.Generic;
using System.Linq;

namespace Ellavan.ADA.Common.Exchange2010.AALChecker
{
    /// <summary>What the admin-audit-log configuration needs done with a parameter.</summary>
    public enum WhatToDo
    {
        None,
        Add,
        Remove
    }

    /// <summary>One admin-audit-log setting of a server, what it needs, and whether setting it worked.</summary>
    public class AALParamConfig
    {
        public string paramName;
        public WhatToDo whatToDo;
        public bool successConfigure;
    }

    /// <summary>The warning line of a setting that could not be configured.</summary>
    public class AALAuditWizardWarningBuilder
    {
        public string BuildWarning(string server, AALParamConfig config)
        {
            return string.Format("{0}: {1} could not be {2}", server, config.paramName, config.whatToDo == WhatToDo.Add ? "added" : "removed");
        }
    }

    /// <summary>The warnings for each server's settings that were not configured.</summary>
    public class AALBaseDataFormatter
    {
        private readonly AALAuditWizardWarningBuilder warningBuilder;

        public AALBaseDataFormatter(AALAuditWizardWarningBuilder warningBuilder)
        {
            this.warningBuilder = warningBuilder;
        }

        public List<string> FormatStringWarnings(Dictionary<string, List<AALParamConfig>> configs)
        {
            return configs.SelectMany(server => server.Value
                    .Where(c => c.whatToDo != WhatToDo.None && !c.successConfigure)
                    .Select(c => warningBuilder.BuildWarning(server.Key, c)))
                .ToList();
        }
    }
}
