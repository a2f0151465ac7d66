/*
 * Builds the diagnostic log events the host raises, one factory method per event kind. Each method
 * creates a new LogEventInfo, fills its insertion-string array from the arguments, and sets a
 * fixed Id, category and level. Nothing is cached or shared between calls, so changing one
 * returned event cannot affect another. Free-text error and warning messages pass through
 * EventsHelper.Normalize before they are stored, while item names, session names and recipients go
 * in as given. Every method in the class returns a different Id. HostLogEventFactory and
 * HostLogUtils call these methods rather than building events themselves.
 */
namespace Ellavan.Spa.Core.Logging
{
	using Ellavan.Spa.Common;
	using Ellavan.Spa.Common.Core.Logging;

	using System;

	/// <summary>
	///     Creates diagnostics log events raised by the host service.
	/// </summary>
	public static class HostEventsHelper
	{
        #region Common Service Events

        /// <summary>
        /// Takes no insertion strings: the empty array means the event carries only its Id,
        /// category and level. It shares the Service category and Info level with the stop event
        /// below, and the two differ only in Id (1101 versus 1102).
        /// </summary>
        public static LogEventInfo GetCommonStartServiceEvent()
        {
            return new LogEventInfo(new string[0])
            {
                Id = 1101,
                Category = EventCategories.Service,
                Level = LogEventLevel.Info
            };
        }

        public static LogEventInfo GetCommonStopServiceCommonEvent()
        {
            return new LogEventInfo(new string[0])
            {
                Id = 1102,
                Category = EventCategories.Service,
                Level = LogEventLevel.Info
            };
        }

        /// <summary>
        /// Same message layout as GetCommonUnexpectedError (one normalized string), but it is
        /// logged as Critical with Id 1103 rather than as Error with 1104.
        /// HostLogUtils.LogCommonServiceUnexpectedError writes this event without first checking
        /// for a core service outage.
        /// </summary>
        public static LogEventInfo GetCommonServiceUnexpectedError(string errorMsg)
        {
            return new LogEventInfo(new[] { EventsHelper.Normalize(errorMsg) })
            {
                Id = 1103,
                Category = EventCategories.Service,
                Level = LogEventLevel.Critical
            };
        }

