/*
 * Computes usage statistics from the stored investigations, their origins and the computers behind
 * them. Each public method opens a settings session from the context and disposes it before
 * returning. Investigations are picked by a window on their end date, which is excluded at the
 * start and included at the end. Origins come from joining those investigations to origins and
 * then to computers. Both computer lists and origin lists are reduced to per-role counts by the
 * same flag-based tally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API.Helpers;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.UsageStatistics.Entities;

internal sealed class UsageStatisticsService : IDateRangeService
{
    /// <summary>
    /// Only these three roles are tallied; any other flag set on a computer's role is ignored by
    /// the role counts.
    /// </summary>
    private static readonly ComputerRole[] computerRoles = new[]
    {
        ComputerRole.Domain,
        ComputerRole.CA,
        ComputerRole.SQL
    };

    private readonly IStatisticsContext context;
    private readonly IEnvironment environment;

    public UsageStatisticsService(IStatisticsContext context, IEnvironment environment)
    {
        this.context = context;
        this.environment = environment;
    }

    public bool IsOverlapping(DateTime startDate, DateTime endDate)
    {
        using (context.BeginSettingsSession(false))
        {
            // Counts the matching rows rather than loading them, so this only reports whether any
            // investigation ended inside the window.
            return GetInvestigationsQuery(startDate, endDate).Count() != 0;
        }
    }

    public StatisticsCounters CreateDateRangeQuery()
    {
        using (context.BeginSettingsSession(false))
        {
            // All computers are loaded once, and both the OS-version grouping and the role tally
            // then run over this one list.
            var computers = context.Computers.ToList();

            var counters = new StatisticsCounters();
            counters.SetCountsByName(GetComputersCountPerOSVersion(computers));
            counters.SetCountsByRole(GetComputersRolesCount(computers));
            return counters;
        }
    }

    public StatisticsSnapshot BuildSummary(DateTime startDate)
    {
        using (context.BeginSettingsSession(false))
        {
            // The window length is the retention period, so a 30-day retention gives a window from
            // startDate (excluded) to 30 days later (included).
            var endDate = startDate.AddDays(OriginTypeParser.RetentionPeriod.TotalDays);
            // Materialized so the count, user and average helpers below read one list instead of
            // querying again.
            var investigations = GetInvestigationsQuery(startDate, endDate).ToList();
            var origins = GetOriginsQuery(startDate, endDate);

            var summary = new StatisticsSnapshot();
            summary.SetTitle(environment.OSVersion);
            summary.SetPageCount(investigations.Count());

            summary.SetErrorCount(GetUniqueUsers(investigations));
            summary.SetMaxLatency(GetAverageDaysRange(investigations));
            summary.SetAverageLatency(GetAverageDuration(investigations));

            summary.SetSeverityCounts(GetProblemsInfo(origins.Where(o => o.Type != StatisticsOriginType.System)));
            summary.SetRoleCounts(GetComputersRolesCount(origins));
            return summary;
        }
    }

    private IQueryable<StatisticsInvestigation> GetInvestigationsQuery(DateTime startDate, DateTime endDate)
    {
        // An investigation ending exactly at startDate is left out, while one ending exactly at
        // endDate is kept, so back-to-back windows do not share rows.
        return context.Investigations.Where(x => x.EndDate > startDate && x.EndDate <= endDate);
    }

    private IReadOnlyCollection<StatisticsOrigin> GetOriginsQuery(DateTime startDate, DateTime endDate)
    {
        // The inner joins drop any origin whose investigation or computer has no match, and the
        // computer is joined only as a filter before the origins are selected.
        return GetInvestigationsQuery(startDate, endDate)
            .Join(context.Origins, i => i.Id, o => o.InvestigationId, (i, o) => o)
            .Join(context.Computers, o => o.ComputerId, c => c.Id, (o, c) => new { Origin = o, Computer = c })
            .ToList()
            .Select(j => j.Origin)
            .ToList();
    }

    private int GetUniqueUsers(IEnumerable<StatisticsInvestigation> investigations) =>
        investigations
            .Select(i => i.UserSid)
            .Distinct()
            .Count();

    private double GetAverageDuration(IEnumerable<StatisticsInvestigation> investigations) =>
        investigations
            .Select(i => i.Duration)
            .Average();

    private double GetAverageDaysRange(IEnumerable<StatisticsInvestigation> investigations) =>
        investigations
            .Select(i => (int)i.DaysRange)
            .Average();

    /// <summary>
    /// Groups origins by user, then by origin type, and keeps the lowest severity value in each
    /// type. Each user therefore adds at most one count per type: a user with two origins of one
    /// type at severities 2 and 3 adds 1 under severity 2.
    /// </summary>
    private Dictionary<StatisticsOriginType, Dictionary<ProblemSeverity, int>> GetProblemsInfo(IEnumerable<StatisticsOrigin> origins)
    {
        return origins
            .GroupBy(o => o.Investigation.UserSid, o => o)
            .Aggregate(new Dictionary<StatisticsOriginType, Dictionary<ProblemSeverity, int>>(), (dictionary, userOrigins) =>
            {
                var infos = userOrigins
                    .GroupBy(o => o.Type)
                    .Select(g => new
                    {
                        Type = g.Key,
                        Severity = g.Min(x => x.Severity)
                    });

                foreach (var info in infos)
                {
                    // The inner dictionary is created on the first hit for a type, and later hits
                    // raise the count for that severity or start it at 1.
                    if (dictionary.ContainsKey(info.Type))
                    {
                        dictionary[info.Type][info.Severity] = (dictionary[info.Type].ContainsKey(info.Severity) ? dictionary[info.Type][info.Severity] : 0) + 1;
                    }
                    else
                    {
                        dictionary[info.Type] = new Dictionary<ProblemSeverity, int>
                        {
                            [info.Severity] = 1
                        };
                    }
                }

                return dictionary;
            });
    }

    private Dictionary<ComputerRole, int> GetComputersRolesCount(IEnumerable<StatisticsOrigin> origins)
    {
        // Removes repeats of the same computer within one investigation, so a computer seen in two
        // investigations is counted twice. The hash combines the same two ids the equality
        // compares.
        var computers = origins
            .Distinct(new DelegateComparer<StatisticsOrigin>((o1, o2) => o1.InvestigationId == o2.InvestigationId
                ? o1.ComputerId == o2.ComputerId
                : false,
                o => o.InvestigationId ^ o.ComputerId))
            .Select(o => o.Computer);

        // Resolves to the computer overload, because the query above yields computers.
        return GetComputersRolesCount(computers);
    }

    private Dictionary<string, int> GetComputersCountPerOSVersion(IEnumerable<StatisticsComputer> computers)
    {
        return computers
            .GroupBy(c => c.OSVersion)
            .ToDictionary(g => g.Key, g => g.Count());
    }

    /// <summary>
    /// Each computer adds one to every listed role flag it carries, so a computer that is both
    /// Domain and SQL counts under both. A role that is never seen is left out of the result rather
    /// than set to zero.
    /// </summary>
    private Dictionary<ComputerRole, int> GetComputersRolesCount(IEnumerable<StatisticsComputer> computers)
    {
        return computers
            .Aggregate(new Dictionary<ComputerRole, int>(), (dictionary, computer) =>
            {
                foreach (var role in computerRoles.Where(role => computer.Role.HasFlag(role)))
                {
                    dictionary[role] = (dictionary.ContainsKey(role) ? dictionary[role] : 0) + 1;
                }

                return dictionary;
            });
    }
}
