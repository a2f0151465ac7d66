using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Ellavan.Spa.Common.Services
{
	internal static class ErrorHandlerHelper
	{
		/// <summary>
		/// Turns an exception that is no fault yet into FaultException of the default exception
		/// type, keeping its message; an exception of that type is sent as it is. Faults the
		/// service threw itself are left to WCF.
		/// </summary>
		public static void PromoteException(Type serviceType, Type defaultExceptionType, Exception exception,
		                                    MessageVersion version, ref Message fault)
		{
			if (exception is FaultException || defaultExceptionType == null)
			{
				return;
			}

			object detail = defaultExceptionType.IsInstanceOfType(exception)
				? exception
				: Activator.CreateInstance(defaultExceptionType, exception.Message);

			var faultException = (FaultException)Activator.CreateInstance(
				typeof(FaultException<>).MakeGenericType(defaultExceptionType),
				detail,
				new FaultReason(exception.Message));

			fault = Message.CreateMessage(version, faultException.CreateMessageFault(), faultException.Action);
		}
	}
}
