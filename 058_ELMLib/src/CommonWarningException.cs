using System;

namespace ELMLib
{
	/// <summary>
	/// A failure that leaves the task completed with warnings.
	/// </summary>
	public class CommonWarningException : Exception
	{
		public CommonWarningException(string message)
			: base(message)
		{
		}

		public CommonWarningException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
