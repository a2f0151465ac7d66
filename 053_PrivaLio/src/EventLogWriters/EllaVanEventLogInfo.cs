namespace PrivaLio.EventLogWriters
{
    /// <summary>
    /// What an event log entry of a product tells: the managed object it is about and the server
    /// where it was detected.
    /// </summary>
    public class EllaVanEventLogInfo
    {
        public string ManagedObject = string.Empty;
        public string WhereDetected = string.Empty;
    }
}
