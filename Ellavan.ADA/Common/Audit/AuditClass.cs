using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Globalization;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;
using PrivaLio.GPO;

namespace Ellavan.ADA.Common.Audit
{
    /// <summary>
    /// Checks and sets the audit settings the change auditing needs: the controllers' audit policy
    /// and security log (in their policy files) and the directory partitions' SACLs. The last call's
    /// failure, and how many settings it changed, stay in the static fields.
    /// </summary>
    public static class AuditClass
    {
        private const string SecurityLogSection = "Security Log";
        private const string MaximumLogSize = "MaximumLogSize";
        private const string RetentionPeriod = "AuditLogRetentionPeriod";
        private const string RetentionDays = "RetentionDays";
        private static readonly SecurityIdentifier Everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
        private const ActiveDirectoryRights AuditedRights = ActiveDirectoryRights.WriteProperty | ActiveDirectoryRights.CreateChild | ActiveDirectoryRights.DeleteChild | ActiveDirectoryRights.Delete | ActiveDirectoryRights.WriteDacl | ActiveDirectoryRights.WriteOwner;

        public static bool IsException;
        public static string ExMessage = string.Empty;
        public static uint AuditPolicyCount;
        public static uint SecurityEventLogCount;
        /// <summary>The security log size (KB) the last check asked for.</summary>
        public static long maxSize;

        private static void Reset()
        {
            IsException = false;
            ExMessage = string.Empty;
        }

        private static void Fail(Exception ex)
        {
            IsException = true;
            ExMessage = ex.Message;
            Trace.TraceError("Audit settings: {0}", ex);
        }

        /// <summary>Sets the audit policy each controller's policy file lacks; AuditPolicyCount tells how many values were written.</summary>
        public static bool AutoSetAuditPolicySettings(string domainName, string accountName, List<AuditPolicyResult> results, ArrayList messages, ArrayList warnings)
        {
            Reset();
            AuditPolicyCount = 0;
            try
            {
                foreach (AuditPolicyResult result in results.Where(r => !r.FlagException && r.TemplateFile != null))
                {
                    PolicyDCTemplateFile file = result.TemplateFile;
                    if (!result.AuditAccountManagement)
                    {
                        result.AuditAccountManagementNewValue = "3";
                        result.IsSetAuditAccountManagement = file.SetValue(AuditPolicyTuner.EventAuditSection, AuditPolicyTuner.AccountManagement, "3");
                    }
                    if (!result.AuditDirectoryServiceAccess)
                    {
                        result.AuditDirectoryServiceAccessNewValue = "3";
                        result.IsSetAuditDirectoryServiceAccess = file.SetValue(AuditPolicyTuner.EventAuditSection, AuditPolicyTuner.DirectoryServiceAccess, "3");
                    }
                    if (!result.ManageAuditingAndSecurityLog)
                    {
                        string holders = result.ManageAuditingAndSecurityLogValue ?? string.Empty;
                        result.ManageAuditingAndSecurityLogNewValue = holders.Length == 0 ? accountName : holders + "," + accountName;
                        result.IsSetManageAuditingAndSecurityLog = file.SetValue(AuditPolicyTuner.PrivilegeSection, AuditPolicyTuner.SecurityPrivilege, result.ManageAuditingAndSecurityLogNewValue);
                    }

                    int changed = (result.IsSetAuditAccountManagement ? 1 : 0) + (result.IsSetAuditDirectoryServiceAccess ? 1 : 0) + (result.IsSetManageAuditingAndSecurityLog ? 1 : 0);
                    if (changed > 0)
                    {
                        file.WriteFile();
                        if (!file.Write_Success)
                        {
                            result.Error = file.Error;
                            messages.Add(result.DomainController + ": " + file.Error);
                            continue;
                        }
                        AuditPolicyCount += (uint)changed;
                    }
                }
                return messages.Count == 0;
            }
            catch (Exception ex)
            {
                Fail(ex);
                return false;
            }
        }

