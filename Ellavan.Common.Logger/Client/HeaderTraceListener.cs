using System.Diagnostics;
using Ellavan.Common.Logger.ObjectModel.HeaderFormatting;

namespace Ellavan.Common.Logger.Client
{
    /// <summary>
    /// A file listener that writes the header line its options ask for before a message.
    /// </summary>
    internal sealed class HeaderTraceListener : TextWriterTraceListener
    {
        private readonly HeaderOptions options;
        private TraceEventType? previousType;

        public HeaderTraceListener(string file, string name, HeaderOptions options)
            : base(file, name)
        {
            this.options = options;
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            if (options.Condition == HeaderConditions.DifferentTypeFromPreviousMessage && previousType != eventType)
                WriteLine(options.MessageProvider.GetHeader(eventType.ToString()));
            previousType = eventType;
            base.TraceEvent(eventCache, source, eventType, id, message);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            TraceEvent(eventCache, source, eventType, id, args == null ? format : string.Format(format, args));
        }
    }
}
