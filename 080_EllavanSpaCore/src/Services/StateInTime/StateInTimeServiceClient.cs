namespace Ellavan.Spa.Core.Services.StateInTime
{
  using System;
  using System.Collections.Generic;

  using Ellavan.SharePoint.Audit.Services.Interfaces;
  using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime;
  using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Configuration;
  using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
  using Ellavan.Spa.Common.Services;

  /// <summary>
  /// WCF client for accessing state-in-time service via WCF protocol.
  /// </summary>
  public class StateInTimeServiceClient : ClientBaseEx<IStateInTimeService>, IStateInTimeService
  {
        public StateInTimeServiceClient(System.Configuration.Configuration configuration)
            : base(configuration)
        {
        }

    #region IStateInTimeService Members

    /// <summary>
    /// Retrieves farm object from the database.
    /// </summary>
    /// <returns>Session farm object.</returns>
    public STFarm GetFarm()
    {
        // Each call forwards straight to the channel; faults and communication errors reach the
        // caller untranslated.
        return this.Channel.GetFarm();
    }

    /// <summary>
    /// Retrieves the list of web applications aggregated for the given farm.
    /// </summary>
    /// <returns>List of web applications for the farm.</returns>
    public ICollection<STWebApplication> GetWebApplications()
    {
        return this.Channel.GetWebApplications();
    }

    /// <summary>
    /// Retrieves the list of site collections for the specified web application.
    /// </summary>
    /// <param name="webApp">
    /// Unique identifier of the web application the site collections should be retrieved for.
    /// </param>
    /// <returns>
    /// List of site collections corresponding to web application with the specified identifier.
    /// </returns>
    public ICollection<STSiteCollection> GetSiteCollections(Guid webApp)
    {
        // The identifier is sent as given; nothing here checks that the web application exists.
        return this.Channel.GetSiteCollections(webApp);
    }

    /// <summary>
    /// Retrieves the list of web sites for the specified site collection.
    /// </summary>
    /// <param name="site">
    /// Unique identifier of the site collection web sites should be retrieved for.
    /// </param>
    /// <returns>
    /// List of web sites corresponding to site collection with the specified identifier.
    /// </returns>
    public ICollection<STWebSite> GetWebSites(SiteKey site)
    {
        return this.Channel.GetWebSites(site);
    }

    /// <summary>
    /// Retrieves the list of site content for the specified web site.
    /// </summary>
    /// <param name="web">
    /// Unique identifier of the web site the site content should be retrieved for.
    /// </param>
    /// <returns>
    /// List of site content corresponding to web site with the specified identifier.
    /// </returns>
    public ICollection<SiteContentObject> GetSiteContent(WebSiteKey web)
    {
        // The call blocks until the service returns the whole collection for the site.
        return this.Channel.GetSiteContent(web);
    }

    /// <summary>
    /// Applies a new setting of data collection.
    /// </summary>
    /// <param name="configuration">
    /// Service configuration data.
    /// Slims the configuration settings to keep only the values that can be modified in real-time.
    /// </param>
    public void UpdateConfiguration(SitConfiguration configuration)
    {
        // The configuration object is sent unchanged; any slimming to the real-time-modifiable
        // values is not done in this client.
        this.Channel.UpdateConfiguration(configuration);
    }
    #endregion
  }
}
