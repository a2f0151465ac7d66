/*
 * Finds remote desktop sessions on a server or gateway that belong to the examined user and builds
 * one origin reason per client machine. Sessions are grouped by client name, or by client IP
 * address when no name is set. Each reason lists the group's sessions as details and attaches
 * suspect RDP failed logons from that client computer.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.ALE.DomainModel.ActiveDirectory;
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Services.API.Examining;
using Ellavan.ALE.Services.API.Queries;
using Ellavan.ALE.Services.API.TerminalServicing;

internal sealed class TerminalSessionExaminer : IExaminer
{
    public string Title => Resources2.GetTitle();

    public IEnumerable<ComputerRole> SupportedComputerRoles => 
        new[] { ComputerRole.TsRemoteDesktopServer, ComputerRole.TsRemoteDesktopGateway };

    public IReadOnlyCollection<OriginReason> Examine(IExaminingComputerContext context)
    {
        // The query is disposed when this block ends, so results are copied with ToList before
        // grouping and building.
        using (var query = context.Manager.QueryItems<TerminalSession>())
        {
            var clientName = context.ExaminingContext.Client.Name;
            var domainName = context.ExaminingContext.Domain.GetDnsName();
            var netBiosDomainName = context.ExaminingContext.Domain.GetNetbiosName();

            ComposeCriteria<TerminalSession> clause;
            // A session matches only if its user name equals the client name and its domain equals
            // either the DNS or the NetBIOS form of the domain.
            clause = query.Clause
                .And(session => session.UserName.IsEqual(clientName))
                .AndSet(domainClause => domainClause
                    .Or(session => session.DomainName.IsEqual(domainName))
                    .Or(session => session.DomainName.IsEqual(netBiosDomainName)));

            var list = clause.And(session => session.ClientName != string.Empty).Execute().ToList();
            var groups = list
                .GroupBy(
                    session => string.IsNullOrEmpty(session.ClientName) ? session.ClientIPAddress.ToString() : session.ClientName)
                .ToList();

            // An empty result gives OriginReason.None; otherwise there is one reason per group.
            return groups.Count == 0
                ? OriginReason.None
                : GetReasonBuilder(context, groups);
        }
    }

    //c999. Get failed logons where ProcessPath = 141-103 or RDPSAS.exe
    private static List<FailedLogonEvent> GetSuspectFailLogons(IExaminingComputerContext context)
    {
        // Keeps only RemoteInteractive failures whose process path ends in rdpsas.exe or \141-103.
        return context.FailedLogons
            .Where(@event => @event.LogonType == LogonType.RemoteInteractive && @event.ProcessPath.Match(@"(rdpsas.exe)$|\\141-103$")).ToList();
    }

    private IReadOnlyCollection<OriginReason> GetReasonBuilder(
        IExaminingComputerContext context,
        IEnumerable<IGrouping<string, TerminalSession>> groups)
    {
        var propFailLogons = GetSuspectFailLogons(context);

        var result = new List<OriginReason>();
        foreach (var group in groups)
        {
            //prepare std info
            var firstInGroup = group.First();
            // The computer is looked up by the first session's client name, which all sessions in
            // a name-keyed group share.
            var computer = ((IComputerProvider)context.ExaminingContext.Domain.Forest)
                .GetComputerByName(firstInGroup.ClientName);

            //details
            var details = new List<PotentialProblem>();
            foreach (var session in @group)
            {
                var detail = new PotentialProblem(
                    Resources2.GetLogonMessage().AsFormat(session.SessionID,
                        context.TargetComputer.GetLogName(), session.LoginTime.ToAleFormat()),
                    ProblemSeverity.Information);

                details.Add(detail);
            }

            //external
            var external = propFailLogons.Where(@event => @event.SourceEvent.Equals(computer));
            var originReason = new OriginReason(this.Title, computer, details, external,
                context.FailedLogons.Any());
            result.Add(originReason);
        }

        return result;
    }
}
