/*
 * Exception for server runtime failures; each constructor forwards to SystemException and adds no
 * state.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.Spa.Services.Interfaces
{
	[Serializable]
	public class ServerRuntimeException : SystemException
	{
		public ServerRuntimeException()
			: base()
		{ }

		public ServerRuntimeException(string message)
			: base(message)
		{ }

		public ServerRuntimeException(string message, Exception innerException)
			: base(message, innerException)
		{ }

		/// <summary>
		/// Lets the runtime rebuild the exception when it is deserialized.
		/// </summary>
		protected ServerRuntimeException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
	}
}
