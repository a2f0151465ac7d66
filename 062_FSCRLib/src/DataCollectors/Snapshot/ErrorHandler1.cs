/*
 * Reports snapshot errors for one server to an error listener, wrapping each exception with its
 * file name and limiting how many are reported one by one.
 */
namespace FSCRLib.DataCollectors.Snapshot
{
	using FSCRLib.Properties;
	using FSCRLib.ServerSessions;
	using System;

	class ErrorHandler1
	{
		/// <summary>
		/// Makes sure the summary error is added only once.
		/// </summary>
		protected bool tooMuchErrors;
		protected string serverName;
		protected IErrorListener iel;
		protected ExceptionCounter<Exception> otherErrorCounter = new ExceptionCounter<Exception>(3);

		public ErrorHandler1(string serverName, IErrorListener iel)
		{
			this.serverName = serverName;
			this.iel = iel;
		}

		public virtual void ProceedError(Exception e, string filename)
		{
            this.ProceedError(new SnapshotException(filename, e), this.otherErrorCounter);
        }

		/// <summary>
		/// Until the counter, created with 3, reports IsFilled, each error is traced, added to the
		/// listener and counted. After that a single summary error is added once, and later errors
		/// are only traced at Level50.
		/// </summary>
		protected virtual void ProceedError<T>(T e, ExceptionCounter<T> errorCounter) where T : Exception
		{
			if (!errorCounter.IsFilled)
			{
				Tracer.TraceInfo(e.Message);
				iel.Add(new Error(SeverityLevel.Error, serverName, e.Message));
				errorCounter++;
			}
			else
			{
				if (!tooMuchErrors)
				{
					tooMuchErrors = true;
					iel.Add(new Error(SeverityLevel.Error, serverName, Resources.ErrTooMuchSnapshotErrors));
				}
				Tracer.TraceInfo(TraceLevel.Level50, e);
			}
		}
	}
}
