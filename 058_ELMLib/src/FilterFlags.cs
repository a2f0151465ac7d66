using System;

namespace ELMLib
{
    /// <summary>
    /// Which criteria of a Filter are in use.
    /// </summary>
    [Flags]
    public enum FilterFlags
    {
        NONE = 0,
        FILTER_USE_EVENT_ID = 1,
        FILTER_USE_EVENT_TYPE = 2,
        FILTER_USE_CATEGORY = 4,
        FILTER_USE_SOURCE = 8,
        FILTER_USE_USER = 16,
        FILTER_USE_COMPUTER = 32,
        FILTER_USE_STRINGS = 64,
        FILTER_USE_LEVEL = 128
    }

    /// <summary>
    /// The classic event log entry types, as bits.
    /// </summary>
    [Flags]
    public enum EventType
    {
        NONE = 0,
        EVENTLOG_ERROR_TYPE = 1,
        EVENTLOG_WARNING_TYPE = 2,
        EVENTLOG_INFORMATION_TYPE = 4,
        EVENTLOG_AUDIT_SUCCESS = 8,
        EVENTLOG_AUDIT_FAILURE = 16
    }

    public enum RuleType
    {
        RealTimeAlerts,
        Archiving,
        Alert,
        Duplication,
        RepositoryAndDatabase,
        RuleCategory,
        User
    }
}
