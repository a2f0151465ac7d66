/*
 * Disposable sink for raw event records and logon events, with explicit Flush.
 */
using System;

internal interface IEventLogWriter : IDisposable
{
	void Flush();
	void Write(EventRecord record);
	void WriteLogonEvent(ILogonEvent logonEvent);
}
