/*
 * Converts task status, log event level and email report type values between the common/core enums
 * and the service contract enums. Each enum pair is mapped once into a static dictionary built by
 * EnumExtensions.GetMappedValues. Each Convert overload looks its value up through GetKeyValue,
 * passing a text label for that lookup. Email report types are instead translated flag by flag.
 * The overloads share the name Convert and are chosen by the argument's enum type.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Services.Interfaces;
using EmailReportType = Ellavan.Spa.Services.Interfaces.EmailReportType;
using TaskStatus = Ellavan.Spa.Common.TaskStatus;
using LogEventLevel = Ellavan.Spa.Common.Core.Logging.LogEventLevel;

namespace Ellavan.Spa.Core.Services
{
    public static class TypeConverter
    {
        /// <summary>
        /// All five dictionaries are read-only after type initialization and shared by every
        /// caller.
        /// </summary>
        private static readonly IDictionary<TaskStatus, Ellavan.Spa.Services.Interfaces.TaskStatus> taskStatus = EnumExtensions
          .GetMappedValues<TaskStatus, Ellavan.Spa.Services.Interfaces.TaskStatus>();

        private static readonly IDictionary<LogEventLevel, Ellavan.Spa.Services.Interfaces.LogEventLevel> logEventLevel = EnumExtensions
          .GetMappedValues<LogEventLevel, Ellavan.Spa.Services.Interfaces.LogEventLevel>();

        /// <summary>
        /// Reverse map for log levels, used by the contract-to-core overload.
        /// </summary>
        private static readonly IDictionary<Ellavan.Spa.Services.Interfaces.LogEventLevel, LogEventLevel> sourceEventLevel = EnumExtensions
          .GetMappedValues<Ellavan.Spa.Services.Interfaces.LogEventLevel, LogEventLevel>();

        public static Ellavan.Spa.Services.Interfaces.TaskStatus Convert(TaskStatus source)
        {
            return taskStatus.GetKeyValue(source, "TaskStatusСonverter(services => core)");
        }

        /// <summary>
        /// Declared below a method, but as a static field initializer it is still set before any
        /// Convert runs.
        /// </summary>
        private static readonly IDictionary<Ellavan.Spa.Common.Core.Tasks.TaskStatus, Ellavan.Spa.Services.Interfaces.TaskStatus> hostTaskStatus = EnumExtensions
          .GetMappedValues<Ellavan.Spa.Common.Core.Tasks.TaskStatus, Ellavan.Spa.Services.Interfaces.TaskStatus>();

        /// <summary>
        /// The host task managers' status (005's TaskService) as the contract's.
        /// </summary>
        public static Ellavan.Spa.Services.Interfaces.TaskStatus Convert(Ellavan.Spa.Common.Core.Tasks.TaskStatus source)
        {
            return hostTaskStatus.GetKeyValue(source, "TaskStatusСonverter(host => services)");
        }

        public static Ellavan.Spa.Common.Core.Configurations.Interfaces.EmailReportType Convert(EmailReportType source)
        {
            // Starts from None and ORs in only Summary and Attachment, so any other source bits
            // are dropped; for example Summary|Attachment maps to both target flags, and a value
            // with neither maps to None.
            Ellavan.Spa.Common.Core.Configurations.Interfaces.EmailReportType result = Ellavan.Spa.Common.Core.Configurations.Interfaces.EmailReportType.None;
            if (source.HasFlag(EmailReportType.Summary)) result |= Ellavan.Spa.Common.Core.Configurations.Interfaces.EmailReportType.Summary;
            if (source.HasFlag(EmailReportType.Attachment)) result |= Ellavan.Spa.Common.Core.Configurations.Interfaces.EmailReportType.Attachment;
            return result;
        }

        public static Ellavan.Spa.Services.Interfaces.LogEventLevel Convert(LogEventLevel source)
        {
            return logEventLevel.GetKeyValue(source, "LogEventLevelСonverter(services => core)");
        }

        public static LogEventLevel Convert(Ellavan.Spa.Services.Interfaces.LogEventLevel source)
        {
            return sourceEventLevel.GetKeyValue(source, "LogEventLevelСonverter(core => services)");
        }
    }
}
