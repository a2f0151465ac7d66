/*
 * Checks whether two dates overlap, and builds a counters query and a snapshot for a given date.
 */
using System;

internal interface IDateRangeService
{
    bool IsOverlapping(DateTime first, DateTime second);
    StatisticsCounters CreateDateRangeQuery();
    StatisticsSnapshot BuildSummary(DateTime date);
}
