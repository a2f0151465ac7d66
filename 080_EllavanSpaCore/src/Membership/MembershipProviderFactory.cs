/*
 * Builds the membership provider used by the rest of the core, falling back to
 * NullMembershipProvider whenever a working one cannot be made. It first asks the SharePoint data
 * service for the forest name, then reads the membership database file name for that forest and
 * the monitored account, each under its configuration object's lock. It then opens a Tracker for
 * that forest, database and account and hands ownership of it to a new MembershipProvider.
 * Failures are logged and written as events, so Create returns a provider object even when setup
 * fails.
 */
using System;
using System.Globalization;
using System.ServiceModel;
using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Properties;

namespace Ellavan.Spa.Core.Membership
{
	internal class MembershipProviderFactory : ICreationPolicy<IMembershipProvider>
	{
		private static readonly ILog Log = LogManager.GetCurrentClassLogger();

		private readonly ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> dataServiceFactory;
		private readonly IConsoleConfiguration consoleConfiguration;
		private readonly IManagedObjectConfiguration monitoredBox;
		private readonly IDataSetWriter<LogEventInfo> eventDataSetWriter;
		

		public MembershipProviderFactory(ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> dataServiceFactory, IConsoleConfiguration consoleConfiguration, IManagedObjectConfiguration monitoredBox, IDataSetWriter<LogEventInfo> eventDataSetWriter)
		{
			this.dataServiceFactory = dataServiceFactory;
			this.consoleConfiguration = consoleConfiguration;
			this.monitoredBox = monitoredBox;
			this.eventDataSetWriter = eventDataSetWriter;
		}

		public IMembershipProvider Create()
		{
			return CreateMembershipProvider();
		}

		private IMembershipProvider CreateMembershipProvider()
		{
			string forestName = null;
			string error = null;
			// Only a CommunicationException is turned into a false result here; other exceptions
			// from the data service are not caught and leave Create.
			if(!TryGetForestName(dataServiceFactory, out forestName, out error))
			{
				LogUtils.LogEvent(eventDataSetWriter, EventsHelper.CannotGetForestNameEvent(error));
				return new NullMembershipProvider();
			}

			// Both configuration reads sit outside the try block, so their failures propagate to
			// the caller instead of yielding a null provider.
			var membershipDb = consoleConfiguration.ExecuteWithLock(() => new FilePath<string>(consoleConfiguration.GetMembershipDatabaseFileName(forestName)));
			var account = monitoredBox.ExecuteWithLock(() => monitoredBox.Account);
			try
			{
				// The tracker is wrapped so that the wrapper's disposal at the end of the using
				// block can clean it up if constructing the provider throws.
				using (var tracker = WrappersHelper.CreateResourceWrapper(new Tracker(Tracker.CreateTrackerCore(forestName, membershipDb.DatabaseFileName, account)), true))
				{
					var provider = new MembershipProvider(tracker.Get(), eventDataSetWriter);
					// Detach comes after the provider exists, handing the tracker over to it; from
					// then on MembershipProvider.Dispose releases it.
					tracker.Detach();
					return provider;
				}
			}
			catch (Exception ex)
			{
				// Only the account's user name is logged, not its password.
				Log.Error(
					string.Format(
						CultureInfo.InvariantCulture,
						"Cannot create membership provider. ForestName={0}, DatabaseFileName={1}, Account={2}", forestName, membershipDb.DatabaseFileName, account.UserName), ex);

			    // The data service can return a null or empty forest name, so the event shows the
			    // resource text for an unavailable forest instead.
			    string forestNameString = string.IsNullOrEmpty(forestName) ? Resources.NotAvailableForestName : forestName;
			    LogUtils.LogEvent(eventDataSetWriter, EventsHelper.CannotCreateMembershipProviderEvent(forestNameString, ex.Message));
				return new NullMembershipProvider();
			}
		}

		private static bool TryGetForestName(ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> dataServiceFactory, out string forestName, out string error)
		{
			try
			{
				// The data service wrapper is disposed as soon as the name is read, on success and
				// on failure alike.
				using (var dataServiceWrapper = dataServiceFactory.Create())
				{
					forestName = dataServiceWrapper.Get().GetServiceForestName();
					error = null;
					return true;
				}
			}
			catch (CommunicationException ex)
			{
				Log.Error("Cannot get forest name", ex);
				error = ex.Message;
				forestName = null;
				return false;
			}
		}
	}
}
