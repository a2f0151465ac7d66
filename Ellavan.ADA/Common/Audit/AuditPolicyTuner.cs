using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrivaLio.GPO;

namespace Ellavan.ADA.Common.Audit
{
    /// <summary>
    /// What the change auditing needs of the domain controllers' policy (GptTmpl.inf): account
    /// management and directory service access audited for success, and the data-processing account
    /// holding the "Manage auditing and security log" right (SeSecurityPrivilege).
    /// </summary>
    public class AuditPolicyTuner
    {
        internal const string EventAuditSection = "Event Audit";
        internal const string PrivilegeSection = "Privilege Rights";
        internal const string AccountManagement = "AuditAccountManage";
        internal const string DirectoryServiceAccess = "AuditDSAccess";
        internal const string SecurityPrivilege = "SeSecurityPrivilege";

        /// <summary>Fills the results (cleared first) with one line per controller's policy file.</summary>
        public void CheckAuditPolicySettings(string domainDN, IEnumerable<PolicyDCTemplateFile> templateFiles, string accountName, List<AuditPolicyResult> results)
        {
            results.Clear();
            foreach (PolicyDCTemplateFile file in templateFiles)
            {
                var result = new AuditPolicyResult { DomainController = file.DC_Name, AccountName = accountName, TemplateFile = file };
                try
                {
                    file.ReadFile();
                    result.FindDCPolicyTemplate = file.Exists_File;
                    result.AuditAccountManagementValue = file.GetValue(EventAuditSection, AccountManagement, string.Empty);
                    result.AuditAccountManagement = PolicySettingsMessageMapper.Parse(result.AuditAccountManagementValue) == PolicySettingValues.Success;
                    result.AuditDirectoryServiceAccessValue = file.GetValue(EventAuditSection, DirectoryServiceAccess, string.Empty);
                    result.AuditDirectoryServiceAccess = PolicySettingsMessageMapper.Parse(result.AuditDirectoryServiceAccessValue) == PolicySettingValues.Success;
                    result.ManageAuditingAndSecurityLogValue = file.GetValue(PrivilegeSection, SecurityPrivilege, string.Empty);
                    result.ManageAuditingAndSecurityLog = HoldsAccount(result.ManageAuditingAndSecurityLogValue, accountName);
                }
                catch (Exception ex)
                {
                    result.FlagException = true;
                    result.Error = ex.Message;
                }
                results.Add(result);
            }
        }

        internal static bool HoldsAccount(string holders, string accountName)
        {
            return (holders ?? string.Empty).Split(',').Select(h => h.Trim().TrimStart('*'))
                .Any(h => string.Equals(h, accountName, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>Logon events audited on the domain controllers (their policy's AuditLogonEvents).</summary>
    public class AuditLogonEventsTuner
    {
        private const string LogonEvents = "AuditLogonEvents";

        public List<AuditLogonEventsData> CheckAuditLogonEventsSettings(IEnumerable<PolicyDCTemplateFile> templateFiles)
        {
            var results = new List<AuditLogonEventsData>();
            foreach (PolicyDCTemplateFile file in templateFiles)
            {
                var data = new AuditLogonEventsData { DomainControllerName = file.DC_Name, TemplateFile = file };
                try
                {
                    file.ReadFile();
                    data.AuditLogonEventsSetting = data.AuditLogonEventsSettingOriginalValue =
                        PolicySettingsMessageMapper.Parse(file.GetValue(AuditPolicyTuner.EventAuditSection, LogonEvents, string.Empty));
                }
                catch (Exception ex)
                {
                    data.FlagException = true;
                    data.Error = ex.Message;
                }
                results.Add(data);
            }
            return results;
        }

        /// <summary>Sets logon events to be audited for success and failure in each readable policy file; the errors come back.</summary>
        public bool AutoSetAuditLogonEventSettings(List<AuditLogonEventsData> logonEvents, out ArrayList errors)
        {
            errors = new ArrayList();
            foreach (AuditLogonEventsData data in logonEvents.Where(d => !d.FlagException && d.TemplateFile != null))
            {
                if (data.TemplateFile.SetValue(AuditPolicyTuner.EventAuditSection, LogonEvents, "3"))
                {
                    data.TemplateFile.WriteFile();
                }
                if (!data.TemplateFile.Write_Success)
                {
                    errors.Add(data.DomainControllerName + ": " + data.TemplateFile.Error);
                    continue;
                }
                data.AuditLogonEventsSetting = PolicySettingValues.Success;
            }
            return errors.Count == 0;
        }
    }
}
