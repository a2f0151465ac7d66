/*
 * Records statistics for each lockout examination run. When the examine command starts, it
 * refreshes the computer inventory and notes the start time. When the command completes
 * successfully with usage statistics enabled, it collects the domain controllers and Exchange
 * servers absent from the inventory and hands the work to a background task. That task opens a
 * settings session on the statistics context and adds one investigation, an origin per issue, a
 * no-events origin for each examined computer without a reason, and host records for the missing
 * computers. Dispose cancels that task and waits for it before releasing the token source.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ellavan.ALE.DomainModel.Examining;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.UsageStatistics.Entities;
using Ellavan.ALE.ViewModels.Common;
using Ellavan.ALE.ViewModels.Common.Commands;

internal sealed class LockoutStatisticsService : IBackgroundService, IDisposable
{
    private readonly IStatisticsContext context;
    private readonly IStateHolder stateHolder;
    private readonly ISettings settings;
    private readonly IComputerInventory computerInventory;
    private readonly ITimestampedRecord trackingRecord;

    private readonly CancellationTokenSource cancellation;
    private Task investigationTask;
    /// <summary>
    /// Set by the Started handler and read by Before to compute the investigation's Duration in
    /// seconds.
    /// </summary>
    private DateTime examiningStarted;

    public LockoutStatisticsService(IStatisticsContext context, IStateHolder stateHolder, ISettings settings, ITimestampedRecord trackingRecord, IComputerInventory computerInventory)
    {
        this.context = context;
        this.stateHolder = stateHolder;
        this.settings = settings;
        this.computerInventory = computerInventory;
        this.trackingRecord = trackingRecord;
        cancellation = new CancellationTokenSource();
        investigationTask = null;

        this.stateHolder.ExamineCommand.Started += LockoutExaminingStarted;
        this.stateHolder.ExamineCommand.Completed += LockoutExaminingComplated;
    }

    /// <inheritdoc />
    public void Dispose()
    {
        cancellation.Cancel();
        try
        {
            // Wait rethrows task faults, including cancellation, as AggregateException; catching
            // it lets cancellation.Dispose still run.
            investigationTask?.Wait();
        }
        catch (AggregateException ex)
        {
            string str = "UsageStatisticsService disposing exception throwed by investigation:" + Environment.NewLine +
                         ex.MakeErrorMessage();
            Logger.Debug(str);
        }
        cancellation.Dispose();
    }

    private void LockoutExaminingStarted(object sender, EventArgs e)
    {
        computerInventory.Refresh();
        examiningStarted = DateTime.Now;
    }

    /// <summary>
    /// Returns early when statistics are off or the command did not complete successfully; of the
    /// exceptions raised here, only DataException and OperationCanceledException are caught and
    /// logged.
    /// </summary>
    private async void LockoutExaminingComplated(object sender, EventArgs e)
    {
        if (!settings.UsageStatistics)
            return;

        var computers = computerInventory.GetComputers();
        var command = (AsyncCancellableRelayCommand<LockoutExaminingResult>)sender;
        if (!command.Execution.IsSuccessfullyCompleted)
            return;

        try
        {
            // The tracking id is taken from the forest id only while it is still empty, so later
            // runs keep the first value.
            if (trackingRecord.GetTrackingId() == Guid.Empty)
                trackingRecord.SetTrackingId(stateHolder.Domain.Forest.GetId());

            // Missing computers are domain controllers plus Exchange servers minus the inventory;
            // e.g. controllers {A, B}, Exchange {C}, inventory {B, C, D} gives {A}.
            var missingComputers = new HashSet<Computer>(stateHolder.Domain.GetDomainControllers());

            stateHolder.Domain.Forest.GetExchangeServers().ForEach(x => missingComputers.Add(x));
            computers.ForEach(x => missingComputers.Remove(x));
            // ToList hands Resolve its own list, because Resolve removes entries from it.
            investigationTask = Task.Run(() => Resolve(command.Execution.Result, computers.ToList(), missingComputers));
            await investigationTask;
        }
        catch (DataException)
        {
            Logger.Debug("UsageStatisticsService completed handler cancelled: ");
        }
        catch (OperationCanceledException)
        {
            Logger.Debug("UsageStatisticsService completed handler cancelled: ");
        }
    }

    private void Resolve(LockoutExaminingResult examiningResult, ICollection<Computer> examinedComputers, ICollection<Computer> missingComputers)
    {
        var token = cancellation.Token;

        Logger.Debug("Adding investigation results to StatisticsContext...");
        using (context.BeginSettingsSession(true))
        {
            token.ThrowIfCancellationRequested();
            // Every origin added in this session points to this one investigation.
            var investigation = Before(DateTime.Now);
            examiningResult.Reasons.OfType<OriginReason>().WithCancellation(token).ForEach(reason =>
            {
                var computer = After(reason.Workstation);
                var originType = OriginTypeParser.ParseOriginType(reason.Description);
                // Removing each reported workstation leaves only computers with no origin reason,
                // which the next step records as NoEvents.
                examinedComputers.Remove(reason.Workstation);
                foreach (var issue in reason.Issues)
                    Add(issue, originType, computer, investigation);
            });

            examinedComputers.WithCancellation(token).Select(After).ForEach(computer => Add(computer, investigation));
            // Missing hosts get only a computer record with no origin, and are skipped when one
            // already exists.
            missingComputers.WithCancellation(token).Where(computer => FindHost(computer) == null).ForEach(computer => CreateHost(computer));

            Logger.Debug($"Origins added: {context.Origins.Local.Count}; Computers added: {context.Computers.Local.Count}");
        }
    }

    private StatisticsInvestigation Before(DateTime endDate)
    {
        // DaysRange is cast to byte, which keeps only the low eight bits, so a setting of 300
        // would be stored as 44.
        var result = new StatisticsInvestigation
        {
            Duration = (endDate - examiningStarted).TotalSeconds,
            UserSid = stateHolder.User.Sid.Value,
            EndDate = endDate,
            DaysRange = (byte)settings.ExaminingDaysRange,
        };
        context.Investigations.Add(result);
        return result;
    }

    /// <summary>
    /// Returns the existing record for the host or creates one, so each host name maps to one
    /// record per run.
    /// </summary>
    private StatisticsComputer After(Computer computer)
    {
        var statisticsComputer = FindHost(computer);
        if (statisticsComputer == null)
            statisticsComputer = CreateHost(computer);

        return statisticsComputer;
    }

    private StatisticsComputer FindHost(Computer computer)
    {
        // Names are lower-cased here and in CreateHost, so "DC01" and "dc01" match the same
        // record.
        var hostName = computer.HostName.ToLower();

        // Local entries are searched first so a host created earlier in this run, not yet in the
        // store, is reused instead of added twice.
        var result = context.Computers.Local.FirstOrDefault(local => local.HostName == hostName);
        if (result == null)
            result = context.Computers.FirstOrDefault(stored => stored.HostName == hostName);
        return result;
    }

    private StatisticsComputer CreateHost(Computer computer)
    {
        var result = new StatisticsComputer
        {
            HostName = computer.HostName.ToLower(),
            OSVersion = computer.OSVersion,
            Role = computer.Role,
        };
        context.Computers.Add(result);
        return result;
    }

    private void Add(PotentialProblem problem, StatisticsOriginType originType, StatisticsComputer computer, StatisticsInvestigation investigation)
    {
        Add(problem.Text, problem.Severity, originType, computer, investigation);
    }

    private void Add(StatisticsComputer computer, StatisticsInvestigation investigation)
    {
        // A computer examined without findings is recorded as a NoEvents origin with an empty
        // message and Info severity.
        Add(string.Empty, ProblemSeverity.Info, StatisticsOriginType.NoEvents, computer, investigation);
    }

    /// <summary>
    /// Both overloads funnel here; each call adds exactly one origin linking message, severity,
    /// type, computer and investigation.
    /// </summary>
    private void Add(string message, ProblemSeverity severity, StatisticsOriginType originType, StatisticsComputer computer,
        StatisticsInvestigation investigation)
    {
        StatisticsOrigin origin = new StatisticsOrigin
        {
            Investigation = investigation,
            Message = message,
            Type = originType,
            Computer = computer,
            Severity = severity,
        };

        context.Origins.Add(origin);
    }
}
