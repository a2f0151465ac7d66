/*
 * Service implementation of IHostManagement. It looks up the HostManagementParams registered for
 * the current operation context and hands the force-collect request to its command provider.
 */
using System;
using System.ServiceModel;

using Common.Logging;

namespace Ellavan.Spa.Services.SpaServiceHost.HostManagement
{
	internal class HostManagement : Ellavan.Spa.Services.Interfaces.HostManagement.IHostManagement
	{
		private static readonly ILog log = LogManager.GetCurrentClassLogger();

		public void ForceCollectSit(string containerId, string item)
		{
			log.Info("ForceCollectSit call received. ContainerId=" + containerId + ", Item=" + item);

			HostManagementParams  hostMgmtParams = Services.HostManagementService.GetParams(OperationContext.Current);
			// When no parameters exist for this context, the request is only logged.
			if (null != hostMgmtParams)
			{
				var cmdProvider = hostMgmtParams.CommandProvider;
				// Any exception from the provider or its event handlers is logged as a warning and
				// does not reach the caller.
				try
				{
					cmdProvider.ForceCollectSid(containerId, item);
				}
				catch (Exception ex)
				{
					log.Warn(string.Format("ForceCollectSid error: {0}", ex));
				}
			}
		}
	}
}
