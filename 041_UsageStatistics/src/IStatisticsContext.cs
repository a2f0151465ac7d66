/*
 * Exposes investigation, origin and computer sets, and opens a disposable session from a boolean.
 */
using System;
using System.Data.Entity;
using Ellavan.ALE.UsageStatistics.Entities;

internal interface IStatisticsContext
{
    IDbSet<StatisticsInvestigation> Investigations { get; }
    IDbSet<StatisticsOrigin> Origins { get; }
    IDbSet<StatisticsComputer> Computers { get; }
    IDisposable BeginSettingsSession(bool flag);
}
