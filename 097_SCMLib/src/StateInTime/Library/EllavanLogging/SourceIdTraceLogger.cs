/*
 * Picks one set of four level delegates in the constructor, and every public method only formats
 * its message if needed and calls the matching delegate. Registering the source with the Ellavan
 * Logger is done in the constructor. If registering throws, the instance uses
 * System.Diagnostics.Trace for its whole lifetime.
 */
using System;
using System.Diagnostics;
using Ellavan.Common.Logger.Client;
using Ellavan.Common.Logger.ObjectModel;

namespace SCMLib.StateInTime.Library.EllavanLogging
{
	/// <summary>
	/// Routes trace calls to the Ellavan logger under one source id, or to
	/// System.Diagnostics.Trace if registering that source fails.
	/// </summary>
	public class SourceIdTraceLogger : ITraceLogger
	{
		/// <summary>
		/// All four delegates are assigned in both constructor branches, so none is null after
		/// construction.
		/// </summary>
		private readonly Action<string> traceErrorFunc;
		private readonly Action<string> traceWarningFunc;
		private readonly Action<string> traceInformationFunc;
		private readonly Action<string> traceVerboseFunc;
		private readonly TraceSourceId trace;

		public SourceIdTraceLogger(string logTraceId)
		{
			try
			{
				trace = new TraceSourceId(logTraceId);
				Logger.AddOrUpdateSource(trace);

				traceErrorFunc = message => Logger.TraceError(trace, message);
				traceWarningFunc = message => Logger.TraceWarning(trace, message);
				traceInformationFunc = message => Logger.TraceInformation(trace, message);
				traceVerboseFunc = message => Logger.TraceVerbose(message);
			}
			catch (Exception ex)
			{
				// The failure itself is reported through Trace, because the Ellavan logger cannot
				// be assumed usable at this point.
				Trace.TraceError(string.Format("Error in constructor. Source id '{0}': {1}", logTraceId, ex));
				Trace.TraceInformation("Use System.Diagnostics.Trace to log '" + logTraceId + "'.");
				traceErrorFunc = message => Trace.TraceError(message);
				traceWarningFunc = message => Trace.TraceWarning(message);
				traceInformationFunc = message => Trace.TraceInformation(message);
				// In the fallback, verbose messages are discarded.
				traceVerboseFunc = message => { };
			}
		}

		public void TraceError(string message)
		{
			traceErrorFunc(message);
		}

		public void TraceError(string format, params object[] arguments)
		{
			traceErrorFunc(string.Format(format, arguments));
		}

		public void TraceWarning(string message)
		{
			traceWarningFunc(message);
		}

		public void TraceWarning(string format, params object[] arguments)
		{
			traceWarningFunc(string.Format(format, arguments));
		}

		public void TraceInformation(string message)
		{
			traceInformationFunc(message);
		}

		public void TraceInformation(string format, params object[] arguments)
		{
			traceInformationFunc(string.Format(format, arguments));
		}

		public void TraceVerbose(string message)
		{
			traceVerboseFunc(message);
		}

		/// <summary>
		/// string.Format runs before the delegate, so a bad format or too few arguments throws
		/// FormatException even when the fallback would drop the message.
		/// </summary>
		public void TraceVerbose(string format, params object[] arguments)
		{
			traceVerboseFunc(string.Format(format, arguments));
		}
	}
}
