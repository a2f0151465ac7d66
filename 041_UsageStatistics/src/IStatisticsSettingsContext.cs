/*
 * Exposes the settings set and opens a disposable session from a boolean.
 */
using System;
using System.Data.Entity;
using Ellavan.ALE.UsageStatistics.Entities;

internal interface IStatisticsSettingsContext
{
    IDbSet<StatisticsSettingsProperty> StatisticsSettings { get; }
    IDisposable BeginSettingsSession(bool flag);
}
