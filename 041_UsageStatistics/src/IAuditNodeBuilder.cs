/*
 * Builds an audit node from either statistics counters or a snapshot, each tagged with a Guid.
 */
using System;
using Ellavan.AuditCore;

internal interface IAuditNodeBuilder
{
    IACNode BuildNodeFromQuery(StatisticsCounters counters, Guid id);
    IACNode BuildNodeFromSummary(StatisticsSnapshot snapshot, Guid id);
}
