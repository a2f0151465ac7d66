/*
 * Declares a disposable session that accepts events as strings or EventLogRecords, or whole files,
 * followed by Commit.
 */
using System;

using LogonSessionManagement.Events;

namespace LogonSessionManagement.Interfaces
{
    public interface ILogonProcessingSession : IDisposable
    {
        void RegisterEvent(string rawEvent);
        void RegisterEvent(EventLogRecord rawEvent);
        void RegisterFile(string filePath);

        void Commit();
    }
}
