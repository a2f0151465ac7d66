/*
 * Finds the security-log events behind a user's lockout or failed logons by querying domain
 * controllers and turning raw event log items into typed event objects. QueryAccountEvents picks
 * the controllers to ask. When ScanAllDCs is set it asks every controller. Otherwise it asks the
 * lockout originating server and the PDC, tries other controllers only if those yield nothing, and
 * then asks any PDC-flagged source controllers not yet queried. Each controller is read through
 * GetAccountEventsFromSingleComputer, which builds a filtered query with GetQuery, maps items by
 * event ID in GetLogonEvents and returns null on failure. The collection methods share one
 * dictionary keyed by controller, so no controller may be added to it twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.ALE.DomainModel.ActiveDirectory;
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Helpers;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API;
using Ellavan.ALE.Services.API.EventLog;
using Ellavan.ALE.Services.API.Queries;

internal sealed class AccountEventExaminer : IAccountEventQuery
{
    #region Fields

    /// <summary>
    /// The hex literals exceed int.MaxValue, so the unchecked cast wraps them to negative ints that
    /// can be compared with the (int)-cast status and error codes of events.
    /// </summary>
    private const int StatusLogonFailure = unchecked((int)0xC000006D);
    private const int StatusWrongPassword = unchecked((int)0xC000006A);
    private const int StatusAccountLockedOut = unchecked((int)0xC0000234);

    private readonly IEventLogProvider _eventLog;
    private readonly IEventFactory _eventFactory;
    private readonly ISettings _settings;
    private readonly IExaminationScopeFactory _scopeFactory;
    private readonly IWorkItemsExecutor _workItemsExecutor;

    #endregion

    #region Ctor

    public AccountEventExaminer(IEventLogProvider eventLog, IEventFactory eventFactory, ISettings settings, IExaminationScopeFactory scopeFactory, IWorkItemsExecutor workItemsExecutor)
    {
        _eventLog = eventLog;
        _eventFactory = eventFactory;
        _settings = settings;
        _scopeFactory = scopeFactory;
        _workItemsExecutor = workItemsExecutor;
    }
    #endregion

    #region IAccountEventQuery

    public IEnumerable<FailedLogonEvent> QueryFailedLogonEvents(IDomain domain, User user, Computer dc, CancellationToken token)
    {
        Logger.Info(ErrorMessages.GetResourceString05().AsFormat(dc.GetLogName()));
        var failedLogonEvents = default(List<FailedLogonEvent>);

        try
        {
            // The query is disposed when this block ends, so ToList below must enumerate the
            // results inside it; deferred LINQ enumerated later would run against a disposed
            // query.
            using (var eventLogQuery = GetFailedLogonEvents(dc, domain.Context.AdminCredentials, user))
            {
                var logonEvents = eventLogQuery.Execute().WithCancellation(token);
                failedLogonEvents = logonEvents
                    .Select(CreateFailedLogon)
                    .CatchException<FailedLogonEvent, UnexpectedBehaviorException>(_ => Logger.Warning(_.Message))
                    .Where(_ => IsFailedLogon(domain, _))
                    .ToList();
            }
        }
        catch (AleException ex)
        {
            // Only AleException is wrapped with a message naming the controller; other exceptions,
            // including cancellation, propagate unchanged. failedLogonEvents is therefore never
            // null when the count is logged below.
            throw Utils.GetExcpetionWithCorrectMessage(ErrorMessages.GetResourceString08().AsFormat(dc.GetLogName()), ex, true);
        }

        Logger.Info(ErrorMessages.GetResourceString22().AsFormat(failedLogonEvents.Count, ErrorMessages.GetResourceString07().MakePluralIfRequired(failedLogonEvents.Count), dc.GetLogName()));

        return failedLogonEvents;

        // Local function so the Select above can capture domain and dc without passing them per
        // item.
        FailedLogonEvent CreateFailedLogon(EventLogItem eventLogItem)
        {
            return _eventFactory.CreateEvent<FailedLogonEvent>((IComputerProvider)domain.Forest, eventLogItem, dc);
        }
    }

    public IReadOnlyDictionary<Computer, IReadOnlyCollection<AccountEvent>> QueryAccountEvents(IDomain domain, User user, CancellationToken token)
    {
        var domainControllerAndEvents = new Dictionary<Computer, IReadOnlyCollection<AccountEvent>>();

        if (_settings.ScanAllDCs)
        {
            Logger.Info(ErrorMessages.GetResourceString02());
            // Each controller appears once in this list, which matters because the dictionary
            // rejects a repeated key.
            var domainControllers = domain.GetDomainControllers().ToList();
            CollectLockoutEventsForDomains(domain, user, domainControllerAndEvents, domainControllers, token);
            return domainControllerAndEvents;
        }

        CollectLockoutEventsForDomain(domain, user, domainControllerAndEvents, token);

        // Picks events reported by a controller flagged as PDC (no role marks the lockout source here), whose
        // reporting controller has not been queried yet. Grouping by that controller queries each
        // one once, and keeps the second pass from adding a key that already exists.
        var noLockoutEvents = domainControllerAndEvents.SelectMany(_ => _.Value).Where(_ => _.SourceEvent.Role.HasFlag(ComputerRole.PDC) && !domainControllerAndEvents.ContainsKey(_.SourceEvent)).GroupBy(_ => _.SourceEvent).ToList();

        if (noLockoutEvents.AnyNotEmpty())
        {
            Logger.Info(ErrorMessages.GetResourceString33());

            // Group keys are distinct, so each controller here is queried once even when several
            // events name it.
            var domainControllers = noLockoutEvents.Select(_ => _.Key);
            CollectLockoutEventsForDomains(domain, user, domainControllerAndEvents, domainControllers, token);
        }
        return domainControllerAndEvents;
    }

    #endregion

    #region Methods

    private void CollectLockoutEventsForDomain(IDomain domain, User user, Dictionary<Computer, IReadOnlyCollection<AccountEvent>> domainControllerAndEvents, CancellationToken token)
    {
        Logger.Info(ErrorMessages.GetResourceString03());
        var computers = new List<Computer>();
        // The originating server is always queried first; the PDC joins only when it is a
        // different computer, which also keeps the same key from being added twice.
        var lockoutOriginatingServer = domain.GetLockoutOriginatingServer(user);
        computers.Add(lockoutOriginatingServer);
        var pdc = domain.GetPDC();
        if (lockoutOriginatingServer != pdc)
        {
            Logger.Debug("PDC is not equal to LockoutOriginatingServer, thereby add PDC to list of computers to query event log");
            computers.Add(pdc);
        }

        CollectLockoutEventsForDomains(domain, user, domainControllerAndEvents, computers, token);

        // A controller that answered with zero events still has an entry, since only null (a
        // failed query) is skipped. So the fallback below runs only when every first-round query
        // failed, for example when both the originating server and the PDC raised AleException.
        if (domainControllerAndEvents.Any())
        {
            return;
        }

        Logger.Debug("Event was not found on LockoutOriginatingServer and PDC, thereby Netwix will try find events on other domain controllers");
        // Controllers are tried one at a time, and the loop stops at the first one that returns a
        // non-empty collection. Null and empty results are both passed over, so at most one entry
        // is added here.
        foreach (var dc in domain.GetDomainControllers().Where(_ => _ != pdc && _ != lockoutOriginatingServer).ToList())
        {
            var accountEvents = GetAccountEventsFromSingleComputer(domain, user, dc, token);
            if (accountEvents == null || !accountEvents.Any()) continue;
            domainControllerAndEvents.Add(dc, accountEvents);
            break;
        }
    }

    private void CollectLockoutEventsForDomains(IDomain domain, User user, Dictionary<Computer, IReadOnlyCollection<AccountEvent>> domainControllerAndEvents, IEnumerable<Computer> computers, CancellationToken token)
    {
        // One work item is built per computer; each returns the computer paired with its events,
        // so results can be keyed even if the executor finishes them out of order.
        var accountEvents = _workItemsExecutor.ExecuteWorkItems(computers.Select(_ => new Func<Tuple<Computer, IReadOnlyCollection<AccountEvent>>>(() => new Tuple<Computer, IReadOnlyCollection<AccountEvent>>(_, GetAccountEventsFromSingleComputer(domain, user, _, token)))), token);
        // A null Item2 marks a failed controller and is left out. Dictionary.Add throws on a
        // computer that is already a key, so callers must pass computers not yet in the
        // dictionary.
        accountEvents.Where(_ => _.Item2 != null).ForEach(_ => domainControllerAndEvents.Add(_.Item1, _.Item2));
    }

    private IReadOnlyCollection<AccountEvent>  GetAccountEventsFromSingleComputer(IDomain domain, User user, Computer computer, CancellationToken token)
    {
        var dcName = computer.GetLogName();
        // The computer scope stays open for the whole query and logging for this controller.
        using (_scopeFactory.CreateComputerScope(computer))
        {
            Logger.Info(ErrorMessages.GetResourceString04().AsFormat(dcName));
            try
            {
                // Checked before any log access so a cancelled run does not start a new remote
                // query; the resulting OperationCanceledException is not caught here.
                token.ThrowIfCancellationRequested();
                
                var accounts = GetLogonEvents(computer, domain, user, token).ToList();
                Logger.Info(ErrorMessages.GetResourceString22().AsFormat(accounts.Count, ErrorMessages.GetResourceString07().MakePluralIfRequired(accounts.Count), dcName));
                return accounts;
            }
            catch (AleException ex)
            {
                Logger.Error(Utils.GetExcpetionWithCorrectMessage(ErrorMessages.GetResourceString10().AsFormat(dcName), ex, true).MakeErrorMessage("Ellavan Auditor will try to collect data from other domain controllers, if found."));
                Logger.Debug(ex.ToString());
                // Null, unlike an empty list, tells callers this controller could not be read.
                return null;
            }
        }
    }

    private IList<AccountEvent> GetLogonEvents(Computer computer, IDomain domain, User user, CancellationToken token)
    {
        var forest = domain.Forest;
        var credentials = forest.Credentials;
        var userSid = user.Sid.Value;
        using (var query = GetQuery(computer, credentials, user))
        {
            // Each item is mapped by ID. Events that fail their check yield null and are removed
            // by the Where below, and UnexpectedBehaviorException, including the one thrown for an
            // unknown ID, goes to Logger.Warning.
            return query.Execute().WithCancellation(token).Select<EventLogItem, AccountEvent>(eventLogItem =>
                {

                    switch (eventLogItem.Id)
                    {
                        case 4740:
                        {
                            var lockoutEvent = _eventFactory.CreateEvent<LockoutEvent>((IComputerProvider)forest, eventLogItem, computer);
                            // Lockout events are matched by SID rather than by the name filter
                            // alone.
                            return lockoutEvent.UserSid == userSid ? lockoutEvent : null;
                        }
                        case 4625:
                        {
                            var failedLogonEvent = _eventFactory.CreateEvent<FailedLogonEvent>((IComputerProvider)forest, eventLogItem, computer);

                            // ID 4625 has no SID check here; it relies on the name filter in
                            // GetQuery plus the domain and status rules in IsFailedLogon.
                            if (IsFailedLogon(domain, failedLogonEvent))
                            {
                                return failedLogonEvent;
                            }
                            break;
                        }
                        case 4771:
                        {
                            var krbAuthEvent = _eventFactory.CreateEvent<KerberosAuthenticationFailedEvent>((IComputerProvider)forest, eventLogItem, computer);

                            // Kept only for this user's SID and one of the two listed Kerberos
                            // failure codes.
                            if (krbAuthEvent.UserSid == userSid && (krbAuthEvent.FailureCode == KerberosErrorCode.ClientCredentialsRevoked || krbAuthEvent.FailureCode == KerberosErrorCode.PreauthenticationFailed))
                            {
                                return krbAuthEvent;
                            }
                            break;
                        }
                        case 4776:
                        {
                            var ntlmValidationMyDCEvent = _eventFactory.CreateEvent<NTLMValidationCredentialsEvent>((IComputerProvider)forest, eventLogItem, computer);

                            // No user check beyond the query's name filter; only the two listed
                            // error codes pass.
                            if ((int)ntlmValidationMyDCEvent.ErrorCode == StatusWrongPassword || (int)ntlmValidationMyDCEvent.ErrorCode == StatusAccountLockedOut)
                            {
                                return ntlmValidationMyDCEvent;
                            }
                            break;
                        }
                        default:
                        {
                            throw new UnexpectedBehaviorException($"Unexpected Event ID ({eventLogItem.Id})");
                        }
                    }
                    return null;
                }).CatchException<AccountEvent, UnexpectedBehaviorException>
                (_ => Logger.Warning(_.Message))
                .Where(_ => _ != null)
                .ToList();
        }
    }

    private IQuery<EventLogItem> GetQuery(Computer computer, Credentials eventLogCredentials, User user)
    {
        var query = _eventLog.Query(computer, eventLogCredentials, LogName.Security);
        var filter = query.Clause;

        // Keeps the four event IDs handled in GetLogonEvents, newer than ExaminingDaysRange days
        // before the moment of the call; with a range of 7, anything created more than seven days
        // earlier is excluded.
        filter = filter.AndSet(_ =>
            {
                _.Or(item => item.Id == 4740)
                    .Or(item => item.Id == 4771)
                    .Or(item => item.Id == 4625)
                    .Or(item => item.Id == 4776);
            })
            .And(item => item.TimeCreated > DateTime.UtcNow.AddDays(-_settings.ExaminingDaysRange));

        // Without a UPN, only the account name can be matched. Otherwise an event matches on
        // either the name or the UPN.
        if (user.UserPrincipalName == null)
        {
            filter = filter.And(item => item.TargetUserName == user.Name);
            return query;
        }
        filter = filter.AndSet(_ => _.Or(___ => ___.TargetUserName == user.Name).Or(___ => ___.TargetUserName == user.UserPrincipalName));

        return query;
    }

    private IQuery<EventLogItem> GetFailedLogonEvents(Computer computer, Credentials eventLogCredentials, User user)
    {
        var query = _eventLog.Query(computer, eventLogCredentials, LogName.Security);
        var filter = query.Clause;
        // Same time window and name rules as GetQuery, narrowed to event ID 4625 only.
        filter = filter
            .And(item => item.Id == 4625)
            .And(item => item.TimeCreated > DateTime.UtcNow.AddDays(-_settings.ExaminingDaysRange));

        if (user.UserPrincipalName == null)
        {
            filter = filter.And(item => item.TargetUserName == user.Name);
            return query;
        }
        filter = filter.AndSet(_ => _.Or(___ => ___.TargetUserName == user.Name).Or(___ => ___.TargetUserName == user.UserPrincipalName));

        return query;

    }

    private static bool IsFailedLogon(IDomain curntDomain, FailedLogonEvent logon)
    {
        // True when the event carries no domain name; such events pass the domain check.
        var isNotEmptyDomain = String.IsNullOrEmpty(logon.UserDomainName);

        // The event's domain must equal the current domain's DNS or NetBIOS name, unless it is
        // empty.
        var shouldIncludeForestUser = logon.UserDomainName.IsEqual(curntDomain.Context.DomainName) || logon.UserDomainName.IsEqual(curntDomain.Context.NetbiosDomainName) || isNotEmptyDomain;

        // A match needs both the status and the sub-status to equal these constants. The second
        // test looks at the status code alone.
        var isAccountRestriction = (int)logon.StatusCode == StatusLogonFailure &&
                                   (int)logon.SubStatusCode == StatusWrongPassword;

        var isPasswordOrUserNameMismatch = (int)logon.StatusCode == StatusAccountLockedOut;

        return shouldIncludeForestUser && (isAccountRestriction || isPasswordOrUserNameMismatch);
    }

    #endregion
}
