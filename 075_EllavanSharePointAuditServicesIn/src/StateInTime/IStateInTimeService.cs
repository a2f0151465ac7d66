/*
 * WCF contract for reading a snapshot of farm structure. UpdateConfiguration passes a
 * SitConfiguration, and the Get operations walk down from farm to web applications, site
 * collections, web sites and site content, each deeper call keyed by an identifier for its parent
 * level. Every operation declares ServerRuntimeException as its fault, under the legacy namespace.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using EllaVan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Configuration;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime
{
    [ServiceContract]
    public interface IStateInTimeService
    {
        /// <summary>
        /// Changing the fault namespace changes the fault's XML name, so clients built against the
        /// legacy namespace would no longer match it.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServerRuntimeException), Namespace = SerializeProperties.LegacyRootNamespace)]
        void UpdateConfiguration(SitConfiguration configuration);

        [OperationContract]
        [FaultContract(typeof(ServerRuntimeException), Namespace = SerializeProperties.LegacyRootNamespace)]
        STFarm GetFarm();

        [OperationContract]
        [FaultContract(typeof(ServerRuntimeException), Namespace = SerializeProperties.LegacyRootNamespace)]
        ICollection<STWebApplication> GetWebApplications();

        [OperationContract]
        [FaultContract(typeof(ServerRuntimeException), Namespace = SerializeProperties.LegacyRootNamespace)]
        ICollection<STSiteCollection> GetSiteCollections(Guid webApp);

        [OperationContract]
        [FaultContract(typeof(ServerRuntimeException), Namespace = SerializeProperties.LegacyRootNamespace)]
        ICollection<STWebSite> GetWebSites(SiteKey site);

        [OperationContract]
        [FaultContract(typeof(ServerRuntimeException), Namespace = SerializeProperties.LegacyRootNamespace)]
        ICollection<SiteContentObject> GetSiteContent(WebSiteKey web);
    }
}
