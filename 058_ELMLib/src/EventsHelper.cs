/*
 * Factory methods for the common event records, each fixing an event id, the Common category and a
 * level. Ids: 2001 warning and 2002 error with a caller target; 2005 warning with only a message;
 * 2006 warning and 2007 error with the fixed target CommonInfoRecord; 2010 task start, 2011
 * success, 2012 completed with warnings and 2013 completed with errors, these four with no
 * parameters.
 */
using Ellavan.UAVR.Common.EventLog;

namespace ELMLib
{
	public class EventsHelper
	{
		/// <summary>
		/// Error and Warn events made here are skipped by EventLogWriter.AppendRecord, so they
		/// reach only other writers.
		/// </summary>
		public static LogEventInfo GetCommonErrorEvent(string error, string target)
		{
			return new LogEventInfo(target, error) { Id = 2002, Category = Category.Common, Level = LogEventLevel.Error };
		}

		public static LogEventInfo GetCommonWarningEvent(string warning, string target)
		{
			return new LogEventInfo(target, warning) { Id = 2001, Category = Category.Common, Level = LogEventLevel.Warn };
		}

		public static LogEventInfo GetCommonWarningWithoutTargetEvent(string warning)
		{
			return new LogEventInfo("CommonInfoRecord", warning) { Id = 2006, Category = Category.Common, Level = LogEventLevel.Warn };
		}

		public static LogEventInfo GetCommonErrorWithoutTargetEvent(string error)
		{
			return new LogEventInfo("CommonInfoRecord", error) { Id = 2007, Category = Category.Common, Level = LogEventLevel.Error };
		}

		public static LogEventInfo GetCommonWarningWithoutMo(string warning)
		{
			// Uses the single-string constructor, so no target is passed.
			return new LogEventInfo(warning) { Id = 2005, Category = Category.Common, Level = LogEventLevel.Warn };
		}

		public static LogEventInfo GetStartTaskEvent()
		{
			return new LogEventInfo (new string[] {}) { Id = 2010, Category = Category.Common, Level = LogEventLevel.Info };
		}

		public static LogEventInfo GetTaskSuccessfullyCompletedEvent()
		{
			return new LogEventInfo(new string[] {}) { Id = 2011, Category = Category.Common, Level = LogEventLevel.Info };
		}

		public static LogEventInfo GetTaskCompletedWithErrorsEvent()
		{
			return new LogEventInfo(new string[] {}) { Id = 2013, Category = Category.Common, Level = LogEventLevel.Error };
		}

		public static LogEventInfo GetTaskCompletedWithWarningsEvent()
		{
			return new LogEventInfo(new string[] {}) { Id = 2012, Category = Category.Common, Level = LogEventLevel.Warn };
		}
	}
}
