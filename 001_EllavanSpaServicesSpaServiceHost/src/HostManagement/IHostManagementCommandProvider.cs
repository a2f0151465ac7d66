/*
 * Internal contract through which implementers expose a single ForceCollectSit event.
 */
using System;

namespace Ellavan.Spa.Services.SpaServiceHost.HostManagement
{
    internal interface IHostManagementCommandProvider
    {
        /// <summary>
        /// Handlers receive the sender and a ForceCollectSitEventArgs.
        /// </summary>
        event EventHandler<ForceCollectSitEventArgs> OnForceCollectSit;
    }
}