        /// <summary>
        /// Reads each controller's security log settings from its policy file into the controllers
        /// list (cleared first): a log smaller than the size asked for, or kept other than
        /// "overwrite as needed", needs setting. True when none does.
        /// </summary>
        public static bool CheckAuditEventLogSettings(string domainName, IEnumerable<PolicyDCTemplateFile> policies, List<DomainControllerData> controllers, ArrayList warnings, long maxLogSizeKb)
        {
            Reset();
            maxSize = maxLogSizeKb;
            controllers.Clear();
            try
            {
                foreach (PolicyDCTemplateFile file in policies)
                {
                    var controller = new DomainControllerData { DomainControllerName = file.DC_Name, TemplateFile = file };
                    try
                    {
                        file.ReadFile();
                        string size = file.GetValue(SecurityLogSection, MaximumLogSize, string.Empty);
                        string period = file.GetValue(SecurityLogSection, RetentionPeriod, string.Empty);
                        controller.PolicyValues.IfPolicyEmpty = size.Length == 0 && period.Length == 0;
                        controller.PolicyValues.MaxSize = size.Length == 0 ? 0 : long.Parse(size, CultureInfo.InvariantCulture);
                        controller.PolicyValues.Retention = period == "0" || period.Length == 0 ? 0 : period == "2" ? -1
                            : int.Parse(file.GetValue(SecurityLogSection, RetentionDays, "0"), CultureInfo.InvariantCulture);

                        controller.ResultValues.MaxSize = Math.Max(maxLogSizeKb, controller.PolicyValues.MaxSize);
                        controller.ResultValues.IfNeedSetMaxSize = controller.PolicyValues.MaxSize < maxLogSizeKb;
                        controller.ResultValues.Retention = 0;
                        controller.ResultValues.IfNeedSetRetention = period != "0";
                    }
                    catch (Exception ex)
                    {
                        controller.IfException = true;
                        controller.ExcMessage = ex.Message;
                        warnings.Add(file.DC_Name + ": " + ex.Message);
                    }
                    controllers.Add(controller);
                }
                return controllers.All(c => !c.IfException && !c.ResultValues.IfNeedSetMaxSize && !c.ResultValues.IfNeedSetRetention);
            }
            catch (Exception ex)
            {
                Fail(ex);
                return false;
            }
        }

        /// <summary>Writes the security log settings the controllers need into their policy files; SecurityEventLogCount tells how many files changed.</summary>
        public static bool AutoSetAuditEventLogSettings(string domainName, List<DomainControllerData> controllers, List<AuditSecurityEventLogResult> results, string policyId, ArrayList errors, ArrayList warnings)
        {
            Reset();
            SecurityEventLogCount = 0;
            results.Clear();
            try
            {
                foreach (DomainControllerData controller in controllers)
                {
                    var result = new AuditSecurityEventLogResult
                    {
                        DomainController = controller.DomainControllerName,
                        IsFlagException = controller.IfException,
                        Error = controller.ExcMessage,
                        RegistryLogSizeMax = controller.PolicyValues.MaxSize,
                        RegistryLogSizeMaxNew = controller.ResultValues.MaxSize
                    };
                    result.SecEventLogPolicy.IsFindDCPolicy = controller.TemplateFile != null && !controller.IfException;
                    result.SecEventLogPolicy.IsPolicyEmpty = controller.PolicyValues.IfPolicyEmpty;
                    result.SecEventLogPolicy.IsExistPolicyLogSizeMax = controller.PolicyValues.MaxSize > 0;
                    result.SecEventLogPolicy.PolicyLogSizeMax = controller.PolicyValues.MaxSize;
                    result.SecEventLogPolicy.IsExistPolicyRetention = !controller.PolicyValues.IfPolicyEmpty;

                    if (!controller.IfException && (controller.ResultValues.IfNeedSetMaxSize || controller.ResultValues.IfNeedSetRetention))
                    {
                        PolicyDCTemplateFile file = controller.TemplateFile;
                        file.SetValue(SecurityLogSection, MaximumLogSize, controller.ResultValues.MaxSize.ToString(CultureInfo.InvariantCulture));
                        file.SetValue(SecurityLogSection, RetentionPeriod, "0");
                        file.WriteFile();
                        if (!file.Write_Success)
                        {
                            result.Error = file.Error;
                            errors.Add(controller.DomainControllerName + ": " + file.Error);
                        }
                        else
                        {
                            SecurityEventLogCount++;
                        }
                    }

                    bool right = !controller.IfException && string.IsNullOrEmpty(result.Error);
                    result.IsRegistryLogSizeMax = result.SecEventLogPolicy.IsPolicyLogSizeMax = right;
                    result.IsRegistryRetention = result.SecEventLogPolicy.IsPolicyRetention = right;
                    result.IsRegistrySettingsRight = result.SecEventLogPolicy.IsPolicySettingsRight = right;
                    results.Add(result);
                }
                return errors.Count == 0;
            }
            catch (Exception ex)
            {
                Fail(ex);
                return false;
            }
        }

