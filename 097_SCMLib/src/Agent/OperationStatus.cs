using System;

namespace SCMLib.Agent
{
	/// <summary>
	/// This class describes operation result
	/// </summary>
	[Serializable]
	public class OperationStatus
	{
		/// <summary>
		/// Constructor 
		/// </summary>
		public OperationStatus()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="result">
		/// Operation result
		/// </param>
		public OperationStatus(ResultType result)
		{
			Result = result;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public OperationStatus(ResultType result, string exceptionString)
		{
			Result = result;
			ResultException = exceptionString;
		}

		/// <summary>
		/// Gets or sets the execution result
		/// </summary>
		public ResultType Result { get { return mResult; } set { mResult = value; } }
		/// <summary>
		/// Failure is the default, so an operation that never sets Result reports failure.
		/// </summary>
		private ResultType mResult = ResultType.Failure;

		/// <summary>
		/// Gets or sets string represenatation of 
		/// an exception occured on an operation execution.
		/// If any exception occured on an operation execution 	
		/// </summary>
		public string ResultException { get { return mResultException; } set { mResultException = value; } }
		private string mResultException;
	}
}
