/*
 * Runs a lockout examination for the local computer and returns the findings as a single result
 * component. The constructor copies examining options into the shared settings and adds the
 * requested role to the local computer's configuration. It then builds a context around a small
 * in-memory domain and wires an ExaminingComputerContext with a lazy failed-logon query and with
 * events converted from the supplied server log items. While the instance is alive it is
 * registered as a log appender that keeps only Error messages, and GetComponents returns those
 * messages alongside the results. Dispose unregisters the appender and releases the examining
 * context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading;
using Ellavan.ALE.DomainModel.ActiveDirectory;
using Ellavan.ALE.DomainModel.Examining;
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Network.Configurations;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Remoting;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API;
using Ellavan.ALE.Services.API.Examining;
using Ellavan.ALE.Services.API.Network;
using Ellavan.ALE.Services.Examining.Remoting;
using Ellavan.ALE.Services.Network;
using Ellavan.ALE.Services.Network.Configurations;

namespace Ellavan.ALE.Services.Examining
{
	internal class LocalComputerExaminer 
		: ILocalComponentReader<ComputerExaminingResultComponent>, ILogAppender, IDisposable
	{
		/// <summary>
		/// Filled only by Error while registered with Logger. GetComponents clears it at the start
		/// of each run, so a result carries only errors logged during that run.
		/// </summary>
		private readonly List<string> _errors;
		private readonly ExaminingComputerContext _computerExaminer;

		public LocalComputerExaminer(
			InputComputerExamining data, 
			IUserManager userManager, 
			IEventFactory eventFactory,
			IAccountEventQuery eventsCollector,
            IEnvironment environment,
			IComputerManagerCreator computerManagerCreator, 
			IEnumerable<IExaminer> examiners, 
			INetworkManager networkManager, 
			IExaminationScopeFactory logManager,
            IWorkItemsExecutor workItemsExecutor,
            ISettings settings)
		{
            // These writes go to the injected settings object itself and happen before the
            // examining context is built.
            settings.ExaminingDaysRange = data.ExaminingDaysRange;
		    settings.FastExamine = data.FastExamine;
            var currentComputer = environment.GetLocalComputer();
            ((CommonConfiguration)currentComputer.ReadConfiguration()).AddRole(data.Role);
            var context = GetContext(data, userManager, currentComputer);
			_errors = new List<string>();

			_computerExaminer = new ExaminingComputerContext(
                context,                 
				currentComputer,
				computerManagerCreator,
				() => eventsCollector.QueryFailedLogonEvents(context.Domain, context.Client, currentComputer, CancellationToken.None).ToList(),
                GetServerEvents(currentComputer, context, data.ServerEvents, eventFactory),
				examiners,
				networkManager,
				logManager,
				workItemsExecutor);
			// The logger keeps a reference to this instance until Dispose removes it.
			Logger.AddAppender(this);
		}

	    public void Dispose()
	    {
	        Logger.RemoveAppender(this);
	        _computerExaminer.Dispose();
	    }

	    public void Debug(string message)
		{
		}

		public void Info(string message)
	    {
		}

		/// <summary>
		/// Only error-level messages are collected; the other levels are ignored.
		/// </summary>
		public void Error(string message)
		{
			_errors.Add(message);
		}

		public void Fatal(string message)
		{
		}

		public void Warning(string message)
		{
		}

		public ComputerExaminingResultComponent[] GetComponents()
		{
			_errors.Clear();
			// The callback passed to GetLockoutReasons does nothing. Only OriginReason results are
			// kept, grouped by the workstation computer they point to.
			var list = _computerExaminer
				.GetLockoutReasons(() => { })
				.OfType<OriginReason>()
				.GroupBy(r => r.Workstation)
				.ToList();
			// Workstations whose configuration is a PhoneConfiguration go to PhoneIssues and all
			// others go to ComputerIssues. For example, three groups with one phone give one phone
			// issue and two computer issues.
			var detects = list
				.Where(r => r.Key.ReadConfiguration() is PhoneConfiguration)
				.ToList();
			var issuesList = list
				.Where(r => !(r.Key.ReadConfiguration() is PhoneConfiguration))
				.ToList();
			var computerIssuesComponent = new ComputerExaminingResultComponent
			{
				Errors = _errors.ToArray(),
				ComputerIssues = issuesList.Select(r => GetIssueComponent<CommonConfiguration>(r)).ToArray(),
				PhoneIssues = detects.Select(r => GetIssueComponent<PhoneConfiguration>(r)).ToArray()
			};
			return new[] {computerIssuesComponent};
		}

		/// <summary>
		/// T must match the runtime type of the group key's configuration, or the cast below
		/// throws.
		/// </summary>
		private static IssuesComponent<T> GetIssueComponent<T>(IGrouping<Computer, OriginReason> reasons) 
			where T : IConfiguration
		{
			var issue = new IssuesComponent<T>
			{
                Configuration = (T)reasons.Key.ReadConfiguration(), 
                OriginReasons = reasons.Select(r => new OriginReasonComponent
                    {
                        Severity = r.Severity, 
                        Name = r.Description,
                        Issues = 
                            r.Issues.Select(r2 => new PotentialProblemComponent
                            {
                                Severity = r2.Severity, 
                                Text = r2.Text
                            }).ToArray()
                        }).ToArray()
			};
			return issue;
		}

		/// <summary>
		/// Credentials come from the current user, while the user's names come from the input and
		/// its SID is User.NobodySid.
		/// </summary>
		private static ExaminingContext GetContext(InputComputerExamining data, IUserManager userManager, Computer localComputer)
		{
			var context = userManager.GetCurrentCredentials();

		    var domain = new DomainAdapter(new ActiveDirectoryContext(data.DomainName, data.NetbiosDomainName, context), localComputer);
			var user = new User(data.DomainName, data.SamAccountName, data.UpnUserName, User.NobodySid);
			return new ExaminingContext(domain, user, CancellationToken.None);
		}

		/// <summary>
		/// Select is deferred, so an unsupported event id raises ArgumentOutOfRangeException only
		/// when the sequence is enumerated, not during construction.
		/// </summary>
		private static IEnumerable<AccountEvent> GetServerEvents(
			Computer computer, 
			ExaminingContext context, 
			EventLogItem[] serverItems,
			IEventFactory eventFactory)
		{
			// The forest is the DomainAdapter itself, which is why the casts to IComputerProvider
			// below succeed.
			var forest = context.Domain.Forest;
			return serverItems.Where(r => true).Select<EventLogItem, AccountEvent>(r =>
            {
                switch (r.Id)
                {
                    case 4625:
                        return eventFactory.CreateEvent<FailedLogonEvent>((IComputerProvider)forest, r, computer);
                    case 4740:
                        return eventFactory.CreateEvent<LockoutEvent>((IComputerProvider)forest, r, computer);
                    case 4771:
                        return eventFactory.CreateEvent<KerberosAuthenticationFailedEvent>((IComputerProvider)forest, r, computer);
                    case 4776:
                        return eventFactory.CreateEvent<NTLMValidationCredentialsEvent>((IComputerProvider)forest, r, computer);
                    default:
                        throw new ArgumentOutOfRangeException($"Not supported event id: {r.Id}");
                }
            });
		}

		private sealed class DomainAdapter : IDomain, IForest, IComputerProvider
		{
			private readonly object _locker;
			private readonly List<Computer> _computers;
            private readonly ActiveDirectoryContext _activeDirectoryContext;

            public DomainAdapter(ActiveDirectoryContext context, Computer computer)
			{
				_locker = new object();
			    _activeDirectoryContext = context;
				_computers = new List<Computer> {computer};
			}

			public ActiveDirectoryContext Context => _activeDirectoryContext;

			/// <summary>
			/// Returning itself lets one object serve both as the domain and as its forest.
			/// </summary>
			public IForest Forest => this;

			public Credentials Credentials => Context.AdminCredentials;

		    public Computer GetComputerByIISLogRecord(IISLogRecord record)
		    {
				lock (_locker)
				{
					Computer comp;
					if (!ComputerLookup.TryFindByIisRecord(_computers, record, out comp))
					{
						// The new computer's configuration uses the address returned by UnmapIPv4,
						// matching how GetComputerByIP stores addresses.
						var ip = NetworkExtensions2.UnmapIPv4(record.Address);
						var addresses = new[] {ip};
						CommonConfiguration configuration;

						// A non-empty DeviceId makes the computer a phone, named by its device id.
						// Otherwise it gets a common configuration named by its IP text. This
						// choice is what GetComponents later uses to separate phone issues from
						// computer issues.
						if (!string.IsNullOrEmpty(record.UriQuery.DeviceId))
						{
							configuration = new PhoneConfiguration(record.UriQuery.DeviceId, addresses, record.UriQuery.DeviceId)
							{
								DeviceType = record.UriQuery.DeviceType
							};
						}
						else
						{
							configuration = new CommonConfiguration(ip.ToString(), addresses);
						}

						// Platform and OS version come from the log record in both cases.
						configuration.Platform = record.Platform;
						configuration.OSVersion = record.OSVersion;

						comp = new Computer(configuration);
						_computers.Add(comp);
					}
					return comp;
				}
			}

			public Computer GetComputerByIP(IPAddress address)
			{
				// The address is converted before the lookup, so the search and the stored
				// computer use the same form.
				address = NetworkExtensions2.UnmapIPv4(address);
				Computer comp;
				lock (_locker)
				{
					if (!ComputerLookup.TryFindByAddress(_computers, address, out comp))
					{
						comp = new Computer(address);
						_computers.Add(comp);
					}
					return comp;
				}
			}

			public Computer GetComputerByName(string name)
			{
				Computer comp;
				lock (_locker)
				{
					if (!ComputerLookup.TryFindByName(_computers, name, out comp))
					{
						// An unknown name produces a computer with only that name, which later
						// lookups by the same name then find.
						comp = new Computer(name);
						_computers.Add(comp);
					}
					return comp;
				}
			}

			/// <summary>
			/// This and the remaining members are unsupported; any caller reaching them gets
			/// NotSupportedException.
			/// </summary>
			public IEnumerable<Computer> GetDomainControllers()
			{
				throw new NotSupportedException();
			}

			public IEnumerable<Computer> GetDomainControllers(string domainName)
			{
				throw new NotSupportedException();
			}

			public IEnumerable<Computer> GetExchangeServers()
			{
				throw new NotSupportedException();
			}

			public Computer GetLockoutOriginatingServer(User user)
			{
				throw new NotSupportedException();
			}

			public Guid GetId()
			{
                throw new NotSupportedException();
			}

		    public Computer GetComputerByConfiguration(IConfiguration configuration)
		    {
		        throw new NotSupportedException();
		    }
		}
	}
}
