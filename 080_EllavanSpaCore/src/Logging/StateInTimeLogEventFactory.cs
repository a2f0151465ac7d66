/*
 * Builds log event descriptions for a fixed set of error and warning cases by passing each message
 * to a static helper. General, container and item cases go to HostEventsHelper, and item
 * collection cases go to EventsHelper. The three historical-session methods first turn the session
 * time into local time and format it as a string that includes the time zone. They then pass that
 * string along with the message. The class keeps no state besides a fixed array of insertion
 * string ids.
 */
using System;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.Spa.Core.Logging
{
    public class StateInTimeLogEventFactory : IStateInTimeLogEventFactory
    {
        /// <summary>
        /// Holds the single id 1. Every call to GetSpecialInsertionStringIds, on any instance,
        /// returns this same array object.
        /// </summary>
        private static readonly int[] SpecialInsertionStringIds = {1};

        public int[] GetSpecialInsertionStringIds()
        {
            return SpecialInsertionStringIds;
        }

        public LogEventInfo GetCommonError(string error)
        {
            return HostEventsHelper.GetSitCommonError(error);
        }

        public LogEventInfo GetCommonWarning(string warning)
        {
            return HostEventsHelper.GetSitCommonWarning(warning);
        }

        public LogEventInfo GetContainerError(string error)
        {
            return HostEventsHelper.GetSitContainerError(error);
        }

        public LogEventInfo GetContainerWarning(string warning)
        {
            return HostEventsHelper.GetSitContainerWarning(warning);
        }

        public LogEventInfo GetItemError(string error)
        {
            return HostEventsHelper.GetSitItemError(error);
        }

        public LogEventInfo GetItemWarning(string warning)
        {
            return HostEventsHelper.GetSitItemWarning(warning);
        }

        /// <summary>
        /// The three collection methods use EventsHelper instead of HostEventsHelper, unlike the
        /// other item methods.
        /// </summary>
        public LogEventInfo GetItemCollectError(string error)
        {
            return EventsHelper.GetCollectSitError(error);
        }

        public LogEventInfo GetItemCollectFailed(string error)
        {
            return EventsHelper.GetCollectSitFailed(error);
        }

        public LogEventInfo GetItemCollectWarning(string error)
        {
            return EventsHelper.GetCollectSitWarning(error);
        }

        public LogEventInfo GetContainerImportHistoricalSessionError(DateTime session, string error)
        {
            // ToLocalTime treats an Unspecified-kind value as UTC and leaves a Local-kind value
            // unchanged. Either way, the formatted string is in the machine's time zone.
            var dateStr = DateTimeHelper.GetDateTimeWithTimeZoneString(session.ToLocalTime());
            return HostEventsHelper.GetSitContainerImportHistoricalSessionError(dateStr, error);
        }

        public LogEventInfo GetItemImportHistoricalSessionWarning(DateTime session, string warning)
        {
            // Same local-time conversion and formatting as the container error case, so all
            // historical-session messages show the session time the same way.
            var dateStr = DateTimeHelper.GetDateTimeWithTimeZoneString(session.ToLocalTime());
            return HostEventsHelper.GetSitItemImportHistoricalSessionWarning(dateStr, warning);
        }

        public LogEventInfo GetItemImportHistoricalSessionError(DateTime session, string error)
        {
            var dateStr = DateTimeHelper.GetDateTimeWithTimeZoneString(session.ToLocalTime());
            return HostEventsHelper.GetSitItemImportHistoricalSessionError(dateStr, error);
        }
    }
}
