/*
 * Builds the standard common-category events, each with a fixed id, level and MessageIndex.
 * Parameters go in with the target first and the message text second. EventLogWriterWrapper reads
 * them in that order when it picks the filter target and the argument to prefix. Task start and
 * completion events carry no parameters and rely on the writer to supply the plan and item
 * strings.
 */
using System.Reflection;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Vma.Common.Logging
{
    public class EventsHelper
    {
        /// <summary>
        /// Computed once when the type is initialised. The "without target" events put it where a
        /// target would go.
        /// </summary>
        private static readonly string sourceName = Assembly.GetExecutingAssembly().GetName().Name;

        private static string GetSourceName()
        {
            return sourceName;
        }
            
        /// <summary>
        /// MessageIndex 3 with parameters [target, error]: the writer inserts only the plan ahead
        /// of them, and the wrapper filters on this target.
        /// </summary>
        public static LogEventInfo GetCommonErrorEvent(string error, string target)
        {
            return new LogEventInfo(target, error)
            {
                MessageIndex = 3,
                Id = 2002,
                Category = Category.Common,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetCommonWarningEvent(string warning, string target)
        {
            return new LogEventInfo(target, warning)
            {
                MessageIndex = 3,
                Id = 2001,
                Category = Category.Common,
                Level = LogEventLevel.Warn
            };
        }

        /// <summary>
        /// MessageIndex 1 gives the wrapper a null message and target. The writer inserts nothing,
        /// because 1 minus one parameter leaves no room.
        /// </summary>
        public static LogEventInfo GetCommonWarningWithoutMo(string warning)
        {
            return new LogEventInfo(warning)
            {
                MessageIndex = 1,
                Id = 2005,
                Category = Category.Common,
                Level = LogEventLevel.Warn
            };
        }


        /// <summary>
        /// Same layout as GetCommonWarningEvent, with the assembly name in the target slot.
        /// </summary>
        public static LogEventInfo GetCommonWarningWithoutTargetEvent(string warning)
        {
            return new LogEventInfo(GetSourceName(), warning)
            {
                MessageIndex = 3,
                Id = 2006,
                Category = Category.Common,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo GetCommonErrorWithoutTargetEvent(string error)
        {
            return new LogEventInfo(GetSourceName(), error)
            {
                MessageIndex = 3,
                Id = 2007,
                Category = Category.Common,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// MessageIndex 2 with one parameter: the writer inserts only the plan name, and the
        /// wrapper passes a null target to the filter.
        /// </summary>
        public static LogEventInfo GetCommonWarningWithoutTargetsEvent(string warning)
        {
            return new LogEventInfo(warning)
            {
                MessageIndex = 2,
                Id = 2003,
                Category = Category.Common,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo GetCommonErrorWithoutTargetsEvent(string error)
        {
            return new LogEventInfo(error)
            {
                MessageIndex = 2,
                Id = 2004,
                Category = Category.Common,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// MessageIndex 0 with no parameters: the wrapper first appends an empty string to carry
        /// the prefix, then the writer inserts every non-empty extra string ahead of it.
        /// </summary>
        public static LogEventInfo GetStartTaskEvent()
        {
            return new LogEventInfo()
            {
                MessageIndex = 0,
                Id = 2010,
                Category = Category.Common,
                Level = LogEventLevel.Info
            };
        }

        public static LogEventInfo GetTaskSuccessfullyCompletedEvent()
        {
            return new LogEventInfo()
            {
                MessageIndex = 0,
                Id = 2011,
                Category = Category.Common,
                Level = LogEventLevel.Info
            };
        }

        public static LogEventInfo GetTaskCompletedWithErrorsEvent()
        {
            return new LogEventInfo()
            {
                MessageIndex = 0,
                Id = 2013,
                Category = Category.Common,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetTaskCompletedWithWarningsEvent()
        {
            return new LogEventInfo()
            {
                MessageIndex = 0,
                Id = 2012,
                Category = Category.Common,
                Level = LogEventLevel.Warn
            };
        }
    }
}
