/*
 * Writes each ISmartHealthLogger call as one tab-separated verbose trace line on the supplied
 * ITraceLogger, operation name first, and forwards it nowhere else.
 */
using System;

namespace SCMLib.StateInTime.Library.EllavanLogging
{
	public class SmartHealthLoggerTracer : ISmartHealthLogger
	{
		private readonly ITraceLogger _logger;

		public SmartHealthLoggerTracer(ITraceLogger traceLogger)
		{
			if (traceLogger == null) throw new ArgumentNullException("traceLogger");
			_logger = traceLogger;
		}

		public void LogError(string error, IScopeInfo scopeInfo)
		{
			// The scope goes through string.Format, so its ToString text is used and a null
			// scopeInfo leaves an empty field instead of throwing.
			_logger.TraceVerbose(string.Format("{0}\t{1}\t{2}\t{3}\t{4}", "LogError", "Scope:", scopeInfo, "Error:", error));
		}

		public void LogWarning(string warning, IScopeInfo scopeInfo)
		{
			_logger.TraceVerbose(string.Format("{0}\t{1}\t{2}\t{3}\t{4}", "LogWarning", "Scope:", scopeInfo, "Warning:", warning));
		}

		public void ResetStatus(IScopeInfo scopeInfo)
		{
			_logger.TraceVerbose(string.Format("{0}\t{1}\t{2}", "ResetStatus", "ResetStatus", scopeInfo));
		}
	}
}
