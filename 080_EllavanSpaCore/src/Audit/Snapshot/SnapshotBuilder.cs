/*
 * Builds an audit snapshot of a farm by reading farm, server, web application and site records
 * from a data service and appending them to four dataset writers supplied by the accessor at
 * construction. MakeSnapshot resolves the farm id, then writes the farm, servers, web apps and
 * sites in that order. The web app records returned by the web app step carry the site collection
 * ids that drive the site step. Each written record that is flagged as partially loaded also
 * produces an event on the log writer, with a fixed event id for each kind of object. The
 * cancellation token is checked around fetches and appends, so a cancel ends the run by throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Common;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Reports;

namespace Ellavan.Spa.Core.Audit.Snapshot
{
  public sealed class SnapshotBuilder : IDisposable
  {
    /// <summary>
    /// Only source is null-checked here; the four writer holders are built at once from its
    /// getters, so the accessor must be able to supply every writer even if MakeSnapshot never
    /// runs.
    /// </summary>
    public SnapshotBuilder(
      ISnapshotAccessor source, IDataSetWriter<LogEventInfo> logWriter,
      uint sitesDataBatchCount, CancellationToken cancellationToken)
    {
      if (source == null)
      {
        throw new ArgumentNullException(LocalizationDictionary.ARGUMENT_NULL);
      }

      this.farmWriterHolder = new DataSetWriterHolder<FarmData>(
        source.GetFarmData(),
        true);
      this.webAppWriterHolder = new DataSetWriterHolder<WebAppData>(
        source.GetWebAppsData(),
        true);
      this.siteWriterHolder = new DataSetWriterHolder<SiteData>(
        source.GetSitesData(),
        true);
      this.serverWriterHolder = new DataSetWriterHolder<ServerData>(
        source.GetServersData(),
        true);

      this.sitesDataBatchCount = sitesDataBatchCount;

      this.logWriter = logWriter;
      this.cancellationToken = cancellationToken;
    }

    private static readonly ILog mLog = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Fetches the farm only to learn its id, which all later per-kind queries are scoped by.
    /// </summary>
    public void MakeSnapshot(ISharePointDataService dataService)
    {
      if (dataService == null)
      {
        throw new ArgumentNullException(LocalizationDictionary.ARGUMENT_NULL);
      }

      var farm = dataService.GetFarm();

      MakeSnapshotComponents(dataService, farm.Id);
    }

    /// <summary>
    /// Releases only the holders; each writer taken from a holder is disposed by its own write
    /// step.
    /// </summary>
    public void Dispose()
    {
      this.farmWriterHolder.Dispose();
      this.webAppWriterHolder.Dispose();
      this.siteWriterHolder.Dispose();
      this.serverWriterHolder.Dispose();
    }

    /// <summary>
    /// WriteWebApps must run before WriteSites, because its returned records supply the site ids
    /// that WriteSites fetches.
    /// </summary>
    private void MakeSnapshotComponents(ISharePointDataService dataService, Guid farmId)
    {
      mLog.Info(LocalizationDictionary.SNAPSHOT_BUILDER_START);

      mLog.Info(LocalizationDictionary.SNAPSHOT_BUILDER_FARM_DATA_START);
      this.WriteFarm(dataService, farmId);

      mLog.Info(LocalizationDictionary.SNAPSHOT_BUILDER_SERVERS_DATA_START);
      this.WriteServers(dataService, farmId);

      mLog.Info(LocalizationDictionary.SNAPSHOT_BUILDER_WEBAPPS_DATA_START);
      var webAppsData = this.WriteWebApps(dataService, farmId);

      mLog.Info(LocalizationDictionary.SNAPSHOT_BUILDER_SITES_DATA_START);
      this.WriteSites(dataService, webAppsData);
      mLog.Info(LocalizationDictionary.SNAPSHOT_BUILDER_SITES_DATA_COMPLETE);
    }

    private void WriteFarm(
      ISharePointDataService dataService, Guid farmId)
    {
      using (var writer = this.farmWriterHolder.Get())
      {
        this.cancellationToken.ThrowIfCancellationRequested();

        mLog.InfoFormat(CultureInfo.InvariantCulture, LocalizationDictionary.SNAPSHOT_WRITE_FARM_START, farmId);
        var farmData = dataService.GetFarmData(farmId);
        // Checked again after the fetch, so a cancel during a slow farm query stops the run before
        // anything is appended.
        this.cancellationToken.ThrowIfCancellationRequested();

        writer.AppendRecord(farmData);
        this.ProcessFarmPartiallyLoadState(farmData);
      }
    }

    private void WriteSites(
      ISharePointDataService dataService, IEnumerable<WebAppData> webApps)
    {
      mLog.Info(LocalizationDictionary.SNAPSHOT_WRITE_SITES_START);

      using (var writer = this.siteWriterHolder.Get())
      {
        // Sites from every web app are gathered first so the whole set can be sorted by Id and
        // written in one ordered pass, rather than grouped by web app.
        var siteDatas = new List<SiteData>();
        foreach (var webAppData in webApps)
        {
          this.cancellationToken.ThrowIfCancellationRequested();

          this.GetSitesData(dataService, webAppData.Id, webAppData.SiteCollections, siteDatas);
        }

        siteDatas.Sort((x, y) => x.Id.CompareTo(y.Id));

        mLog.DebugFormat(CultureInfo.InvariantCulture, LocalizationDictionary.SNAPSHOT_WRITE_SITES_TO_TABLE_START, siteDatas.Count);

        siteDatas.ForEach(
          x =>
          {
            this.cancellationToken.ThrowIfCancellationRequested();

            writer.AppendRecord(x);
            this.ProcessSitePartiallyLoadState(x);
          });
      }
    }

    private void GetSitesData(
      ISharePointDataService dataService, Guid webAppId,
      HashSet<Guid> sites, List<SiteData> data)
    {
      // A batch count of zero turns batching off, so each web app's sites are requested in one
      // call.
      if (this.sitesDataBatchCount == 0)
      {
        this.cancellationToken.ThrowIfCancellationRequested();

        data.AddRange(GetSitesData(dataService, webAppId, sites));
      }
      else
      {
        var batch = new HashSet<Guid>();
        var batchCount = 0;
        foreach (var site in sites)
        {
          // The full batch is flushed before the next id is added; with a batch count of 2 and
          // sites A, B and C, A and B fill the batch, C triggers a fetch of {A, B}, then C starts
          // a new batch.
          if (batchCount >= this.sitesDataBatchCount)
          {
            this.cancellationToken.ThrowIfCancellationRequested();

            data.AddRange(GetSitesData(dataService, webAppId, batch));

            batch.Clear();
            batchCount = 0;
          }

          batch.Add(site);
          batchCount++;
        }

        // Flushes the last partial batch, as with {C} in the example above; a web app with no
        // sites makes no call here.
        if (batch.Count > 0)
        {
          this.cancellationToken.ThrowIfCancellationRequested();

          data.AddRange(GetSitesData(dataService, webAppId, batch));
        }
      }
    }

    private static IEnumerable<SiteData> GetSitesData(
      ISharePointDataService dataService, Guid webAppId, HashSet<Guid> sites)
    {
      // An empty id set returns an empty list without calling the service.
      if (sites.Count > 0)
      {
        mLog.DebugFormat(
          CultureInfo.InvariantCulture, LocalizationDictionary.SNAPSHOT_WRITE_SITES_EXTENDED,
          sites.Count, webAppId);

        return dataService.GetSitesData(webAppId, sites);
      }

      return new List<SiteData>();
    }

    private IEnumerable<WebAppData> WriteWebApps(
      ISharePointDataService dataService,
      Guid farmId)
    {
      mLog.InfoFormat(CultureInfo.InvariantCulture, LocalizationDictionary.SNAPSHOT_WRITE_WEB_APPS_START, farmId);

      using (var writer = this.webAppWriterHolder.Get())
      {
        this.cancellationToken.ThrowIfCancellationRequested();

        // Web apps are written in Id order, matching the order used for servers and sites.
        var webApps = dataService.GetWebAppsData(farmId).OrderBy(x => x.Id);
        webApps.ForEach(x => 
            {
              this.cancellationToken.ThrowIfCancellationRequested();

              writer.AppendRecord(x);
              this.ProcessWebAppPartiallyLoadState(x);
            });

        // The same ordered records are returned as a list so WriteSites can walk their site
        // collections after this writer is disposed.
        return webApps.ToList();
      }
    }

    private void WriteServers(
      ISharePointDataService dataService, Guid farmId)
    {
      mLog.InfoFormat(CultureInfo.InvariantCulture, LocalizationDictionary.SNAPSHOT_WRITE_SERVERS_START, farmId);

      using (var writer = this.serverWriterHolder.Get())
      {
        this.cancellationToken.ThrowIfCancellationRequested();

        dataService.GetServersData(farmId).OrderBy(x => x.Id).ForEach(x => 
            {
              this.cancellationToken.ThrowIfCancellationRequested();

              writer.AppendRecord(x);
              this.ProcessServerPartiallyLoadState(x);
            });
      }
    }

    /// <summary>
    /// The farm record and each of its features and solutions are checked separately, each kind
    /// with its own event id.
    /// </summary>
    private void ProcessFarmPartiallyLoadState(FarmData farm)
    {
      this.WriteSnapshotPartialDataError(farm, 1260);

      farm.Features.ForEach(this.ProcessFeaturePartiallyLoadState);
      farm.Solutions.ForEach(this.ProcessSolutionPartiallyLoadState);
    }

    private void ProcessWebAppPartiallyLoadState(WebAppData webApp)
    {
      this.WriteSnapshotPartialDataError(webApp, 1261);

      // Besides the web app's own flag, each partially loaded permission policy gets its own
      // event, carrying both the web app id and the policy id.
      webApp.PermissionPolicies.Where(x => x.IsPartiallyLoad)
        .ForEach(x => Ellavan.Spa.Common.Core.Logging.LogUtils.LogEvent(
            this.logWriter, 
            EventsHelper.GetWebApplicationPermissionPolicyError(webApp.Id, x.Id, x.LoadError)));
    }

    private void ProcessSitePartiallyLoadState(SiteData site)
    {
      this.WriteSnapshotPartialDataError(site, 1262);
    }

    private void ProcessServerPartiallyLoadState(ServerData server)
    {
      this.WriteSnapshotPartialDataError(server, 1266);
    }

    /// <summary>
    /// Shared by every object kind; it logs nothing unless IsPartiallyLoad is set, and then reports
    /// the object's Id and LoadError under the given event id.
    /// </summary>
    private void WriteSnapshotPartialDataError(
      ObjectIdentifier data, Int32 eventId)
    {
      if (data.IsPartiallyLoad)
      {
        Ellavan.Spa.Common.Core.Logging.LogUtils.LogEvent(
          this.logWriter, 
          EventsHelper.GetSnapshotDataError(eventId, data.Id, data.LoadError));
      }
    }

    private void ProcessFeaturePartiallyLoadState(FeatureData feature)
    {
      this.WriteSnapshotPartialDataError(feature, 1263);
    }

    private void ProcessSolutionPartiallyLoadState(SolutionData solution)
    {
      this.WriteSnapshotPartialDataError(solution, 1264);
    }

    private readonly DataSetWriterHolder<FarmData> farmWriterHolder;
    private readonly DataSetWriterHolder<WebAppData> webAppWriterHolder;
    private readonly DataSetWriterHolder<SiteData> siteWriterHolder;
    private readonly DataSetWriterHolder<ServerData> serverWriterHolder;
    /// <summary>
    /// Maximum number of site ids sent per GetSitesData call; zero means no limit.
    /// </summary>
    private readonly UInt32 sitesDataBatchCount;
    private readonly IDataSetWriter<LogEventInfo> logWriter;
    private readonly CancellationToken cancellationToken;
  }
}
