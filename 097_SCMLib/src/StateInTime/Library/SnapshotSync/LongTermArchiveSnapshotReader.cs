/*
 * Lists the Ready state-in-time sessions of one container in the long-term archive as snapshot
 * descriptions. Each call builds a new session provider from the given archive settings through
 * the injected factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SCMLib.StateInTime.Library.Common.Configuration;

namespace SCMLib.StateInTime.Library.SnapshotSync
{
	public class LongTermArchiveSnapshotReader : ILongTermArchiveSnapshotReader
	{
		private readonly Func<IAuditArchiveSettings, SessionProvider.IAuditedSystemSitSessionsProvider>
			_sessionProviderFactory;

		public LongTermArchiveSnapshotReader(
			Func<IAuditArchiveSettings, SessionProvider.IAuditedSystemSitSessionsProvider> sessionProviderFactory)
		{
			if (sessionProviderFactory == null) throw new ArgumentNullException("sessionProviderFactory");

			_sessionProviderFactory = sessionProviderFactory;
		}

		/// <summary>
		/// This is an iterator, so the factory and provider chain run on the first MoveNext and not
		/// at the call. A null configuration therefore fails only during enumeration.
		/// </summary>
		public IEnumerable<ISnapshotInformation> ReadSnapshots(
			IContainerConfiguration configuration,
			IAuditArchiveSettings auditArchiveSettings)
		{
			var sessionProviders = _sessionProviderFactory(auditArchiveSettings)
				.GetContainerSitSessionProvider(configuration.Id.ToString())
				.GetSitSessionProviders()
				.Where(x => x.State == StateInTimeSessionState.Ready);

			using (var enumerator = sessionProviders.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					var sessionProvider = enumerator.Current;
					// The name is the container id and the creation time in their default string
					// forms joined by an underscore, so two sessions of one container created at
					// the same time get equal names.
					yield return new SnapshotInformation
					{
						Name = string.Format("{0}_{1}", configuration.Id, sessionProvider.CreationTime),
						TimeOfSnapshot = sessionProvider.CreationTime
					};
				}
			}
		}
	}
}