        /// <summary>Whether the domain, configuration and schema partitions audit changes (their SACLs).</summary>
        public static bool CheckObjectLevelAuditSettings(bool isEmptyContainer, bool recursive, string scopeData, string includeData, AuditOblectLevelSettings settings, string alertsSettings, string computerSettings)
        {
            Reset();
            try
            {
                string[] partitions = Partitions();
                settings.IsRightDomainSettings = Audits(partitions[0], recursive);
                settings.IsRightConfigurationSettings = Audits(partitions[1], recursive);
                settings.IsRightSchemaSettings = Audits(partitions[2], recursive);
                settings.IsShowSchemaInfo = !settings.IsRightSchemaSettings;
                return settings.IsRightDomainSettings && settings.IsRightConfigurationSettings && settings.IsRightSchemaSettings;
            }
            catch (Exception ex)
            {
                Fail(ex);
                return false;
            }
        }

        /// <summary>Adds the audit entry (Everyone, changes, success) to each partition that lacks it.</summary>
        public static bool AutoSetObjectLevelAuditSettings(bool recursive, string scopeData, string includeData, AuditOblectLevelSettings settings, string alertsSettings, string computerSettings)
        {
            Reset();
            try
            {
                string[] partitions = Partitions();
                settings.IsSetRightDomainSettings = SetAudit(partitions[0], recursive);
                settings.IsSetRightConfigurationSettings = SetAudit(partitions[1], recursive);
                settings.IsSetRightSchemaSettings = SetAudit(partitions[2], recursive);
                settings.IsRightDomainSettings = settings.IsRightConfigurationSettings = settings.IsRightSchemaSettings = true;
                return true;
            }
            catch (Exception ex)
            {
                Fail(ex);
                return false;
            }
        }

        private static string[] Partitions()
        {
            using (DirectoryEntry rootDse = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry("LDAP://RootDSE"))
            {
                return new[]
                {
                    rootDse.Properties["defaultNamingContext"].Value.ToString(),
                    rootDse.Properties["configurationNamingContext"].Value.ToString(),
                    rootDse.Properties["schemaNamingContext"].Value.ToString()
                };
            }
        }

        private static bool Audits(string partition, bool recursive)
        {
            using (DirectoryEntry entry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry("LDAP://" + partition))
            {
                entry.Options.SecurityMasks = SecurityMasks.Sacl;
                return entry.ObjectSecurity.GetAuditRules(true, true, typeof(SecurityIdentifier)).Cast<ActiveDirectoryAuditRule>()
                    .Any(rule => rule.IdentityReference == Everyone && (rule.AuditFlags & AuditFlags.Success) != 0
                        && (rule.ActiveDirectoryRights & ActiveDirectoryRights.WriteProperty) != 0
                        && (!recursive || rule.InheritanceType != ActiveDirectorySecurityInheritance.None));
            }
        }

        private static bool SetAudit(string partition, bool recursive)
        {
            if (Audits(partition, recursive))
            {
                return false;
            }
            using (DirectoryEntry entry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry("LDAP://" + partition))
            {
                entry.Options.SecurityMasks = SecurityMasks.Sacl;
                entry.ObjectSecurity.AddAuditRule(new ActiveDirectoryAuditRule(Everyone, AuditedRights, AuditFlags.Success,
                    recursive ? ActiveDirectorySecurityInheritance.All : ActiveDirectorySecurityInheritance.None));
                entry.CommitChanges();
                return true;
            }
        }
    }
}
