/*
 * Carries the status component that a health log entry refers to, and formats it for tracing.
 */
using SCMLib.ServerSessions;

namespace SCMLib.StateInTime.Library.EllavanLogging
{
	public class ScopeInfo : IScopeInfo
	{
		public StatusComponent Component { get; set; }

		public override string ToString()
		{
			return string.Format( "ScopeInfo: {0}, {1} = {2}", "SertificateMonitoring", "Component", Component );
		}

	}
}
