using System;
using System.Collections.Concurrent;
using System.Linq;
using Ellavan.ALE.DomainModel.Examining;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Helpers;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API;
using Ellavan.ALE.Services.API.Network;
using Ellavan.ALE.Services.API.Queries;
using Ellavan.ALE.Services.API.Queries.Common;
using Ellavan.ALE.Services.API.Remoting;
using Ellavan.ALE.Services.API.TerminalServicing;

/// <summary>
/// One computer as the examiners see it: its audit policy, time zone, system drive and the client's
/// session, the items its readers give and the components read in process or by the Executor there.
/// Each fact is read once, on first use; the items of a type are read once for all queries.
/// </summary>
internal sealed class ComputerManager : IComputerManager, IDisposable
{
    private readonly ExaminingContext _context;
    private readonly Computer _computer;
    private readonly IItemsReaderFactory _readerFactory;
    private readonly IComponentProviderCreator _componentProviderCreator;
    private readonly IUserManager _userManager;
    private readonly Lazy<string> _osDrive;
    private readonly Lazy<TimeZoneInfo> _timeZone;
    private readonly Lazy<IComponentProvider> _componentProvider;
    private readonly Lazy<IAuditPolicy> _auditPolicy;
    private readonly ConcurrentDictionary<Type, object> _readers = new ConcurrentDictionary<Type, object>();

    public ComputerManager(ExaminingContext context, Computer computer, IItemsReaderFactory readerFactory,
        IComponentProviderCreator componentProviderCreator, IDomainInfoProvider domainInfoProvider, IUserManager userManager)
    {
        _context = context;
        _computer = computer;
        _readerFactory = readerFactory;
        _componentProviderCreator = componentProviderCreator;
        _userManager = userManager;
        // GetDomainName gives the root of the system drive.
        _osDrive = new Lazy<string>(() => domainInfoProvider.GetDomainName(computer.HostName, context.Credentials));
        _timeZone = new Lazy<TimeZoneInfo>(() => domainInfoProvider.GetTimeZone(computer.HostName, context.Credentials));
        _componentProvider = new Lazy<IComponentProvider>(() => Utils.CreateUsingCastleFactory(() => componentProviderCreator.Create(context, computer, OSDrive)));
        _auditPolicy = new Lazy<IAuditPolicy>(() => ComponentProvider.GetComponents<AuditPolicy>(Constants.NoUserSessionId).Single());
    }

    public IAuditPolicy AuditPolicy => _auditPolicy.Value;

    public TimeZoneInfo TimeZone => _timeZone.Value;

    public string OSDrive => _osDrive.Value;

    /// <summary>
    /// The client's active session on the computer; without one the read fails.
    /// </summary>
    public int UserSessionId
    {
        get
        {
            var clientName = _context.Client.Name;
            using (var query = QueryItems<TerminalSession>())
            {
                var sessions = query.Clause.And(session => session.UserName.IsEqual(clientName)).Execute()
                    .Where(session => session.State == ConnectionState.Active)
                    .ToList();
                if (!sessions.Any())
                    throw new ServiceException("No active session of " + clientName + " on " + _computer.GetLogName());
                return (int)sessions.First().SessionID;
            }
        }
    }

    public IComponentProvider ComponentProvider => _componentProvider.Value;

    public IQuery<TItem> QueryItems<TItem>()
    {
        var reader = (IItemsReader<TItem>)_readers.GetOrAdd(typeof(TItem),
            _ => new LazyItemsReader<TItem>(_readerFactory, _computer, _context, this, _userManager));
        return new ItemsQuery<TItem>(reader);
    }

    public void Dispose()
    {
        if (_componentProvider.IsValueCreated)
            _componentProviderCreator.Release(_componentProvider.Value);
    }
}
