/*
 * Turns the account events gathered for the context's domain and client into per-computer
 * examinations. Build queries the events once, keyed by computer, and GetAllContexts makes one
 * examination per computer that is the source of its own events, plus one per workstation that is
 * the source of any event. Each creation method picks a ComputerLockoutExaminer when the computer
 * is not local and remote mode is set; otherwise it builds an ExaminingComputerContext that shares
 * the injected examiners, managers and executor.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.ALE.DomainModel.Examining;
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API.Examining;
using Ellavan.ALE.Services.API.Network;
using Ellavan.ALE.Services.Network;

namespace Ellavan.ALE.Services.Examining
{
	internal class ComputerExaminerBuilder : IExaminingBuilder
	{
		private readonly ExaminingContext _context;
		private readonly IAccountEventQuery _eventsCollector;
		private readonly INetworkManager _networkManager;
		private readonly IComputerManagerCreator _computerManagerCreator;
		private readonly IExaminationScopeFactory _logManager;
		private readonly IWorkItemsExecutor _workItemsExecutor;

		private readonly ISettings _settings;
		private readonly IList<IExaminer> _examiners;

		public ComputerExaminerBuilder(ExaminingContext context,
			IAccountEventQuery eventsCollector,
			INetworkManager networkManager,
			IComputerManagerCreator computerManagerCreator,
			IExaminationScopeFactory logManager,
			IWorkItemsExecutor workItemsExecutor,
			IEnumerable<IExaminer> examiners,
			ISettings settings
			)
		{
			// The examiner sequence is read into a list once, so every examination gets the same
			// list and the incoming sequence is not enumerated again.
			_examiners = examiners.ToList();
			_context = context;
			_eventsCollector = eventsCollector;
			_networkManager = networkManager;
			_computerManagerCreator = computerManagerCreator;
			_logManager = logManager;
			_workItemsExecutor = workItemsExecutor;
			_settings = settings;
		}
            
        public IEnumerable<IComputerExamination> Build()
        {
            var serversEvents = CollectLockoutServersEvents();

            // Keys whose event collections are all empty still count as having no events.
            if (!serversEvents.SelectMany(e => e.Value).Any())
            {
                Logger.Warning(ErrorMessages.GetResourceString27());
                return new List<IComputerExamination>();
            }
            return GetAllContexts(serversEvents);
        }

		private IReadOnlyDictionary<Computer, IReadOnlyCollection<AccountEvent>> CollectLockoutServersEvents()
		{
			var accountEventItem = _eventsCollector.QueryAccountEvents(_context.Domain, _context.Client,
				_context.CancellationToken);
			// ToDictionary throws if the query returns the same computer twice.
			return accountEventItem.ToDictionary(e => e.Key, e => e.Value);
		}

		private IEnumerable<IComputerExamination> GetAllContexts(IReadOnlyDictionary<Computer, IReadOnlyCollection<AccountEvent>> serversEvents)
		{
			var dc = serversEvents.Select(r => new {r.Key, r.Value}).ToList();
			// Only events whose SourceEvent is the computer itself count. The ID 4625 failed-logon
			// events are cast to FailedLogonEvent, and the cast throws if one is another type.
			// Computers with both lists empty get no examination.
			var collection = dc.Select(r => new
				{
					machine = r.Key,
					workstationEvents = r.Value.Where(e => e.Id != 4625).Where(e => e.SourceEvent.Equals(r.Key)).ToList(),
					serverFailedEvents = r.Value.Where(e => e.Id == 4625).Where(e => e.SourceEvent.Equals(r.Key)).Cast<FailedLogonEvent>().ToList()
				})
				.Where(r => r.workstationEvents.Any() || r.serverFailedEvents.Any())
				.Select(r => CreateServerExaminer(r.machine, r.serverFailedEvents, r.workstationEvents))
				.ToList();

			// Events from all computers whose source has the Workstation flag are grouped by that
			// source. For example, events from W1 reported by DC1 and DC2 form one W1 group
			// holding both.
			var groups = dc.Select(r => new {r.Key, Events = r.Value.Where(e => (e.SourceEvent.Role & ComputerRole.Workstation) == ComputerRole.Workstation).ToList()}).ToList()
				.SelectMany(r => r.Events).GroupBy(e => e.SourceEvent)
				.ToList();

			if (!groups.Any())
			{
				return collection;
			}

			Logger.Info(ErrorMessages.GetResourceString23());
			// Workstation examinations come first, and they are created lazily as the result is
			// enumerated.
			return GetWorkstationExaminers(groups).Concat(collection);
		}

		private IEnumerable<IComputerExamination> GetWorkstationExaminers(IEnumerable<IGrouping<Computer, AccountEvent>> workstations)
		{
			return workstations.WithCancellation(_context.CancellationToken).Select(w => CreateWorkstationExaminer(w.Key, w));
		}
            
		/// <summary>
		/// The first list is returned by the failed-logon factory, and both lists together form the
		/// event set. The remote path receives only the second list.
		/// </summary>
		private IComputerExamination CreateServerExaminer(Computer server, IEnumerable<FailedLogonEvent> workstationEvents, IEnumerable<AccountEvent> serverEvents)
        {
			if (!server.IsLocal() && _settings.IsRemotely)
			{
				return GetRemoteComputerExaminer(server, serverEvents);
			}

			return new ExaminingComputerContext(_context, server, _computerManagerCreator, () => workstationEvents.ToList(),
                serverEvents.Concat(workstationEvents), _examiners, _networkManager, _logManager, _workItemsExecutor);
        }

        private IComputerExamination CreateWorkstationExaminer(Computer workstation, IEnumerable<AccountEvent> serverEvents)
        {
			if (!workstation.IsLocal() && _settings.IsRemotely)
			{
				return GetRemoteComputerExaminer(workstation, serverEvents);
			}

			// A local workstation's failed logons are queried only when the factory is called, not
			// here.
			return new ExaminingComputerContext(_context, workstation, _computerManagerCreator, () => _eventsCollector.QueryFailedLogonEvents(_context.Domain, _context.Client, workstation, _context.CancellationToken).ToList(), serverEvents, _examiners, _networkManager, _logManager, _workItemsExecutor);
        }

        private IComputerExamination GetRemoteComputerExaminer(Computer computer, IEnumerable<AccountEvent> serverEvents)
        {
			return new ComputerLockoutExaminer(_context, computer, _computerManagerCreator, serverEvents, _networkManager, _logManager, _settings);
        }
	}
}
