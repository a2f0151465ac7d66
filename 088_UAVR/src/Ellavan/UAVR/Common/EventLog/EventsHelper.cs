/*
 * Builds LogEventInfo records for common warnings, errors and service start and stop. Each record
 * gets a fixed Id, Category.Common and a level. The string arguments become the record's
 * parameters in the order they are passed, so a consumer can read them by position.
 */
namespace Ellavan.UAVR.Common.EventLog
{
    public class EventsHelper
    {
        /// <summary>
        /// This constant is not used by any of the methods below.
        /// </summary>
        public const string AllTargetGuid = "a3a7b447-337a-4254-917c-06cb684897a2"; // must not be changed
  

        /// <summary>
        /// Parameters are managed object, item, target and message, in that order. Id 2001 is for
        /// warnings, and the matching error is 2002.
        /// </summary>
        public static LogEventInfo GetCommonWarningEvent(string managedObject, string itemValue, string target, string warning)
        {
            return new LogEventInfo(managedObject, itemValue, target, warning)
                { Id = 2001, Category = Category.Common, Level = LogEventLevel.Warn };
        }

        public static LogEventInfo GetCommonErrorEvent(string managedObject, string itemValue, string target, string error)
        {
            return new LogEventInfo(managedObject, itemValue, target, error)
                { Id = 2002, Category = Category.Common, Level = LogEventLevel.Error };
        }

        /// <summary>
        /// The target parameter is dropped, leaving three parameters. Ids 2008 and 2009 are for the
        /// warning and error forms.
        /// </summary>
        public static LogEventInfo GetCommonWarningWithoutTargetEvent(string managedObject, string itemValue, string warning)
        {
            return new LogEventInfo(managedObject, itemValue, warning)
                { Id = 2008, Category = Category.Common, Level = LogEventLevel.Warn };
        }

        public static LogEventInfo GetCommonErrorWithoutTargetEvent(string managedObject, string itemValue, string error)
        {
            return new LogEventInfo(managedObject, itemValue, error)
                { Id = 2009, Category = Category.Common, Level = LogEventLevel.Error };
        }

        /// <summary>
        /// "-" fills the item slot, so the message stays third, as in the without-target forms.
        /// </summary>
        public static LogEventInfo GetCommonWarningWithoutItemEvent(string managedObject, string warning)
        {
            return new LogEventInfo(managedObject, "-", warning)
                { Id = 2006, Category = Category.Common, Level = LogEventLevel.Warn };
        }

        public static LogEventInfo GetCommonErrorWithoutItemEvent(string managedObject, string error)
        {
            return new LogEventInfo(managedObject, "-", error)
                { Id = 2007, Category = Category.Common, Level = LogEventLevel.Error };
        }

        /// <summary>
        /// The message is the only parameter, and the event is logged at Warn level with id 2005.
        /// </summary>
        public static LogEventInfo GetCommonWarningWithoutMoEvent(string error)
        {
            return new LogEventInfo(error) { Id = 2005, Category = Category.Common, Level = LogEventLevel.Warn };
        }

        /// <summary>
        /// There are no parameters, so the list is empty. Start uses id 1001 and stop uses 1002.
        /// </summary>
        public static LogEventInfo GetStartServiceEvent()
        {
            return new LogEventInfo() { Id = 1001, Category = Category.Common, Level = LogEventLevel.Info };
        }

        public static LogEventInfo GetStopServiceEvent()
        {
            return new LogEventInfo() { Id = 1002, Category = Category.Common, Level = LogEventLevel.Info };
        }
    }
}
