using System;
using System.Threading.Tasks;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.AuditCore;
using Ellavan.AuditCore.ComponentsLib;

/// <summary>
/// Sends the statistics when the program starts, with usage statistics on: each whole week since
/// the last successful send that has investigations goes as a summary, then the computer counters;
/// the send date moves on week by week, so a failed week is sent again next time.
/// </summary>
internal sealed class UsageStatisticsService2 : IBackgroundService, IDisposable
{
    private readonly IDateRangeService dateRange;
    private readonly ITimestampedRecord record;
    private readonly IAuditNodeBuilder nodeBuilder;
    private readonly ISettings settings;
    private readonly IEnvironment environment;
    private readonly Task sending;

    public UsageStatisticsService2(IDateRangeService dateRange, ITimestampedRecord record, IAuditNodeBuilder nodeBuilder, ISettings settings, IEnvironment environment)
    {
        this.dateRange = dateRange;
        this.record = record;
        this.nodeBuilder = nodeBuilder;
        this.settings = settings;
        this.environment = environment;
        sending = Task.Run(() => Send());
    }

    public void Dispose()
    {
        try
        {
            sending.Wait();
        }
        catch (AggregateException ex)
        {
            Logger.Debug(ex.MakeErrorMessage("Usage statistics were not sent"));
        }
    }

    /// <summary>
    /// Gives the number of weeks sent.
    /// </summary>
    internal int Send()
    {
        if (!settings.UsageStatistics)
            return 0;

        var now = environment.NowDateTime;
        var start = record.GetCreatedAt();
        var id = record.GetTrackingId();
        var sent = 0;
        while (start + OriginTypeParser.RetentionPeriod <= now)
        {
            if (dateRange.IsOverlapping(start, start + OriginTypeParser.RetentionPeriod))
            {
                using (var summary = nodeBuilder.BuildNodeFromSummary(dateRange.BuildSummary(start), id))
                    UsageStatisticsClient.Send(summary);
                sent++;
            }

            start += OriginTypeParser.RetentionPeriod;
            record.SetCreatedAt(start);
        }

        if (sent != 0)
        {
            using (var counters = nodeBuilder.BuildNodeFromQuery(dateRange.CreateDateRangeQuery(), id))
                UsageStatisticsClient.Send(counters);
            record.SetUpdatedAt(now);
        }

        return sent;
    }
}
