using System;

using FSCRLib.Common;

namespace FSCRLib.ServerAnalysis
{
	public class DummyExceptionListener : IExceptionListener
	{
		/// <summary>
		/// Discards every error on purpose; use it where failures must not be reported.
		/// </summary>
		public void OnError(Exception ex)
		{
		}
	} // public class DummyExceptionListener : IExceptionListener
} // namespace FSCRLib.ServerAnalysis
