/*
 * Turns exceptions into host log events and writes them to the given writer through
 * LogUtils.LogEvent. Each public method rejects a null exception. Two of them then test whether
 * the exception signals core service unavailability; if so, they write a warning-level
 * communication event and stop, and otherwise they write the error event. Only the exception's
 * Message reaches the event.
 */
namespace Ellavan.Spa.Core.Logging
{
	using Ellavan.Spa.Common;
	using Ellavan.Spa.Common.Core;
	using Ellavan.Spa.Common.Core.Logging;
	using Ellavan.Spa.Common.Data;

	using System;

	public static class HostLogUtils
	{
		#region Service Events

		/// <summary>
		/// Skips the unavailability check, so every exception, whether it is an outage or not,
		/// becomes the Critical 1103 event.
		/// </summary>
		public static void LogCommonServiceUnexpectedError(IDataSetWriter<LogEventInfo> logWriter, Exception ex)
		{
			if (ex == null)
			{
				throw new ArgumentNullException("ex");
			}
			WriteCommonServiceUnexpectedError(logWriter, ex);
		}

		public static void LogCommonUnexpectedError(IDataSetWriter<LogEventInfo> logWriter, Exception ex)
		{
			if (ex == null)
			{
				throw new ArgumentNullException("ex");
			}

			// Example: an exception that CoreUtils classifies as unavailability is logged as
			// Warning 1105 and the method returns; any other exception falls through and becomes
			// Error 1104.
			if (LogIfCommonCoreServiceUnavailableError(logWriter, ex))
			{
			    return;               
			}
			WriteCommonUnexpectedError(logWriter, ex);
		}

		public static void LogUnexpectedError(IDataSetWriter<LogEventInfo> logWriter, Exception ex)
		{
			if (ex == null)
			{
				throw new ArgumentNullException("ex");
			}

			// Same flow as LogCommonUnexpectedError but with the host Ids: 1120 for unavailability
			// and 1119 otherwise.
			if (LogIfCoreServiceUnavailableError(logWriter, ex))
			{
			    return;
			}
			WriteUnexpectedError(logWriter, ex);
		}
		#endregion

		#region Common Service Events

		/// <summary>
		/// Returns true after writing, which tells the caller the exception is already logged and
		/// must not be written a second time.
		/// </summary>
		private static bool LogIfCommonCoreServiceUnavailableError(IDataSetWriter<LogEventInfo> logWriter, Exception ex)
		{
			if (CoreUtils.IsCoreServiceUnavailableError(ex))
			{
				LogUtils.LogEvent(logWriter, HostEventsHelper.GetCommonConfigurationServiceCommunicationError(ex.Message));
				return true;
			}
			return false;
		}
	    #endregion

        #region Host Service Events

        private static bool LogIfCoreServiceUnavailableError(IDataSetWriter<LogEventInfo> logWriter, Exception ex)
        {
            if (CoreUtils.IsCoreServiceUnavailableError(ex))
            {
                LogUtils.LogEvent(logWriter, HostEventsHelper.GetConfigurationServiceCommunicationError(ex.Message));
                return true;
            }
            return false;
        }

		private static void WriteCommonServiceUnexpectedError(IDataSetWriter<LogEventInfo> logWriter, Exception ex)
		{
			LogUtils.LogEvent(logWriter, HostEventsHelper.GetCommonServiceUnexpectedError(ex.Message));
		}

		private static void WriteCommonUnexpectedError(IDataSetWriter<LogEventInfo> logWriter, Exception ex)
		{
			LogUtils.LogEvent(logWriter, HostEventsHelper.GetCommonUnexpectedError(ex.Message));
		}

		private static void WriteUnexpectedError(IDataSetWriter<LogEventInfo> logWriter, Exception ex)
		{
			LogUtils.LogEvent(logWriter, HostEventsHelper.GetUnexpectedError(ex.Message));
		}

		#endregion
	}

}
