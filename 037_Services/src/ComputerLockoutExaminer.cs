/*
 * Examines one target computer for the causes of an account lockout by asking that computer's
 * remote component provider for an examining result, then turning the returned computer and phone
 * issues into lockout reasons. CollectReasons builds the request from the settings, the domain and
 * client names and the server events, and runs it inside a scope for the target computer. It then
 * maps each remote configuration back to a domain Computer through the forest's computer provider.
 * Access and service failures end the examination early with either OriginReason.None or a single
 * failure reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ALE.DomainModel.ActiveDirectory;
using Ellavan.ALE.DomainModel.Examining;
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Network.Configurations;
using Ellavan.ALE.Infrastructure.API;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API.Network;
using Ellavan.ALE.Services.Examining;
using Ellavan.ALE.Services.Examining.Remoting;
using Ellavan.ALE.Services.Network;
using Ellavan.ALE.Services.Network.Configurations;

internal sealed class ComputerLockoutExaminer : ExaminerBase
{
    private readonly ExaminingContext context;
    private readonly ISettings settings;

    public ComputerLockoutExaminer(ExaminingContext context, Computer computer, IComputerManagerCreator computerManagerCreator, IEnumerable<AccountEvent> serverEvents, INetworkManager networkManager, IExaminationScopeFactory scopeFactory, ISettings settings)
        : base(context, computer, computerManagerCreator, serverEvents, networkManager, scopeFactory)
    {
        this.context = context;
        this.settings = settings;
    }

    /// <summary>
    /// Reports one server event whatever the number of events passed to the constructor.
    /// </summary>
    public override int CountServerEvents()
    {
        return 1;
    }

    protected override IReadOnlyCollection<LockoutReasonBase> CollectReasons(Action invokeAfterCallback)
    {
        ComputerExaminingResultComponent examiningResult;
        var input = new InputComputerExamining
        {
            ExaminingDaysRange = settings.ExaminingDaysRange,
            FastExamine = settings.FastExamine,
            DomainName = context.Domain.Context.DomainName,
            NetbiosDomainName = context.Domain.Context.NetbiosDomainName,
            SamAccountName = context.Client.Name,
            UpnUserName = context.Client.UserPrincipalName,
            Role = TargetComputer.Role,
            ServerEvents = ServerEvents.Select(e => e.EventItem).ToArray()
        };
        using (Options.CreateComputerScope(TargetComputer))
        {
            try
            {
                // Single requires exactly one result component; none or several throws
                // InvalidOperationException, which neither catch below handles.
                examiningResult = LazyComputerManager.Value.ComponentProvider.GetComponents<ComputerExaminingResultComponent, InputComputerExamining>(-1, input).Single();
            }
            catch (AccessIsDeniedException e)
            {
                string message = e.Message + ". " + AccessIsDeniedException.CommonMessage;
                Logger.Error(message);
                Logger.Debug(e.ToString());
                // Denied access is logged but not turned into a failure reason; the examination
                // yields OriginReason.None and the after-callback is not invoked.
                return OriginReason.None;
            }
            catch (ServiceException e)
            {
                // A wrapped ServiceException takes precedence over the outer one when passed to
                // HandleConnectionFailure; when that handler returns true the result is
                // OriginReason.None, otherwise one FailedExaminationReason carrying the server
                // events.
                var innerException = e.InnerException as ServiceException;
                if (innerException != null ? HandleConnectionFailure(TargetComputer, innerException) : HandleConnectionFailure(TargetComputer, e))
                    return OriginReason.None;
                return new[] { new FailedExaminationReason(ErrorMessages.GetResourceString44(), TargetComputer, ServerEvents) };
            }

            // Errors reported by the remote side are only logged; the issues below are still
            // converted.
            foreach (string error in examiningResult.Errors)
                Logger.Error(error);

            // Each origin reason of each issue becomes one OriginReason tied to the computer
            // resolved from that issue's configuration, so two computer issues with three and one
            // reasons plus a phone issue with two give six reasons.
            var result = examiningResult.ComputerIssues
                .Select(computerIssue => new Pair2<Computer, OriginReasonComponent[]>(
                    ConvertConfigToComputer(computerIssue.Configuration), computerIssue.OriginReasons))
                .SelectMany(
                    c => c.Second().Select(issue => new OriginReason(issue.Name, c.First(),
                        ConvertToBusiness(issue.Issues), issue.Severity)))
                .ToList();
            result.AddRange(examiningResult.PhoneIssues
                .Select(phoneIssue => new Pair2<Computer, OriginReasonComponent[]>(
                    ConvertConfigToComputer(phoneIssue.Configuration), phoneIssue.OriginReasons))
                .SelectMany(
                    c => c.Second().Select(issue => new OriginReason(issue.Name, c.First(),
                        ConvertToBusiness(issue.Issues), issue.Severity))));
            // Reached only after a successful conversion; the early returns above skip it.
            invokeAfterCallback();
            return result;
        }
    }

    /// <summary>
    /// Resolves a remote configuration to a domain Computer: a phone by its first address and
    /// device data, an IP host name by address alone when no platform is set or by an IIS log
    /// record otherwise, and any other host name by name. The Server bit of the configuration's
    /// Role is flipped in place first.
    /// </summary>
    private Computer ConvertConfigToComputer(CommonConfiguration computerConfiguration)
    {
        computerConfiguration.Role ^= ComputerRole.Server;
        var phoneConfiguration = computerConfiguration as PhoneConfiguration;
        if (phoneConfiguration != null)
        {
            return ((IComputerProvider) context.Domain.Forest)
                .GetComputerByIISLogRecord(new IISLogRecord(phoneConfiguration.Platform, phoneConfiguration.DeviceId, phoneConfiguration.DeviceType, phoneConfiguration.OSVersion, phoneConfiguration.Addresses.First(), context.Client));
        }
        System.Net.IPAddress ipAddress;
        if (System.Net.IPAddress.TryParse(computerConfiguration.HostName, out ipAddress))
        {
            if (computerConfiguration.Platform == default(PlatformName))
                return ((IComputerProvider) context.Domain.Forest).GetComputerByIP(ipAddress);
            return ((IComputerProvider) context.Domain.Forest)
                .GetComputerByIISLogRecord(new IISLogRecord(computerConfiguration.Platform, string.Empty, string.Empty, computerConfiguration.OSVersion, ipAddress, context.Client));
        }

        return ((IComputerProvider) context.Domain.Forest)
            .GetComputerByName(computerConfiguration.HostName);
    }

    /// <summary>
    /// Maps each remote problem to a domain PotentialProblem with the same text and severity; the
    /// mapping is lazy and runs when the sequence is read.
    /// </summary>
    private IEnumerable<Ellavan.ALE.DomainModel.Examining.Reasons.PotentialProblem> ConvertToBusiness(PotentialProblemComponent[] issues)
    {
        return issues.Select(i => new Ellavan.ALE.DomainModel.Examining.Reasons.PotentialProblem(i.Text, i.Severity));
    }
}
