using System.Collections.Generic;
using PrivaLio.GPO;

namespace Ellavan.ADA.Common.Audit
{
    /// <summary>
    /// An audit category's setting in a policy ([Event Audit]: 0 none, 1 success, 2 failure, 3 both;
    /// Success stands for 1 and 3).
    /// </summary>
    public enum PolicySettingValues
    {
        NotDefined,
        No,
        Success,
        Failure
    }

    /// <summary>A domain controller's audit policy as its policy file sets it, against what the product needs.</summary>
    public class AuditPolicyResult
    {
        public string DomainController { get; set; }
        public bool FlagException { get; set; }
        public string Error { get; set; } = string.Empty;
        public string AccountName { get; set; }
        public bool FindDCPolicyTemplate { get; set; }
        public PolicyDCTemplateFile TemplateFile { get; set; }

        public bool AuditAccountManagement { get; set; }
        public string AuditAccountManagementValue { get; set; }
        public string AuditAccountManagementNewValue { get; set; }
        public bool IsSetAuditAccountManagement { get; set; }

        public bool AuditDirectoryServiceAccess { get; set; }
        public string AuditDirectoryServiceAccessValue { get; set; }
        public string AuditDirectoryServiceAccessNewValue { get; set; }
        public bool IsSetAuditDirectoryServiceAccess { get; set; }

        public bool ManageAuditingAndSecurityLog { get; set; }
        public string ManageAuditingAndSecurityLogValue { get; set; }
        public string ManageAuditingAndSecurityLogNewValue { get; set; }
        public bool IsSetManageAuditingAndSecurityLog { get; set; }
    }

    /// <summary>A domain controller's logon-event auditing as its policy file sets it.</summary>
    public class AuditLogonEventsData
    {
        public string DomainControllerName { get; set; }
        public PolicySettingValues AuditLogonEventsSetting { get; set; }
        public PolicySettingValues AuditLogonEventsSettingOriginalValue { get; set; }
        public bool FlagException { get; set; }
        public string Error { get; set; } = string.Empty;
        public PolicyDCTemplateFile TemplateFile { get; set; }
    }

    /// <summary>A domain controller with the policy file that applies to it and what was found wrong.</summary>
    public class DomainControllerAuditData
    {
        public string DomainControllerName { get; set; }
        public PolicyDCTemplateFile ChosenPolicyFile { get; set; }
        public List<string> Errors { get; } = new List<string>();
    }

    /// <summary>Security event log size (KB) and retention (days; 0 overwrite as needed, -1 never) of a controller.</summary>
    public class EventLogValues
    {
        public bool IfPolicyEmpty { get; set; }
        public bool IfNeedSetMaxSize { get; set; }
        public bool IfNeedSetRetention { get; set; }
        public long MaxSize { get; set; }
        public int Retention { get; set; }
    }

    /// <summary>A domain controller's security event log settings: in its policy and the ones it needs.</summary>
    public class DomainControllerData
    {
        public string DomainControllerName { get; set; }
        public bool IfException { get; set; }
        public string ExcMessage { get; set; } = string.Empty;
        public PolicyDCTemplateFile TemplateFile { get; set; }
        public EventLogValues PolicyValues { get; } = new EventLogValues();
        public EventLogValues ResultValues { get; } = new EventLogValues();
    }

    /// <summary>How the policy sets a controller's security log.</summary>
    public class SecurityEventLogPolicy
    {
        public bool IsFindDCPolicy { get; set; }
        public string Error { get; set; } = string.Empty;
        public bool IsPolicyEmpty { get; set; }
        public bool IsPolicySettingsRight { get; set; }
        public bool IsExistPolicyLogSizeMax { get; set; }
        public bool IsPolicyLogSizeMax { get; set; }
        public long PolicyLogSizeMax { get; set; }
        public bool IsExistPolicyRetention { get; set; }
        public bool IsPolicyRetention { get; set; }
    }

    /// <summary>The result of setting a controller's security log.</summary>
    public class AuditSecurityEventLogResult
    {
        public string DomainController { get; set; }
        public bool IsFlagException { get; set; }
        public string Error { get; set; } = string.Empty;
        public bool IsRegistrySettingsRight { get; set; }
        public bool IsRegistryLogSizeMax { get; set; }
        public bool IsRegistryRetention { get; set; }
        public long RegistryLogSizeMax { get; set; }
        public long RegistryLogSizeMaxNew { get; set; }
        public SecurityEventLogPolicy SecEventLogPolicy { get; } = new SecurityEventLogPolicy();
    }

    /// <summary>Whether the directory partitions audit changes to their objects (their SACLs).</summary>
    public class AuditOblectLevelSettings
    {
        public bool IsRightDomainSettings { get; set; }
        public bool IsRightConfigurationSettings { get; set; }
        public bool IsRightSchemaSettings { get; set; }
        public bool IsSetRightDomainSettings { get; set; }
        public bool IsSetRightConfigurationSettings { get; set; }
        public bool IsSetRightSchemaSettings { get; set; }
        public bool IsShowSchemaInfo { get; set; }
    }

    /// <summary>A report's text.</summary>
    public interface IDisplayNameProvider
    {
        string GetTitle();
    }

    /// <summary>A report's heading and description.</summary>
    public interface ILabelProvider
    {
        string GetDisplayName();

        string GetDescription();
    }
}
