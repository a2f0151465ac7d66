using System;
using System.Collections.Generic;

namespace SCMLib.ServerSessions
{
    public interface IBasePlanState
    {
        string MonitoringPlanId { get; set; }
        EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State GetComponentStatus(StatusComponent sc);
        bool SetComponentStatus(StatusComponent sc, EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State dcs);
        bool RemoveComponentStatuses();
        IDictionary<string, EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State> GetItemStatuses();
        EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State GetItemComponentStatus(string itemId, StatusComponent sc);
        bool SetItemComponentStatus(string itemId, StatusComponent sc, EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State dcs);
        bool RemoveItemStatus(string itemId);
        bool RemoveItemComponentStatuses(string itemId);
    }
}
