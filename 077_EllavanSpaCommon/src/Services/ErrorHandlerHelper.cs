using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Ellavan.Spa.Common.Services
{
	internal static class ErrorHandlerHelper
	{
		/// <summary>
		/// Turns an exception that is no fault yet into FaultException of its own type when one of
		/// the service's operations declares that type as a fault contract, else of the default
		/// exception type, keeping its message; an exception of that type is sent as it is. Faults
		/// the service threw itself are left to WCF.
		/// </summary>
		public static void PromoteException(Type serviceType, Type defaultExceptionType, Exception exception,
		                                    MessageVersion version, ref Message fault)
		{
			if (exception is FaultException)
			{
				return;
			}

			if (IsDeclaredFault(serviceType, exception.GetType()))
			{
				defaultExceptionType = exception.GetType();
			}

			if (defaultExceptionType == null)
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
	
		private static bool IsDeclaredFault(Type serviceType, Type exceptionType)
		{
			return serviceType != null && serviceType.GetInterfaces()
				.SelectMany(i => i.GetMethods())
				.SelectMany(m => m.GetCustomAttributes(typeof(FaultContractAttribute), true).Cast<FaultContractAttribute>())
				.Any(f => f.DetailType == exceptionType);
		}
	}
}
