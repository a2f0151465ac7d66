/*
 * Examines one server or workstation for trouble caused by the client's own actions: failed
 * interactive or unlock logons from a few process-path patterns, and a terminal session of the
 * client whose client address is IPAddress.None. Matching failed logons are sorted newest first
 * and then split by whether their status is STATUS_ACCOUNT_LOCKED_OUT, each group becoming at most
 * one problem. When no matching failed logons exist, only an error is logged, and only if bit
 * value 2 of the logon audit policy is clear. All problems found go into a single OriginReason;
 * with none, OriginReason.None is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ALE.DomainModel.ActiveDirectory;
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Services.API.Examining;
using Ellavan.ALE.Services.API.Queries;
using Ellavan.ALE.Services.API.TerminalServicing;

internal sealed partial class SuspiciousLogonExaminer : IExaminer
{
    public string Title => ResolveLocalized("Examiner.HumanFactor.Description");

    public IEnumerable<ComputerRole> SupportedComputerRoles => new[] { ComputerRole.Server, ComputerRole.Workstation };

    public IReadOnlyCollection<OriginReason> Examine(IExaminingComputerContext context)
    {
        // Newest-first order matters downstream: the First() calls in
        // GeneratePotentialProblemsBasedOn then report the most recent attempt of each group.
        var selfFailedLogons = context.GetSelfFailedLogons()
            .Where(@event => (@event.LogonType == LogonType.Interactive || @event.LogonType == LogonType.Unlock)
                             && (@event.ProcessPath.Match(@"\\Api\.Ps\\Api\.Ps\.exe$")
                                 || @event.ProcessPath.Match(@"maintenance\.exe$")
                                 || @event.ProcessPath.Match("PROCESS_PATH_PATTERN_PLACEHOLDER")))
            .OrderByDescending(@event => @event.EventTime)
            .ToList();

        var problems = new List<PotentialProblem>();

        if (!selfFailedLogons.Any())
        {
            // With no matching events, nothing is added as a problem; a clear bit only produces a
            // logged message naming the computer's log.
            if (((int)context.Manager.AuditPolicy.Logon & 2) != 2)
            {
                Logger.Error(ResolveLocalized("Examiner.Service.Warning.LogonAuditIsNotSet").AsFormat(context.TargetComputer.GetLogName()));
            }
        }
        else
        {
            problems.AddRange(GeneratePotentialProblemsBasedOn(selfFailedLogons));
        }

        // Runs whether or not failed logons were found, so a parallel session alone is enough to
        // produce a reason.
        var session = GetConcurrentRemoteInteractiveLogon(context);
        if (session != null)
        {
            problems.Add(new PotentialProblem(ResolveLocalized("Examiner.HumanFactor.ParallelSession").AsFormat(session.Value.SessionID, session.Value.LoginTime.ToAleFormat()), ProblemSeverity.Warning));
        }

        if (!problems.Any())
        {
            return OriginReason.None;
        }

        // The last argument looks at every failed logon in the context, not only the filtered list
        // passed just before it.
        return new[]
        {
            new OriginReason(Title, context.TargetComputer, problems, selfFailedLogons, context.FailedLogons.Any())
        };
    }

    /// <summary>
    /// Each non-empty group adds one problem carrying its count, pluralized attempt wording and its
    /// first event's time. For example, three events with one locked out yield an Error counting 2
    /// and a Warning counting 1.
    /// </summary>
    private static IEnumerable<PotentialProblem> GeneratePotentialProblemsBasedOn(IReadOnlyCollection<FailedLogonEvent> events)
    {
        var problems = new List<PotentialProblem>();

        var failedLogonsNotLockedOut = events.Where(@event => @event.StatusCode != NtStatusCodes.STATUS_ACCOUNT_LOCKED_OUT).ToList();
        if (failedLogonsNotLockedOut.Any())
        {
            problems.Add(new PotentialProblem(ResolveLocalized("Examiner.HumanFactor.PasswordExpired").AsFormat(failedLogonsNotLockedOut.Count, ResolveLocalized("Examiner.HumanFactor.Attempt").MakePluralIfRequired(failedLogonsNotLockedOut.Count), failedLogonsNotLockedOut.First().EventTime.ToAleFormat()), ProblemSeverity.Error));
        }

        var failedLogonsLockedOut = events.Where(@event => @event.StatusCode == NtStatusCodes.STATUS_ACCOUNT_LOCKED_OUT).ToList();
        if (failedLogonsLockedOut.Any())
        {
            problems.Add(new PotentialProblem(ResolveLocalized("Examiner.HumanFactor.AccountExpired").AsFormat(failedLogonsLockedOut.Count, ResolveLocalized("Examiner.HumanFactor.Attempt").MakePluralIfRequired(failedLogonsLockedOut.Count), failedLogonsLockedOut.First().EventTime.ToAleFormat()), ProblemSeverity.Warning));
        }
        return problems;
    }

    /// <summary>
    /// Returns the first terminal session found for the client, or null when none qualifies.
    /// </summary>
    private TerminalSession? GetConcurrentRemoteInteractiveLogon(IExaminingComputerContext context)
    {
        var clientName = context.ExaminingContext.Client.Name;
        var domainName = context.ExaminingContext.Domain.GetDnsName();
        var domainNetbiosName = context.ExaminingContext.Domain.GetNetbiosName();

        using (var query = context.Manager.QueryItems<TerminalSession>())
        {
            User client = context.ExaminingContext.Client;

            // Matches the user name under either the DNS or the NetBIOS domain name, since a
            // session may record either form.
            var clause = query.Clause.OrSet(c => c.And(session => session.DomainName.IsEqual(domainName)).And(session => session.UserName.IsEqual(clientName)))
                .OrSet(c => c.And(session => session.DomainName.IsEqual(domainNetbiosName)).And(session => session.UserName.IsEqual(clientName)));

            // The UPN alternative is added only when the client has one, so such clients match by
            // domain and name alone.
            if (client.UserPrincipalName != null)
            {
                clause = clause.Or(session => session.UserName.Match(client.UserPrincipalName));
            }

            // ToList materializes results before the using block disposes the query.
            var sessions = clause.Execute().Where(session => session.ClientIPAddress == System.Net.IPAddress.None).ToList();

            // The cast gives the conditional a nullable type so null can be returned.
            return sessions.Any() ? (TerminalSession?)sessions.First() : null;
        }
    }
}
