/// <summary>
/// Turns raw event-log records into event objects by event ID, passing the constructor's source
/// name along to each one. CreateEvent maps IDs 528 and 540 to the basic mapper and 4624 to the
/// detailed one. CreateRecord maps 538, 551, 4634 and 4647 to four record types. Any other ID
/// throws ArgumentException with the ID in its message.
/// </summary>
internal sealed class LogonEventFactory : IEventFactory<LogonSessionManagement.Events.EventLogRecord> {
    private readonly string sourceName;
    public LogonEventFactory(string sourceName) {
        this.sourceName = sourceName;
    }
    public ILogonEvent CreateEvent(LogonSessionManagement.Events.EventLogRecord record) {
        switch (record.EventID) {
        case 528:
        case 540:
            return new LogonEventBasicMapper(sourceName, record);
        case 4624:
            return new LogonEventDetailedMapper(sourceName, record);
        default:
            throw new System.ArgumentException(string.Format(StringTable.lo(342294292), record.EventID));
        }
    }
    public EventRecord CreateRecord(LogonSessionManagement.Events.EventLogRecord record) {
        // Only CreateRecord checks for a null record.
        if (record == null) {
            throw new System.ArgumentNullException(StringTable.lo(342294389));
        }
        switch (record.EventID) {
        case 538:
            return new SimpleLogonEvent(sourceName, record);
        case 551:
            return new FullLogonEvent(sourceName, record);
        case 4634:
            return new LogoffRecord(sourceName, record);
        case 4647:
            return new UserLogoffRecord(sourceName, record);
        default:
            throw new System.ArgumentException(string.Format(StringTable.lo(342294346), record.EventID));
        }
    }
}
