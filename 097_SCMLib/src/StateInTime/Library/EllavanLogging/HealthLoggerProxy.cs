/*
 * Forwards each health log call to the IHealthLogger held in HealthLogger. While none is assigned,
 * it writes the message to Trace instead, as an error or a warning to match the call, tagged
 * [HealthLoggerPoor]. The property is read on every call, so a logger can be set or replaced at
 * any time and the next call uses it.
 */
using System;

namespace SCMLib.StateInTime.Library.EllavanLogging
{
	public class HealthLoggerProxy : IHealthLogger
	{
		public IHealthLogger HealthLogger { get; set; }

		#region IHealthLogger Members

		public void LogCommonError( string errorMessage )
		{
			if ( HealthLogger != null )
			{
				HealthLogger.LogCommonError( errorMessage );
			}
			else
			{
				System.Diagnostics.Trace.TraceError( @"[HealthLoggerPoor] LogCommonError:" + Environment.NewLine + errorMessage );
			}
		}

		public void LogCommonWarning( string errorMessage )
		{
			if ( HealthLogger != null )
			{
				HealthLogger.LogCommonWarning( errorMessage );
			}
			else
			{
				System.Diagnostics.Trace.TraceWarning( @"[HealthLoggerPoor] LogCommonWarning:" + Environment.NewLine + errorMessage );
			}
		}

		public void LogContainerError( string errorMessage, string containerId )
		{
			if ( HealthLogger != null )
			{
				HealthLogger.LogContainerError( errorMessage, containerId );
			}
			else
			{
				// The container id goes ahead of the message so fallback traces can be matched to
				// a container; a null id concatenates as an empty string.
				System.Diagnostics.Trace.TraceError( @"[HealthLoggerPoor] With containerId: " + containerId + @", LogContainerError:" + Environment.NewLine + errorMessage );
			}
		}

		public void LogContainerWarning( string errorMessage, string containerId )
		{
			if ( HealthLogger != null )
			{
				HealthLogger.LogContainerWarning( errorMessage, containerId );
			}
			else
			{
				System.Diagnostics.Trace.TraceWarning( @"[HealthLoggerPoor] With containerId: " + containerId + @", LogContainerWarning:" + Environment.NewLine + errorMessage );
			}
		}

		#endregion
	}
}
