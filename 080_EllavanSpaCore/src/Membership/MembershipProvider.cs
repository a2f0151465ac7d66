using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Logging;
using MembershipTracker.ErrorCollector;
using MembershipTracker.Interfaces.Data;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Properties;

namespace Ellavan.Spa.Core.Membership
{
	using IUser = MembershipTracker.Interfaces.Data.IUser;

	internal sealed class MembershipProvider : IMembershipProvider, IDisposable
	{
		private static readonly ILog log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Owned by this provider and disposed in Dispose, which releases the underlying membership
		/// history tracker.
		/// </summary>
		private readonly Tracker tracker;
		/// <summary>
		/// Receives the user-facing events for refresh, lookup and clear failures.
		/// </summary>
		private readonly IDataSetWriter<LogEventInfo> eventDataSetWriter;

		public MembershipProvider(Tracker tracker, IDataSetWriter<LogEventInfo> eventDataSetWriter)
		{
			if(tracker == null)
				throw new ArgumentNullException("tracker");
			if(eventDataSetWriter == null)
				throw new ArgumentNullException("eventDataSetWriter");

			this.tracker = tracker;
			this.eventDataSetWriter = eventDataSetWriter;
		}


		public IDictionary<string, IUserMembership> CollectMemberships(HashSet<string> allAuditors)
		{
			log.Info("Resolving memberships...");

			// Parsing happens outside the no-throw wrappers, so strings that do not parse are
			// dropped silently rather than reported as errors.
			var collectedUsers = CollectUsers(allAuditors);

			// The lookup runs only when the no-throw helper reports that the refresh ran, and a
			// null result from the lookup is replaced with an empty dictionary, so callers get an
			// empty dictionary on failure rather than null.
			if(ActionHelper.ExecuteNoThrowAction(() => RefreshMembershipsImpl(collectedUsers.Select(user => user.Value)), HandleMembershipsRefreshError))
				return CollectMembershipsImpl(collectedUsers) ?? new Dictionary<string, IUserMembership>();

			return new Dictionary<string, IUserMembership>();
		}

		public IUserMembership GetMembership(Guid partitionId)
		{
			// Returns null when the tracker throws, after the error has been logged with the
			// partition id.
			return ActionHelper.ExecuteNoThrowFunction(() => tracker.GetMembership(partitionId),
				e => HandleGetMembershipError(e, partitionId), null);
		}

		public void ClearMembershipHistory()
		{
			// Unlike the other calls, this one also passes ExceptionHelper's cancellation
			// exception type to the helper.
			ActionHelper.ExecuteNoThrowAction(tracker.ClearMembershipHistory, HandleClearMembershipHistoryError, ExceptionHelper.OperationCanceledExceptionType);
		}

		private IDictionary<string, IUserMembership> CollectMembershipsImpl(IEnumerable<KeyValuePair<string, IUser>> users)
		{
			return ActionHelper.ExecuteNoThrowFunction(() => CollectMembershipsCore(users), HandleGetMembershipsError, null);
		}

		/// <summary>
		/// Keys are the original auditor strings, and users whose membership comes back null are
		/// left out, so the result can be smaller than the input.
		/// </summary>
		private Dictionary<string, IUserMembership> CollectMembershipsCore(IEnumerable<KeyValuePair<string, IUser>> users)
		{
			var memberships = new Dictionary<string, IUserMembership>();
			foreach(var auditor in users)
			{
				var membership = tracker.GetMembership(auditor.Value);

				if(membership != null)
					memberships.Add(auditor.Key, membership);
			}
			return memberships;
		}

		private void RefreshMembershipsImpl(IEnumerable<IUser> users)
		{
			var refreshResult = tracker.RefreshMembership(users);

			// A result with HasError set but a null Errors list produces no event.
			if(refreshResult != null && refreshResult.HasError && refreshResult.Errors != null)
			{
				var membershipRefreshResultProcessor = new MembershipRefreshResultProcessor();
				var errorLines = membershipRefreshResultProcessor.ProcessErrors(refreshResult.Errors, log);
				// ProcessErrors keeps only errors in critical groups, so if every error is
				// non-critical, nothing is written to the event writer.
				if(errorLines.Any())
					LogUtils.LogEvent(eventDataSetWriter, EventsHelper.GetResolveMembershipsErrorEvent(errorLines));
			}
		}

		private static IEnumerable<KeyValuePair<string, IUser>> CollectUsers(IEnumerable<string> allAuditors)
		{
			var users = new Dictionary<string, IUser>();
			// In CollectMemberships the input is a HashSet, so Add never meets a duplicate key
			// there.
			foreach(var auditor in allAuditors)
			{
				var user = ParseUser(auditor);
				if(user == null)
					continue;

				users.Add(auditor, user);
			}
			return users;
		}

		/// <summary>
		/// Accepts exactly one backslash: "CORP\jdoe" gives domain "CORP" and user "jdoe"; "jdoe"
		/// or "a\b\c" give null. Empty parts are kept, so "\jdoe" yields an empty domain name.
		/// </summary>
		private static IUser ParseUser(string auditor)
		{
			if(string.IsNullOrEmpty(auditor))
				return null;

			var names = auditor.Split('\\');
			if(names.Length != 2)
				return null;

			return new User
			{
				DomainName = names[0],
				UserName = names[1]
			};
		}

		private void HandleClearMembershipHistoryError(Exception ex)
		{
			ExceptionHelper.LogException(log, ex, Resources.CannotClearMembershipHistory);
			LogUtils.LogEvent(eventDataSetWriter, EventsHelper.CannotClearMembershipHistoryEvent(ex.Message));
		}

		private void HandleMembershipsRefreshError(Exception ex)
		{
			log.Error("Failed to refresh memberships", ex);
			LogUtils.LogEvent(eventDataSetWriter, EventsHelper.GetUnexpectedMembershipsError(ex.Message));
		}

		private void HandleGetMembershipError(Exception ex, Guid partitionId)
		{
			// The exception goes to the logger as its own argument; the partition id is the only
			// format value.
			log.ErrorFormat(CultureInfo.InvariantCulture, "Failed to get memberships. Partition Id = {0}", ex, partitionId.ToString());
			LogUtils.LogEvent(eventDataSetWriter, EventsHelper.GetUnexpectedMembershipsError(ex.Message));
		}

		
		private void HandleGetMembershipsError(Exception ex)
		{
			log.Error("Failed to get memberships", ex);
			LogUtils.LogEvent(eventDataSetWriter, EventsHelper.GetUnexpectedMembershipsError(ex.Message));
		}

		public void Dispose()
		{
			tracker.Dispose();
		}
	}
}
