/*
 * Base class for examining one target computer. It holds the target, that computer's account
 * events and a computer manager that is only created when first needed. Subclasses do the counting
 * and collect the lockout reasons. The constructor checks that the events are not empty and that
 * every one comes from the target. GetLockoutReasons turns away non-Windows computers before it
 * calls CollectReasons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.ALE.DomainModel.Examining;
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Network.Configurations;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API.Network;
using Ellavan.ALE.Services.Network;
using Ellavan.ALE.Services.Network.Configurations;

internal abstract class ExaminerBase : IComputerExamination, IDisposable
{
    protected readonly IExaminationScopeFactory Options;
    protected readonly Lazy<IComputerManager> LazyComputerManager;

    private readonly IComputerManagerCreator _computerManagerCreator;

    private readonly INetworkManager _flatNetworkManager;

    private readonly Computer _targetComputer;

    private readonly IReadOnlyList<AccountEvent> _targetComputerEvents;

    protected ExaminerBase(ExaminingContext context, Computer targetComputer, IComputerManagerCreator computerManagerCreator, IEnumerable<AccountEvent> targetComputerEvents, INetworkManager flatNetworkManager, IExaminationScopeFactory options)
    {
        // The events are turned into a list here, so they are enumerated once, and ServerEvents
        // then reads this list during the checks below.
        _targetComputerEvents = targetComputerEvents.ToList();

        if (!ServerEvents.Any())
            throw new ArgumentException("Invalid event collection");

        if (ServerEvents.Any(x => !x.SourceEvent.Equals(targetComputer)))
            throw new ArgumentException("All events should cause by target computer " + targetComputer.GetLogName());

        _targetComputer = targetComputer;
        _computerManagerCreator = computerManagerCreator;
        // ExecutionAndPublication makes sure Create runs at most once even when several threads
        // ask for the manager, and TargetComputer is read when that first request comes.
        LazyComputerManager = new Lazy<IComputerManager>(() => _computerManagerCreator.Create(context, TargetComputer), LazyThreadSafetyMode.ExecutionAndPublication);
        _flatNetworkManager = flatNetworkManager;
        Options = options;
    }

    public Computer TargetComputer
    {
        get { return _targetComputer; }
    }

    public IReadOnlyList<AccountEvent> ServerEvents
    {
        get { return _targetComputerEvents; }
    }

    public void Dispose()
    {
        // Checking IsValueCreated avoids creating a manager only to release it again.
        if (LazyComputerManager.IsValueCreated)
            _computerManagerCreator.Release(LazyComputerManager.Value);
    }

    public IReadOnlyCollection<LockoutReasonBase> GetLockoutReasons(Action changeSystemDateMethod)
    {
        if (TargetComputer.IsNonWindows())
            throw new InvalidOperationException("Computer type can be a Windows or Link only");

        return CollectReasons(changeSystemDateMethod);
    }

    /// <summary>
    /// Returns true and logs the error when the computer can be reached, and returns false with a
    /// warning when only the general network check succeeds. When both checks fail, it throws.
    /// </summary>
    protected bool HandleConnectionFailure(Computer computer, ServiceException exception)
    {
        if (_flatNetworkManager.CheckConnection(computer))
        {
            Logger.Error(exception);
            return true;
        }

        if (_flatNetworkManager.CheckConnection())
        {
            Logger.Warning(ErrorMessages.GetResourceString44());
            return false;
        }

        throw new ServiceException(ErrorMessages.GetResourceString26());
    }

    public abstract int CountServerEvents();

    protected abstract IReadOnlyCollection<LockoutReasonBase> CollectReasons(Action changeSystemDateMethod);
}
