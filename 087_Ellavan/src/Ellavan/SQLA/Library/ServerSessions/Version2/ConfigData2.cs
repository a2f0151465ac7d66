/*
 * Serializable DML audit enums: row limits, a flags mode and include or exclude rules.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Xml.Serialization;

namespace Ellavan.SQLA.Library.ServerSessions.Version2 {
    [Serializable]
    public enum DMLAuditMaximumRows {
        Row10,
        Row100,
        Row1000,
        RowAll
    }

    /// <summary>
    /// As flags, Trigger|Triggerless gives 3, and None (0) means neither bit is set.
    /// </summary>
    [Flags]
    public enum DMLMode {
        None = 0,
        Trigger = 1,
        Triggerless = 2
    }

    [Serializable]
    public enum DMLRuleType {
        Include,
        Exclude
    }
}
