namespace Ellavan.SQLA.EventsLibrary.Common
{
    /// <summary>
    /// The kinds of events an event processor of a task collects (the names the task's event
    /// processors give); the AD and file system kinds are those of the omit files the products share.
    /// </summary>
    public enum EventType
    {
        NtLogon,
        SqlLogon,
        NtFailedLogon,
        SqlFailedLogon,
        ReadAccessSrv,
        ReadAccessDb,
        Dml,
        Insert,
        Update,
        Delete,
        Truncate,
        Select,
        Execute,
        SQLServerStart,
        ADAdd,
        ADRemove,
        ADModification,
        ADOperation,
        FSWrite,
        FSAttributes,
        FSRead
    }
}
