/*
 * Provides SharePoint data, configuration and state-in-time services, each wrapped in a
 * CustomResourceWrapper, with one getter for each service.
 */
using Ellavan.Spa.Common;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime;

namespace Ellavan.Spa.Core.Services
{
	/// <summary>
	/// The creation policy is inherited three times with different type arguments, so the wrapped
	/// service type selects which one applies.
	/// </summary>
	public interface ISharePointServiceProvider: ICreationPolicy<CustomResourceWrapper<ISharePointDataService>>, ICreationPolicy<CustomResourceWrapper<IConfigurationService>>,
		ICreationPolicy<CustomResourceWrapper<IStateInTimeService>>
	{
		CustomResourceWrapper<ISharePointDataService> GetDataService();
		CustomResourceWrapper<IConfigurationService> GetConfigurationService();
		CustomResourceWrapper<IStateInTimeService> GetStateInTimeService();
	}
}
