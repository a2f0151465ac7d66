/*
 * Builds a text report of domain controller audit settings. GetTitle fills a format template with
 * the label provider's display name and description, the details from BuildDetails, and a final
 * note. GetRows left-joins the policy results to the logon-event data by controller name, so every
 * policy result yields at least one row, with null logon data when nothing matches. BuildDetails
 * walks those rows, writes a section only for controllers that raised an exception or have at
 * least one finding, and puts a header in front when any text was produced.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Audit;
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class AuditReport : IDisplayNameProvider
{
    /// <summary>
    /// Built in the constructor as a DomainControllerReport from the company name, controller list,
    /// error list and address; GetTitle reads its display name and description.
    /// </summary>
    private ILabelProvider labelProvider;

    // {0} display name, {1} details, {2} description, {3} newline, {4} final note (see GetTitle).
    private readonly string bemplateInfo = "{0}{3}{1}{3}{2}{3}{4}";

    /// <summary>
    /// Each entry becomes at least one report row, matched on its DomainController value.
    /// </summary>
    private List<AuditPolicyResult> dataPolicySetting = new List<AuditPolicyResult>();

    /// <summary>
    /// Matched to policy results by DomainControllerName; a controller may have no entry here, and
    /// then its row carries null logon data.
    /// </summary>
    private List<AuditLogonEventsData> dataLocalSetting = new List<AuditLogonEventsData>();

    public AuditReport(string companyName, List<AuditPolicyResult> DataPolicySetting, List<AuditLogonEventsData> DataLocalSetting, List<DomainControllerAuditData> listDC, List<EllaVanError> errorlist, string address)
    {
        dataPolicySetting = DataPolicySetting;
        dataLocalSetting = DataLocalSetting;
        labelProvider = new DomainControllerReport(companyName, listDC, errorlist, address);
    }

    private string BuildDetails()
    {
        bool ___infoFlag;
        string ___tmp;
        // GetRows returns a deferred query, so the join runs here when the foreach enumerates it,
        // and again on every call.
        var ___items = GetRows();
        var ___res = string.Empty;
        foreach(var ____item in ___items)
        {
            // Reset for every row so that one controller's findings cannot cause another
            // controller's section to be kept.
            ___infoFlag = false;
            ___tmp = string.Empty;

            // For a normal result the section is built in ___tmp and added to the output only if
            // at least one check below sets ___infoFlag.
            if (!____item.GetPolicyResult().FlagException)
            {
                // The controller heading is written before any check, and it is thrown away along
                // with ___tmp when no finding follows.
                ___tmp = "<p>Domain Controller – " + ____item.GetPolicyResult().DomainController + "</br>";
                if (!____item.GetPolicyResult().AuditAccountManagement)
                {
                    ___infoFlag = true;
                    ___tmp += PrefixedKeyBuilder.BuildKey(string.Format(LocalizedStrings.GetMessage02(), ____item.GetPolicyResult().AuditAccountManagementValue) + Environment.NewLine);
                }

                if (!____item.GetPolicyResult().AuditDirectoryServiceAccess)
                {
                    ___infoFlag = true;
                    ___tmp += PrefixedKeyBuilder.BuildKey(string.Format(LocalizedStrings.GetMessage05(), ____item.GetPolicyResult().AuditDirectoryServiceAccessValue) + Environment.NewLine);
                }

                if (!____item.GetPolicyResult().ManageAuditingAndSecurityLog)
                {
                    ___infoFlag = true;
                    ___tmp += PrefixedKeyBuilder.BuildKey(string.Format(LocalizedStrings.GetMessage14(), ____item.GetPolicyResult().AccountName) + Environment.NewLine);
                }

                // Logon data is null for controllers that had no match in the join. Any setting
                // other than No or NotDefined counts as a finding.
                if (____item.GetLogonEvents() != null && ____item.GetLogonEvents().AuditLogonEventsSetting != PolicySettingValues.No && ____item.GetLogonEvents().AuditLogonEventsSetting != PolicySettingValues.NotDefined)
                {
                   ___infoFlag = true;
                   ___tmp += PrefixedKeyBuilder.BuildKey(string.Format(LocalizedStrings.GetMessage06(), PolicySettingsMessageMapper.GetDisplayString(____item.GetLogonEvents().AuditLogonEventsSetting)) + Environment.NewLine);
                }
                
                // A non-empty error text is appended and on its own is enough to keep the section.
                if (!string.IsNullOrEmpty(____item.GetPolicyResult().Error))
                {
                    ___infoFlag = true;
                    ___tmp = ___tmp + ____item.GetPolicyResult().Error + "</br>";
                }
                
                ___tmp += Environment.NewLine;
                if (___infoFlag)
                {
                    ___res += ___tmp;
                }
            }
            else
            {
                // An exception result always writes the controller label, its name and its error,
                // whatever the individual audit flags say.
                ___infoFlag = true;
                ___res = ___res + LocalizedStrings.GetDomainControllerLabel() + ____item.GetPolicyResult().DomainController + Environment.NewLine;
                ___res = ___res + ____item.GetPolicyResult().Error + "</br>";
                ___res += "</br>";
            }
        }

        // The header is added only when at least one section was written; otherwise an empty
        // string goes into GetTitle's details slot.
        if (!string.IsNullOrEmpty(___res))
        {
            ___res = LocalizedStrings.GetReportHeader() + Environment.NewLine + ___res;
        }

        return ___res;
    }

    private IEnumerable<AuditRow> GetRows()
    {
        // GroupJoin followed by SelectMany over DefaultIfEmpty forms a left outer join. For
        // example, with policy results for A and B and logon data only for A, the rows are (A, A's
        // data) and (B, null). If two logon entries match A, then A gets two rows and its section
        // appears twice.
        var ___items = dataPolicySetting
            .GroupJoin(dataLocalSetting, ____k => ____k.DomainController, ____l => ____l.DomainControllerName,
                (____k, joinResult) => new { ____k, joinResult })
            .SelectMany(____j => ____j.joinResult.DefaultIfEmpty(), (____j, ____o) =>
            {
                var ____row = new AuditRow();
                ____row.SetLogonEvents(____o);
                ____row.SetPolicyResult(____j.____k);
                ____row.SetDomainController(____j.____k.DomainController);
                return ____row;
            });

        return ___items;
    }
    
    public string GetTitle()
    {
        // The template produces name, newline, details, newline, description, newline, note; when
        // the details are empty, two newlines end up next to each other.
        var result =
            string.Format(bemplateInfo, labelProvider.GetDisplayName(), BuildDetails(), labelProvider.GetDescription(), Environment.NewLine, LocalizedStrings.GetFinalNote());
        return result;
    }

    /// <summary>
    /// Holds one joined row. The stored domain controller name repeats the policy result's value,
    /// and BuildDetails reads the name through the policy result.
    /// </summary>
    private sealed class AuditRow
    {
        private AuditPolicyResult policyResult;

        private AuditLogonEventsData logonEvents;

        private string domainController;

        public AuditPolicyResult GetPolicyResult()
        {
            return policyResult;
        }
        
        public void SetPolicyResult(AuditPolicyResult aValue)
        {
            policyResult = aValue;
        }

        public AuditLogonEventsData GetLogonEvents()
        {
            return logonEvents;
        }

        public void SetLogonEvents(AuditLogonEventsData aValue)
        {
            logonEvents = aValue;
        }
        public string GetDomainController()
        {
            return domainController;
        }
        public void SetDomainController(string aValue)
        {
            domainController = aValue;
        }
    }
}