        public static LogEventInfo GetCommonUnexpectedError(string errorMsg)
        {
            return new LogEventInfo(new[] 
            { 
                EventsHelper.Normalize(errorMsg)
            })
            {
                Id = 1104,
                Category = EventCategories.Service,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// HostLogUtils writes this event instead of the 1104 error when CoreUtils classifies the
        /// exception as core service unavailability, so such outages are recorded at Warning rather
        /// than Error.
        /// </summary>
        public static LogEventInfo GetCommonConfigurationServiceCommunicationError(string errorMsg)
        {
            return new LogEventInfo(new[] 
            { 
                EventsHelper.Normalize(errorMsg)
            })
            {
                Id = 1105,
                Category = EventCategories.Service,
                Level = LogEventLevel.Warning
            };
        }

        #endregion

        #region Host Service Events

        /// <summary>
        /// Host counterpart of GetCommonUnexpectedError, with the same single normalized message
        /// and Error level but Id 1119. HostLogUtils.LogUnexpectedError writes this event for any
        /// exception that is not an outage.
        /// </summary>
        public static LogEventInfo GetUnexpectedError(string errorMsg)
        {
            return new LogEventInfo(new[] { EventsHelper.Normalize(errorMsg) })
            {
                Id = 1119,
                Category = EventCategories.Service,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// Warning-level event written by HostLogUtils.LogIfCoreServiceUnavailableError. Id 1120
        /// keeps it apart from the 1105 event in the common section, which has the same shape.
        /// </summary>
        public static LogEventInfo GetConfigurationServiceCommunicationError(string errorMsg)
        {
            return new LogEventInfo(new[] { EventsHelper.Normalize(errorMsg) })
            {
                Id = 1120,
                Category = EventCategories.Service,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// Holds two insertion strings in a fixed order: the item name exactly as passed, then the
        /// normalized error text. The upgrade, validate, remove and connect item errors use the
        /// same layout, so their insertion strings line up position for position.
        /// </summary>
        public static LogEventInfo GetAddItemError(string itemName, string errorMsg)
        {
            return new LogEventInfo(new[] 
            { 
                itemName,
                EventsHelper.Normalize(errorMsg)
            })
            {
                Id = 1108,
                Category = EventCategories.Service,
                Level = LogEventLevel.Critical
            };
        }

        /// <summary>
        /// Same two-string layout as the add error, also at Critical, with Id 1109.
        /// </summary>
        public static LogEventInfo GetUpgradeItemError(string itemName, string errorMsg)
        {
            return new LogEventInfo(new[] 
            { 
                itemName,
                EventsHelper.Normalize(errorMsg)
            })
            {
                Id = 1109,
                Category = EventCategories.Service,
                Level = LogEventLevel.Critical
            };
        }

        public static LogEventInfo GetValidateItemError(string itemName, string errorMsg)
        {
            return new LogEventInfo(new[] 
            { 
                itemName,
                EventsHelper.Normalize(errorMsg)
            })
            {
                Id = 1110,
                Category = EventCategories.Service,
                Level = LogEventLevel.Critical
            };
        }

        /// <summary>
        /// A failed removal is logged at Warning, whereas the add, upgrade, validate and connect
        /// failures are logged at Critical.
        /// </summary>
        public static LogEventInfo GetRemoveItemError(string itemName, string errorMsg)
        {
            return new LogEventInfo(new[] 
            { 
                itemName,
                EventsHelper.Normalize(errorMsg)
            })
            {
                Id = 1111,
                Category = EventCategories.Service,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// Here the single value is normalized even though it identifies an item, while the
        /// item-error methods above pass itemName through unchanged.
        /// </summary>
        public static LogEventInfo GetDuplicateItemWarning(string itemValue)
        {
            return new LogEventInfo(new[] 
            { 
                EventsHelper.Normalize(itemValue)
            })
            {
                Id = 1112,
                Category = EventCategories.Service,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// Carries no insertion strings, so only the Id 1113 and the Warning level tell it apart
        /// from other events.
        /// </summary>
        public static LogEventInfo GetIncompleteSyncTaskEvent()
        {
            return new LogEventInfo(new string[0])
            {
                Id = 1113,
                Category = EventCategories.Service,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// Filed under the Email category rather than Service. The recipient is stored
        /// unnormalized, ahead of the normalized error.
        /// </summary>
        public static LogEventInfo GetSendEmailError(string recepient, string error)
        {
            return new LogEventInfo(new[] 
            { 
                recepient,
                EventsHelper.Normalize(error)
            })
            {
                Id = 1121,
                Category = EventCategories.Email,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// Uses the same Email category and Warning level as GetSendEmailError, but carries only
        /// the normalized error and no recipient.
        /// </summary>
        public static LogEventInfo GetSendEmailUnexpectedError(string error)
        {
            return new LogEventInfo(new[] 
            { 
                EventsHelper.Normalize(error)
            })
            {
                Id = 1122,
                Category = EventCategories.Email,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// First of three Maintenance-category events. This one is logged at Warning, while the
        /// reader and record errors below are logged at Critical.
        /// </summary>
        public static LogEventInfo GetCannotDeleteTemporaryDataEvent(string error)
        {
            return new LogEventInfo(new []
            {
                EventsHelper.Normalize(error)
            })
            {
                Id = 1123,
                Category = EventCategories.Maintenance,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// The trailing comma after the element is allowed in C# array initializers and leaves the
        /// array with one element.
        /// </summary>
        public static LogEventInfo GetOpenReaderError(string error)
        {
            return new LogEventInfo(new[]
            {
                 EventsHelper.Normalize(error),
            })
            {
                Id = 1124,
                Category = EventCategories.Maintenance,
                Level = LogEventLevel.Critical
            };
        }

        /// <summary>
        /// Same one-message Maintenance layout and Critical level as GetOpenReaderError, differing
        /// only in Id (1125).
        /// </summary>
        public static LogEventInfo GetLoadRecordError(string error)
        {
            return new LogEventInfo(new[]
            {
                EventsHelper.Normalize(error)
            })
            {
                Id = 1125,
                Category = EventCategories.Maintenance,
                Level = LogEventLevel.Critical
            };
        }

        /// <summary>
        /// Same two-string layout as the other item errors, at Critical with Id 1126.
        /// </summary>
        public static LogEventInfo GetConnectItemError(string itemName, string error)
        {
            return new LogEventInfo(new[] 
            { 
                itemName,
                EventsHelper.Normalize(error)
            })
            {
                Id = 1126,
                Category = EventCategories.Service,
                Level = LogEventLevel.Critical
            };
        }
        #endregion

        #region SIT Service

        /// <summary>
        /// The SIT events come in error/warning pairs: common 1127/1128, container 1129/1130 and
        /// item 1131/1132. Each pair shares the one-message layout and differs only in Id and in
        /// Critical versus Warning.
        /// </summary>
        public static LogEventInfo GetSitCommonError(string error)
        {
            return new LogEventInfo(
                new[] { EventsHelper.Normalize(error) })
                       {
                           Id = 1127, 
                           Category = EventCategories.Service, 
                           Level = LogEventLevel.Critical, 
                       };
        }

        public static LogEventInfo GetSitCommonWarning(string warning)
        {
            return new LogEventInfo(
                new[] { EventsHelper.Normalize(warning) })
                       {
                           Id = 1128, 
                           Category = EventCategories.Service, 
                           Level = LogEventLevel.Warning, 
                       };
        }

        public static LogEventInfo GetSitContainerError(string error)
        {
            return new LogEventInfo(new[] { EventsHelper.Normalize(error) })
                       {
                           Id = 1129, Category = EventCategories.Service, Level = LogEventLevel.Critical, 
                       };
        }

        public static LogEventInfo GetSitContainerWarning(string warning)
        {
            return new LogEventInfo(
                new[] { EventsHelper.Normalize(warning) })
                       {
                           Id = 1130, Category = EventCategories.Service, Level = LogEventLevel.Warning, 
                       };
        }

        public static LogEventInfo GetSitItemError(string error)
        {
            return new LogEventInfo(new[] { EventsHelper.Normalize(error) })
                       {
                           Id = 1131, Category = EventCategories.Service, Level = LogEventLevel.Critical, 
                       };
        }

        public static LogEventInfo GetSitItemWarning(string warning)
        {
            return new LogEventInfo(new[] { EventsHelper.Normalize(warning) })
                       {
                           Id = 1132, Category = EventCategories.Service, Level = LogEventLevel.Warning, 
                       };
        }

        /// <summary>
        /// Historical-session imports carry two strings: the session as passed, then the normalized
        /// message. Id 1133 marks container errors, 1134 item warnings and 1135 item errors.
        /// </summary>
        public static LogEventInfo GetSitContainerImportHistoricalSessionError(string session, string error)
        {
            return new LogEventInfo(
                new[] { session, EventsHelper.Normalize(error) })
                       {
                           Id = 1133, 
                           Category = EventCategories.Service, 
                           Level = LogEventLevel.Critical, 
                       };
        }

        public static LogEventInfo GetSitItemImportHistoricalSessionWarning(string session, string warning)
        {
            return new LogEventInfo(
                new[] { session, EventsHelper.Normalize(warning) })
                       {
                           Id = 1134, 
                           Category = EventCategories.Service, 
                           Level = LogEventLevel.Warning, 
                       };
        }

        public static LogEventInfo GetSitItemImportHistoricalSessionError(string session, string error)
        {
            return new LogEventInfo(new[] { session, EventsHelper.Normalize(error) })
                       {
                           Id = 1135, 
                           Category = EventCategories.Service, 
                           Level = LogEventLevel.Critical, 
                       };
        }

        #endregion
        #region Collection Tasks

        /// <summary>
        /// Collection-task events carry no insertion strings. Their Ids run 2010 for start, then
        /// 2011 for success, 2012 for warning and 2013 for error, although the methods below are
        /// declared in the order error, warning, success.
        /// </summary>
        public static LogEventInfo GetCollectionStartEvent()
        {
            return new LogEventInfo(
                new string[0])
                       {
                           Id = 2010, 
                           Category = EventCategories.Service, 
                           Level = LogEventLevel.Info, 
                       };
        }

        public static LogEventInfo GetCollectionCompleteErrorEvent()
        {
            return new LogEventInfo(
                new string[0])
                       {
                           Id = 2013,
                           Category = EventCategories.Service,
                           Level = LogEventLevel.Critical,
                       };
        }

        public static LogEventInfo GetCollectionCompleteWarningEvent()
        {
            return new LogEventInfo(
                new string[0])
                       {
                           Id = 2012,
                           Category = EventCategories.Service,
                           Level = LogEventLevel.Warning,
                       };
        }
        public static LogEventInfo GetCollectionCompleteSuccessEvent()
        {
            return new LogEventInfo(
                new string[0])
                       {
                           Id = 2011,
                           Category = EventCategories.Service,
                           Level = LogEventLevel.Info,
                       };
        }


        #endregion
        
		/// <summary>
		/// Public, mutable static field with no initializer, so it holds null until some code
		/// assigns an array to it.
		/// </summary>
		public static int[] HostSpecialInsertionStringIds;
    }

}
