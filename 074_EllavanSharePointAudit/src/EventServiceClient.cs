/*
 * Acts as a WCF client proxy for IEventService, built on ClientBaseEx. Each constructor passes its
 * configuration, endpoint name, address or binding to the base class. AddEvents sends the
 * collection through the channel created by the base class.
 */
namespace Ellavan.SharePoint.Audit
{
	using System.Collections.Generic;
	using System.Configuration;
	using System.ServiceModel;
	using System.ServiceModel.Channels;
	using Ellavan.Spa.Common.Services;
	using Ellavan.Spa.Services.Interfaces;
	using Ellavan.SharePoint.Audit.Services.Interfaces;

	/// <summary>
	/// This class is a WCF client proxy class to communicate with the Event service over
	/// the network.
	/// </summary>
	internal class EventServiceClient : ClientBaseEx<IEventService>, IEventService
	{
		public EventServiceClient()
		{
		}
		public EventServiceClient(Configuration configuration) : base(configuration) { }
		public EventServiceClient(string endpointConfigurationName) : 
				base(endpointConfigurationName) { }

		public EventServiceClient(string endpointConfigurationName, string remoteAddress) : 
				base(endpointConfigurationName, remoteAddress) { }

		public EventServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress) : 
				base(endpointConfigurationName, remoteAddress) { }

		public EventServiceClient(Binding binding, EndpointAddress remoteAddress) : 
				base(binding, remoteAddress) { }

		public void AddEvents(ICollection<Event> events)
		{
			// Exceptions from the channel are not caught here, so they reach the caller.
			Channel.AddEvents(events);
		}
	}
}
