/*
 * Contract for sinks that accept one log event record per call.
 */
#nullable disable
namespace Ellavan.UAVR.Common.EventLog
{
    public interface ILogWriter
    {
        void AppendRecord(LogEventInfo record);
    }
}
