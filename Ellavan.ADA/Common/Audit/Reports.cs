using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Common.Audit
{
    /// <summary>Which findings a list of conflicts is made for.</summary>
    public enum ConflictGroups
    {
        Directories,
        AuditConflictsOut
    }

    /// <summary>Turns the controllers' findings into service records.</summary>
    public interface IAuditDataFormatter
    {
        List<ServiceRecord> FormatConflicts(List<DomainControllerAuditData> data, ConflictGroups group);
    }

    /// <summary>One record per error found on a controller (none for an empty list).</summary>
    public class AuditWizardConflictsFormatter : IAuditDataFormatter
    {
        public List<ServiceRecord> FormatConflicts(List<DomainControllerAuditData> data, ConflictGroups group)
        {
            return (data ?? new List<DomainControllerAuditData>())
                .SelectMany(d => d.Errors.Select(e => new ServiceRecord(d.DomainControllerName, group + ": " + e)))
                .ToList();
        }
    }

    public static class ConflictsConverter
    {
        public static List<EllaVanError> Convert(List<ServiceRecord> records)
        {
            return records.Select(r => new EllaVanError(r.Source, r.Message)).ToList();
        }
    }

    /// <summary>The domain controllers' part of the audit report: who it is for and the controllers' errors.</summary>
    public class DomainControllerReport : ILabelProvider
    {
        private readonly string companyName;
        private readonly List<DomainControllerAuditData> controllers;
        private readonly List<EllaVanError> errors;
        private readonly string address;

        public DomainControllerReport(string companyName, List<DomainControllerAuditData> controllers, List<EllaVanError> errors, string address)
        {
            this.companyName = companyName;
            this.controllers = controllers ?? new List<DomainControllerAuditData>();
            this.errors = errors ?? new List<EllaVanError>();
            this.address = address;
        }

        public string GetDisplayName()
        {
            return companyName;
        }

        public string GetDescription()
        {
            var text = new StringBuilder();
            foreach (DomainControllerAuditData controller in controllers.Where(c => c.Errors.Count > 0))
            {
                text.AppendLine(controller.DomainControllerName + ": " + string.Join("; ", controller.Errors));
            }
            foreach (EllaVanError error in errors)
            {
                text.AppendLine(error.ToString());
            }
            if (!string.IsNullOrEmpty(address))
            {
                text.AppendLine(address);
            }
            return text.ToString();
        }
    }

    /// <summary>The security log part of the audit report: each controller's log settings against the ones needed.</summary>
    public class PolicySummaryBuilder : IDisplayNameProvider
    {
        private readonly List<DomainControllerData> controllers;
        private readonly string policyName;
        private readonly List<DomainControllerAuditData> auditData;
        private readonly List<EllaVanError> errors;
        private readonly string scanException;
        private readonly long maxSize;

        public PolicySummaryBuilder(List<DomainControllerData> controllers, string policyName, List<DomainControllerAuditData> auditData, List<EllaVanError> errors, string scanException, long maxSize)
        {
            this.controllers = controllers ?? new List<DomainControllerData>();
            this.policyName = policyName;
            this.auditData = auditData ?? new List<DomainControllerAuditData>();
            this.errors = errors ?? new List<EllaVanError>();
            this.scanException = scanException;
            this.maxSize = maxSize;
        }

        public string GetTitle()
        {
            var text = new StringBuilder();
            text.AppendLine(policyName);
            foreach (DomainControllerData controller in controllers)
            {
                if (controller.IfException)
                {
                    text.AppendLine(controller.DomainControllerName + ": " + controller.ExcMessage);
                    continue;
                }
                if (controller.ResultValues.IfNeedSetMaxSize)
                {
                    text.AppendLine(string.Format("{0}: security log {1} KB, needs {2} KB", controller.DomainControllerName, controller.PolicyValues.MaxSize, maxSize));
                }
                if (controller.ResultValues.IfNeedSetRetention)
                {
                    text.AppendLine(controller.DomainControllerName + ": security log is not overwritten as needed");
                }
            }
            foreach (DomainControllerAuditData data in auditData.Where(d => d.Errors.Count > 0))
            {
                text.AppendLine(data.DomainControllerName + ": " + string.Join("; ", data.Errors));
            }
            foreach (EllaVanError error in errors)
            {
                text.AppendLine(error.ToString());
            }
            if (!string.IsNullOrEmpty(scanException))
            {
                text.AppendLine(scanException);
            }
            return text.ToString();
        }
    }
}
