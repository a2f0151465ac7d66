/*
 * Gathers failed logons for one computer, skipping those whose process path begins with
 * explorer.exe under the OS drive's Windows folder. It adds service-type failed logons from the
 * server events, and removes duplicates keyed by process path. If nothing is found, it may log an
 * audit-policy message.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Helpers;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Services.API.Examining;

internal sealed class FailedLogonExaminer : IExaminer
{
    public string Title => Res.IssuesProcesses_FailedLogons_Name;

    public IEnumerable<ComputerRole> SupportedComputerRoles => new[] { ComputerRole.ServerOS, ComputerRole.Controller };

    public IReadOnlyCollection<OriginReason> Examine(IExaminingComputerContext context)
    {
        // Paths starting with this prefix are excluded, ignoring case.
        var strExpl = Path.Combine(context.Manager.OSDrive, @"Windows\explorer.exe");
        // Self logons come first in the sequence, so when both sources share a path, Distinct
        // keeps the self logon.
        var suspessLogons = context.
                          GetSelfFailedLogons().
                            Where(e => !e.ProcessPath.StartsWith(strExpl, System.StringComparison.OrdinalIgnoreCase)).
            Concat(context.ServerEvents.OfType<FailedLogonEvent>().
                            Where(e => e.LogonType == LogonType.Service)).
            Distinct(new RelatedComparer<FailedLogonEvent, string>(_ => _.ProcessPath)).
            ToList();
        if (!suspessLogons.Any())
        {
            // Logs only when the Failure flag is absent from the logon audit setting, and returns
            // None either way.
            if ((context.Manager.AuditPolicy.Logon & AuditEventOption.Failure) != AuditEventOption.Failure)
                Logger.Error(Res.AuditPolicyAdvisor_EnableLogon_Message.AsFormat(context.TargetComputer.GetLogName()));
            return OriginReason.None;
        }

        // Produces one reason, with a medium-severity problem for each remaining event's path and
        // the events themselves attached.
        return new[]
        {
            new OriginReason(
                Title,
                context.TargetComputer,
                suspessLogons.Select(e => new PotentialProblem(e.ProcessPath, ProblemSeverity.Medium)),
                suspessLogons)
        };
    }
}
