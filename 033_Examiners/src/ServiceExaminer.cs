/*
 * Finds services on the target computer that log on as the client, matched by DNS name, NetBIOS
 * name or, when present, user principal name. When at least one service matches, it returns a
 * single OriginReason that lists those services with a severity each, together with the client's
 * failed logons of service type. Otherwise it returns OriginReason.None.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Examiners.Servicing;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Services.API.Examining;
using Ellavan.ALE.Services.API.Queries;

internal sealed class ServiceExaminer : IExaminer
{
    #region Implementation of IExaminer

    public string Title => Resources2.GetTitle();

    public IEnumerable<ComputerRole> SupportedComputerRoles => new[]
    {
        ComputerRole.Workstation,
        ComputerRole.MemberServer
    };

    public IReadOnlyCollection<OriginReason> Examine(IExaminingComputerContext context)
    {
        // Disposed when the method returns; ToList below runs the query before that happens.
        using var windowsServiceQuery = context
            .Manager
            .QueryItems<Service>();

        var dnsClientName = context.ExaminingContext.DnsClientName;
        var netbiosClientName = context.ExaminingContext.NetbiosClientName;
        var userPrincipalName = context.ExaminingContext.Client.UserPrincipalName;

        var serviceQuery = windowsServiceQuery
            .Clause
            .Or(s => s.LogOnUserName.IsEqual(dnsClientName));

        serviceQuery = serviceQuery
            .Or(s => s.LogOnUserName.IsEqual(netbiosClientName));

        // The DNS and NetBIOS clauses are always added; the UPN clause is added only when the
        // client has one.
        if (userPrincipalName != null)
        {
            serviceQuery = serviceQuery
                .Or(s => s.LogOnUserName.IsEqual(userPrincipalName));
        }

        var problematicServices = serviceQuery
            .Execute()
            .Select(SelectPotentialProblem)
            .ToList();

        IReadOnlyCollection<OriginReason> result;

        if (problematicServices.Any())
        {
            // Only failed logons of service type are attached, but the last argument records
            // whether any failed logon exists at all.
            var failedLogonEvents = context
                .GetSelfFailedLogons()
                .Where(ex => ex.LogonType == LogonType.Service)
                .ToList();

            var reason = new OriginReason(
                Title,
                context.TargetComputer,
                problematicServices,
                failedLogonEvents,
                context.FailedLogons.Any());

            result = new[] { reason };
        }
        else
        {
            result = OriginReason.None;
        }

        return result;
    }


    /// <summary>
    /// A Stopped service set to AutoStart is Severe, and any other Stopped service is Mild. A
    /// Running service is Information. Every other state, for example Paused or StartPending, falls
    /// to Mild.
    /// </summary>
    private ProblemSeverity GetSeverity(Service service)
    {
        switch (service.CurrentState)
        {
            case ServiceState.Stopped:
                return service.StartType == StartType.AutoStart
                    ? ProblemSeverity.Severe
                    : ProblemSeverity.Mild;
            case ServiceState.Running:
                return ProblemSeverity.Information;
            default:
                return ProblemSeverity.Mild;
        }
    }

    private PotentialProblem SelectPotentialProblem(Service service) =>
        new PotentialProblem(service.DisplayName, GetSeverity(service));

    #endregion
}
