/*
 * Investigates account lockouts by building one examination per target computer, rejecting those
 * that cannot be examined, running the rest through the work-items executor and gathering every
 * reason into one result. CollectLockoutReasons drives the flow: SelectValidComputerExaminers
 * records a failure reason for each rejected computer, ExamineAll runs Examine for each remaining
 * one while advancing the shared progress indicator, and SummarizingReasons trims and logs the
 * combined list. The builder lives from construction until Dispose, while the built examinations
 * are disposed at the end of each investigation, even when it throws.
 */
using Ellavan.ALE.DomainModel.Examining;
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Helpers;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ellavan.ALE.Services
{
    internal class AccountLockoutExaminer : IAccountLockoutExaminer, IDisposable
    {
        /// <summary>
        /// Supplies the cancellation token checked while filtering computers and passed to the
        /// executor.
        /// </summary>
        private readonly ExaminingContext _context;
        private readonly IExaminingBuilderFactory _examiningContextFactory;
        private readonly IProgressIndicator _progressIndicator;
        /// <summary>
        /// Creates the per-computer scopes that wrap log messages about one target computer.
        /// </summary>
        private readonly IExaminationScopeFactory _logManager;
        private readonly IWorkItemsExecutor _workItemsExecutor;
        private readonly INetworkManager _networkManager;
        private readonly IExaminingBuilder _examinerbuilder;
        private readonly ISettings _settings;

        public AccountLockoutExaminer(
            ExaminingContext context,
            IExaminingBuilderFactory builderFactory,
            IProgressIndicator progressIndicator,
            IExaminationScopeFactory logManager,
            IWorkItemsExecutor workItemsExecutor,
            INetworkManager networkManager,
            ISettings settings)
        {
            _context = context;
            _examiningContextFactory = builderFactory;
            _progressIndicator = progressIndicator;
            _logManager = logManager;
            _workItemsExecutor = workItemsExecutor;
            _networkManager = networkManager;
            _settings = settings;
            // The builder is created once here and held until Dispose returns it to the same
            // factory.
            _examinerbuilder = Utils.CreateUsingCastleFactory(() => _examiningContextFactory.CreateBuilder(context));
        }

        public void Dispose()
        {
            this._examiningContextFactory.Release(_examinerbuilder);
        }

        public LockoutExaminingResult InvestigateLockout()
        {
            Logger.Info("Starting investigation of the lockout reasons");

            var result = this.CollectLockoutReasons();

            Logger.Info("Investigation was completed");
            return result;
        }

        private void SummarizingReasons(List<LockoutReasonBase> computersReasons,
            IEnumerable<IGrouping<IComputerExamination, IReadOnlyCollection<LockoutReasonBase>>> contexts)
        {
            var originReasons = computersReasons.OfType<OriginReason>().ToList();
            // Failed reasons with the same workstation and description count as duplicates;
            // hashing by description alone is consistent with that equality, because equal items
            // share a description.
            var failedReasons = computersReasons.OfType<FailedExaminationReason>().Distinct(new DelegateComparer<FailedExaminationReason>(
                (r, w) => r.Workstation == w.Workstation && r.Description == w.Description, r => r.Description == null ? 0 : r.Description.GetHashCode())).ToList();
            // A differing count means duplicates or other reason types were present. For example,
            // one origin reason plus two identical "Can't connect" reasons gives 1 + 1 != 3, so
            // the list is rebuilt with two items, origin reasons first.
            if ((originReasons.Count + failedReasons.Count) != computersReasons.Count)
            {
                computersReasons.Clear();
                computersReasons.AddRange(originReasons);
                computersReasons.AddRange(failedReasons);
            }

            // A workstation for which an origin was found keeps only its origin reasons, not its
            // failure reasons.
            failedReasons.Where(r => originReasons.Any(x => x.Workstation == r.Workstation)).ForEach(r => computersReasons.Remove(r));

            // A computer whose examination returned only empty collections, and which has no
            // reason left in the list, gets a "no issues" failure reason, so it still appears in
            // the result.
            contexts.Where(r => computersReasons.All(x => x.Workstation != r.Key.TargetComputer) && !r.SelectMany(x => x).Any()).ForEach(r =>
            {
                var context = r.Key;
                using (this._logManager.CreateComputerScope(context.TargetComputer))
                {
                    const string DESCR = "No any issues have been found";
                    Logger.Warning(DESCR);
                    computersReasons.Add(new FailedExaminationReason(DESCR, context.TargetComputer, context.ServerEvents));
                }
            });

            originReasons.GroupBy(r => r.Workstation).ForEach(r =>
            {
                var computer = r.Key;

                using (this._logManager.CreateComputerScope(computer))
                {
                    // Totals the issues over all origin reasons of one workstation, and that
                    // number also picks singular or plural "problem".
                    var potentialIssuesCount = r.SelectMany(x => x.Issues).Count();
                    Logger.Info("Found {0} potential {1} for {2} computer".AsFormat(potentialIssuesCount,
                   "problem".MakePluralIfRequired(potentialIssuesCount),
                   r.Key.GetLogName()));
                }
            });
        }

        private LockoutExaminingResult CollectLockoutReasons()
        {
            var result = new LockoutExaminingResult();
            // Materialised so that the same instances are filtered, examined and disposed.
            var computerExaminers = _examinerbuilder.Build().ToList();
            // With nothing built, an empty result is returned and there is nothing to dispose.
            if (!CollectionExtensions.HasItems(computerExaminers))
            {
                return result;
            }
            var computersWithReasonsToFail = new List<FailedExaminationReason>();
            // Also marks skipped IP-address hosts directly on the result, which gives them no
            // reason entry.
            var validComputerExaminers = this.SelectValidComputerExaminers(computersWithReasonsToFail, result, computerExaminers);

            try
            {
                // Failure reasons from filtering seed the list, so they are summarised together
                // with the examination results.
                var computersReasons = new List<LockoutReasonBase>(computersWithReasonsToFail);
                // When no computer passed filtering, the failure reasons are added unchanged,
                // without summarising.
                if (validComputerExaminers.Any())
                {
                    this.ExamineAll(computersReasons, validComputerExaminers);
                }

                computersReasons.ForEach(p => result.AddReason(p));
            }

            finally
            {
                // Disposes every built examination, including those rejected during filtering.
                computerExaminers.ForEach(p => p.Dispose());
            }

            return result;
        }

        private IReadOnlyList<IComputerExamination> SelectValidComputerExaminers(List<FailedExaminationReason> failedReasons, LockoutExaminingResult lockoutResult, List<IComputerExamination> computerExaminers)
        {
            IComputerExamination context = default(IComputerExamination);
            var validComputerExaminers = new List<IComputerExamination>();
            foreach (var computerExaminer in computerExaminers)
            {
                // Cancellation is checked before each computer and surfaces as an
                // OperationCanceledException.
                _context.CancellationToken.ThrowIfCancellationRequested();
                context = computerExaminer;

                // Hosts given as bare IP addresses are skipped only when the setting is on, and
                // they are recorded as skipped rather than failed.
                if (_settings.SkipUnknownIPs && Computer.IsIpAddress(context.TargetComputer.HostName))
                {
                    lockoutResult.SkipComputer(context.TargetComputer);
                    continue;
                }

                if (context.TargetComputer.IsNonWindows())
                {
                    const string DESCR = "Non-Windows computers don't support lockout objects";
                    Logger.Warning(DESCR + ": {@computer}", context.TargetComputer);
                    failedReasons.Add(new FailedExaminationReason(DESCR, context.TargetComputer, context.ServerEvents));
                    continue;
                }

                if (context.CountServerEvents() == 0)
                {
                    const string DESCR = "No account lockout events found";
                    Logger.Warning("No account lockout events found");
                    failedReasons.Add(new FailedExaminationReason(DESCR, context.TargetComputer, context.ServerEvents));
                    continue;
                }

                // A connection is attempted only for Windows computers that have at least one
                // lockout event, because the earlier checks continue first.
                var examing = _networkManager.CheckConnection(context.TargetComputer);
                if (!examing)
                {
                    const string DESCR = "Can't connect to computer";
                    Logger.Warning(DESCR);
                    failedReasons.Add(new FailedExaminationReason(DESCR, context.TargetComputer, context.ServerEvents));
                    continue;
                }

                validComputerExaminers.Add(context);
            }

            return validComputerExaminers;
        }

        private void ExamineAll(List<LockoutReasonBase> reasons, IReadOnlyList<IComputerExamination> computerExaminers)
        {
            // Progress becomes determinate because the total number of events is known from here
            // on.
            _progressIndicator.IsIndeterminate = false;
            // One step is one event's share of 100. For example, computers with 10, 20 and 20
            // events give 50 events and a step of 2.0.
            var progressStep = this.CalculateProgressStep(computerExaminers.Sum(r => r.CountServerEvents()));

            // Each examination becomes a work item that returns the examination paired with its
            // reasons, so the results can be grouped back by computer.
            var computerReasons = this._workItemsExecutor.ExecuteWorkItems(computerExaminers.Select(e => new Func<Tuple<IComputerExamination, IReadOnlyCollection<LockoutReasonBase>>>(() =>
            new Tuple<IComputerExamination, IReadOnlyCollection<LockoutReasonBase>>(e, this.Examine(e, progressStep)))), _context.CancellationToken);
            reasons.AddRange(computerReasons.SelectMany(p => p.Item2));
            // Grouping by examination lets SummarizingReasons find computers that produced no
            // reasons.
            this.SummarizingReasons(reasons, computerReasons.GroupBy(r => r.Item1, r => r.Item2));
        }

        private IReadOnlyCollection<LockoutReasonBase> Examine(IComputerExamination context, double progressStep)
        {
            // The scope is disposed right after the log line, so only that message carries the
            // computer scope.
            using (this._logManager.CreateComputerScope(context.TargetComputer))
            {
                Logger.Info("Examing {0} computer", context.TargetComputer.GetLogName());
            }

            int stepsCount = 0;

            // The callback fires once per processed event; Interlocked keeps the count correct if
            // it is invoked from several threads.
            var problems = context.GetLockoutReasons(() =>
            {
                this._progressIndicator.AddProgress(progressStep);
                Interlocked.Increment(ref stepsCount);
            });

            // More callbacks than events would push this computer past its share of the bar.
            if (stepsCount > context.CountServerEvents())
            {
                //It's a error in system logic, should be fixed
                throw new InvalidOperationException("Progress steps count is more than events, require fix by developer");
            }

            //if examining of any event failed - progress should be indicated as complete anyway
            if (stepsCount < context.CountServerEvents())
            {
                // Tops up the missing steps. With 10 events, 7 callbacks and a step of 2.0, it
                // adds 3 × 2.0, so this computer still contributes 20.
                Enumerable.Repeat(0, context.CountServerEvents() - stepsCount).ForEach(r => this._progressIndicator.AddProgress(progressStep));
            }

            return problems;
        }

        //devide progress bar according count of events
        private double CalculateProgressStep(int stepsCount)
        {
            const int COMPLETE_PROGRESS = 100;
            // Converting to double before dividing keeps the fraction: 100 / 50 events gives 2.0,
            // and 100 / 3 events gives about 33.33 per event.
            var progressStep = (double)COMPLETE_PROGRESS / stepsCount;

            return progressStep;
        }
    }
}
