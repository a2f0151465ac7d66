/*
 * Holds one collected set of usage figures: a Windows version string, counts of log entries and
 * monitored objects, two per-minute rates, per-origin severity counts and per-role computer
 * counts. Each field has a plain getter and setter with no checks, but the accessor names don't
 * follow the field names, so go by the field each one touches. The two dictionaries are stored and
 * returned by reference, so edits through a returned dictionary show in the snapshot.
 */
using System.Collections.Generic;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.UsageStatistics.Entities;

internal sealed class StatisticsSnapshot
{
    #region Fields

    private string _windowsVersion;
    private int _numberOfLogEntries;
    private int _numberOfMonitoredObjects;
    private double _logEntriesPerMinute;
    private double _monitoredObjectModificationsPerMinute;
    /// <summary>
    /// Outer key is the origin, inner key the severity, value the count; null until set.
    /// </summary>
    private Dictionary<StatisticsOriginType, Dictionary<ProblemSeverity, int>> _reports;
    private Dictionary<ComputerRole, int> _computerRoles;

    #endregion

    #region Accessors

    /// <summary>
    /// Returns the Windows version.
    /// </summary>
    public string GetTitle()
    {
        return _windowsVersion;
    }

    public void SetTitle(string value)
    {
        _windowsVersion = value;
    }

    /// <summary>
    /// Returns the number of log entries.
    /// </summary>
    public int GetPageCount()
    {
        return _numberOfLogEntries;
    }

    public void SetPageCount(int value)
    {
        _numberOfLogEntries = value;
    }

    /// <summary>
    /// Returns the number of monitored objects.
    /// </summary>
    public int GetErrorCount()
    {
        return _numberOfMonitoredObjects;
    }

    public void SetErrorCount(int value)
    {
        _numberOfMonitoredObjects = value;
    }

    /// <summary>
    /// Returns log entries per minute.
    /// </summary>
    public double GetAverageLatency()
    {
        return _logEntriesPerMinute;
    }

    public void SetAverageLatency(double value)
    {
        _logEntriesPerMinute = value;
    }

    /// <summary>
    /// Returns monitored object modifications per minute.
    /// </summary>
    public double GetMaxLatency()
    {
        return _monitoredObjectModificationsPerMinute;
    }

    public void SetMaxLatency(double value)
    {
        _monitoredObjectModificationsPerMinute = value;
    }

    public Dictionary<StatisticsOriginType, Dictionary<ProblemSeverity, int>> GetSeverityCounts()
    {
        return _reports;
    }

    /// <summary>
    /// Keeps the caller's dictionary itself, not a copy.
    /// </summary>
    public void SetSeverityCounts(Dictionary<StatisticsOriginType, Dictionary<ProblemSeverity, int>> value)
    {
        _reports = value;
    }

    public Dictionary<ComputerRole, int> GetRoleCounts()
    {
        return _computerRoles;
    }

    public void SetRoleCounts(Dictionary<ComputerRole, int> value)
    {
        _computerRoles = value;
    }

    #endregion
}
