/*
 * Wraps an exception raised during a state-in-time operation, keeping the affected object's Guid
 * and building a message from the operation name, that Guid and the inner exception's message.
 */
using System;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.Exceptions
{
	public class StateInTimeServiceException : Exception
	{
		public Guid ObjectId { get; }

		public StateInTimeServiceException(string operationName, Guid objectId, Exception innerException)
			: base(GetMessage(operationName, objectId, innerException), innerException)
		{
			this.ObjectId = objectId;
		}

		/// <summary>
		/// innerException must not be null, as its Message is read before the base constructor
		/// runs; for operation "Load" and inner message "timeout" the result reads "[SIT] Throws
		/// exceptions when executing Load: object: &lt;guid&gt;; details: timeout".
		/// </summary>
		private static string GetMessage(string operationName, Guid objectId, Exception innerException)
		{
			return string.Format("[SIT] Throws exceptions when executing {0}: object: {1}; details: {2}", operationName, objectId, innerException.Message);
		}

	}
}
