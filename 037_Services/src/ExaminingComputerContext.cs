/*
 * Examines one target computer for lockout reasons by running every examiner whose supported roles
 * match the computer's role flags. The constructor filters the examiners once. CollectReasons
 * wraps each kept examiner in a deferred work item, runs them through the work-items executor with
 * the context's cancellation token, and flattens the results. Each examiner runs inside computer
 * and examiner scopes and receives this object as its context, through which it can read
 * FailedLogons, computed lazily by one thread and then shared. Access-denied and connection
 * failures are logged or turned into a failed-examination reason instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.ALE.DomainModel.Examining;
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API.Examining;
using Ellavan.ALE.Services.API.Network;
using Ellavan.ALE.Services.Network;

internal sealed class ExaminingComputerContext : ExaminerBase, IExaminingComputerContext
{
	private readonly IList<IExaminer> _examinersSupportedRole;
	private readonly IWorkItemsExecutor _workItemsExecutor;
	private readonly Lazy<IReadOnlyList<FailedLogonEvent>> _failedLogons;
	private readonly ExaminingContext _examiningContext;

	public ExaminingComputerContext(
		ExaminingContext context,
		Computer targetComputer,
		IComputerManagerCreator computerManagerCreator,
		Func<IReadOnlyList<FailedLogonEvent>> getFailedLogonsFunc,
		IEnumerable<AccountEvent> serverEvents,
		IEnumerable<IExaminer> examiners,
		INetworkManager networkManager,
		IExaminationScopeFactory examinationScopeFactory,
		IWorkItemsExecutor workItemsExecutor)
		: base(
			context,
			targetComputer,
			computerManagerCreator,
			serverEvents,
			networkManager,
			examinationScopeFactory)
	{
		// ExecutionAndPublication lets only one thread run getFailedLogonsFunc; concurrent readers
		// of FailedLogons wait for that single result and then share it.
		_failedLogons = new Lazy<IReadOnlyList<FailedLogonEvent>>(
			getFailedLogonsFunc,
			LazyThreadSafetyMode.ExecutionAndPublication);
		_examiningContext = context;
		// An examiner is kept if any one of its supported roles is fully contained in the target's
		// role flags; an examiner listing no roles is dropped, because Any is false on an empty
		// list.
		_examinersSupportedRole = examiners
			.Where(x => x.SupportedComputerRoles.Any(r => SupportsRole(r)))
			.ToList();
		_workItemsExecutor = workItemsExecutor;
	}

	public IReadOnlyList<FailedLogonEvent> FailedLogons => _failedLogons.Value;

	public ExaminingContext ExaminingContext => _examiningContext;

	public IComputerManager Manager => LazyComputerManager.Value;

	/// <summary>
	/// Returns the number of examiners kept for this computer's role, not a count of stored events.
	/// </summary>
	public override int CountServerEvents()
	{
		return _examinersSupportedRole.Count;
	}

	protected override IReadOnlyCollection<LockoutReasonBase> CollectReasons(Action makeShortDelay)
	{
		// Returns a deferred call per examiner, so nothing is examined until the executor invokes
		// it.
		Func<IReadOnlyCollection<LockoutReasonBase>> ExamineFromExaminerFunc(
			IExaminer examiner) => () =>
			ExamineFromExaminer(examiner, makeShortDelay);

		var result = new List<LockoutReasonBase>();
		var reasonsFromExaminers = _workItemsExecutor.ExecuteWorkItems(
			_examinersSupportedRole.Select(examiner => ExamineFromExaminerFunc(examiner)),
			ExaminingContext.CancellationToken);
		result.AddRange(reasonsFromExaminers.SelectMany(reasons => reasons));

		return result;
	}

	private IReadOnlyCollection<LockoutReasonBase> ExamineFromExaminer(
		IExaminer examiner,
		Action makeShortDelay)
	{
		var targetComputer = TargetComputer;
		using (Options.CreateComputerScope(targetComputer))
		using (Options.CreateExaminerScope(examiner))
		{
			try
			{
				// Checked per examiner, so a cancellation stops examiners that have not started
				// yet; the delay in finally still runs.
				ExaminingContext.CancellationToken.ThrowIfCancellationRequested();

				var targetComputerLogName = targetComputer.GetLogName();

				Logger.Info(
					ErrorMessages
						.GetResourceString28()
						.AsFormat(
							examiner.Title,
							targetComputerLogName));

				var reasonsFromExaminer = examiner.Examine(this);
				// Counts issues across all reasons; for example, two reasons with three and one
				// issues give 4, which selects the plural form in the log message.
				var reasonCount = reasonsFromExaminer
					.SelectMany(reason => reason.Issues)
					.Count();

				Logger.Info(
					ErrorMessages
						.GetResourceString21()
						.AsFormat(
							reasonCount,
							ErrorMessages.GetResourceString25().MakePluralIfRequired(reasonCount),
							examiner.Title,
							targetComputerLogName));

				return reasonsFromExaminer;

			}
			catch (AccessIsDeniedException accessIsDeniedException)
			{
				// Access denied is only logged and falls through to return no reasons, so the
				// remaining examiners still run.
				Logger.Error(accessIsDeniedException.Message + "\r\n\r\n" + AccessIsDeniedException.CommonMessage);
				Logger.Debug(accessIsDeniedException.ToString());
			}
			catch (ServiceException serviceException)
			{
				// When HandleConnectionFailure returns false, the failure becomes a single
				// FailedExaminationReason; when it returns true, the method falls through to
				// OriginReason.None.
				if (!HandleConnectionFailure(targetComputer, serviceException))
				{
					return new[] { new FailedExaminationReason(ErrorMessages.GetResourceString44(), targetComputer, ServerEvents) };
				}
			}
			finally
			{
				// Runs after every examiner, whether it succeeded, failed or was cancelled.
				makeShortDelay();
			}
		}
		return OriginReason.None;
	}

	/// <summary>
	/// Subset test on flags: a role of 0b0110 matches a target of 0b0111 but not a target of
	/// 0b0100, and a role of 0 matches any target.
	/// </summary>
	private bool SupportsRole(ComputerRole role)
	{
		return (TargetComputer.Role & role) == role;
	}
}
