/*
 * A log writer that discards every record it is given.
 */
namespace Ellavan.UAVR.Common.EventLog
{
    public class EmptyLogWriter : ILogWriter
    {
        public void AppendRecord(LogEventInfo record) { }
    }
}
