using System;

namespace Ellavan.Spa.Common.Core
{
    /// <summary>
    /// A service's event log: its source and log name.
    /// </summary>
    public class EventLogInfo
    {
        public EventLogInfo(string source, string logName)
        {
            Source = source;
            LogName = logName;
        }

        public string Source { get; private set; }

        public string LogName { get; private set; }
    }

    public interface IProductInfo
    {
        string ProductName { get; }

        int SubProductCode { get; }

        string SubProductName { get; }

        Guid AuditSystemId { get; }

        string AuditSystemName { get; }

        string FolderName { get; }

        Version Version { get; }

        EventLogInfo AuditSystemEventLog { get; }
    }

    /// <summary>
    /// What a Windows service hosts: opened at start, closed within the timeout at stop.
    /// </summary>
    public interface IServiceHost
    {
        void Open();

        void Close(TimeSpan timeout);
    }
}
