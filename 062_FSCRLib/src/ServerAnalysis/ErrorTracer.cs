using FSCRLib.ServerSessions;
using FSCRLib.Common;

namespace FSCRLib.ServerAnalysis
{
	/// <summary>
	/// Summary description for ErrorTracer.
	/// </summary>
	public class ErrorTracer : IErrorListener
	{
		#region IErrorListener Members

		public void Add(Error ex)
		{
			// Errors are only traced, never stored, so callers cannot read them back later.
			Tracer.TraceInfo(ex.ToString());
		}

		#endregion

	} // public class ErrorTracer : IErrorListener
} // namespace FSCRLib.ServerAnalysis
