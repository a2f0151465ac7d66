using System;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.ScopeProvider;

namespace Ellavan.SQLA.EventsLibrary.Common
{
    public enum ErrorId
    {
        CollectEvent = 1,
        ProcessEvent,
        ProcessOfflineStorage,
        SavePosition,
        SourceAdapterFailed
    }

    /// <summary>
    /// Reports the errors of reading and processing traces through the task's event writer.
    /// </summary>
    public static class TraceEventErrors
    {
        public static void WriteErrorEvent(ErrorId id, Exception error, EventWriter writer)
        {
            writer?.WriteErrorEvent(Message(id), error);
        }

        public static void WriteWarningEvent(ErrorId id, Exception error, EventWriter writer)
        {
            writer?.WriteWarningEvent(Message(id), error);
        }

        public static void WriteTargetErrorEvent(ErrorId id, IServer server, Exception error, EventWriter writer, string target)
        {
            writer?.WriteTargetErrorEvent(target ?? server?.Name, Message(id), error);
        }

        private static string Message(ErrorId id)
        {
            switch (id)
            {
                case ErrorId.CollectEvent:
                    return "Collecting an event failed.";
                case ErrorId.ProcessEvent:
                    return "Processing the events failed.";
                case ErrorId.ProcessOfflineStorage:
                    return "Processing the stored events failed.";
                case ErrorId.SavePosition:
                    return "Saving the read position failed.";
                case ErrorId.SourceAdapterFailed:
                    return "Reading the trace failed.";
                default:
                    return "Applying the event filters failed.";
            }
        }
    }
}
