/*
 * Extends the WCF ClientBase so a proxy can be built from a Configuration object by finding the
 * endpoint for the TChannel contract through WcfClientConfiguration and applying its behaviors;
 * the other constructors pass straight to the matching ClientBase overloads. Disposal closes a
 * healthy channel and aborts a faulted one or one whose close throws.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.Globalization;
using System.ServiceModel.Channels;

namespace Ellavan.Spa.Common.Services 
{
	/// <summary>
	/// Client base class to use with WCF services
	/// </summary>
	/// <typeparam name="TChannel">Interface type which declares service contract</typeparam>
	public class ClientBaseEx<TChannel>:
		ClientBase<TChannel>,
		IDisposable
		where TChannel : class
	{
		protected ClientBaseEx()
		{
		}

		/// <summary>
		/// The endpoint is looked up in a static helper inside the constructor chain because it
		/// must exist before the base constructor receives its binding and address.
		/// </summary>
		protected ClientBaseEx(Configuration configuration) : this(GetServiceEndPoint(configuration))
		{
		}

		private ClientBaseEx(WcfClientConfiguration.ServiceEndpoint endPoint) : base(endPoint.Binding, endPoint.Address)
		{
			foreach (var behavior in endPoint.Behaviors)
			{
				// The behaviors collection is keyed by type and rejects a second item of the same
				// type, so any existing behavior of that type is removed before the configured one
				// is added.
				Endpoint.Behaviors.Remove(behavior.GetType());
				Endpoint.Behaviors.Add(behavior);
			}
		}

		private static WcfClientConfiguration.ServiceEndpoint GetServiceEndPoint(Configuration configuration)
		{
			var config = new WcfClientConfiguration(configuration);
			var service = typeof(TChannel);
			var endpoint = config.GetServiceEndpoint(service, null);
			// A missing endpoint fails here with the contract's full name rather than later inside
			// ClientBase.
			if (endpoint == null) 
			{
				throw new ConfigurationErrorsException(String.Format(CultureInfo.CurrentCulture, "Cannot find an endpoint channel for the contract: {0}.", service.FullName));
			}
			return endpoint;
		}

		protected ClientBaseEx(InstanceContext callbackInstance)
			: base(callbackInstance)
		{
		}

		protected ClientBaseEx(string endpointConfigurationName)
			: base(endpointConfigurationName)
		{
		}

		protected ClientBaseEx(Binding binding, EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		protected ClientBaseEx(InstanceContext callbackInstance, string endpointConfigurationName)
			: base(callbackInstance, endpointConfigurationName)
		{
		}

		protected ClientBaseEx(string endpointConfigurationName, EndpointAddress remoteAddress)
			: base(endpointConfigurationName, remoteAddress)
		{
		}

		protected ClientBaseEx(string endpointConfigurationName, string remoteAddress)
			: base(endpointConfigurationName, remoteAddress)
		{
		}

		protected ClientBaseEx(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
			: base(callbackInstance, binding, remoteAddress)
		{
		}

		protected ClientBaseEx(InstanceContext callbackInstance, string endpointConfigurationName, EndpointAddress remoteAddress)
			: base(callbackInstance, endpointConfigurationName, remoteAddress)
		{
		}

		protected ClientBaseEx(InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress)
			: base(callbackInstance, endpointConfigurationName, remoteAddress)
		{
		}

		/// <summary>
		/// Explicit implementation, so it runs through a using block or an IDisposable cast.
		/// </summary>
		void IDisposable.Dispose()
		{
			try
			{
				// Close throws on a faulted channel, so a faulted channel is aborted instead.
				if (State != CommunicationState.Faulted)
				{
					Close();
				}
				else
				{
					Abort();
				}
			}
			catch (Exception)
			{
				// A failed Close leaves the channel unusable; Abort tears it down without waiting
				// and keeps the exception out of Dispose.
				Abort();
			}
		}
	}
}
